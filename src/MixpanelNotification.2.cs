using System;
using System.Text;
using System.Configuration;
using System.Net.Http;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Analytics events are sent to Mixpanel. Every exception is caught and sent to Bugsnag, so
    /// callers never see a failure.
    /// </summary>
    public static class MixpanelNotification
    {
        public static void SendNotification(string eventName)
        {
            try
            {
                string username = "";

                string linkString = "";

                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                // The time is UTC, formatted with the current culture's default DateTime format.
                string eventDate = DateTime.Now.ToUniversalTime().ToString();

                username = ConfigurationManager.AppSettings["nickname"].ToString();
                
                // Sign In and Sign Up events carry no username. Every other event includes the
                // configured nickname.
                if(eventName.Equals("Sign In") || eventName.Equals("Sign Up"))
                {
                    linkString = "{\"event\":\"" + eventName + "\",\"properties\": {\"token\": \"" + ConfigurationManager.AppSettings["MixpanelToken"].ToString() + "\", \"AppVersion\": \"" + version.ToString() + "\", \"EventDate\": \"" + eventDate + "\"} }";
                }
                else
                { 
                 linkString = "{\"event\":\"" + eventName + "\",\"properties\": {\"token\": \"" + ConfigurationManager.AppSettings["MixpanelToken"].ToString() + "\", \"AppVersion\": \"" + version.ToString() + "\", \"EventDate\": \"" + eventDate + "\", \"username\": \"" + username + "\" }}";
                }
                // The JSON payload is sent Base64-encoded in the "data" query parameter, and the
                // POST body is empty.
                var base64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.Convert.ToString(linkString)));

                string requestLink = "https://api.mixpanel.com/track/?data=" + base64;
                string response = "";

                using (var client = new HttpClient())
                {
                    // .Result blocks the calling thread until the response body arrives.
                    response = client.PostAsync(requestLink, null).Result.Content.ReadAsStringAsync().Result;
                }
                // "1" counts as accepted. An empty response is not reported.
                if (!string.IsNullOrEmpty(response) && !response.Equals("1"))
                {
                    BugsnagNotification.SendNotification("[MixpanelNotification]Unable to send information to Mixpanel");
                }
            }
            catch (Exception ex)
            {
                BugsnagNotification.SendNotification("[MixpanelNotification]" + ex.Message);
            }
        }

        /// <summary>
        /// This overload adds a "location" property and always includes the username, whatever the
        /// event name.
        /// </summary>
        public static void SendNotification(string eventName, string location)
        {
            try
            {
                string username = "";

                username = ConfigurationManager.AppSettings["nickname"].ToString();
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                string eventDate = DateTime.Now.ToUniversalTime().ToString();
                
                string linkString = "{\"event\":\"" + eventName + "\",\"properties\": {\"token\": \"" + ConfigurationManager.AppSettings["MixpanelToken"].ToString() + "\", \"AppVersion\": \"" + version.ToString() + "\", \"EventDate\": \"" + eventDate + "\", \"location\": \"" + location + "\", \"username\": \"" + username + "\" }}";
                
                var base64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.Convert.ToString(linkString)));
                           
                string requestLink = "https://api.mixpanel.com/track/?data=" + base64;
                string response = "";

                using (var client = new HttpClient())
                {
                    response = client.PostAsync(requestLink, null).Result.Content.ReadAsStringAsync().Result;
                }
                if (!string.IsNullOrEmpty(response) && !response.Equals("1"))
                {
                    BugsnagNotification.SendNotification("[MixpanelNotification]Unable to send information to Mixpanel");
                }
            }
            catch (Exception ex)
            {
                BugsnagNotification.SendNotification("[MixpanelNotification]" + ex.Message);
            }
        }
    }
}
