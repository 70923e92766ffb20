using DynamicData;
using DynamicData.Binding;
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VpnSDK.Public;
using VpnSDK.Public.Enums;
using VpnSDK.Public.Interfaces;
using VpnSDK.Public.Messages;
using System.Net;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// This view-model exposes SDK connection state to bound UI. Every property setter raises
    /// PropertyChanged.
    /// </summary>
    public class SDKMonitor : INotifyPropertyChanged
    {
        public ISDK sdkManager { get; set; }

        private IDisposable _serverListLoader;

        public string _status;
        public string _btnConnect;
        private DateTime _startTime;
        private DateTime _endTime;
        private bool _Enable;
        private Visibility _progbarVisible;
        private string _IPAddress;
        private Brush _foregroundColor = Brushes.Black;
        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so UpdateTime and any reconnect it starts run
        /// there.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();

        public string status
        {
            get { return _status; }
            private set { _status = value; OnPropertyChanged("status"); }
        }

        public string btnConnect
        {
            get { return _btnConnect; }
            private set { _btnConnect = value; OnPropertyChanged("btnConnect"); }
        }
        public string IPAddress
        {
            get { return _IPAddress; }
            private set { _IPAddress = value; OnPropertyChanged("IPAddress"); }
        }

        public bool Enable
        {
            get { return _Enable; }
            private set { _Enable = value; OnPropertyChanged("Enable"); }
        }

        public Visibility progbarVisible
        {
            get { return _progbarVisible; }
            private set { _progbarVisible = value; OnPropertyChanged("progbarVisible"); }
        }

        public NetworkConnectionType connectionType;

        //OpenVpn
        private bool _openVpnScramble;
        public NetworkProtocolType _selectedOpenVpnProtocol;


        public IObservableList<ILocation> observableList;

        public VPNMainWindow mainvpn;

        private bool reconnecting;
        private ILocation reconnectLocation;
        private bool BugSnugNotified;

        /// <summary>
        /// Login is asynchronous. The progress bar stays visible and Enable stays false until the
        /// region list reports a count change.
        /// </summary>
        public SDKMonitor()
        {
            btnConnect = "Connect";
            status = "Disconnected";
            Enable = false;
            progbarVisible = Visibility.Visible;
            IPAddress = "--.--.--.--";
            // SpecialFolderOption.Create ensures the LocalApplicationData folder exists.
            string logFilesPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "Synerex-VPN","Logs", "SDK.log");

            var SDKbuilder = new SDKBuilder().SetApiKey(ConfigurationManager.AppSettings["apiKeyWLVPN"].ToString())
                                         .SetApplicationName(ConfigurationManager.AppSettings["appName"].ToString())
                                         .SetAuthenticationToken(ConfigurationManager.AppSettings["AuthTokenWLPN"].ToString())
                                         .SetLogFilesPath(logFilesPath)
                                         .SetOpenVpnConfiguration(new OpenVpnConfiguration()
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

            sdkManager = SDKbuilder.SetRasConfiguration(new RasConfiguration()
            {
                RasDeviceDescription = ConfigurationManager.AppSettings["RASDeviceDescription"].ToString(),
            })
                       .Create();

            // Each IPChange call adds its own subscription, and all of them write the same
            // IPAddress.
            IPChange();

            WLVPNLogin(sdkManager);
        }

        public void getMainVPN(VPNMainWindow mvpn)
        {
            mainvpn = mvpn;
        }

        public Brush ForegroundColor
        {
            get { return _foregroundColor;}
            set { _foregroundColor = value; OnPropertyChanged("ForegroundColor");}
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { SetProperty(ref _startTime, value); }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            // TimeElapsed is computed, so it is raised from here. The view updates once per timer
            // tick.
            set { SetProperty(ref _endTime, value); OnPropertyChanged("TimeElapsed"); }
        }

        public TimeSpan TimeElapsed
        {
            // For example, StartTime 10:00:00 and EndTime 10:05:30 give 00:05:30.
            get { return EndTime.Subtract(StartTime); }
        }

        #region [ Events ]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region [ Methods ]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value raises no notification and no command requery.
            if (object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            this.OnPropertyChanged(propertyName);
            // This makes WPF re-evaluate CanExecute on commands that may depend on the timing
            // values.
            CommandManager.InvalidateRequerySuggested();
            return true;
        }

        #endregion [ Methods ]

        public void WLVPNLogin(ISDK SDKManager)
        {
            if (SDKManager != null)
            {
                SDKManager.Login(ConfigurationManager.AppSettings["vpn_username"].ToString(), ConfigurationManager.AppSettings["vpn_password"].ToString())
                            .Subscribe(status =>
                            {
                                Console.WriteLine(String.Format("Authentication status: {0}", status));
                                if (status == AuthenticationStatus.Authenticated)
                                {
                                    Console.WriteLine("Authenticated successfully!");
                                    LoadLocations(SDKManager);
                                    IPChange();
                                }

                            }, exception =>
                            {
                                BugsnagNotification.SendNotification("[WLVPNLogin] - " + exception.Message);
                                Console.WriteLine(String.Format("Unable to authenticate. Reason: {0}", exception.Message));
                                MessageBox.Show("Authentication Error: " + exception.Message);
                                // After a login error the user sees the message and is signed out
                                // through the main VPN window.
                                mainvpn.SignOut(this, null);

                            });
            }
            else
            {
                Console.WriteLine("SDKManager object is NULL");
            }
        }

        public IObservableCollection<ILocation> Destinations { get; } = new ObservableCollectionExtended<ILocation>();

        public void LoadLocations(ISDK SDKManager)
        {

            //
            // 1. monitor regions list
            // 2. filter out all locations that are not of type IRegion or IBestAvailable country
            //    meaning we don't want any specific server
            // 3. sort results by country
            // 4. show on UI
            //
            _serverListLoader = sdkManager.RegionsList.Connect()
                                                    .Filter(x => x is IRegion || x is IBestAvailable)
                                                    .Sort(LocationsComparer
                                                            .Ascending(r => (r is IRegion region ? region.Country : r.CountryCode)))
                                                    .ObserveOnDispatcher()
                                                    .Bind(Destinations)
                                                    .Subscribe();

            SDKManager.WhenLocationListChanged.Subscribe();

            observableList = sdkManager.RegionsList.Connect().AsObservableList();
            // Any change in region count counts as "loaded": it hides the progress bar and enables
            // connecting.
            observableList.CountChanged.Subscribe(regionsAvailable =>
            {
                progbarVisible = Visibility.Collapsed;
                Enable = true;
                Console.WriteLine("ObservableList_Count: " + observableList.Count);
                Console.WriteLine("DestinationsList_Count: " + Destinations.Count);
            });
        }

        //
        // Stablishes a VPN connection with the configuration provided by the user.
        //
        public void ConnectToVPN(ISDK sdkManager, ILocation location)
        {
            Console.WriteLine("Starting VPN connection.");
            IConnectionConfiguration config = null;
            // Only OpenVPN uses the scramble and protocol fields. Every other type goes through
            // RAS with connectionType.
            if (connectionType == NetworkConnectionType.OpenVpn)
            {
                var configBuilder = new OpenVpnConnectionConfigurationBuilder()
                    .SetScramble(_openVpnScramble)
                    .SetNetworkProtocol(_selectedOpenVpnProtocol);
                configBuilder.SetCipher(OpenVpnCipherType.Custom);
                config = configBuilder.Build();
            }
            else
            {
                config = new RasConnectionConfigurationBuilder()
                    .SetConnectionType(connectionType)
                    .Build();
            }

            try
            {

                sdkManager.Connect(location, config)
                          .Subscribe(async vpnStatus =>
                          {
                              switch (vpnStatus)
                              {
                                  case ConnectionStatus.Connecting:
                                      {
                                          this.ForegroundColor = Brushes.Black;
                                          status = "Connecting...";                                               

                                          break;
                                      }
                                  case ConnectionStatus.Connected:
                                      {
                                          status = "Connected";
                                          ForegroundColor = Brushes.Green;
                                          // Stop then start restarts the counter from zero on each
                                          // Connected, including after a reconnect. StartTiming
                                          // alone does nothing while the timer runs.
                                          StopTimer();
                                          StartTiming();
                                          btnConnect = "Disconnect";
                                          mainvpn.SendtoTray();
                                          // The location is stored only on success, so UpdateTime
                                          // retries the last location that actually connected.
                                          reconnectLocation = location;
                                          break;
                                      }
                              }
                          }, exception =>
                          {
                              // Only the first error in this SDKMonitor's lifetime goes to
                              // Bugsnag, because the flag is never cleared.
                              if (!BugSnugNotified)
                              {
                                  BugsnagNotification.SendNotification("[ConnectToVPN] - " + exception.Message);
                                  BugSnugNotified = true;
                              }
                              Console.WriteLine("The VPN connection encountered an error.");
                              Console.WriteLine(String.Format("Error: {0}", exception.Message));
                              status = "Failed";
                              ForegroundColor = Brushes.Red;
                              // Clearing this lets the next timer tick start another attempt.
                              reconnecting = false;
                          });
            }
            catch (Exception e)
            {
                if (!BugSnugNotified)
                {
                    BugsnagNotification.SendNotification("[ConnectToVPN] - " + e.Message);
                    BugSnugNotified = true;
                }
                // Exceptions whose message contains "Value cannot be null" are still reported but
                // not shown to the user.
                if(!e.Message.Contains("Value cannot be null"))
                {
                    MessageBox.Show(e.Message);
                }       
            }
        }

        public void DisconnectVPN(ISDK sdkManager)
        {
            sdkManager.Disconnect()
                .Subscribe(status =>
                {
                    Console.WriteLine(string.Format("Disconnect status: {0}", status));
                    // Only the Disconnected status resets the UI. Other statuses are only logged.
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
            if (!_timer.IsEnabled)
            {
                StartTime = System.DateTime.Now;
                EndTime = System.DateTime.Now;
                // The handler is attached only when the timer is stopped and detached in
                // StopTimer, so at most one Timer_Tick is attached.
                _timer.Tick += new EventHandler(Timer_Tick);
                _timer.Interval = new TimeSpan(0, 0, 1);
                _timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            UpdateTime();
        }

        private void UpdateTime()
        {
            // The timer runs only after a first Connected and keeps ticking after a failure. While
            // status is "Failed" and no attempt is pending, each one-second tick starts a
            // reconnect.
            if (status.Equals("Failed") && !reconnecting)
            {
                // This is set before connecting so the next tick does not start a second attempt.
                // The error handler clears it.
                reconnecting = true;
                ConnectToVPN(sdkManager, reconnectLocation);
            }
            EndTime = System.DateTime.Now;
        }

        public void StopTimer()
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                _timer.Tick -= Timer_Tick;
            }
        }

        public void IPChange()
        {
            sdkManager.WhenUserLocationChanged.Subscribe(info =>
            {
                switch (info.Status)
                {
                    // While acquiring, the last resolved address stays on screen.
                    case PositionInfoStatus.Acquiring:
                        break;
                    case PositionInfoStatus.Resolved:
                        IPAddress = info.IPAddress.ToString();
                        break;
                }
            });
        }

    }
}
