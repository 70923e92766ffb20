/*
 * Runs the entry window. It starts error reporting and copies a launch shortcut into the user's
 * Startup folder. Then it either quits, when another process with the same name is running, or
 * writes a browser-emulation registry value and, when a stored id_token exists, goes straight to
 * the VPN panel. Otherwise the window stays up, and its handlers open the sign-in or
 * account-creation window, each handed this window through getMainView. This window is hidden
 * rather than closed, because closing it shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Configuration;
using System.IO;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private VPNMainWindow mainvpnpanel = null;

        #region Initialize Component

        public MainWindow()
        {
            // Error reporting gets its release stage and assembly version before any later step
            // can send a notification.
            Bugsnag.Clients.WPFClient.Start();
            Bugsnag.Clients.WPFClient.Config.ReleaseStage = "production";
            Bugsnag.Clients.WPFClient.Config.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            InitializeComponent();

            // Runs before the single-instance check, so a second copy also attempts the shortcut
            // copy before quitting.
            setStartup();

            SingleInstanceCheck();
        }

        #endregion

        #region Open VPN

        private void SingleInstanceCheck()
        {
            // The result includes the current process, so a count of 2 or more means another
            // instance is running, while this one alone gives 1.
            if (System.Diagnostics.Process.GetProcessesByName(
                System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                MessageBox.Show("Synerex VPN is already running in this computer", "Talnolia VPN");
                Application.Current.Shutdown();
            }
            else
            {
                setIEVersion();

                checkPreLogged();
            }
        }

        private void setIEVersion()
        {
            string ver = "";
            Int32 version = 0;
            try
            {
                //Get IE version from svcUpdateVersion/Version
                var key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer");
                // svcUpdateVersion is tried first and Version is the fallback. The major part is
                // the text before the first dot, so "11.0.1" yields "11".
                var svcVersion = key.GetValue("svcUpdateVersion");
                if (svcVersion == null)
                {
                    svcVersion = key.GetValue("Version");
                }

                if (svcVersion != null)
                {
                    ver = svcVersion.ToString().Substring(0, svcVersion.ToString().IndexOf("."));
                }

                //IE version to REG_DWORD value should be defined
                switch (ver)
                {
                    case "7":
                        version = 7000;
                        break;
                    case "8":
                        version = 8888;
                        break;
                    case "9":
                        version = 9999;
                        break;
                    case "10":
                        version = 10001;
                        break;
                    default:
                        // Majors 7 to 10 are matched above. Any other non-empty major is parsed,
                        // so "11" or "12" give 11001 while "6" leaves version at 0. A non-numeric
                        // major throws, and the catch reports it.
                        if (!string.IsNullOrEmpty(ver))
                        {
                            if (Convert.ToInt32(ver) >= 11) version = 11001;
                        }
                        break;
                }

                // Set WebBrowser Emulation Value with registry
                string Regintname = @"HKEY_CURRENT_USER\";
                string LocalMachine = Regintname + @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
                // Zero means no usable major was found, so the problem is reported and no registry
                // value is written.
                if (version == 0)
                {
                    BugsnagNotification.SendNotification("[setIEVersion] - Internet Explorer version not found");
                    MessageBox.Show("IE version not found");
                }
                else
                {
                    // Registry.SetValue stores the Int32 as a DWORD under the current user's key,
                    // named after the executable file.
                    Registry.SetValue(LocalMachine, @"WPF_Synerex-VPN.exe", version);
                }
            }
            catch (Exception ers)
            {
                MessageBox.Show("Unable to get IE Version: " + ers.Message);
                BugsnagNotification.SendNotification("[setIEVersion]" + ers.Message);
            }
        }

        private void setStartup()
        {
            try
            {
                // Copies from the fixed all-users Start Menu path only when the Startup folder
                // exists and has no shortcut of that name, so an existing one is never replaced.
                // Any exception, such as a missing source file, is swallowed.
                string startup = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                string shortcutLocation = startup + @"\Synerex VPN.lnk";

                string sourcePath = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Synerex VPN\Synerex VPN.lnk";
                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Startup)))
                {
                    if (!File.Exists(shortcutLocation))
                    {
                        File.Copy(sourcePath, shortcutLocation);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void OpenLogin(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenLoginValidation();
        }

        private void checkPreLogged()
        {
            // A non-empty id_token counts as a prior sign-in. In that case the VPN panel opens
            // centered and this window hides. With an empty token, nothing changes.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["id_token"].ToString()))
            {
                VPNMainWindow vpn = new VPNMainWindow();
                vpn.getMainView(this);
                vpn.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Hide();
                vpn.Show();
            }
        }

        /// <summary>
        /// Uses the same token test on a login click, but falls back to the sign-in window when no
        /// token is stored.
        /// </summary>
        private void OpenLoginValidation()
        {
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["id_token"].ToString()))
            {
                VPNMainWindow vpn = new VPNMainWindow();
                vpn.getMainView(this);
                this.Hide();
                vpn.Show();
            }
            else
            {
                SignIn signIn = new SignIn();
                signIn.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                signIn.getMainView(this);
                signIn.Show();
                this.Hide();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CreateAccount create = new CreateAccount();
            create.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            create.getMainView(this);
            this.Hide();
            create.Show();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Shutdown closes every window, so leaving this normally hidden window ends the
            // application.
            Application.Current.Shutdown();
        }

        #endregion
    }
}
