// Stand-in for the Integriti host SDK (Inner Range): the device record, the enums and the request and
// result types that pass between the host and a plug-in. Only the members that the plug-in uses.
using System;
using System.Collections.Generic;
using IR.Integriti.Integration.Interface.InterfaceTypes;

namespace IR.Integriti.Integration.Interface.InterfaceTypes
{
    /// <summary>A device as the host stores it: the plug-in keeps its settings in <see cref="Attributes"/>.</summary>
    public class DeviceInfo
    {
        public Guid ID { get; set; } = Guid.NewGuid();
        /// <summary>The id of the device on the system the plug-in joins.</summary>
        public Guid DeviceId { get; set; }
        public string Name { get; set; }
        public DeviceType DeviceType { get; set; }
        public string Attributes { get; set; }
        public DeviceInfo ParentDevice { get; set; }
        public List<DeviceInfo> ChildrenDevices { get; set; } = new List<DeviceInfo>();
    }

    public enum DeviceType { VideoRecorder, VideoCamera }

    public enum DeviceState { Online, Offline }

    public enum ProcessorType { Server, Client, Both }

    [Flags]
    public enum PtzCommand : ulong
    {
        None = 0, PtzControl = 1UL << 0, ManualRotate = 1UL << 1, ListPositions = 1UL << 2, GoHome = 1UL << 3,
        GoToPreset = 1UL << 4, StopPtz = 1UL << 5, GetPtzPositions = 1UL << 6, ZoomIn = 1UL << 7, ZoomOut = 1UL << 8,
        StopZoom = 1UL << 9, MoveNorth = 1UL << 10, MoveSouth = 1UL << 11, MoveEast = 1UL << 12, MoveWest = 1UL << 13,
        StopMove = 1UL << 14, ZoomStop = 1UL << 15, FocusInStart = 1UL << 16, FocusInStop = 1UL << 17,
        FocusOutStart = 1UL << 18, FocusOutStop = 1UL << 19, MoveUpLeftStart = 1UL << 20, MoveUpStart = 1UL << 21,
        MoveUpRightStart = 1UL << 22, MoveLeftStart = 1UL << 23, CenterStop = 1UL << 24, MoveRightStart = 1UL << 25,
        MoveDownLeftStart = 1UL << 26, MoveDownStart = 1UL << 27, MoveDownRightStart = 1UL << 28, MoveStop = 1UL << 29,
        GotoPreset = 1UL << 30, Stop = 1UL << 31, UpLeft = 1UL << 32, Up = 1UL << 33, UpRight = 1UL << 34,
        Left = 1UL << 35, Right = 1UL << 36, DownLeft = 1UL << 37, Down = 1UL << 38, DownRight = 1UL << 39,
        ZoomUp = 1UL << 40, ZoomDown = 1UL << 41, FocusNear = 1UL << 42, FocusFar = 1UL << 43, IrisClose = 1UL << 44,
        IrisOpen = 1UL << 45, Home = 1UL << 46, Preset = 1UL << 47, AbsolutePosition = 1UL << 48,
    }

    [Flags]
    public enum AudioCommand
    {
        None = 0, Speaker = 1, AudioStartLive = 2, AudioCease = 4, AudioSetVolume = 8, AudioVolumeUp1 = 16,
        AudioVolumeDown1 = 32, AudioSpeakerTransmitToServer = 64,
    }

    [Flags]
    public enum PlaybackCommand
    {
        None = 0, DateTime = 1 << 0, VerifyPlayback = 1 << 1, SkipForward = 1 << 2, RewindFast = 1 << 3,
        SkipBackward = 1 << 4, ForwardFast = 1 << 5, PlayLive = 1 << 6, PlayBackwards = 1 << 7, PlayForward = 1 << 8,
        Stop = 1 << 9, StepForward = 1 << 10, StepReverse = 1 << 11, FastForward = 1 << 12, Live = 1 << 13,
        PlayReverse = 1 << 14, FastReverse = 1 << 15, GotoPlaybackTime = 1 << 16, Snapshot = 1 << 17,
    }

    [Flags]
    public enum ExportCommand
    {
        None = 0, RetrieveStatus = 1, ExportVideo = 2, Export = 4, Snapshot = 8, ExportThumbnail = 16, StopExport = 32,
    }
}

