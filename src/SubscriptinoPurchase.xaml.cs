using System.Windows;
using System.Windows.Controls;
using System.Configuration;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for SubscriptionPurchase.xaml
    /// </summary>
    public partial class SubscriptionPurchase : Window
    {
        public SubscriptionPurchase()
        {
            InitializeComponent();
            // Kept hidden while loading so only the progress bar shows; LoadCompleted reveals it.
            PurchaseBrowser.Visibility = Visibility.Hidden;
        }

        private void PurchaseBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {

        }

        private void PurchaseBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            ProgressBar.Visibility = Visibility.Hidden;
            PurchaseBrowser.Visibility = Visibility.Visible;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Requires the PurchaseSubscription app setting to be present.
            PurchaseBrowser.Navigate(ConfigurationManager.AppSettings["PurchaseSubscription"].ToString());
        }

        public void HideScriptErrors()
        {
            dynamic doc = PurchaseBrowser.Document;
            // Before the document is complete there may be no head to append to, so nothing is
            // injected.
            if (doc.readyState != "complete") return;
            dynamic script = doc.createElement("script");
            script.type = "text/javascript";
            // Returning true from window.onerror suppresses the browser's script error dialog.
            script.text = "window.onerror = function(msg,url,line){return true;}";
            doc.head.appendChild(script);
        }

        private void PurchaseBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            HideScriptErrors();
        }
    }
}
