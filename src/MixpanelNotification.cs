/*
 * Sends analytics events to Mixpanel's track endpoint. Each overload builds the event JSON by
 * string concatenation with the configured project token, the assembly version, and the current
 * UTC time, then Base64-encodes it into the URL's data parameter and posts with no body. The call
 * blocks until the response arrives. A response other than "1" and any exception are reported
 * through BugsnagNotification rather than thrown, so callers are never interrupted by a tracking
 * failure.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Configuration;
using System.Reflection;

namespace WPF_Synerex_VPN
{
    public static class MixpanelNotification
    {
        /// <summary>
        /// Sends an event without a location; "Sign In" and "Sign Up" are sent without the username
        /// property, and every other event includes the configured nickname.
        /// </summary>
        public static void SendNotification(string eventName)
        {
            try
            {
                var nickname = "";
                string jsonString = "";

                var assembly = Assembly.GetExecutingAssembly();
                var assemblyVersion = assembly.GetName().Version;
                string date;

                // The date is formatted with the current culture's default DateTime format, after
                // conversion to UTC.
                date = DateTime.Now.ToUniversalTime().ToString();
                
                nickname = ConfigurationManager.AppSettings["nickname"].ToString();

                // Only these two exact names omit the username; "Successful Sign In" and similar
                // names fall through to the branch that includes it.
                if (eventName.Equals("Sign In") || eventName.Equals("Sign Up"))
                {
                    jsonString = "{\"event\":\"" + eventName + "\",\"properties\": {\"token\": \"" + ConfigurationManager.AppSettings["MixpanelToken"].ToString() + "\", \"AppVersion\": \"" + assemblyVersion.ToString() + "\", \"EventDate\": \"" + date + "\"} }";
                }
                else
                {
                    jsonString = "{\"event\":\"" + eventName + "\",\"properties\": {\"token\": \"" + ConfigurationManager.AppSettings["MixpanelToken"].ToString() + "\", \"AppVersion\": \"" + assemblyVersion.ToString() + "\", \"EventDate\": \"" + date + "\", \"username\": \"" + nickname + "\" }}";
                }

                // The JSON is UTF-8 encoded and then Base64-encoded, because it travels in the
                // query string rather than in the request body.
                byte[] byteArray = Encoding.UTF8.GetBytes(Convert.ToString(jsonString));

                string basseEncoded = Convert.ToBase64String(byteArray);

                var endPoint = @"https://api.mixpanel.com/track/?data=" + basseEncoded;
                var responseContent = "";

                using (var client = new HttpClient())
                {
                    // PostAsync is awaited synchronously through Result, so the calling thread
                    // waits for the round trip.
                    var response = client.PostAsync(endPoint, null).Result;

                    responseContent = response.Content.ReadAsStringAsync().Result;
                }

                // A response of "1" is treated as success, and an empty response is not reported;
                // any other content sends a Bugsnag report.
                if (!string.IsNullOrEmpty(responseContent) && !responseContent.Equals("1"))
                {
                    BugsnagNotification.SendNotification("[MixpanelNotification]Unable to send information to Mixpanel");
                }
                
            }
            catch (Exception e)
            {
                BugsnagNotification.SendNotification("[MixpanelNotification]" + e.Message);
            }
        }

        /// <summary>
        /// Same flow as the single-argument overload, with a "location" property added and the
        /// username always included.
        /// </summary>
        public static void SendNotification(string eventName, string location)
        {
            try
            {
                var nickname = "";
                nickname = ConfigurationManager.AppSettings["nickname"].ToString();

                var assembly = Assembly.GetExecutingAssembly();
                var assemblyVersion = assembly.GetName().Version;
                string date;

                date = DateTime.Now.ToUniversalTime().ToString();

                string jsonString = "{\"event\":\"" + eventName + "\",\"properties\": {\"token\": \"" + ConfigurationManager.AppSettings["MixpanelToken"].ToString() + "\", \"AppVersion\": \"" + assemblyVersion.ToString() + "\", \"EventDate\": \"" + date + "\", \"location\": \"" + location + "\", \"username\": \"" + nickname + "\" }}";

                byte[] byteArray = Encoding.UTF8.GetBytes(Convert.ToString(jsonString));

                string basseEncoded = Convert.ToBase64String(byteArray);

                var endPoint = @"https://api.mixpanel.com/track/?data=" + basseEncoded;
                var responseContent = "";

                using (var client = new HttpClient())
                {
                    var response = client.PostAsync(endPoint, null).Result;

                    responseContent = response.Content.ReadAsStringAsync().Result;
                }

                if (!string.IsNullOrEmpty(responseContent) && !responseContent.Equals("1"))
                {
                    BugsnagNotification.SendNotification("[MixpanelNotification]Unable to send information to Mixpanel");
                }
            }
            catch (Exception e)
            {
                BugsnagNotification.SendNotification("[MixpanelNotification]" + e.Message);
            }
        }
    }
}
