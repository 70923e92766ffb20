using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VpnSDK.Public.Enums;
using VpnSDK.Public.Events;
using VpnSDK.Public.Interfaces;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for VPNMainWindow.xaml
    /// </summary>
    public partial class VPNMainWindow : Window, INotifyPropertyChanged
    {
        public SDKMonitor SDKM { get; private set; }
        private Visibility _tapDriverInstall;
        public string _location;
        System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        System.Windows.Forms.ContextMenu notifyInconContextMenu = new System.Windows.Forms.ContextMenu();
        public string location
        {
            get { return _location; }
            private set { _location = value; OnPropertyChanged("location"); }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public VPNMainWindow()
        {
            SDKM = new SDKMonitor();
            // Set before InitializeComponent so the value exists before any binding reads it.
            tapDriverInstall = Visibility.Collapsed;
             
            InitializeComponent();

            // Each control gets SDKM as its own DataContext; the window itself has none.
            StatusValue.DataContext = SDKM;
            LocationsCombo.ItemsSource = SDKM.Destinations;
            TimeLapseValue.DataContext = SDKM;
            btnConnect.DataContext = SDKM;
            ListLoadProgress.DataContext = SDKM;
            IPValue.DataContext = SDKM;
            LocationsCombo.DataContext = SDKM;

            setup_NotifyIcon();
        }

        private void setup_NotifyIcon()
        {
            notifyIcon.Icon = ResourceFile.vpn_icon;
            notifyIcon.MouseDoubleClick += notifyIcon_MouseDoubleClick;
            notifyIcon.Visible = true;

            notifyInconContextMenu.MenuItems.Add("Open VPN Panel", Open);
            notifyInconContextMenu.MenuItems.Add("Sign Out", SignOut);
            notifyInconContextMenu.MenuItems.Add("Quit Application", Close);
            notifyIcon.ContextMenu = notifyInconContextMenu;

        }

        bool closeApp = false;
        bool signOut = false;
        /// <summary>
        /// Closing is turned into hiding to the tray unless closeApp or signOut was set first, so
        /// any code that really closes the window must set one of them before calling Close or
        /// Shutdown.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!closeApp && !signOut)
            {
                try
                {
                    e.Cancel = true;
                    SendtoTray();
                }
                catch(Exception ex)
                {
                    BugsnagNotification.SendNotification("[VPNMainWindow-Window_Closing] - " + ex.Message);
                }                
            }
        }
        
        private void RegionList_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            ListLoadProgress.Visibility = Visibility.Collapsed;
        }

        
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // The button text carries the connection state: "Connect" means nothing is connected
            // yet.
            if (SDKM._btnConnect.Equals("Connect"))
            {               
                // Assumes a location is selected; the cast fails if the item is not an ILocation.
                ILocation connectServer = (ILocation)LocationsCombo.SelectedItem;
                setProtocol();
                SDKM.ConnectToVPN(SDKM.sdkManager, connectServer);
                MixpanelNotification.SendNotification("Connect", connectServer.SearchName);
            }
            else
            {
                SDKM.DisconnectVPN(SDKM.sdkManager);
                // After disconnecting, the list goes back to its first entry.
                LocationsCombo.SelectedIndex = 0;
            }
        }
        private void setProtocol()
        {
            SDKM.connectionType = NetworkConnectionType.TapOverTcp;
        }

        private void btnTAPDriverInstall_Click(object sender, RoutedEventArgs e)
        {
            tapDriverInstall = Visibility.Visible;
            // Finally runs when the install completes or fails, so the progress indicator is
            // hidden even on an error, not just in the result branches.
            SDKM.sdkManager.InstallTapDriver().Finally(() => tapDriverInstall = Visibility.Collapsed)
                  .Subscribe(result =>
                  {
                      if (result)
                      {
                          tapDriverInstall = Visibility.Collapsed;
                          MessageBox.Show("TAP driver has been successfully installed.");
                      }
                      else
                      {
                          tapDriverInstall = Visibility.Collapsed;
                          MessageBox.Show("Couldn't install TAP driver.");
                      }
                  }
            );
        }
        public Visibility tapDriverInstall
        {
            get { return _tapDriverInstall; }
            private set
            {
                _tapDriverInstall = value;
                OnPropertyChanged("tapDriverInstall");
            }
        }

        public void getMainView(MainWindow mainview)
        {
            MainView = mainview;
        }
        public MainWindow MainView;

        public void SendtoTray()
        {
            string title = "Synerex VPN";
            string vpn_connection = "";
            // The state is read from the displayed status text, so this depends on the bound text
            // being exactly "Connected".
            if (StatusValue.Text.Equals("Connected"))
            {
                vpn_connection = "Connected to " + LocationsCombo.SelectedValue.ToString();
            }
            else
            {
                vpn_connection = "Not connected";
            }
            notifyIcon.ShowBalloonTip(200, title, vpn_connection, System.Windows.Forms.ToolTipIcon.Info);
            // Hidden and removed from the taskbar; OpenCommon reverses both.
            this.Hide();
            this.ShowInTaskbar = false;
        }

        private void notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            OpenCommon();
        }

        public void SignOut(object sender, EventArgs e)
        {
            // Must be set before this.Close() below, or the close is cancelled and the window only
            // goes to the tray.
            signOut = true;
            notifyIcon.Visible = false;
            // The tray icon is removed here because this window will not come back from the tray
            // after signing out.
            notifyIcon.Dispose();
            APICommon api = new APICommon();
            api.logOut();
            SDKM.DisconnectVPN(SDKM.sdkManager);
            this.Close();
            // MainView must have been set through getMainView before this runs.
            this.MainView.Show();
            this.MainView.WindowState = WindowState.Normal;
            this.MainView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.MainView.ShowInTaskbar = true;
        }
        public void Close(object sender, EventArgs e)
        {        
            string msg = "";
            // Same text check as in SendtoTray; the prompt names the location only while
            // connected.
            if (StatusValue.Text.Equals("Connected"))
            {
                msg = "You are currently connected to " + LocationsCombo.SelectedValue.ToString() + ". Do you want to quit the application ?";
            }
            else
            {
               msg = "Do you want to quit the application ?";
            }
            if(System.Windows.Forms.MessageBox.Show(msg, "Synerex VPN", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                SDKM.DisconnectVPN(SDKM.sdkManager);
                // Set before Shutdown so Window_Closing does not cancel the close and hide the
                // window instead.
                closeApp = true;
                Application.Current.Shutdown();
            }
        }

        private void Open(object sender, EventArgs e)
        {
            OpenCommon();
        }

        public void OpenCommon()
        {
            this.WindowState = WindowState.Normal;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ShowInTaskbar = true;
            this.Show();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // SDKM receives this window only once it has loaded.
            SDKM.getMainVPN(this);
        }
    }
}
