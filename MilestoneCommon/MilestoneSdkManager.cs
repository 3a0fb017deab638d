/*
 * Connects devices to recorder servers through the VideoOS SDK and looks up their server and
 * camera items, plugged into a generic base manager that keys connections by Guid.
 * InitializeManager must run first: it installs an assembly resolver, initialises the SDK and
 * starts the persisted-connection layer. CreateConnection then goes through RegisterDevice, which
 * deserialises the device attributes, drops a stale connection if they changed, and adds, logs in
 * to or reloads the server. Two static dictionaries, guarded by one lock, record each device's
 * server URI and its last DeviceInfo. Shutdown reverses initialisation.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows.Forms;
using IR.Integration.Util;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using IR.Logging;
using IR.Util;
using MilestoneCommon.PluginDescription;

namespace MilestoneCommon
{
    /// <summary>
    /// Static manager whose state is shared by all instances; the base class calls the overrides at
    /// the end of the class.
    /// </summary>
    public class MilestoneSdkManager : BaseSDKManager<Guid, RecorderConnectionDetails>
    {
        /// <summary>
        /// Runs before the first use of any static member, so the native library is loaded before
        /// the SDK is initialised; in a 32-bit process nothing is loaded here.
        /// </summary>
        static MilestoneSdkManager()
        {
            if (Environment.Is64BitProcess)
            {
                AssemblyLoaderHelpers.LoadCPPLibrary("VideoOS.Toolbox.VxToolboxNet.dll");
            }
        }
    
        /// <summary>
        /// Device ID to server URI for each device registered through RegisterDevice; Disconnect
        /// and Shutdown use it to log out.
        /// </summary>
        static readonly Dictionary<Guid, Uri> _connectedServers = new Dictionary<Guid, Uri>();
        /// <summary>
        /// Last DeviceInfo seen per device ID, so RegisterDevice can tell when a device's
        /// serialized attributes have changed.
        /// </summary>
        static readonly Dictionary<Guid, DeviceInfo> _deviceInfoCache = new Dictionary<Guid, DeviceInfo>();
        /// <summary>
        /// Guards both dictionaries; Monitor locks are re-entrant, so RegisterDevice can call
        /// RemoveConnection and GetServerItem while holding it.
        /// </summary>
        static readonly object _sync = new object();

        /// <summary>
        /// Used to find SDK assemblies and to build loggers. The resolver reads it when an assembly
        /// is requested, not when the resolver is installed.
        /// </summary>
        public static string LastIntegrationName { get; set; }

        public static IHostInterface HostInterface { get; set; }

        /// <summary>
        /// Must be called before any connection is made. The resolver is installed before the SDK
        /// Initialize calls because those calls may cause VideoOS assemblies to be loaded.
        /// </summary>
        public static void InitializeManager(string integrationName, IHostInterface hostInterface)
        {
            LastIntegrationName = integrationName;
            HostInterface = hostInterface;

            AppDomain.CurrentDomain.AssemblyResolve +=
                (sender, args) =>
                {
                    // Handles only top-level requests for VideoOS assemblies; returning null lets
                    // other resolvers or the default probing handle everything else.
                    if (args.RequestingAssembly != null || !args.Name.StartsWith("VideoOS.", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return null;
                    }

                    // Keeps only the simple name from the full display name, e.g.
                    // "VideoOS.Platform, Version=…, Culture=neutral" becomes
                    // "VideoOS.Platform.dll".
                    var assemblyName = args.Name.Split(new[] { ',' }, 2)[0] + ".dll";
                    var filePath = AssemblyLoaderHelpers.GetAssemblyLocation(assemblyName, LastIntegrationName, Environment.Is64BitProcess);
                    if (filePath == null)
                    {
                        return null;
                    }

                    try
                    {
                        return Assembly.LoadFrom(filePath);
                    }
                    catch (Exception ex)
                    {
                        // A load failure is logged and reported as unresolved rather than thrown
                        // out of the resolve event.
                        new LoggingOracle(LastIntegrationName).WriteExceptionToLog(
                            $"SDK {MethodBase.GetCurrentMethod().DeclaringType}.{MethodBase.GetCurrentMethod().Name}: Exception whilst resolving file location: {assemblyName}, found at: {filePath}",
                            ex);
                        return null;
                    }
                };

            VideoOS.Platform.SDK.Environment.Initialize();
            VideoOS.Platform.SDK.UI.Environment.Initialize();

            VideoOS.Platform.EnvironmentManager.Instance.TraceFunctionCalls = true;
            VideoOS.Platform.EnvironmentManager.Instance.TraceMessageCommunication = true;
            VideoOS.Platform.EnvironmentManager.Instance.TraceSendDetails = true;
            VideoOS.Platform.SDK.Environment.Properties.ConfigurationRefreshIntervalInMs = 5000; //every five seconds (5 * 1000ms)
            // Sets an SDK environment option; the change event is fired next so the SDK picks the
            // option up.
            VideoOS.Platform.EnvironmentManager.Instance.EnvironmentOptions["IV"] = "1";
            VideoOS.Platform.EnvironmentManager.Instance.FireEnvironmentOptionsChangedEvent();

            MilestonePersistedConnection.Initialize();
        }

        /// <summary>
        /// Stops the persisted-connection layer first, then logs out every tracked server and
        /// empties both caches under the lock, and uninitialises the SDK last, after the lock is
        /// released.
        /// </summary>
        public static void Shutdown()
        {
            MilestonePersistedConnection.Shutdown();

            lock (_sync)
            {
                foreach (var connectedServer in _connectedServers.Values)
                {
                    VideoOS.Platform.SDK.Environment.Logout(connectedServer);
                }

                VideoOS.Platform.SDK.Environment.RemoveAllServers();

                _connectedServers.Clear();
                _deviceInfoCache.Clear();
            }

            VideoOS.Platform.SDK.Environment.UnInitialize();
        }

        /// <summary>
        /// Does nothing for an unknown key. The device's cached DeviceInfo is left in place, so
        /// RegisterDevice still compares against it next time.
        /// </summary>
        internal static void RemoveConnection(Guid recorderKey)
        {
            lock (_sync)
            {
                if (!_connectedServers.TryGetValue(recorderKey, out var serverUri))
                {
                    return;
                }

                new LoggingOracle(LastIntegrationName).LogSdkManagerRemovingConnection(serverUri.ToString());

                VideoOS.Platform.SDK.Environment.Logout(serverUri);
                VideoOS.Platform.SDK.Environment.RemoveServer(serverUri);

                _connectedServers.Remove(recorderKey);

                new LoggingOracle(LastIntegrationName).WriteToLog(LogLevel.Debug, "SDK manager removed");
            }
        }

        /// <summary>
        /// Either refreshes an existing server session or adds the server with credentials chosen
        /// by AuthType, then logs in if needed. Any failure undoes the add and is rethrown wrapped,
        /// so callers see one exception type.
        /// </summary>
        static void TryConnectSdk(LoggingOracle loggingOracle, DeviceInfo deviceInfo, Uri serverUri, RecorderConnectionDetails recorderData)
        {
            loggingOracle.LogSdkManagerConnecting(deviceInfo, serverUri.ToString(), recorderData.Name);

            try
            {
                // An already connected server is not added again; its configuration is reloaded
                // through its FQID, which is skipped if no server item matches the host.
                if (VideoOS.Platform.SDK.Environment.IsServerConnected(serverUri))
                {
                    var serverFqid = GetServerItem(recorderData)?.FQID;

                    if (serverFqid != null)
                    {
                        VideoOS.Platform.SDK.Environment.ReloadConfiguration(serverFqid);
                    }
                }
                else if (recorderData.AuthType == LoginType.Windows)
                {
                    // Windows login builds a Negotiate credential for "Domain\Name", e.g. Domain
                    // "CORP" and Name "svc" give "CORP\svc".
                    VideoOS.Platform.SDK.Environment.AddServer(recorderData.AllowSecureConnectionOnly, serverUri,
                        VideoOS.Platform.Login.Util.BuildCredentialCache(serverUri, recorderData.Domain + "\\" + recorderData.Name, recorderData.Password, "Negotiate"), false);
                }
                else if (recorderData.AuthType == LoginType.WindowsDefault)
                {
                    // Uses the process's own network identity; Name and Password are not used.
                    VideoOS.Platform.SDK.Environment.AddServer(recorderData.AllowSecureConnectionOnly, serverUri, CredentialCache.DefaultNetworkCredentials, false);
                }
                else
                {
                    // Any other AuthType falls through to a Basic credential with the bare Name.
                    VideoOS.Platform.SDK.Environment.AddServer(recorderData.AllowSecureConnectionOnly, serverUri,
                        VideoOS.Platform.Login.Util.BuildCredentialCache(serverUri, recorderData.Name, recorderData.Password, "Basic"), false);
                }

                // Login is also checked after a reload, so a connected server that has lost its
                // session is logged in again.
                if (!VideoOS.Platform.SDK.Environment.IsLoggedIn(serverUri))
                {
                    VideoOS.Platform.SDK.Environment.Login(serverUri, new Guid("88B65E5A-8C43-40DA-935F-59C49070CDC3"),
                                            VideoOS.Platform.SDK.Utility.Context.InteractiveProcessName,
                                            Assembly.GetExecutingAssembly().GetName().Version.ToString(), "Example Vendor", false);
                }

                loggingOracle.LogSdkManagerConnected(deviceInfo, serverUri.ToString());
            }
            catch (Exception ex)
            {
                loggingOracle.WriteExceptionToLog("Error creating new DeviceConnection for recorder " + deviceInfo.Name + ", see exception below", ex);

                try
                {
                    // Best-effort cleanup, so a half-added server does not stay in the SDK
                    // environment; errors here are swallowed so the original error is reported.
                    VideoOS.Platform.SDK.Environment.Logout(serverUri);
                    VideoOS.Platform.SDK.Environment.RemoveServer(serverUri);
                }
                catch (Exception)
                {
                    // ignore failure
                }

                throw new Exception($"Could not connect to Milestone Recorder: {ex.GetType()}: {ex.Message}", ex);
            }
        }

        public static Uri BuildConnectionUri(RecorderConnectionDetails recorderData)
        {
            return new Uri(recorderData.Address.Contains("://") ? recorderData.Address : "http://" + recorderData.Address);
        }

        /// <summary>
        /// Holds the lock for the whole connect, so registrations run one at a time. Returns true
        /// only if the server is both connected and logged in afterwards.
        /// </summary>
        internal static bool RegisterDevice(DeviceInfo deviceInfo)
        {
            lock (_sync)
            {
                var attributeWrapper = SerializeHelper.DeserializeItem<MilestoneRecorderData>(deviceInfo.Attributes);
                var recorderData = attributeWrapper.Details;

                var serverUri = BuildConnectionUri(recorderData);

                var loggingOracle = new LoggingOracle(LastIntegrationName, HostInterface, recorderData.LogVerbosity);

                loggingOracle.WriteToLog(LogLevel.Debug, "SDK TryConnect");

                // A changed attribute string means the connection settings may differ, so the old
                // session is logged out and removed before connecting again.
                if (_deviceInfoCache.TryGetValue(deviceInfo.ID, out var cachedDeviceInfo))
                {
                    if (cachedDeviceInfo.Attributes != deviceInfo.Attributes)
                    {
                        loggingOracle.LogSdkManagerAttributesChanged(deviceInfo);
                        RemoveConnection(deviceInfo.ID);
                    }
                }

                _deviceInfoCache[deviceInfo.ID] = deviceInfo;

                // Throws on failure, in which case the URI below is not recorded.
                TryConnectSdk(loggingOracle, deviceInfo, serverUri, recorderData);

                _connectedServers[deviceInfo.ID] = serverUri;

                loggingOracle.WriteToLog(LogLevel.Debug, "SDK TryConnect DONE");

                return IsServerConnected(serverUri);
            }
        }

        /// <summary>
        /// Reads the URI under the lock but queries the SDK outside it; an unregistered device
        /// yields false.
        /// </summary>
        public static bool IsServerConnected(DeviceInfo deviceInfo)
        {
            Uri serverUri;
            lock (_sync)
            {
                if (!_connectedServers.TryGetValue(deviceInfo.ID, out serverUri))
                {
                    return false;
                }
            }

            return IsServerConnected(serverUri);
        }

        /// <summary>
        /// Connected alone is not enough: the server must also be logged in.
        /// </summary>
        public static bool IsServerConnected(Uri connectionUri)
        {
            if (!VideoOS.Platform.SDK.Environment.IsServerConnected(connectionUri))
            {
                return false;
            }

            return VideoOS.Platform.SDK.Environment.IsLoggedIn(connectionUri);
        }

        /// <summary>
        /// Depth-first search of the item tree for items of the given kind, e.g. cameras. Items
        /// whose ObjectId equals the kind Guid are skipped, and results are de-duplicated by
        /// ObjectId, so an item reachable through several groups appears once, in first-found
        /// order.
        /// </summary>
        public static List<Item> FindChildrenOfKind(Item parent, Guid kind)
        {
            var ret = new List<Item>();

            foreach (var child in parent.GetChildren().ToList())
            {
                var fqid = child.FQID;

                if (fqid.Kind == kind)
                {
                    if (fqid.Kind != fqid.ObjectId)
                    {
                        if (!ret.Any(x => x.FQID.ObjectId == child.FQID.ObjectId))
                        {
                            ret.Add(child);
                        }
                    }
                }

                if (child.HasChildren == HasChildren.No)
                {
                    continue;
                }

                // Recursing into each child that may have children collects deeper matches;
                // anything already found is filtered out.
                ret.AddRange(FindChildrenOfKind(child, kind).Where(x => !ret.Any(y => x.FQID.ObjectId == y.FQID.ObjectId)));
            }

            return ret;
        }

        /// <summary>
        /// Matches on host name only, ignoring case, scheme and port; the first configured server
        /// with that host wins, and null is returned if none matches.
        /// </summary>
        public static Item GetServerItem(RecorderConnectionDetails details)
        {
            lock (_sync)
            {
                var check = BuildConnectionUri(details);

                foreach (var s in Configuration.Instance.GetItemsByKind(Kind.Server).ToList())
                {
                    if (s.FQID.ServerId.Uri.Host.Equals(check.Host, StringComparison.OrdinalIgnoreCase))
                    {
                        return s;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Tries three lookups in turn: a direct lookup on the matched server, then a full tree
        /// walk of that server, then a lookup by device ID alone. Returns null if all three fail.
        /// </summary>
        public static Item GetCameraItem(DeviceInfo deviceInfo, RecorderConnectionDetails details)
        {
            Item ret = null;

            var serverItem = GetServerItem(details);

            if (serverItem != null)
            {
                ret = Configuration.Instance.GetItem(serverItem.FQID.ServerId, deviceInfo.DeviceId, Kind.Camera);
            }

            // fall back to a full tree walk of the server for the device
            if (serverItem != null && ret == null && details != null)
            {
                foreach (var c in FindChildrenOfKind(serverItem, Kind.Camera))
                {
                    if (c.FQID.ObjectId == deviceInfo.DeviceId)
                    {
                        ret = c;
                        break;
                    }
                }
            }

            if (ret == null)
            {
                ret = Configuration.Instance.GetItem(deviceInfo.DeviceId, Kind.Camera);
            }

            return ret;
        }

        /// <summary>
        /// Throws ArgumentException when the attributes do not deserialise to recorder details,
        /// instead of returning null.
        /// </summary>
        protected override RecorderConnectionDetails GetDeviceDetails(DeviceInfo deviceInfo)
        {
            var attributeWrapper = SerializeHelper.DeserializeItem<MilestoneRecorderData>(deviceInfo.Attributes);

            var details = attributeWrapper?.Details;

            if (details == null)
            {
                throw new ArgumentException("Recorder data found blank expected data to be persent", MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name);
            }

            return details;
        }

        protected override LoggingOracle CreateLoggingOracle(RecorderConnectionDetails deviceDetails, DeviceInfo deviceInfo)
        {
            // Falls back to Normal verbosity when no details are given.
            return new LoggingOracle(LastIntegrationName, HostInterface, deviceDetails?.LogVerbosity ?? LogVerbosity.Normal);
        }

        /// <summary>
        /// The device ID doubles as the connection key, matching the key used in _connectedServers,
        /// so Disconnect can pass it straight to RemoveConnection. Guid.Empty is returned when the
        /// device is registered but not logged in.
        /// </summary>
        protected override Guid CreateConnection(LoggingOracle loggingOracle, DeviceInfo deviceInfo, RecorderConnectionDetails details)
        {
            if (!RegisterDevice(deviceInfo))
            {
                return Guid.Empty;
            }

            return deviceInfo.ID;
        }

        protected override string GetConnectionAddress(RecorderConnectionDetails details)
        {
            return BuildConnectionUri(details).ToString();
        }

        /// <summary>
        /// Reads from the persisted-connection registry, not from _connectedServers; an unknown key
        /// gives an empty string.
        /// </summary>
        protected override string GetConnectionAddress(Guid connection)
        {
            if (!MilestonePersistedConnection.ActiveConnections.TryGetValue(connection, out var details))
            {
                return string.Empty;
            }

            return details.LoginDetails.Address;
        }

        protected override string GetUsername(RecorderConnectionDetails details)
        {
            return details?.Name;
        }

        protected override void Disconnect(Guid connection)
        {
            RemoveConnection(connection);
        }
    }
}
