// Stand-in for the VPN SDK (VpnSDK.Public and its Interfaces, Enums and Messages namespaces), which
// no package registry serves and which drives a VPN device and its provider's servers. Only the
// types and members that the program uses. Regions come from regions.json beside this assembly;
// every answer arrives later, on the synchronization context of the call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using DynamicData;
using Newtonsoft.Json.Linq;
using VpnSDK.Public.Enums;
using VpnSDK.Public.Interfaces;
using VpnSDK.Public.Messages;

namespace VpnSDK.Public.Enums
{
    /// <summary>
    /// Sdk holds all the state. A successful Login fills RegionsList from regions.json and then
    /// signals WhenLocationListChanged, so the list is empty before it. Connect throws at once for
    /// a null location and errors for a location with no address; otherwise it reports Connecting,
    /// then Connected, and publishes that location's city, country and address as the user's
    /// position. Disconnect publishes the machine's own first non-loopback IPv4 address again, or
    /// loopback where there is none. A regions.json entry of kind "region" becomes a Region, "best"
    /// a BestAvailable, and any other kind a Server. The builders ignore every argument they are
    /// given.
    /// </summary>
    public enum AuthenticationStatus { Authenticated }

    public enum ConnectionStatus { Connecting, Connected, Disconnected }

    public enum PositionInfoStatus { TryingToDetectPosition, PositionFound }

    public enum NetworkConnectionType { OpenVpn, TCP }

    public enum NetworkProtocolType { }

    public enum OpenVpnCipherType { Aes128Cbc }
}

namespace VpnSDK.Public.Messages
{
    public class PositionInfo
    {
        public PositionInfoStatus Status { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public IPAddress IPAddress { get; set; }
    }
}

namespace VpnSDK.Public.Interfaces
{
    public interface ILocation
    {
        string CountryCode { get; }

        string SearchName { get; }
    }

    public interface IRegion : ILocation
    {
        string Country { get; }
    }

    public interface IBestAvailable : ILocation
    {
    }

    public interface IConnectionConfiguration
    {
    }

    public interface ISDK
    {
        IObservableList<ILocation> RegionsList { get; }

        IObservable<Unit> WhenLocationListChanged { get; }

        IObservable<PositionInfo> WhenUserLocationChanged { get; }

        IObservable<AuthenticationStatus> Login(string username, string password);

        IObservable<ConnectionStatus> Connect(ILocation location, IConnectionConfiguration configuration);

        IObservable<ConnectionStatus> Disconnect();

        IObservable<bool> InstallTapDriver();
    }

    public interface ISDKBuilder
    {
        ISDKBuilder SetApiKey(string apiKey);

        ISDKBuilder SetApplicationName(string applicationName);

        ISDKBuilder SetAuthenticationToken(string authenticationToken);

        ISDKBuilder SetLogFilesPath(string logFilesPath);

        ISDKBuilder SetOpenVpnConfiguration(OpenVpnConfiguration configuration);

        ISDKBuilder SetRasConfiguration(RasConfiguration configuration);

        ISDK Create();
    }
}

namespace VpnSDK.Public
{
    public class OpenVpnConfiguration
    {
        public string OpenVpnCertificateFileName { get; set; }
        public string OpenVpnDirectory { get; set; }
        public string OpenVpnExecutableFileName { get; set; }
        public string OpenVpnConfigDirectory { get; set; }
        public string OpenVpnConfigFileName { get; set; }
        public string OpenVpnLogFileName { get; set; }
        public string TapDeviceDescription { get; set; }
        public string TapDeviceName { get; set; }
    }

    public class RasConfiguration
    {
        public string RasDeviceDescription { get; set; }
    }

    public class SDKBuilder : ISDKBuilder
    {
        public ISDKBuilder SetApiKey(string apiKey) => this;

        public ISDKBuilder SetApplicationName(string applicationName) => this;

        public ISDKBuilder SetAuthenticationToken(string authenticationToken) => this;

        public ISDKBuilder SetLogFilesPath(string logFilesPath) => this;

        public ISDKBuilder SetOpenVpnConfiguration(OpenVpnConfiguration configuration) => this;

        public ISDKBuilder SetRasConfiguration(RasConfiguration configuration) => this;

        public ISDK Create() => new Sdk();
    }

    public class OpenVpnConnectionConfigurationBuilder
    {
        public OpenVpnConnectionConfigurationBuilder SetScramble(bool scramble) => this;

        public OpenVpnConnectionConfigurationBuilder SetNetworkProtocol(NetworkProtocolType protocol) => this;

        public OpenVpnConnectionConfigurationBuilder SetCipher(OpenVpnCipherType cipher) => this;

