/*
 * Wraps the VPN SDK for the main window as a bindable view model that raises PropertyChanged for
 * status text, button caption, IP address, colour, the enable flag, progress visibility and
 * elapsed time. The constructor builds the SDK from app settings, subscribes to user location
 * updates and logs in. A successful login loads the sorted location list into Destinations and
 * enables connecting. ConnectToVPN and DisconnectVPN push SDK status changes into those
 * properties. A one-second dispatcher timer, started on connect, updates the elapsed time and
 * retries the last connected location whenever status reads "Failed".
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DynamicData;
using DynamicData.Binding;
using VpnSDK.Public;
using VpnSDK.Public.Enums;
using VpnSDK.Public.Interfaces;
using VpnSDK.Public.Messages;
using System.Configuration;
using System.Windows.Controls;

namespace WPF_Synerex_VPN
{
    public class SDKMonitor : INotifyPropertyChanged
    {
        private IDisposable _serverListLoader;
        public string _status;
        public string _btnConnect;

        /// <summary>
        /// Text colour for the connection status: black while connecting or disconnected, green
        /// when connected, and red on failure.
        /// </summary>
        private Brush _foregroundColor = Brushes.Black;
        private DateTime _startTime;
        private DateTime _endTime;
        private Boolean _Enable;
        /// <summary>
        /// One timer is reused across connections; StartTiming and StopTimer attach and detach its
        /// Tick handler in pairs.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        private Visibility _progbarVisible;
        private string _IPAddress;
        /// <summary>
        /// Chooses between the OpenVPN branch and the RAS branch in ConnectToVPN.
        /// </summary>
        public NetworkConnectionType connectionType;
        public NetworkProtocolType _selectedOpenVpnProtocol;
        private bool _openVpnScramble = false;

        public ISDK sdkManager { get; set; }

        public string status
        {
            get { return _status; }
            private set
            {
                _status = value;
                OnPropertyChanged(nameof(status));
            }
        }
        public string btnConnect
        {
            get { return _btnConnect; }
            private set
            {
                _btnConnect = value;
                OnPropertyChanged(nameof(btnConnect));
            }
        }
        public string IPAddress
        {
            get { return _IPAddress; }
            private set
            {
                _IPAddress = value;
                OnPropertyChanged(nameof(IPAddress));
            }
        }
        public Boolean Enable
        {
            get { return _Enable; }
            private set
            {
                _Enable = value;
                OnPropertyChanged(nameof(Enable));
            }
        }
        
        public Visibility progbarVisible
        {
            get { return _progbarVisible; }
            private set
            {
                _progbarVisible = value;
                OnPropertyChanged(nameof(progbarVisible));
            }
        }

        //  The reconnect functionality requires a callback from this object to the VPNMainWindow object.
        //  I decided to feed the VPNMainWindow object to this class for simplicity and convenience.

        public void getMainVPN(VPNMainWindow mvpn)
        {
            mainvpn = mvpn;
        }

        public Brush ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                _foregroundColor = value;
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                SetProperty(ref _startTime, value);
            }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                SetProperty(ref _endTime, value);
                // TimeElapsed is derived, so it is announced on every EndTime assignment, even
                // when SetProperty found no change.
                OnPropertyChanged("TimeElapsed");
            }
        }

        public TimeSpan TimeElapsed
        {
            get
            {
                // For example, a StartTime of 10:00:00 and an EndTime of 10:02:30 give 00:02:30.
                return (EndTime).Subtract(StartTime);
            }
        }

        public IObservableCollection<ILocation> Destinations { get; } = new ObservableCollectionExtended<ILocation>();
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Equal values are ignored without notification, and false tells the caller nothing
            // changed.
            if (object.Equals(storage, value)) return false;

            storage = value;
            // Requery commands manually
            OnPropertyChanged(propertyName);
            // Prompts WPF to re-evaluate command CanExecute states after the change.
            CommandManager.InvalidateRequerySuggested();

            return true;
        }

        string logFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Synerex-VPN", "Logs", "SDK.log");
        public IObservableList<ILocation> observableList = null;

        /// <summary>
        /// Needed for tray and sign-out callbacks; login errors and connections call into it, so it
        /// must be set before those happen.
        /// </summary>
        public VPNMainWindow mainvpn = null;

        /// <summary>
        /// Guards the timer-driven retry so only one reconnect attempt is in progress at a time;
        /// the connection error handler clears it.
        /// </summary>
        private bool reconnecting = false;
        /// <summary>
        /// Remembered only on a successful connection and used as the target of timer retries.
        /// </summary>
        private ILocation reconnectLocation = null;

        /// <summary>
        /// Once set it is never cleared, so only the first connection error per instance reaches
        /// Bugsnag.
        /// </summary>
        private bool BugSnugNotified = false;

        public SDKMonitor()
        {
            btnConnect = "Connect";
            status = "Disconnected";
            Enable = false;
            // The progress bar stays visible and connecting stays disabled until the location list
            // reports its first count change.
            progbarVisible = Visibility.Visible;
            this.IPAddress = "--.--.--.--";
            
            ISDKBuilder sdkBuilder = new SDKBuilder()
                .SetApiKey(ConfigurationManager.AppSettings["apiKeyWLVPN"].ToString())
                .SetApplicationName(ConfigurationManager.AppSettings["appName"].ToString())
                .SetAuthenticationToken(ConfigurationManager.AppSettings["AuthTokenWLPN"].ToString())
                .SetLogFilesPath(logFilesPath)
                .SetOpenVpnConfiguration(new OpenVpnConfiguration
                {
                    OpenVpnCertificateFileName = "ca.crt",
                    OpenVpnDirectory = "OpenVPN",
                    OpenVpnExecutableFileName = "openvpn.exe",
                    OpenVpnConfigDirectory = "OpenVPN",
                    OpenVpnConfigFileName = "config.ovpn",
                    OpenVpnLogFileName = "openvpn.log",
                    TapDeviceDescription = "TAP-Windows Adapter V9",
                    TapDeviceName = "tap0901"
                });
            // The RAS device description is applied to the same builder, and Create produces the
            // SDK instance used by every other method.
            sdkManager = sdkBuilder.SetRasConfiguration(new RasConfiguration
            {
                RasDeviceDescription = ConfigurationManager.AppSettings["RASDeviceDescription"].ToString()

            }).Create();

            // Subscribes to user location changes before login; the successful login path
            // subscribes a second time.
            IPChange();
            WLVPNLogin(sdkManager);
        }

        public void WLVPNLogin(ISDK SDKManager)
        {
            if (SDKManager != null)
            {
                // Credentials come from app settings, and only the Authenticated status triggers
                // loading of locations.
                SDKManager.Login(ConfigurationManager.AppSettings["vpn_username"].ToString(), ConfigurationManager.AppSettings["vpn_password"].ToString()).Subscribe(status =>
                {
                    
                    Console.WriteLine($"Authentication status: {status}");
                    if (status == AuthenticationStatus.Authenticated)
                    {

                        Console.WriteLine("Authenticated successfully!");
                        LoadLocations(SDKManager);
                        IPChange();
                    }

                }, exception =>
                {
                    BugsnagNotification.SendNotification("[WLVPNLogin] - " + exception.Message);
                    Console.WriteLine($"Unable to authenticate. Reason: {exception.Message}");
                    MessageBox.Show("Authentication Error: " + exception.Message);
                    // A failed login shows the error and then signs out through the main window.
                    mainvpn.SignOut(this, null);
                });
            }
            else
            {
                Console.WriteLine("SDKManager object is NULL");
            }
        }

        public void LoadLocations(ISDK SDKManager)
        {
            // Only regions and best-available entries are kept, sorted by Country for regions and
            // by CountryCode otherwise, marshalled to the UI dispatcher and bound into
            // Destinations; 25 is passed as the binding's reset threshold. The subscription is
            // kept in _serverListLoader.
            _serverListLoader =
                       sdkManager.RegionsList.Connect()
                       .Filter(x => (x is IRegion) || (x is IBestAvailable))
                       .Sort(LocationsComparer.Ascending(r => (r as IRegion) != null ? ((IRegion)r).Country : r.CountryCode), SortOptions.None) // This is an sample of sorting criteria
                       .ObserveOnDispatcher() // Data will be updated in UI dispatcher
                       .Bind(Destinations, 25) // Binds all received Destinations to the list. 
                       .Subscribe();


            SDKManager.WhenLocationListChanged.Subscribe();

            // A second, separate connection to the same region list, used only to detect when its
            // count changes.
            observableList = sdkManager.RegionsList.Connect().AsObservableList();

            // Any count change is taken as locations being available: the progress bar is
            // collapsed and connecting is enabled.
            observableList.CountChanged.Subscribe(regionsAvailable =>
            {
                //Enable the Primary VPN Connection Button
                progbarVisible = Visibility.Collapsed;
                Enable = true;

                Console.WriteLine("ObservableList_Count: " + observableList.Count);
                Console.WriteLine("DestinationsList_Count: " + Destinations.Count);

            });
        }

        public void ConnectToVPN(ISDK sdkManager, ILocation location)
        {

            Console.WriteLine("Starting VPN connection.");
            
            IConnectionConfiguration _connectionConfiguration = null;


            // OpenVPN uses the stored scramble flag and protocol with an AES-128-CBC cipher; every
            // other connection type goes through the RAS builder.
            if (connectionType == NetworkConnectionType.OpenVpn)
            {
                var openVpnBuilder = new OpenVpnConnectionConfigurationBuilder()
                .SetScramble(_openVpnScramble).SetNetworkProtocol(_selectedOpenVpnProtocol);
                openVpnBuilder.SetCipher(OpenVpnCipherType.Aes128Cbc);
                _connectionConfiguration = openVpnBuilder.Build();
            }
            else
            {
                _connectionConfiguration = new RasConnectionConfigurationBuilder()
                .SetConnectionType(connectionType)
                .Build();
            }

            try
            {
                // Only Connecting and Connected update the UI here; other statuses leave it
                // unchanged.
                sdkManager.Connect(location, _connectionConfiguration).Subscribe(async vpnStatus =>
                {
                    switch (vpnStatus)
                    {
                        case ConnectionStatus.Connecting:
                            ForegroundColor = Brushes.Black;
                            status = "Connecting...";
                            break;
                        case ConnectionStatus.Connected:
                            status = "Connected";
                            ForegroundColor = Brushes.Green;
                            // Stopping first makes StartTiming restart from zero, because it does
                            // nothing while the timer is already running.
                            StopTimer();
                            StartTiming();
                            btnConnect = "Disconnect";

                            mainvpn.SendtoTray();
                            // Storing the location here is what lets the timer retry this same
                            // destination after a failure.
                            reconnectLocation = location;


                            break;
                    }
                }, exception =>
                {
                    if (!BugSnugNotified)
                    {
                        BugsnagNotification.SendNotification("[ConnectToVPN] - " + exception.Message);
                        BugSnugNotified = true;
                    }

                    Console.WriteLine("The VPN connection encountered an error.");
                    Console.WriteLine($"Error: {exception.Message}");
                    // The "Failed" status is what UpdateTime polls; resetting reconnecting lets
                    // the next tick retry again.
                    status = "Failed";
                    ForegroundColor = Brushes.Red;
                    reconnecting = false;
                });

            }
            catch (Exception e)
            {
                // Handles exceptions thrown synchronously while starting the connection, as
                // opposed to errors delivered through the subscription.
                if (!BugSnugNotified)
                {
                    BugsnagNotification.SendNotification("[ConnectToVPN] - " + e.Message);
                    BugSnugNotified = true;
                }

                // Messages containing "Value cannot be null" are reported to Bugsnag only, without
                // a message box.
                if(!e.Message.Contains("Value cannot be null"))
                    MessageBox.Show(e.Message);
            }


        }

        public void DisconnectVPN(ISDK sdkManager)
        {
            // Only the Disconnected status resets the timer, text, colour and button; intermediate
            // statuses are only logged.
            sdkManager.Disconnect().Subscribe((ConnectionStatus status) =>
            {
                Console.WriteLine($"Disconnect status: {status}");
                if (status == ConnectionStatus.Disconnected)
                {
                    Console.WriteLine("Disconnected from the VPN.");
                    Console.WriteLine("Press enter to quit.");
                    StopTimer();
                    this.status = "Disconnected";
                    ForegroundColor = Brushes.Black;
                    Enable = true;
                    btnConnect = "Connect";
                }
            });
        }

        public void StartTiming()
        {
            // A running timer is left alone, so repeated calls neither reset the start time nor
            // attach the handler twice.
            if (!_timer.IsEnabled)
            {
                StartTime = DateTime.Now;
                EndTime = DateTime.Now;
                _timer.Tick += Timer_Tick;
                _timer.Interval = TimeSpan.FromSeconds(1);
                _timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            UpdateTime();
        }

        private void UpdateTime()
        {
            // While the timer runs after a connection, each tick that sees "Failed" starts at most
            // one retry to reconnectLocation.
            if (status.Equals("Failed") && !reconnecting)
            {

                reconnecting = true;
                ConnectToVPN(this.sdkManager, reconnectLocation);


            }

            // Refreshing EndTime every second also refreshes TimeElapsed through its setter.
            EndTime = DateTime.Now;
        }

        public void StopTimer()
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                // Detaching on stop keeps the handler count at one, since StartTiming attaches it
                // on each start.
                _timer.Tick -= Timer_Tick;
            }
        }


        public void IPChange()
        {
            sdkManager.WhenUserLocationChanged.Subscribe(info =>
            {
                string temp;

                // Only a found position updates IPAddress; while detection is in progress or in
                // any other status, the shown address is left unchanged.
                switch (info.Status)
                {
                    case PositionInfoStatus.TryingToDetectPosition:
                        temp = "Retrieving...";
                        break;
                    case PositionInfoStatus.PositionFound:
                        temp = $"{info.City}, {info.Country}";
                        IPAddress = info.IPAddress.ToString();
                        break;
                    default:                        
                        break;
                }

            });
        }

    }
}
