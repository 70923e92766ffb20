/*
 * Hosts the sign-up web page in an embedded browser and completes the sign-up when the page
 * redirects to a localhost single-sign-on address. On load, the window navigates to the configured
 * sign-up page. Each later navigation is inspected: the sign-on redirect yields an authorization
 * code, which is exchanged for a token, and a successful exchange hands over to a subscription
 * message window. A deny redirect just closes the window. On closing, the main window is shown
 * again unless the exchange succeeded, so getMainView must have been called before that point.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Configuration;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for CreateAccount.xaml
    /// </summary>
    public partial class CreateAccount : Window
    {
        /// <summary>
        /// Main window to hand back to; set through getMainView and read when this window closes.
        /// </summary>
        private MainWindow MainView = null;
        /// <summary>
        /// Set only after a non-empty token response, so Window_Closing leaves the main window
        /// hidden once the subscription message window has taken over.
        /// </summary>
        private bool flag = false;
        public CreateAccount()
        {
            InitializeComponent();
        }

        private void CreateAccountLoadCompleted(object sender, RoutedEventArgs e)
        {
            // The target page comes from the "createAccountPage" app setting; the browser stays
            // hidden behind the progress bar until LoadCompleted runs.
            createAccountBrowser.Navigate(ConfigurationManager.AppSettings["createAccountPage"].ToString());
            MixpanelNotification.SendNotification("Sign Up");
        }

        private void LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Each finished load reverses what Navigating did, swapping the progress bar back out
            // for the page.
            this.createAccountBrowser.Visibility = Visibility.Visible;
            this.ProgBar.Visibility = Visibility.Hidden;
        }

        private void Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Script errors are suppressed again on every navigation, before any page content
            // runs.
            clsWebBrowser_Errors.SuppressscriptErrors(sender as WebBrowser, true);

            createAccountBrowser.Visibility = Visibility.Hidden;
            ProgBar.Visibility = Visibility.Visible;

            // The redirect to localhost is never loaded; it is only parsed for the authorization
            // code and then cancelled below.
            if (e.Uri.OriginalString.Contains("http://localhost/sso?"))
            {
                APICommon api = new APICommon();
                string findCode = "code=", findScope = "&scope=";
                int codeIndex = e.Uri.AbsoluteUri.IndexOf(findCode);
                int scopeIndex = e.Uri.AbsoluteUri.IndexOf(findScope);
                // The code is the text between "code=" and "&scope=": for
                // "...sso?code=abc123&scope=x", the start is the index of "code=" plus 5 and the
                // length runs up to "&scope=", giving "abc123".
                string codeValue = e.Uri.AbsoluteUri.Substring(codeIndex + findCode.Length, scopeIndex - (codeIndex + findCode.Length));

                string response = api.GetTokenJSON(ConfigurationManager.AppSettings["exchangeEndPoint"].ToString(), codeValue);
                // Both tracking events are sent before the response is checked, so they go out
                // whether or not the exchange returned anything.
                MixpanelNotification.SendNotification("Successful Sign Up");
                MixpanelNotification.SendNotification("Successful Sign In");
                if (!string.IsNullOrEmpty(response))
                {
                    flag = true;
                    SubscriptionMessage subMessage = new SubscriptionMessage();
                    subMessage.WindowState = WindowState.Normal;
                    subMessage.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    subMessage.getMainWindow(this.MainView);
                    subMessage.setMessage("You're almost there!");
                    subMessage.Show();
                }

                // Cancelling stops the browser from requesting the localhost address; the window
                // then closes, and Window_Closing checks flag.
                e.Cancel = true;
                this.Close();
            }
            else if (e.Uri.OriginalString.Contains("?deny=1"))
            {
                // A denied authorization closes the window with flag still false, so the main
                // window is shown again.
                e.Cancel = true;
                this.Close();
            }
        }

        public void getMainView(MainWindow mainview)
        {
            MainView = mainview;
        }

        /// <summary>
        /// With flag false (closed early, denied, or an empty token response), the main window is
        /// made visible again.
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
