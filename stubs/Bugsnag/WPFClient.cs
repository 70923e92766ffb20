// Stand-in for Bugsnag's WPF client (Bugsnag.Clients.WPFClient), which no package registry serves
// now. Only the members that the program calls; each report is one line on standard error.
using System;

namespace Bugsnag.Clients
{
    public static class WPFClient
    {
        public static Configuration Config { get; } = new Configuration();

        /// <summary>
        /// Reports every exception that no code of the application domain catches.
        /// </summary>
        public static void Start()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Notify(e.ExceptionObject as Exception);
        }

        public static void Notify(Exception exception)
        {
            Console.Error.WriteLine("{0:u} [{1}] {2}: {3}", DateTime.UtcNow, Config.ReleaseStage, Config.AppVersion, exception?.Message);
        }
    }

    public class Configuration
    {
        public string ReleaseStage { get; set; }

        public string AppVersion { get; set; }
    }
}
