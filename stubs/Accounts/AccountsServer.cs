// Stand-in for the accounts server (sign-in, sign-up, token exchange and subscriptions), which
// can't be had here. Accounts live in memory, any non-empty user name and password is accepted,
// and every account answers unpaid: only a test's own call to SetSubscription changes that.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Accounts
{
    /// <summary>
    /// Serves HTTP on one background thread, reading each POST body as a URL-encoded form and
    /// routing the request by path. A filled sign-in or sign-up form gives a one-use code and
    /// redirects to the sso address, /token swaps that code for a token and the user name as
    /// nickname, and /subscription finds the bearer token's user and answers status
    /// "No_subscription" with type "0" unless SetSubscription set other values. The three
    /// dictionaries are also reached from SetSubscription's caller, so each is locked on access.
    /// Stop closes the listener, which makes GetContext throw and so ends the serving loop; an
    /// exception inside a handler gives status 500 instead.
    /// </summary>
    public class AccountsServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> userOfCode = new Dictionary<string, string>();
        private readonly Dictionary<string, string> userOfToken = new Dictionary<string, string>();
        private readonly Dictionary<string, string[]> subscriptionOfUser = new Dictionary<string, string[]>();

        public void Start(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// Gives the account a subscription status and type, which /subscription then answers.
        /// </summary>
        public void SetSubscription(string user, string status, string type)
        {
            lock (subscriptionOfUser)
            {
                subscriptionOfUser[user] = new[] { status, type };
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var form = new Dictionary<string, string>();
            if (request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    foreach (string pair in reader.ReadToEnd().Split('&'))
                    {
                        string[] parts = pair.Replace('+', ' ').Split(new[] { '=' }, 2);
                        form[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
                    }
                }
            }

            switch (request.Url.AbsolutePath)
            {
                case "/login":
                case "/signup":
                    SignIn(request, form, response);
                    break;
                case "/token":
                    Exchange(Field(form, "code"), response);
                    break;
                case "/subscription":
                    Subscription(request.Headers["Authorization"], response);
                    break;
                case "/purchase":
                    Write(response, 200, "text/html", Page("Subscriptions", "<p>Purchases can't be made with this stand-in of the accounts server.</p>"));
                    break;
                default:
                    Write(response, 404, "text/plain", "Not found");
                    break;
            }
        }

        /// <summary>
        /// A filled form sends the browser on to the sso address with a fresh code by a meta
        /// refresh, so that the WebBrowser raises Navigating for it.
        /// </summary>
        private void SignIn(HttpListenerRequest request, Dictionary<string, string> form, HttpListenerResponse response)
        {
            string user = Field(form, "username"), password = Field(form, "password");
            string message = "";
            if (request.HttpMethod == "POST")
            {
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
                {
                    string code = Guid.NewGuid().ToString("N");
                    lock (userOfCode)
                    {
                        userOfCode[code] = user;
                    }
                    string target = "http://localhost/sso?code=" + code + "&scope=openid";
                    Write(response, 200, "text/html", "<html><head><meta http-equiv=\"refresh\" content=\"0; url=" + target + "\"></head><body>Signed in.</body></html>");
                    return;
                }
                message = "<p>Enter a user name and a password.</p>";
            }

            string path = request.Url.AbsolutePath;
            string cancel = path == "/signup" ? " <a href=\"/signup?deny=1\">Cancel</a>" : "";
            Write(response, 200, "text/html", Page(path == "/signup" ? "Create account" : "Sign in", message
                + "<form method=\"post\" action=\"" + path + "\">"
                + "<p>User name <input name=\"username\"></p>"
                + "<p>Password <input name=\"password\" type=\"password\"></p>"
                + "<p><input type=\"submit\" value=\"OK\">" + cancel + "</p></form>"));
        }

        /// <summary>
        /// A code is good for one exchange only.
        /// </summary>
        private void Exchange(string code, HttpListenerResponse response)
        {
            string user;
            lock (userOfCode)
            {
                if (code == null || !userOfCode.TryGetValue(code, out user))
                {
                    Write(response, 400, "application/json", "{\"error\":\"invalid_grant\"}");
                    return;
                }
                userOfCode.Remove(code);
            }

            string token = Guid.NewGuid().ToString("N");
            lock (userOfToken)
            {
                userOfToken[token] = user;
            }
            Write(response, 200, "application/json", new JObject { ["id_token"] = token, ["nickname"] = user }.ToString());
        }

        private void Subscription(string authorization, HttpListenerResponse response)
        {
            const string bearer = "Bearer ";
            string user = null;
            lock (userOfToken)
            {
                if (authorization == null || !authorization.StartsWith(bearer) || !userOfToken.TryGetValue(authorization.Substring(bearer.Length), out user))
                {
                    Write(response, 401, "application/json", "{\"error\":\"invalid_token\"}");
                    return;
                }
            }

            string[] subscription;
            lock (subscriptionOfUser)
            {
                if (!subscriptionOfUser.TryGetValue(user, out subscription))
                {
                    subscription = new[] { "No_subscription", "0" };
                }
            }
            Write(response, 200, "application/json", new JObject { ["status"] = subscription[0], ["subscription_type"] = subscription[1] }.ToString());
        }

        private static string Field(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : null;
        }

        private static string Page(string title, string body)
        {
            return "<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1>" + body + "</body></html>";
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
