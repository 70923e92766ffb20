using System;
using System.Configuration;
using VpnSDK.Public;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Synerex_VPN
{
    public partial class CreateAccount : Window
    {
        MainWindow MainView;
        bool flag;

        public CreateAccount()
        {
            InitializeComponent();
        }

        private void CreateAccountLoadCompleted(object sender, RoutedEventArgs e)
        {
            createAccountBrowser.Navigate(ConfigurationManager.AppSettings["createAccountPage"].ToString());
            MixpanelNotification.SendNotification("Sign Up"); 
        }

        private void LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            createAccountBrowser.Visibility = System.Windows.Visibility.Visible;
            ProgBar.Visibility = System.Windows.Visibility.Hidden;
        }

        private void Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            //Supress JavaScript errors
            clsWebBrowser_Errors.SuppressscriptErrors(createAccountBrowser, true);
            // The browser stays hidden with the progress bar shown until LoadCompleted swaps them
            // back.
            createAccountBrowser.Visibility = System.Windows.Visibility.Hidden;
            ProgBar.Visibility = System.Windows.Visibility.Visible;

            // A redirect to the localhost sso address carries the authorization code. It is
            // handled here and never loaded in the browser.
            if (e.Uri.OriginalString.Contains("http://localhost/sso?"))
            {
                APICommon apiBase = new APICommon();

                var code1 = "code=";
                var code2 = "&scope=";
                var firstpos = e.Uri.AbsoluteUri.IndexOf(code1);
                var secondpos = e.Uri.AbsoluteUri.IndexOf(code2);
                // The code is the text between "code=" and "&scope=". For example,
                // ".../sso?code=abc123&scope=openid" gives "abc123". Both markers must be present,
                // with code= first.
                var authorizationCode = e.Uri.AbsoluteUri.Substring(firstpos + code1.Length, secondpos - firstpos - code1.Length);

                string result = apiBase.GetTokenJSON(ConfigurationManager.AppSettings["exchangeEndPoint"].ToString(), authorizationCode);
                MixpanelNotification.SendNotification("Successful Sign Up");
                MixpanelNotification.SendNotification("Successful Sign In");

                if (!String.IsNullOrEmpty(result))
                {
                    // This tells Window_Closing that the subscription message now owns the flow,
                    // so the main window is not shown again.
                    flag = true;
                    SubscriptionMessage sb = new SubscriptionMessage() { WindowState = WindowState.Normal, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    sb.getMainWindow(MainView);
                    sb.setMessage("You're almost there!");
                    sb.Show();
                }

                // Cancelling stops the browser from trying to load the localhost redirect target.
                e.Cancel = true;
                this.Close();
            }
            else if (e.Uri.OriginalString.Contains("?deny=1"))
            {
                e.Cancel = true;
                this.Close();
            }    
        }
        public void getMainView(MainWindow mainview)
        {
            MainView = mainview;
        }
        /// <summary>
        /// Any close without a successful token exchange brings back the main window, whether
        /// denied, failed or closed by the user. getMainView must have been called first.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!flag)
            {
                MainView.Show();
            }
            
        }
    }
}
