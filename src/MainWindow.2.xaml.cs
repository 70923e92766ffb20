using Microsoft.Win32;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private VPNMainWindow mainvpnpanel;
        public MainWindow()
        {
            // Bugsnag is started before InitializeComponent so that errors from then on can be
            // reported.
            Bugsnag.Clients.WPFClient.Start();
            Bugsnag.Clients.WPFClient.Config.ReleaseStage = "production";
            Bugsnag.Clients.WPFClient.Config.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            InitializeComponent();
            setStartup();
            SingleInstanceCheck();
        }
        private void SingleInstanceCheck()
        {
            // The count includes this process, so more than one means another copy with the same
            // process name is running.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                MessageBox.Show("Synerex VPN is already running in this computer", "Talnolia VPN");
                Application.Current.Shutdown();
            }
            else
            {
                // Only the first running copy touches the registry or opens the VPN window.
                setIEVersion();
                checkPreLogged();
            }               
        }

        

        private void setIEVersion()
        {
            string version = "";
            int ieVersion = 0;
            try
            {
                // svcUpdateVersion takes precedence over Version, and only the major part before
                // the first dot is kept. A missing key or a value with no dot throws, and the
                // catch below handles it.
                object tmp = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer").GetValue("svcUpdateVersion");
                if (tmp == null)
                    tmp = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer").GetValue("Version");
                if (tmp != null)
                    version = tmp.ToString().Substring(0, tmp.ToString().IndexOf("."));
                // Maps the major version to the value written below, e.g. "11.0.9600" gives "11",
                // which goes to the default branch and yields 11001.
                switch (version)
                {
                    case "7":
                        ieVersion = 7000;
                        break;
                    case "8":
                        ieVersion = 8888;
                        break;
                    case "9":
                        ieVersion = 9999;
                        break;
                    case "10":
                        ieVersion = 10001;
                        break;
                    default:
                        // A non-numeric major version makes Convert.ToInt32 throw, which is
                        // handled by the catch below.
                        if (!string.IsNullOrEmpty(version) && Convert.ToInt32(version) >= 11)
                        {
                            ieVersion = 11001;
                        }
                        break;
                }
                string root = "HKEY_CURRENT_USER\\";
                string keypath = "Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";

                // Zero means no version was matched, so nothing is written.
                if (ieVersion == 0)
                {
                    BugsnagNotification.SendNotification("[setIEVersion] - Internet Explorer version not found");
                    MessageBox.Show("IE version not found");
                }
                else
                {
                    Registry.SetValue(root + keypath, "WPF_Synerex-VPN.exe", ieVersion);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to get IE Version: " + e.Message);
                BugsnagNotification.SendNotification("[setIEVersion]" + e.Message);
            }
        }

        private void setStartup()
        {
            //add to startup
            try
            {
                // Copies the Start Menu shortcut into the user's Startup folder once. An existing
                // shortcut is left alone, and any failure is ignored.
                string shortcutStartup = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\Synerex VPN.lnk";
                string shortcutMenu = "C:\\ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\Synerex VPN\\Synerex VPN.lnk";
                if ((Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Startup)))
                    && (!(File.Exists(shortcutStartup))))
                {
                    File.Copy(shortcutMenu, shortcutStartup);
                }

            }
            catch(Exception)
            {
            }           
        }

        private void OpenLogin(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenLoginValidation();
        }
        private void checkPreLogged()
        {
            // A non-empty id_token means a stored session, so sign-in is skipped and the VPN panel
            // opens directly.
            if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["id_token"].ToString()))
            {
                VPNMainWindow vpn = new VPNMainWindow();
                // The VPN window keeps this reference so it can show this window again on
                // sign-out.
                vpn.getMainView(this);
                vpn.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Hide();
                vpn.Show();
            }            
        }
        private void OpenLoginValidation()
        {
            if(!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["id_token"].ToString()))
            {
                VPNMainWindow vpn = new VPNMainWindow();
                vpn.getMainView(this);
                this.Hide();
                vpn.Show();
            }
            else
            {
                SignIn signin = new SignIn();
                signin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                signin.getMainView(this);
                signin.Show();
                this.Hide();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CreateAccount ca = new CreateAccount();
            ca.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ca.getMainView(this);
            this.Hide();
            ca.Show();
        }

        /// <summary>
        /// Closing this window ends the whole application, including any hidden windows.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
