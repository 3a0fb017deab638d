// Stand-in for the Milestone MIP SDK's environment (VideoOS.Platform.SDK, .Login, .Proxy.AlarmClient): adding
// servers of the stand-in VMS and logging in against the users of its site file, and its alarm client.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using VideoOS.Platform.Data;

namespace VideoOS.Platform.SDK
{
    public class EnvironmentProperties
    {
        public int ConfigurationRefreshIntervalInMs { get; set; }
    }

    public static class Environment
    {
        public static EnvironmentProperties Properties { get; } = new EnvironmentProperties();

        /// <summary>Reads the site of the VMS from the site file.</summary>
        public static void Initialize() => Site.Load();

        public static void UnInitialize() => Site.RemoveAll();

        public static void AddServer(bool secureOnly, Uri uri, ICredentials credentials, bool masterOnly) => Site.AddServer(uri, credentials, secureOnly);

        public static void Login(Uri uri, Guid integrationId, string integrationName, string version, string manufacturer, bool masterOnly) => Site.Login(uri);

        public static bool IsLoggedIn(Uri uri) => Site.IsLoggedIn(uri);

        public static bool IsServerConnected(Uri uri) => Site.IsLoggedIn(uri);

        public static void Logout(Uri uri) => Site.Logout(uri);

        public static void RemoveServer(Uri uri) => Site.RemoveServer(uri);

        public static void RemoveAllServers() => Site.RemoveAll();

        /// <summary>The stand-in's configuration is read once from the site file; there is nothing newer to load.</summary>
        public static void ReloadConfiguration(FQID serverFqid) { }
    }
}

namespace VideoOS.Platform.SDK.UI
{
    public static class Environment
    {
        /// <summary>The stand-in's client controls are plain Windows Forms controls and need no start.</summary>
        public static void Initialize() { }
    }
}

namespace VideoOS.Platform.SDK.Export
{
    public static class Environment
    {
        public static bool Initialized { get; private set; }

        /// <summary>Readies the exporters.</summary>
        public static void Initialize() => Initialized = true;
    }
}

namespace VideoOS.Platform.SDK.Utility
{
    public static class Context
    {
        public static string InteractiveProcessName => Process.GetCurrentProcess().ProcessName;
    }
}

namespace VideoOS.Platform.Login
{
    public static class Util
    {
        public static CredentialCache BuildCredentialCache(Uri uri, string userName, string password, string authenticationType)
        {
            var cache = new CredentialCache();
            cache.Add(uri, authenticationType, new NetworkCredential(userName, password));
            return cache;
        }
    }

    public class LoginSettings
    {
        public Uri Uri { get; set; }
        public object IdentityTokenCache { get; set; }
        public string Token { get; set; }
    }

    public static class LoginSettingsCache
    {
        /// <summary>The settings of the session with a server that is logged in, or null; the stand-in has no identity provider, so no token.</summary>
        public static LoginSettings GetLoginSettings(string hostname, int port)
        {
            var server = Configuration.Instance.GetItemsByKind(Kind.Server).FirstOrDefault(s => string.Equals(s.FQID.ServerId.ServerHostname, hostname, StringComparison.OrdinalIgnoreCase) && s.FQID.ServerId.Serverport == port);
            return server == null ? null : new LoginSettings { Uri = server.FQID.ServerId.Uri };
        }
    }
}

namespace VideoOS.Platform.Proxy.AlarmClient
{
    public class AlarmClientManager
    {
        /// <summary>The alarm client of a server that is logged in, or null.</summary>
        public AlarmClient GetAlarmClient(ServerId serverId) =>
            Configuration.Instance.GetItemsByKind(Kind.Server).Any(s => s.FQID.ServerId.Id == serverId?.Id) ? new AlarmClient(serverId) : null;
    }

    public class AlarmClient
    {
        readonly ServerId _serverId;

        internal AlarmClient(ServerId serverId) { _serverId = serverId; }

        public void UpdateAlarm(Guid id, string text, int state, int priority, DateTime time, string assignedTo)
        {
            var alarm = Site.FindAlarm(id);
            if (alarm == null || alarm.EventHeader.Source.FQID.ServerId.Id != _serverId.Id)
                throw new ArgumentException($"The VMS has no alarm {id}");
            alarm.State = state;
            alarm.StateName = state == 1 ? "New" : state == 4 ? "In progress" : state == 9 ? "On hold" : state == 11 ? "Closed" : state.ToString();
            alarm.EventHeader.Priority = (ushort)priority;
            alarm.AssignedTo = assignedTo;
            Site.Print($"alarm {id} updated at {time:u}: {alarm.StateName}, priority {priority}, assigned to {assignedTo}: {text}");
        }

        public void CloseClient() { }
    }
}
