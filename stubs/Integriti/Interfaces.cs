// Stand-in for the Integriti host SDK (Inner Range): the interfaces that a plug-in implements and
// that the host hands in. Only the members that the Milestone plug-in implements or calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Logging;

namespace IR.Integriti.Integration.Interface
{
    /// <summary>What the host offers a plug-in: its log, its review, and device states.</summary>
    public interface IHostInterface
    {
        void WriteLog(string integrationName, LogLevel level, string message);
        void AddReviewEntry(ReviewEntry entry);
        void UpdateDeviceState(Guid deviceId, DeviceState state, string description);
    }

    public interface ILicencePlateRecognitionInterface
    {
        void LicencePlateDetected(LicensePlateDetectedDetails details);
    }

    public interface IPluginDescription
    {
        Guid PluginId { get; }
        string PluginName { get; }
        object CompanyLogo { get; }
        object GetProductLogo(DeviceInfo deviceInfo);
        void Initialize(IHostInterface hostInterface);
        void Unload();
        List<DeviceType> GetCreatableDeviceTypes();
        DeviceType RetrieveNewDeviceType();
        List<DeviceType> GetPossibleChildTypes(DeviceType parentType);
    }

    public interface IIntegrationSummary
    {
        string IntegrationType { get; }
        string IntegrationName { get; }
        string IntegrationVersion { get; }
    }

    public interface ISpecifyTargetProcessorType { ProcessorType GetTargetProcessorType(); }

    public interface ISpecifyLicenseRequirements
    {
        int RequiredVersionLicense { get; }
        List<int> RequiredFeatureLicenses { get; }
    }

    public interface ISpecifySupportedTransitions
    {
        List<Transitions> GetSupportedTransitions();
        List<Transitions> GetEnabledTransitions(DeviceInfo device);
    }

    public interface IUseDefaultConfigurationEditor
    {
        object RetrieveAttributesForDefaultEditor(DeviceInfo context);
        string SerializeDeviceAttributes(DeviceInfo context, object attributes);
        object RetrieveCustomRepositoryEditorForField(DeviceInfo context, string fieldName);
        Type RetrieveEditorType(DeviceInfo context);
    }

    public interface IPersistedConnection
    {
        bool CanHavePersistedConnection(DeviceType deviceType);
        void BeginPersistedConnection(DeviceInfo device);
        void StopPersistedConnection(Guid deviceId);
    }

    public interface IHasChildDevices { List<DeviceInfo> RefreshChildDevices(DeviceInfo parentInfo); }

    public interface IRefreshDevice
    {
        bool CanRefreshDevice(DeviceType deviceType);
        void RefreshDevice(DeviceInfo deviceInfo);
    }

    public interface IExportCCTVFootage
    {
        ExportCommand GetSupportedExportCommands(DeviceType deviceType);
        ExportCCTVFootageResult Export(ExportCCTVFootageRequest request);
    }

    public interface IAdvancedCCTVPtzControl
    {
        PtzCommand GetSupportedPtzCommands(DeviceType deviceType);
        void SendPTZCommand(AdvancedCCTVPtzControlRequest request);
    }

    public interface ICommandProvider
    {
        List<PluginCommand> GetCommands(DeviceInfo device);
        Type RetrieveCommandEditorType(long commandId);
        object GetCommand(long commandId, string serializedCommandData);
        string SerializePluginObject(object data);
        bool InvokeCommand(DeviceInfo deviceInfo, long commandId, string serializedCommandData);
    }

    public interface ILicencePlateRecognitionProvider { void InitialiseLPR(ILicencePlateRecognitionInterface lprInterface); }

    public interface IVideoIntegration
    {
        AudioCommand GetSupportedAudioCommands(DeviceType deviceType);
        PlaybackCommand GetSupportedPlaybackCommands(DeviceType deviceType);
        IDeviceConnection CreateDeviceConnection(DeviceInfo deviceInfo);
        Type RetrieveDeviceConnectionType(DeviceInfo deviceInfo);
    }

    /// <summary>The editor control of a command's data in the host's command dialog.</summary>
    public interface ICommandEditor
    {
        object DataSource { get; set; }
        void InitializeControl(DeviceInfo context);
    }

    public interface IViewerNotification { void NotifyReceivedFrame(DateTime frameTime); }

    public interface IDeviceConnection
    {
        IHostInterface HostInterface { get; }
        int RequiredVersionNumber { get; }
        string IntegrationName { get; }
        bool InitialiseUI(Control parentPanel, IViewerNotification notifier);
        bool Connect(bool wait);
        bool IsConnected();
        void DestroyConnection();
    }

    public interface ICCTVVideoViewer : IDeviceConnection
    {
        void SendLiveCommand();
        void SendPlaybackCommand(AdvancedCCTVPlaybackControlRequest request);
        void SendPlaybackCommand(PlaybackCommand command);
        void GotoPlaybackTime(DateTime time, bool startPlayback);
        PlaybackCommand GetPlaybackMode();
        ExportCCTVFootageResult Export(ExportCCTVFootageRequest request);
        void SendPTZCommand(AdvancedCCTVPtzControlRequest request);
        void SendPtzCommand(PtzCommand command, int argument);
        void GotoPtzPreset(int preset);
        void SendAudioCommand(AudioCommand command, int argument);
        DeviceCapabilities GetDeviceCapabilities(DeviceInfo deviceInfo);
    }
}
