using System.Windows;
using System.Windows.Controls;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for SubscriptionMessage.xaml
    /// </summary>
    public partial class SubscriptionMessage : Window
    {
        /// <summary>
        /// Shown after sign-in when the subscription is not valid. Closing it by any means opens a
        /// new VPNMainWindow with the stored main window, so getMainWindow must be called before
        /// Show.
        /// </summary>
        MainWindow mainview;
        public SubscriptionMessage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void setMessage(string text)
        {
            message.Inlines.Clear();
            message.Inlines.Add(text);
            message.HorizontalAlignment = HorizontalAlignment.Center;
            message.VerticalAlignment = VerticalAlignment.Center;
            // Layout is chosen by searching the text, and the first match wins. The store names
            // come from SignIn.getSubscriptionEnvironment. A text matching none, such as the
            // no-subscription message, keeps the XAML layout.
            if (text.Contains("You're almost there"))
            {
                message.FontSize = 18;
                message.Margin = new Thickness(0, 2, -410, 0);
            }
            else if (text.Contains("Marketplace") && text.Contains("expired"))
            {
                message.Margin = new Thickness(0, 2, -42, 0);
                message2.Margin = new Thickness(95, 0, 0, 2);
            }
            else if (text.Contains("iTunes"))
            {
                // Only the store branches replace message2's hyperlink content with renewal
                // advice.
                message.Margin = new Thickness(0, 2, -170, 0);
                message2.Margin = new Thickness(10, 0, 49, 2);
                message3.Margin = new Thickness(0, 2, 0, 0);
                message2.Inlines.Clear();
                message2.Inlines.Add("Please go to iTunes to renew your subscription.");
                message2.HorizontalAlignment = HorizontalAlignment.Center;
                message2.VerticalAlignment = VerticalAlignment.Center;
            }
            else if (text.Contains("Google Play"))
            {
                message.Margin = new Thickness(0, 2, -170, 0);
                message2.Margin = new Thickness(15, 0, 0, 2);
                message3.Margin = new Thickness(25, 2, 0, 0);
                message2.Inlines.Clear();
                message2.Inlines.Add("Please go to Google Play to renew your subscription.");
                message2.HorizontalAlignment = HorizontalAlignment.Center;
                message2.VerticalAlignment = VerticalAlignment.Center;
            }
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
