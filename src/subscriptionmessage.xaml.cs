/*
 * A dialog that shows a subscription message and, whenever it closes, opens a new VPNMainWindow
 * handed the MainWindow stored by getMainWindow. setMessage sets the main text, then picks margins
 * and an optional renewal line by searching that text for fixed phrases. Callers should therefore
 * call getMainWindow before the dialog can close.
 */
namespace WPF_Synerex_VPN
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Lógica de interacción para subscriptionmessage.xaml
    /// </summary>
    public partial class SubscriptionMessage : Window
    {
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
            this.message.Inlines.Clear();
            this.message.Inlines.Add(text);
            this.message.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.message.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // The branches are tested in order and only the first match applies. For example,
            // "Your current iTunes subscription ... is expired." lacks "Marketplace", so it falls
            // through to the iTunes branch. A text with none of the phrases, such as "Your account
            // does not have a subscription...", gets only the centering.
            if (text.Contains("You're almost there"))
            {
                this.message.FontSize = 18;
                this.message.Margin = new Thickness(0, 2, -410, 0);
            }
            else
            if (text.Contains("Marketplace") && text.Contains("expired"))
            {
                // The Marketplace case moves message2 but leaves its text as it was.
                this.message.Margin = new Thickness(0, 2, -42, 0);
                this.message2.Margin = new Thickness(95, 0, 0, 2);                
            }
            else
            if(text.Contains("iTunes"))
            {
                this.message.Margin = new Thickness(0, 2, -170, 0);
                this.message2.Margin = new Thickness(10, 0, 49, 2);
                this.message3.Margin = new Thickness(0, 2, 0, 0);
                this.message2.Inlines.Clear();
                this.message2.Inlines.Add("Please go to iTunes to renew your subscription.");
                this.message2.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                this.message2.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            }else
            if(text.Contains("Google Play"))
            {
                this.message.Margin = new Thickness(0, 2, -170, 0);
                this.message2.Margin = new Thickness(15, 0, 0, 2);
                this.message3.Margin = new Thickness(25, 2, 0, 0);
                this.message2.Inlines.Clear();
                this.message2.Inlines.Add("Please go to Google Play to renew your subscription.");
                this.message2.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                this.message2.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            }
        }
        /// <summary>
        /// If this is never called, Window_Closing passes null to getMainView.
        /// </summary>
        public void getMainWindow(MainWindow main)
        {
            this.mainview = main;
        }

        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            // Hands the link to the operating system's default handler rather than navigating
            // inside the app.
            System.Diagnostics.Process.Start(this.linklabel.NavigateUri.ToString());
        }

        /// <summary>
        /// Closing fires for both the button and the title-bar close, and it is not cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            VPNMainWindow ventana = new VPNMainWindow();
            ventana.getMainView(mainview);
            ventana.Show();
        }
    }
}
