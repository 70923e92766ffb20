/*
 * Shows a purchase page in an embedded browser: the window hides the browser at construction,
 * navigates to the PurchaseSubscription app setting once loaded, injects an error-suppressing
 * script after each navigation, and swaps the progress bar for the browser when loading completes.
 */
using System.Windows;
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
            // The browser stays hidden until LoadCompleted, so only the progress bar shows while
            // the page loads.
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
            PurchaseBrowser.Navigate(ConfigurationManager.AppSettings["PurchaseSubscription"].ToString());
      
        }

        public void HideScriptErrors()
        {
            dynamic doc = PurchaseBrowser.Document;
            // The script is injected only when the document reports complete; otherwise the method
            // returns without injecting.
            if (doc.readyState != "complete")
            {
                return;
            }

            dynamic script = doc.createElement("script");
            script.type = "text/javascript";
            // Returning true from window.onerror marks each page script error as handled, so the
            // browser shows no error dialog.
            script.text = "window.onerror = function(msg,url,line){return true;}";
            doc.head.appendChild(script);
        }

        private void PurchaseBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            HideScriptErrors();
        }

    }
}
