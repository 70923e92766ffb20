/*
 * Lets the user close this window with a button and open its link through Process.Start. Closing
 * it opens a VPNMainWindow, which is given the MainWindow passed in through getMainWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for SubscriptionPurchaseNewAccount.xaml
    /// </summary>
    public partial class SubscriptionPurchaseNewAccount : Window
    {
        MainWindow mainview;
        public SubscriptionPurchaseNewAccount()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void getMainWindow(MainWindow main)
        {
            mainview = main;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Uses the NavigateUri of the linklabel control, not e.Uri from the event.
            System.Diagnostics.Process.Start(this.linklabel.NavigateUri.ToString());
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            VPNMainWindow window = new VPNMainWindow();
            // Passes on the stored reference, which stays null unless getMainWindow was called
            // before the window closed.
            window.getMainView(mainview);
            window.Show();
        }
    }
}
