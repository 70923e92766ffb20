using System.Windows;
using System.Windows.Controls;
using System.Configuration;
using System.ComponentModel;
using System;
using WPF_Synerex_VPN;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for SignIn.xaml
    /// </summary>
    public partial class SignIn : Window
    {
        APICommon common = new APICommon();
        MainWindow MainView;
        /// <summary>
        /// Set once the sign-in redirect is caught, so Window_Closing leaves MainView to whichever
        /// branch handled the result.
        /// </summary>
        bool SignFlag = false;
        public SignIn()
        {
            InitializeComponent();
        }

        private void LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            ProgBar.Visibility = Visibility.Hidden;
            WebBrowser.Visibility = Visibility.Visible;
        }
        private void Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {

            clsWebBrowser_Errors.SuppressscriptErrors((WebBrowser)sender, true); //Set to false to show Script errors.
            WebBrowser.Visibility = Visibility.Hidden;
            ProgBar.Visibility = Visibility.Visible;
            // GetLeftPart drops the query, so the returned code is not printed.
            System.Console.WriteLine(e.Uri.IsAbsoluteUri ? e.Uri.GetLeftPart(UriPartial.Path) : e.Uri.OriginalString);
            //is the login successful?
            if (e.Uri.OriginalString.Contains("http://localhost/sso?"))
            {
                SignFlag = true;
                String lookBehind = "code=";
                String lookAhead = "&scope=";
                // The code lies between "code=" and "&scope=", and both must be present in that
                // order. For ...sso?code=abc&scope=x: start 21, end 29, length 29 - 21 - 5 = 3,
                // token "abc".
                int start = e.Uri.AbsoluteUri.IndexOf(lookBehind);
                int end = e.Uri.AbsoluteUri.IndexOf(lookAhead);

                string token = e.Uri.AbsoluteUri.Substring(start + lookBehind.Length, end - start - lookBehind.Length);
                common.GetTokenJSON(ConfigurationManager.AppSettings["exchangeEndPoint"].ToString(),token);
                APICommon common2 = new APICommon();
                string status = common2.GetSubscriptionStatus(ConfigurationManager.AppSettings["CheckSubscriptionEndPoint"].ToString());
                MixpanelNotification.SendNotification("Successful Sign In");
                ProgBar.Visibility = Visibility.Hidden;
                WebBrowser.Visibility = Visibility.Visible;
                // Null or empty status means no answer, while the literal "Error" is handled on
                // its own. Every branch cancels the redirect navigation before Close.
                if (!string.IsNullOrEmpty(status))
                {
                    if (status == "Error")
                    {
                        System.Windows.MessageBox.Show("There was an error getting the subscription information", "Synerex VPN");
                        // SignFlag is already true, so MainView must be shown here rather than in
                        // Window_Closing.
                        MainView.Show();
                        e.Cancel = true;
                    }
                    else if (status != ConfigurationManager.AppSettings["ValidSubscription"].ToString())
                    {
                        // Any status other than the configured ValidSubscription value counts as
                        // not subscribed. Type "0" means no subscription at all, and other types
                        // mean an expired one.
                        if (ConfigurationManager.AppSettings["subscription_type"].ToString() != "0")
                        {
                            SubscriptionMessage smessage = new SubscriptionMessage() { WindowState = System.Windows.WindowState.Normal, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen };
                            smessage.getMainWindow(MainView);
                            // setMessage picks its layout and renewal advice by finding the store
                            // name in this text.
                            smessage.setMessage("Your current " + getSubscriptionEnvironment() + " subscription for Synerex VPN is expired.");
                            e.Cancel = true;
                            smessage.Show();
                        }
                        else if (ConfigurationManager.AppSettings["subscription_type"].ToString() == "0")
                        {
                            SubscriptionMessage smessage = new SubscriptionMessage() { WindowState = System.Windows.WindowState.Normal, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen };
                            smessage.getMainWindow(MainView);
                            smessage.setMessage("Your account does not have a subscription for Synerex VPN.");
                            e.Cancel = true;
                            smessage.Show();
                        }
                    }
                    else
                    {
                        ShowMainVPNPanelView();
                        e.Cancel = true;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Unable to get subscription status.");
                    MainView.Show();
                    e.Cancel = true;
                }
                Close();
            }
        }// end method
        /// <summary>
        /// Types "2" and "4" both map to iTunes. Unknown types give "", leaving a double space in
        /// the message. A missing key is reported and also gives "".
        /// </summary>
        string getSubscriptionEnvironment()
        {
            String value = "";
            try
            {
                switch (ConfigurationManager.AppSettings["subscription_type"].ToString())
                {
                    case "1":
                        value = "Synerex App Marketplace";
                        break;
                    case "2":
                        value = "iTunes";
                        break;
                    case "3":
                        value = "Google Play";
                        break;
                    case "4":
                        value = "iTunes";
                        break;
                    default:
                        value = "";
                        break;
                }
                return value;
            }
            catch (Exception ex)
            {
                BugsnagNotification.SendNotification("[getSubscriptionEnvironment] - " + ex.Message);
                return "";
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        { 
            WebBrowser.Navigate(ConfigurationManager.AppSettings["loginPage"].ToString());
            MixpanelNotification.SendNotification("Sign In");
        }
        public void ShowMainVPNPanelView()
        {
            VPNMainWindow VPNMainView = new VPNMainWindow();
            VPNMainView.getMainView(MainView);
            VPNMainView.Show();

        }
        public void getMainView(MainWindow mainview)
        { 
            this.MainView = mainview;
        }
        /// <summary>
        /// Only a close before the redirect is caught shows MainView here. getMainView must have
        /// been called first.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(SignFlag == false)//if closing without being signed in. Show the MainWindow again
            { 
                this.MainView.Show();  
            }
        }
    }//end class
}