namespace IR.Integriti.Integration.Interface
{
    public enum Transitions
    {
        AlarmTick, ApplicationError, BadDevice, BadMetaDataExchangeHeader, BadStorage, BaseFileCouldNotBeArchived,
        BaseFileDeleted, BaseFilesArchived, BaseFilesArchivedIncompletely, BaseFilesCouldNotBeArchived,
        BaseFilesNotArchived, BaseFilesPartiallyDeleted, BaseFilesTooLarge, BaseFolderSizeChangedSignificantly,
        BaseFolderSizeManuallyChanged, ConfigurationAdded, ConfigurationChanged, ConfigurationRemoved, ConnectionLost,
        ConnectionRespond, DiskSpaceTick, Error, EventAccessDenied, EventAccessGranted, EventAlarmAcknowledge,
        EventAlarmClear, EventAlarmFault, EventAlarmFaultVerify, EventAlarmFaultView, EventAnalytics, EventArmFailed,
        EventBypassViolation, EventBypassed, EventChangedRole, EventDisarmFailed, EventLogin, EventLogout,
        EventManualRecordingStart, EventManualRecordingStop, EventMessageStart, EventMessageUpdate, EventOffline,
        EventOnlineTick, EventPanelOffline, EventPanelOnlineTick, EventPanelOutput, EventProgramModeBypassOn,
        EventServicesOffline, EventTick, EventZoneViolation, EventZoneViolationRestored, GenericLog, HardwareAdded,
        HardwareChange, HardwareRemoved, MotionStarted, MotionStopped, OfflineTick, OnlineTick, OutputActivated,
        OutputDeActivated, PresetGoto, Reconnect, ServicesConnected, ServicesDisconnected,
    }

    /// <summary>One entry of the host's review: what happened, to which device, under which transition.</summary>
    public class ReviewEntry
    {
        public DeviceInfo Source { get; set; }
        public DeviceInfo Recorder { get; set; }
        public Transitions Transition { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
        public EventSnapshot Snapshot { get; set; }
    }

    public class EventSnapshot
    {
        public string FileExtension { get; set; }
        public byte[] Data { get; set; }
    }

    public class LicensePlateDetectedDetails
    {
        public DeviceInfo Camera { get; set; }
        public string Plate { get; set; }
        public int Confidence { get; set; }
        public DateTime DetectedDateTime { get; set; }
        public EventSnapshot Snapshot { get; set; }
        public string ExtraDetails { get; set; }
    }

    public class PluginCommand
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class ExportCCTVFootageRequest
    {
        public DeviceInfo DeviceInfo { get; set; }
        public ExportCommand Command { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
    }

    public class ExportCCTVFootageResult
    {
        public string FileExtension { get; set; }
        public byte[] ExportData { get; set; }
    }

    public class AdvancedCCTVPtzControlRequest
    {
        public AdvancedCCTVPtzControlRequest(DeviceInfo deviceInfo, PtzCommand command, bool startMovement)
        {
            DeviceInfo = deviceInfo;
            Command = command;
            StartMovement = startMovement;
        }

        /// <summary>A request to send the camera to a preset.</summary>
        public AdvancedCCTVPtzControlRequest(DeviceInfo deviceInfo, string presetIdentifier)
            : this(deviceInfo, PtzCommand.Preset, true)
        {
            PresetIdentifier = presetIdentifier;
        }

        public DeviceInfo DeviceInfo { get; set; }
        public PtzCommand Command { get; set; }
        public bool StartMovement { get; set; }
        public int PanSpeed { get; set; }
        public int TiltSpeed { get; set; }
        public int ZoomSpeed { get; set; }
        public string PresetIdentifier { get; set; }
        public double AbsolutePositionX { get; set; }
        public double AbsolutePositionY { get; set; }
        public double AbsolutePositionZ { get; set; }
        public double AbsoluteSpeed { get; set; }
    }

    public class AdvancedCCTVPlaybackControlRequest
    {
        public PlaybackCommand Command { get; set; }
        public double Speed { get; set; }
        public DateTimeOffset GoToTime { get; set; }
    }

    public class PtzPresetDetails
    {
        public PtzPresetDetails(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }

    public class DeviceCapabilities
    {
        public List<PtzPresetDetails> AvailablePresets { get; set; } = new List<PtzPresetDetails>();
        public AudioCommand SupportedAudioCommands { get; set; }
        public ExportCommand SupportedExportCommands { get; set; }
        public PlaybackCommand SupportedPlaybackCommands { get; set; }
        public List<double> SupportedPlaySpeeds { get; set; }
        public PtzCommand SupportedPtzCommands { get; set; }
        public bool SupportsPhysicalPtz { get; set; }
    }
}
