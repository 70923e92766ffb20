using System;

namespace WPF_Synerex_VPN
{
    public static class BugsnagNotification
    {
        /// <summary>
        /// Reports the message as an error through the Bugsnag client that MainWindow starts.
        /// </summary>
        public static void SendNotification(string message)
        {
            Bugsnag.Clients.WPFClient.Notify(new Exception(message));
        }
    }
}
