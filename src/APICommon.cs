using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Calls the accounts server and keeps the signed-in account in the program's appSettings.
    /// </summary>
    public class APICommon
    {
        /// <summary>
        /// Exchanges the authorization code for a token. On success id_token and nickname are
        /// stored and the answer's text is returned; any failure gives "".
        /// </summary>
        public string GetTokenJSON(string endPoint, string code)
        {
            try
            {
                var responseContent = "";

                using (var client = new HttpClient())
                {
                    var form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("code", code) });
                    var response = client.PostAsync(endPoint, form).Result;

                    responseContent = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        BugsnagNotification.SendNotification("[GetTokenJSON] - " + (int)response.StatusCode + " " + responseContent);
                        return "";
                    }
                }

                var json = JObject.Parse(responseContent);
                if (string.IsNullOrEmpty((string)json["id_token"]))
                {
                    BugsnagNotification.SendNotification("[GetTokenJSON] - The answer has no id_token");
                    return "";
                }

                SaveSettings("id_token", (string)json["id_token"], "nickname", (string)json["nickname"] ?? "");
                return responseContent;
            }
            catch (Exception e)
            {
                BugsnagNotification.SendNotification("[GetTokenJSON] - " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Asks for the subscription of the stored id_token, stores its subscription_type and
        /// returns its status: "" when the answer has none, "Error" when there is no answer or an
        /// error status.
        /// </summary>
        public string GetSubscriptionStatus(string endPoint)
        {
            try
            {
                var responseContent = "";

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ConfigurationManager.AppSettings["id_token"].ToString());
                    var response = client.GetAsync(endPoint).Result;

                    responseContent = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        BugsnagNotification.SendNotification("[GetSubscriptionStatus] - " + (int)response.StatusCode + " " + responseContent);
                        return "Error";
                    }
                }

                var json = JObject.Parse(responseContent);
                if (json["subscription_type"] != null)
                {
                    SaveSettings("subscription_type", (string)json["subscription_type"]);
                }
                return (string)json["status"] ?? "";
            }
            catch (Exception e)
            {
                BugsnagNotification.SendNotification("[GetSubscriptionStatus] - " + e.Message);
                return "Error";
            }
        }

        /// <summary>
        /// Forgets the signed-in account, so the next start asks to sign in again.
        /// </summary>
        public void logOut()
        {
            try
            {
                SaveSettings("id_token", "", "nickname", "", "subscription_type", "0");
            }
            catch (Exception e)
            {
                BugsnagNotification.SendNotification("[logOut] - " + e.Message);
            }
        }

        /// <summary>
        /// Writes key and value pairs into the config file that ConfigurationManager.AppSettings
        /// reads, and refreshes it so that they are read at once.
        /// </summary>
        private static void SaveSettings(params string[] keysAndValues)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                config.AppSettings.Settings[keysAndValues[i]].Value = keysAndValues[i + 1];
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
