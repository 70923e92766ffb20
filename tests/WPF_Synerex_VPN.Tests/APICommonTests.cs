/*
 * Tests APICommon's sign-in, subscription check and logout against an AccountsServer started on a
 * free localhost port for each test. xUnit builds a new instance for every test, so the
 * constructor starts a server and logs out, and Dispose stops it and logs out again; each test
 * therefore begins and ends with id_token "" and subscription_type "0" in the config file.
 * SignInCode gets a code as the browser flow would, and Setting reads back what APICommon saved,
 * as the program would.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using Accounts;
using WPF_Synerex_VPN;
using Xunit;

namespace WPF_Synerex_VPN.Tests
{
    /// <summary>
    /// Drives APICommon as SignIn does, against the accounts stand-in on a free localhost port.
    /// </summary>
    public class APICommonTests : IDisposable
    {
        private readonly AccountsServer server = new AccountsServer();
        private readonly APICommon api = new APICommon();
        private readonly string address = "http://localhost:" + FreePort() + "/";

        public APICommonTests()
        {
            server.Start(address);
            api.logOut();
        }

        public void Dispose()
        {
            server.Stop();
            api.logOut();
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free port, and the probe is stopped before
        /// returning so that the server, or nobody, can take it.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Reads a setting as the program does after APICommon saved it. Mono's RefreshSection
        /// does nothing, so its cached configuration is dropped first, which .NET Framework's
        /// RefreshSection, called by APICommon, does itself.
        /// </summary>
        private static string Setting(string key)
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
            // Clearing the cached configuration makes the next AppSettings read load the file
            // again; where these private fields don't exist, GetField gives null and the ?. chain
            // does nothing.
            system?.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(system, null);
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Fills the login form as the browser would and cuts the code out of the sso address as
        /// SignIn.Navigating does.
        /// </summary>
        private string SignInCode(string user)
        {
            using (var client = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = user, ["password"] = "secret" });
                string page = client.PostAsync(address + "login", form).Result.Content.ReadAsStringAsync().Result;
                string sso = page.Substring(page.IndexOf("http://localhost/sso?"));
                int start = sso.IndexOf("code=") + "code=".Length;
                return sso.Substring(start, sso.IndexOf("&scope=") - start);
            }
        }

        [Fact]
        public void SignIn_StoresTheAccount_ChecksItsSubscription_AndLogOutForgetsIt()
        {
            Assert.NotEqual("", api.GetTokenJSON(address + "token", SignInCode("alice")));
            Assert.NotEqual("", Setting("id_token"));
            Assert.Equal("alice", Setting("nickname"));

            Assert.Equal("No_subscription", api.GetSubscriptionStatus(address + "subscription"));
            Assert.Equal("0", Setting("subscription_type"));

            server.SetSubscription("alice", "Valid_subscription", "1");
            // The expected value comes from the ValidSubscription setting, so this passes only
            // while that setting equals "Valid_subscription", the status the server was just
            // given.
            Assert.Equal(Setting("ValidSubscription"), api.GetSubscriptionStatus(address + "subscription"));
            Assert.Equal("1", Setting("subscription_type"));

            api.logOut();
            Assert.Equal("", Setting("id_token"));
            Assert.Equal("0", Setting("subscription_type"));
            // The emptied id_token matches no token the server issued, so it answers 401 and
            // GetSubscriptionStatus returns "Error".
            Assert.Equal("Error", api.GetSubscriptionStatus(address + "subscription"));
        }

        [Fact]
        public void CodeUsedTwice_GivesEmpty_AndKeepsTheStoredToken()
        {
            string code = SignInCode("bob");
            api.GetTokenJSON(address + "token", code);
            string token = Setting("id_token");

            // The stub removes a code on its first exchange, so the second gets 400 and
            // GetTokenJSON returns "" before SaveSettings, leaving the first token stored.
            Assert.Equal("", api.GetTokenJSON(address + "token", code));
            Assert.Equal(token, Setting("id_token"));
        }

        [Fact]
        public void SubscriptionWithNoServerBehindIt_GivesError()
        {
            // The port was just freed and nothing listens on it, so the request throws and the
            // caught exception gives "Error".
            Assert.Equal("Error", api.GetSubscriptionStatus("http://localhost:" + FreePort() + "/subscription"));
        }
    }
}
