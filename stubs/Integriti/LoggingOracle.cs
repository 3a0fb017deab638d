// Stand-in for the Integriti host SDK (Inner Range): the plug-in's log and review writer. It writes log lines
// through IHostInterface, filtered by the recorder's LogVerbosity, and review entries and device states to the host.
using System;
using System.Collections.Generic;
using System.Linq;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Logging;

namespace IR.Integration.Util
{
    public class LoggingOracle
    {
        const Transitions Started = Transitions.OnlineTick, Stopped = Transitions.OfflineTick, FailedToBegin = Transitions.Error,
            Lost = Transitions.ConnectionLost, Restored = Transitions.Reconnect, StateOnline = Transitions.EventOnlineTick, StateOffline = Transitions.EventOffline;

        internal static readonly Transitions[] OwnTransitions = { Started, Stopped, FailedToBegin, Lost, Restored, StateOnline, StateOffline };

        readonly string _integrationName;
        readonly IHostInterface _host;
        readonly LogVerbosity _verbosity;

        public LoggingOracle(string integrationName) : this(integrationName, null, LogVerbosity.Normal) { }

        public LoggingOracle(string integrationName, IHostInterface hostInterface, LogVerbosity verbosity)
        {
            _integrationName = integrationName;
            _host = hostInterface;
            _verbosity = verbosity;
        }

        public void WriteToLog(LogLevel level, string message)
        {
            var highest = _verbosity == LogVerbosity.Full ? LogLevel.Verbose : _verbosity == LogVerbosity.Debug ? LogLevel.Debug : LogLevel.Information;
            if (level > highest)
                return;
            if (_host != null)
                _host.WriteLog(_integrationName, level, message);
            else
                System.Diagnostics.Trace.WriteLine($"{_integrationName} {level}: {message}");
        }

        public void WriteExceptionToLog(string message, Exception ex) => WriteToLog(LogLevel.Error, $"{message} {ex.GetType().Name}: {ex.Message}");

        void Info(string message) => WriteToLog(LogLevel.Information, message);
        void Debug(string message) => WriteToLog(LogLevel.Debug, message);

        void Review(DeviceInfo source, DeviceInfo recorder, Transitions transition, string text, DateTime time, EventSnapshot snapshot = null)
        {
            _host?.AddReviewEntry(new ReviewEntry { Source = source, Recorder = recorder, Transition = transition, Text = text, Time = time, Snapshot = snapshot });
        }

        public void LogAlarm(DeviceInfo source, DeviceInfo recorder, string type, string text, Transitions transition, DateTime time) =>
            Review(source, recorder, transition, $"Alarm {type}: {text}", time);

        public void LogEvent(DeviceInfo source, DeviceInfo recorder, string message, string text, Transitions transition, DateTime time, EventSnapshot snapshot = null) =>
            Review(source, recorder, transition, $"{message}: {text}", time, snapshot);

        public void LogDeviceStateChanged(DeviceInfo device, DeviceInfo recorder, DeviceState state, string text) =>
            Review(device, recorder, state == DeviceState.Online ? StateOnline : StateOffline, $"{state}: {text}", DateTime.Now);

        public void UpdateDeviceState(Guid deviceId, DeviceState state, string text)
        {
            Debug($"Device {deviceId} is {state} ({text})");
            _host?.UpdateDeviceState(deviceId, state, text);
        }

        public void LogPersistedConnectionStarted(DeviceInfo device) => Review(device, device, Started, "Persisted connection started", DateTime.Now);
        public void LogPersistedConnectionStopped(DeviceInfo device) => Review(device, device, Stopped, "Persisted connection stopped", DateTime.Now);
        public void LogPersistedConnectionFailedToBegin(DeviceInfo device, Exception ex) => Review(device, device, FailedToBegin, $"Persisted connection failed to begin: {ex.Message}", DateTime.Now);
        public void LogPersistedConnectionLost(DeviceInfo device) => Review(device, device, Lost, "Persisted connection lost", DateTime.Now);
        public void LogPersistedConnectionRestored(DeviceInfo device) => Review(device, device, Restored, "Persisted connection restored", DateTime.Now);
        public void LogPersistedConnectionSubscribedAlarms(DeviceInfo device) => Info($"{device.Name}: subscribed to alarms");
        public void LogPersistedConnectionSubscribedEvents(DeviceInfo device) => Info($"{device.Name}: subscribed to events");
        public void LogPersistedConnectionUnsubscribedAlarms(DeviceInfo device) => Info($"{device.Name}: unsubscribed from alarms");
        public void LogPersistedConnectionUnsubscribedEvents(DeviceInfo device) => Info($"{device.Name}: unsubscribed from events");

