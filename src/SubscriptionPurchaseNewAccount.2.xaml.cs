using System.Windows;
using System.Windows.Controls;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for SubscriptionPurchaseNewAccount.xaml
    /// </summary>
    public partial class SubscriptionPurchaseNewAccount : Window
    {
        /// <summary>
        /// Closing this window by the button or otherwise always opens a new VPNMainWindow with the
        /// stored main window. getMainWindow must be called first.
        /// </summary>
        MainWindow mainview;
        public SubscriptionPurchaseNewAccount()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void getMainWindow(MainWindow main)
        {
            this.mainview = main;
        }
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(linklabel.NavigateUri.ToString());
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            VPNMainWindow main = new VPNMainWindow();
            main.getMainView(mainview);
            main.Show();

        }
    }
}
