namespace WPF_Synerex_VPN
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Configuration;

    /// <summary>
    /// Lógica de interacción para SignIn.xaml
    /// </summary>
    public partial class SignIn : Window
    {
        #region Const
        APICommon common = new APICommon();
        MainWindow MainView = null;

        #endregion

        private Boolean SignFlag = false;

        public SignIn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cuando termina de cargar el web browser se le quita el status de "Cargando"
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs"/> instance containing the event data.</param>

        private void LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            this.ProgBar.Visibility = Visibility.Hidden;
            this.WebBrowser.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Cuando se navega, se captura cada nueva url y si contiene ciertos parametros hace diferentes procesos.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigatingCancelEventArgs"/> instance containing the event data.</param>
        private void Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            clsWebBrowser_Errors.SuppressscriptErrors((WebBrowser)sender, true);
            this.WebBrowser.Visibility = Visibility.Hidden;
            this.ProgBar.Visibility = Visibility.Visible;
            Console.WriteLine(e.Uri.OriginalString);
            //Cuando el Url contiene el parametro sso?code= significa que ya inicio sesion en synerex
            if (e.Uri.OriginalString.Contains("http://localhost/sso?"))
            {
                SignFlag = true;
                //Obteniendo el token atraves de la url que devuelve Synerex
                String codeStartIndexString = "code=";
                String codeEndIndexString = "&scope=";
                int codeStartIndex = e.Uri.AbsoluteUri.IndexOf(codeStartIndexString);
                int codeEndIndex = e.Uri.AbsoluteUri.IndexOf(codeEndIndexString);
                String param = e.Uri.AbsoluteUri.Substring(codeStartIndex + codeStartIndexString.Length, codeEndIndex - codeStartIndex - codeStartIndexString.Length);
                //Usando el token para obtener los datos del usuario
                string UserInfo = common.GetTokenJSON(ConfigurationManager.AppSettings["exchangeEndPoint"].ToString(), param);
                APICommon _api = new APICommon();
                //Se hace la comprobacion de la suscripcion de la cuenta al servicio
                string subs = _api.GetSubscriptionStatus(ConfigurationManager.AppSettings["CheckSubscriptionEndPoint"].ToString());
                MixpanelNotification.SendNotification("Successful Sign In");
                this.ProgBar.Visibility = Visibility.Hidden;
                this.WebBrowser.Visibility = Visibility.Visible;
                if (!String.IsNullOrEmpty(subs))
                {
                    //Si el resultado de la comparacion de la suscripcion devuelve "Error" se le muestra al usuario un mensaje de error
                    if (subs != "Error")
                    {
                        //Se compara si el valor de la suscripcion es igual a Valid_subscription que es el valor de la suscripcion activa
                        if (subs != ConfigurationManager.AppSettings["ValidSubscription"].ToString())
                        {
                            if (ConfigurationManager.AppSettings["subscription_type"].ToString() != "0")
                            {
                                //Se le muestra al usuario un mensaje informando que no cuenta con una suscripcion activa o su suscripcion ha vencido
                                SubscriptionMessage registro = new SubscriptionMessage();
                                registro.WindowState = WindowState.Normal;
                                registro.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                registro.getMainWindow(MainView);
                                registro.setMessage("Your current " + getSubscriptionEnvironment() + " subscription for Synerex VPN is expired.");
                                e.Cancel = true;
                                registro.Show();
                            }
                            else
                                if(ConfigurationManager.AppSettings["subscription_type"].ToString() == "0")
                            {
                                //Se le muestra al usuario un mensaje informando que no cuenta con una suscripcion activa o su suscripcion ha vencido
                                SubscriptionMessage registro = new SubscriptionMessage();
                                registro.WindowState = WindowState.Normal;
                                registro.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                registro.getMainWindow(MainView);
                                registro.setMessage("Your account does not have a subscription for Synerex VPN.");
                                e.Cancel = true;
                                registro.Show();

                            }
                            
                        }
                        else
                        {
                            this.ShowMainVPNPanelView();
                            e.Cancel = true;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("There was an error getting the subscription information", "Synerex VPN");
                        this.MainView.Show();
                        e.Cancel = true;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Unable to get subscription status.");
                    this.MainView.Show();
                    e.Cancel = true;
                }
                this.Close();
            }
        }
        private string getSubscriptionEnvironment()
        {
            string environment = "";
            try
            {
                switch (ConfigurationManager.AppSettings["subscription_type"].ToString())
                {
                    case "1":
                        environment = "Synerex App Marketplace";
                        break;
                    case "2":
                        environment = "iTunes";
                        break;
                    case "3":
                        environment = "Google Play";
                        break;
                    case "4":
                        environment = "iTunes";
                        break;
                    default:
                        environment = "";
                        break;
                }
                return environment;
            }
            catch (Exception e)
            {
                BugsnagNotification.SendNotification("[getSubscriptionEnvironment] - " + e.Message);
                return "";
            }
        }

        private void WindowLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WebBrowser.Navigate(ConfigurationManager.AppSettings["loginPage"].ToString());
            MixpanelNotification.SendNotification("Sign In");
        }

        public void ShowMainVPNPanelView()
        {
            VPNMainWindow ventana = new VPNMainWindow();
            ventana.getMainView(MainView);
            ventana.Show();
        }
        public void getMainView(MainWindow mainview)
        {
            MainView = mainview;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!this.SignFlag)
                this.MainView.Show();
        }

    }
}