        public IConnectionConfiguration Build() => new ConnectionConfiguration();
    }

    public class RasConnectionConfigurationBuilder
    {
        public RasConnectionConfigurationBuilder SetConnectionType(NetworkConnectionType connectionType) => this;

        public IConnectionConfiguration Build() => new ConnectionConfiguration();
    }

    /// <summary>
    /// There is no device to configure here, so like SDKBuilder's settings the connection's are
    /// not kept.
    /// </summary>
    internal class ConnectionConfiguration : IConnectionConfiguration
    {
    }

    internal class Location : ILocation
    {
        public string CountryCode { get; set; }
        public string SearchName { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public IPAddress Address { get; set; }

        public override string ToString() => SearchName;
    }

    internal class Region : Location, IRegion { }

    internal class BestAvailable : Location, IBestAvailable { }

    internal class Server : Location { }

    internal class Sdk : ISDK
    {
        private readonly SourceList<ILocation> regions = new SourceList<ILocation>();
        private readonly Subject<Unit> locationListChanged = new Subject<Unit>();
        private readonly BehaviorSubject<PositionInfo> position = new BehaviorSubject<PositionInfo>(OwnPosition());

        public IObservableList<ILocation> RegionsList => regions;

        public IObservable<Unit> WhenLocationListChanged => Answer(locationListChanged);

        /// <summary>
        /// Each subscriber sees the detection start, then the current position and every later one.
        /// </summary>
        public IObservable<PositionInfo> WhenUserLocationChanged =>
            Answer(position.StartWith(new PositionInfo { Status = PositionInfoStatus.TryingToDetectPosition }));

        public IObservable<AuthenticationStatus> Login(string username, string password)
        {
            return Answer(Observable.Defer(() =>
            {
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    return Observable.Throw<AuthenticationStatus>(new UnauthorizedAccessException("The user name and password are required."));
                }

                regions.Edit(list =>
                {
                    list.Clear();
                    list.AddRange(ReadLocations());
                });
                locationListChanged.OnNext(Unit.Default);
                return Observable.Return(AuthenticationStatus.Authenticated);
            }));
        }

        public IObservable<ConnectionStatus> Connect(ILocation location, IConnectionConfiguration configuration)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            var target = (Location)location;
            return Answer(Observable.Create<ConnectionStatus>(observer =>
            {
                observer.OnNext(ConnectionStatus.Connecting);
                if (target.Address == null)
                {
                    observer.OnError(new InvalidOperationException("No server of " + target.SearchName + " answers."));
                    return () => { };
                }

                observer.OnNext(ConnectionStatus.Connected);
                observer.OnCompleted();
                position.OnNext(new PositionInfo { Status = PositionInfoStatus.PositionFound, City = target.City, Country = target.Country, IPAddress = target.Address });
                return () => { };
            }));
        }

        public IObservable<ConnectionStatus> Disconnect()
        {
            return Answer(Observable.Defer(() =>
            {
                position.OnNext(OwnPosition());
                return Observable.Return(ConnectionStatus.Disconnected);
            }));
        }

        /// <summary>
        /// There is no TAP device to install here.
        /// </summary>
        public IObservable<bool> InstallTapDriver() => Answer(Observable.Return(true));

        /// <summary>
        /// Does the work on the thread pool, as the SDK does its network calls, and delivers on the
        /// caller's synchronization context, or on the thread pool where the caller has none.
        /// </summary>
        private static IObservable<T> Answer<T>(IObservable<T> source)
        {
            var context = SynchronizationContext.Current;
            IScheduler caller = context == null ? (IScheduler)Scheduler.Default : new SynchronizationContextScheduler(context);
            return source.SubscribeOn(Scheduler.Default).ObserveOn(caller);
        }

        private static PositionInfo OwnPosition()
        {
            IPAddress address = Dns.GetHostAddresses(Dns.GetHostName())
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)) ?? IPAddress.Loopback;
            return new PositionInfo { Status = PositionInfoStatus.PositionFound, City = "", Country = "", IPAddress = address };
        }

        private static IEnumerable<ILocation> ReadLocations()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Sdk).Assembly.Location), "regions.json");
            foreach (JObject entry in JArray.Parse(File.ReadAllText(file)))
            {
                string kind = (string)entry["kind"];
                Location location = kind == "region" ? new Region() : kind == "best" ? (Location)new BestAvailable() : new Server();
                location.SearchName = (string)entry["searchName"];
                location.CountryCode = (string)entry["countryCode"];
                location.Country = (string)entry["country"];
                location.City = (string)entry["city"];
                location.Address = entry["address"] == null ? null : IPAddress.Parse((string)entry["address"]);
                yield return location;
            }
        }
    }
}