        public void LogSdkManagerConnecting(DeviceInfo device, string address, string user) => Debug($"{device.Name}: connecting to {address} as {user}");
        public void LogSdkManagerConnected(DeviceInfo device, string address) => Info($"{device.Name}: connected to {address}");
        public void LogSdkManagerAttributesChanged(DeviceInfo device) => Debug($"{device.Name}: settings changed, reconnecting");
        public void LogSdkManagerRemovingConnection(string address) => Debug($"Removing the connection to {address}");

        public void LogRefreshingChildDevices(DeviceInfo parent) => Info($"{parent.Name}: refreshing child devices");
        public void LogRefreshChildDevicesUnableToConnect(DeviceInfo parent) => WriteToLog(LogLevel.Warning, $"{parent.Name}: unable to connect to refresh child devices");
        public void LogRefreshChildDevicesConnected(DeviceInfo parent) => Debug($"{parent.Name}: connected to refresh child devices");
        public void LogRefreshChildDevicesDisconnecting(DeviceInfo parent) => Debug($"{parent.Name}: disconnecting after refreshing child devices");
        public void LogRefreshChildDevicesChanges(DeviceInfo parent, List<DeviceInfo> before, List<DeviceInfo> after) =>
            Info($"{parent.Name}: {after.Count} child devices, {after.Count(a => !before.Contains(a))} new, {before.Count(b => !after.Contains(b))} gone");

        public void LogRefreshDevice(DeviceInfo device) => Info($"{device.Name}: refreshing");
        public void LogRefreshDeviceConnected(DeviceInfo device) => Debug($"{device.Name}: connected to refresh");
        public void LogRefreshDeviceDisconnecting(DeviceInfo device) => Debug($"{device.Name}: disconnecting after refresh");
        public void LogRefreshDeviceChanges(DeviceInfo device, Dictionary<string, int> counts) =>
            Info($"{device.Name}: refreshed {string.Join(", ", counts.Select(c => $"{c.Key} {c.Value}"))}");

        public void LogExportStarted(ExportCCTVFootageRequest request) => Info($"{request.DeviceInfo?.Name}: {request.Command} from {request.StartTime} to {request.EndTime} started");
        public void LogExportCompleted(ExportCCTVFootageRequest request) => Info($"{request.DeviceInfo?.Name}: {request.Command} completed");

        public void LogInvokeCommand(DeviceInfo device, string command, string details) => Info($"{device.Name}: invoking {command} ({details})");
        public void LogInvokeCommandConnected(DeviceInfo device) => Debug($"{device.Name}: connected to invoke a command");
        public void LogInvokeCommandExecuted(DeviceInfo device) => Info($"{device.Name}: command executed");
        public void LogInvokeCommandDisconnected(DeviceInfo device) => Debug($"{device.Name}: disconnected after the command");

        public void LogVideoViewerInitialised(DeviceInfo device) => Debug($"{device.Name}: viewer initialised");
        public void LogVideoViewerOverlaysConfigured(DeviceInfo device) => Debug($"{device.Name}: viewer overlays configured");
        public void LogVideoViewerConnected(DeviceInfo device) => Debug($"{device.Name}: viewer connected to the recorder");
        public void LogVideoViewerCameraRetrieved(DeviceInfo device) => Debug($"{device.Name}: viewer found the camera");
        public void LogVideoViewerCameraConnected(DeviceInfo device) => Info($"{device.Name}: viewer connected to the camera");
        public void LogVideoViewerDisconnected(DeviceInfo device) => Info($"{device.Name}: viewer disconnected");
        public void LogVideoViewerSwitchToLive(DeviceInfo device) => Debug($"{device.Name}: viewer switched to live");
        public void LogVideoViewerPlaybackCommand(DeviceInfo device, PlaybackCommand command) => Debug($"{device.Name}: playback {command}");
        public void LogVideoViewerPlaybackTime(DeviceInfo device, DateTimeOffset time) => Debug($"{device.Name}: playback from {time}");
        public void LogVideoViewerPtzCommand(DeviceInfo device, AdvancedCCTVPtzControlRequest request) => Debug($"{device.Name}: PTZ {request.Command}");
        public void LogVideoViewerPtzPresetNotExist(DeviceInfo device, string preset) => WriteToLog(LogLevel.Warning, $"{device?.Name}: PTZ preset {preset} does not exist");
        public void LogVideoViewerAudioCommand(DeviceInfo device, AudioCommand command, int argument) => Debug($"{device.Name}: audio {command} {argument}");
        public void LogVideoViewerAudioControlInitialising(DeviceInfo device) => Debug($"{device.Name}: initialising audio");
        public void LogVideoViewerAudioVolumeUpdated(DeviceInfo device, double volume) => Debug($"{device.Name}: volume {volume:0.00}");
    }
}
