/*
 * Runs the VPN control panel, whose controls are bound to one SDKMonitor that holds connection
 * state and the destination list. The connect button toggles between connecting to the chosen
 * location over TCP and disconnecting. A tray icon offers reopen, sign-out and quit. Closing the
 * window only hides it to the tray, unless the quit or sign-out path has first set its flag.
 * Sign-out shows the MainWindow passed in through getMainView, so that window must be set first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Windows.Forms;
using VpnSDK.Public.Enums;
using VpnSDK.Public.Interfaces;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Security.Policy;
using System.Reactive.Linq;
using System.Timers;
using WPF_Synerex_VPN.Properties;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// Interaction logic for VPNMainWindow.xaml
    /// </summary>
    public partial class VPNMainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Window_Loaded hands this window to the monitor.
        /// </summary>
        public SDKMonitor SDKM { get; private set; }

        #region Property 
        private Visibility _tapDriverInstall;
        public string _location;

        public string location
        {
            get
            { return _location; }
            private set
            {
                _location = value;
                OnPropertyChanged("location");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local, so an unsubscribe after the null check cannot leave it
        /// null at the call.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public MainWindow MainView = null;
        /// <summary>
        /// These flags are the only ways past the hide-to-tray behaviour of Window_Closing. Each is
        /// set just before the window closes or the application shuts down.
        /// </summary>
        private bool closeApp = false;
        private bool signOut = false;

        private NotifyIcon notifyIcon = new NotifyIcon();
        private System.Windows.Forms.ContextMenu notifyInconContextMenu = new System.Windows.Forms.ContextMenu();

        public VPNMainWindow()
        {
            SDKM = new SDKMonitor();

            tapDriverInstall = Visibility.Collapsed;

            InitializeComponent();

            // DataContexts are assigned after InitializeComponent, because the named controls
            // exist only from then on.
            StatusValue.DataContext = SDKM;
            LocationsCombo.ItemsSource = SDKM.Destinations;
            TimeLapseValue.DataContext = SDKM;
            btnConnect.DataContext = SDKM;
            ListLoadProgress.DataContext = SDKM;
            IPValue.DataContext = SDKM;
            LocationsCombo.DataContext = SDKM;
            setup_NotifyIcon();
        }

        #region Notify Icon

        private void setup_NotifyIcon()
        {
            notifyIcon.Icon = ResourceFile.vpn_icon;
            notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseDoubleClick);
            notifyIcon.Visible = true;
            // Each entry maps to a handler in this class: Open restores the window, SignOut logs
            // out, and Close asks before quitting.
            notifyInconContextMenu.MenuItems.Add("Open VPN Panel", new EventHandler(Open));
            notifyInconContextMenu.MenuItems.Add("Sign Out", new EventHandler(SignOut));
            notifyInconContextMenu.MenuItems.Add("Quit Application", new EventHandler(Close));
            notifyIcon.ContextMenu = notifyInconContextMenu;
        }

        #endregion

        #region Window Events

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without either flag, the close is cancelled and the window goes to the tray instead.
            if (!closeApp && !signOut)
            {
                try
                {
                    e.Cancel = true;
                    SendtoTray();
                }
                catch (Exception ex)
                {
                    BugsnagNotification.SendNotification("[VPNMainWindow-Window_Closing] - " + ex.Message);
                }

            }
        }

        #endregion

        #region Button Click

        #region Location Window
        private void RegionList_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Any loaded row means the list has data. Each later row sets the same hidden state
            // again.
            ListLoadProgress.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Main Window
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // The button text held by SDKM decides the action: "Connect" starts a connection, and
            // any other text disconnects.
            if (SDKM._btnConnect.Equals("Connect"))
            {

                var selectedLocation = (ILocation)LocationsCombo.SelectedItem;

                // The protocol is already TCP on SDKM when ConnectToVPN is called.
                setProtocol();

                SDKM.ConnectToVPN(SDKM.sdkManager, selectedLocation);
                //Send the MixpaneNotification
                MixpanelNotification.SendNotification("Connect", selectedLocation.SearchName);
            }
            else
            {
                SDKM.DisconnectVPN(SDKM.sdkManager);
                LocationsCombo.SelectedIndex = 0;
            }
        }

        private void setProtocol()
        {
            SDKM.connectionType = NetworkConnectionType.TCP;
        }

        #endregion

        #region Settings Window
        private void btnTAPDriverInstall_Click(object sender, RoutedEventArgs e)
        {
            //Display TAP driver installation progress
            tapDriverInstall = Visibility.Visible;

            // Finally hides the indicator whether the install observable completes or fails. The
            // result handler then reports success or failure.
            SDKM.sdkManager.InstallTapDriver().Finally(() =>
            {
                //Remove TAP driver installation progress
                tapDriverInstall = Visibility.Collapsed;
            }).Subscribe(result =>
            {

                if (result)
                {
                    tapDriverInstall = Visibility.Collapsed;
                    System.Windows.MessageBox.Show("TAP driver has been successfully installed.");
                }
                else
                {
                    tapDriverInstall = Visibility.Collapsed;
                    System.Windows.MessageBox.Show("Couldn't install TAP driver.");
                }
            });
        }

        #endregion

        public Visibility tapDriverInstall
        {
            get
            { return _tapDriverInstall; }
            private set
            {
                _tapDriverInstall = value;
                OnPropertyChanged("tapDriverInstall");
            }
        }
        #endregion

        public void getMainView(MainWindow mainview)
        {
            MainView = mainview;
        }

        #region Notify Icon Methods

        public void SendtoTray()
        {
            string title = "Synerex VPN";
            var body = "";
            // The balloon names the selected location only when the status text reads "Connected".
            // It is shown with a 200 ms timeout, and then the window is hidden and taken off the
            // taskbar.
            if (StatusValue.Text.Equals("Connected"))
            {
                body = "Connected to " + LocationsCombo.SelectedValue.ToString();
            }
            else
            {
                body = "Not connected";
            }
            notifyIcon.ShowBalloonTip(200, title, body, ToolTipIcon.Info);
            Hide();
            ShowInTaskbar = false;
        }

        private void notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            OpenCommon();
        }

        public void SignOut(object sender, EventArgs e)
        {
            // The flag is set before the Close call below, so Window_Closing lets the close
            // through. The tray icon is disposed so it does not outlive this window.
            signOut = true;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();

            APICommon common = new APICommon();
            common.logOut();

            SDKM.DisconnectVPN(SDKM.sdkManager);
            // With no arguments, Close is Window.Close, not the tray handler named Close, so no
            // quit prompt appears.
            this.Close();
            MainView.Show();
            MainView.WindowState = WindowState.Normal;
            MainView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            MainView.ShowInTaskbar = true;
        }

        public void Close(object sender, EventArgs e)
        {
            string message = "";
            if (StatusValue.Text.Equals("Connected"))
            {
                message = "You are currently connected to " + LocationsCombo.SelectedValue.ToString() + ". Do you want to quit the application ?";
            }
            else
            {
                message = "Do you want to quit the application ?";
            }
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(message, "Synerex VPN", System.Windows.Forms.MessageBoxButtons.YesNo);

            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                SDKM.DisconnectVPN(SDKM.sdkManager);
                // closeApp is set before Shutdown, so Window_Closing does not cancel the close and
                // send the window back to the tray.
                closeApp = true;
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void Open(object sender, EventArgs e)
        {
            OpenCommon();
        }

        public void OpenCommon()
        {
            // Undoes SendtoTray: restores the window state, puts it back on the taskbar and shows
            // it.
            WindowState = System.Windows.WindowState.Normal;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = true;
            Show();
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SDKM.getMainVPN(this);
        }
    }
}
