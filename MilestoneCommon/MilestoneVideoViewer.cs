/*
 * Hosts a camera view from the VideoOS client SDK inside a Windows Forms panel and drives live
 * view, recorded playback, PTZ, audio and export for a single device. The constructor reads
 * recorder settings from the parent device's serialized attributes. InitialiseUI must run before
 * Connect, because it creates the image viewer, audio player, outgoing speaker controller and
 * digital PTZ controller that Connect and every command method use. Connect resolves the camera
 * item, binds the viewer to its own playback controller, subscribes to item-update messages to
 * report frame times, and finds related audio devices before building the capability set. The
 * tracked stream mode decides whether playback commands first switch into review mode and whether
 * PTZ is handled digitally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using VideoOS.Platform.Messaging;
using System.Windows.Threading;
using VideoOS.Platform.Data;
using IR.Integration.Util;
using MilestoneCommon.PluginDescription;
using IR.Util;
using Integration.Common;
using Message = VideoOS.Platform.Messaging.Message;

namespace MilestoneCommon
{
    public class MilestoneVideoViewer : ICCTVVideoViewer
    {
        #region Member Variables

        /// <summary>
        /// Created in the constructor with the recorder's configured verbosity, so every log call
        /// below is filtered by that recorder setting.
        /// </summary>
        private readonly LoggingOracle _loggingOracle;
        /// <summary>
        /// Built by RetrieveDeviceCapabilities at the end of Connect; it stays null until then.
        /// </summary>
        private DeviceCapabilities _capabilities;
        /// <summary>
        /// Set to StreamLive by SendLiveCommand and to StreamPlayback by SendPlaybackCommand; PTZ
        /// routing and audio start mode both read it.
        /// </summary>
        private StreamMode _currentStreamMode;
        private IViewerNotification _notifier;
        private readonly DeviceInfo _deviceInfo;
        private readonly RecorderConnectionDetails _details;
        private Item _cameraItem;
        /// <summary>
        /// Every mode change and playback message is addressed to this controller, and
        /// OnItemReceived compares message senders against it.
        /// </summary>
        private FQID _clientControlPlaybackController;
        /// <summary>
        /// Token returned by RegisterReceiver, kept so DestroyConnection can unregister the same
        /// receiver.
        /// </summary>
        private object _onItemReceivedMessageFilter;
        private ImageViewerControl _cameraViewerControl;
        private readonly VideoErrorControl _errorControl;

        private AudioPlayerControl _audioPlayerControl;
        private OutgoingSpeakerController _speakerController;
        /// <summary>
        /// First related speaker found by InitAudio; when it is null, speaker transmit is neither
        /// advertised nor attempted.
        /// </summary>
        private Item _serverSpeaker;
        /// <summary>
        /// First related microphone found by InitAudio; its presence enables the listen and volume
        /// audio commands.
        /// </summary>
        private Item _serverMicrophone;
        private DigitalPtzController _digitalPtzController;
        private readonly IHostInterface _hostInterface;
        private readonly int _requiredVersionNumber;
        private readonly string _integrationName;
        #endregion

        /// <summary>
        /// Runs once for the type before the first instance is built, so the native library is
        /// loaded before any viewer is created.
        /// </summary>
        static MilestoneVideoViewer()
        {
            AssemblyLoaderHelpers.LoadCPPLibrary("MilestoneCommon\\HeaderLine.win");
        }

        public MilestoneVideoViewer(DeviceInfo deviceInfo, string integrationName, IHostInterface hostInterface,
            int requiredVersionNumber)
        {
            _hostInterface = hostInterface;
            _requiredVersionNumber = requiredVersionNumber;
            _integrationName = integrationName;
            _deviceInfo = deviceInfo;
            // Settings come from the parent recorder device, so overlay flags, log verbosity and
            // PTZ details are shared by every camera on that recorder.
            _details = SerializeHelper.DeserializeItem<MilestoneRecorderData>(deviceInfo.ParentDevice.Attributes).Details;
            _loggingOracle = new LoggingOracle(integrationName, hostInterface, _details.LogVerbosity);
            _errorControl = new VideoErrorControl();
        }

        #region Implementation of IIntegrationBase

        /// <summary>
        /// Gives you access to the hosts interface 
        /// </summary>
        public IHostInterface HostInterface { get { return _hostInterface; } }

        /// <summary>
        /// Provides the required version number of the Host
        /// </summary>
        public int RequiredVersionNumber
        {
            get { return _requiredVersionNumber; }
        }

        /// <summary>
        /// The Name of this integration.
        /// </summary>
        public string IntegrationName
        {
            get { return _integrationName; }
        }
        #endregion

        #region Implementation of IDeviceViewer
        /// <summary>
        /// Shows the message in the error overlay and then throws, so a caller never continues past
        /// this call.
        /// </summary>
        void displayError(string message)
        {
            _errorControl.Show(message);
            throw new Exception(message);
        }

        /// <summary>
        /// Creates/Initialises any UI components that are required to allow for the viewing the device output.
        /// </summary>
        public bool InitialiseUI(Control parentPanel, IViewerNotification notifier)
        {
            // The licence check runs before any control is created, so an unlicensed host gets no
            // UI at all.
            Licensing.EnsureVersionLicensed(HostInterface, RequiredVersionNumber, false);
            _notifier = notifier;
            _cameraViewerControl = ClientControl.Instance.GenerateImageViewerControl(); 
            _cameraViewerControl.Anchor = AnchorStyles.None;
            _cameraViewerControl.Dock = DockStyle.Fill;
            parentPanel.Controls.Add(_cameraViewerControl);
            _errorControl.Initialise(_cameraViewerControl);
            
            _loggingOracle.LogVideoViewerInitialised(_deviceInfo);
            // The header strip is shown when at least one of the three overlay items is enabled.
            _cameraViewerControl.EnableVisibleHeader = _details.CameraName || _details.TimeStamp || _details.LiveIndicator;
            _cameraViewerControl.EnableVisibleCameraName = _details.CameraName;
            _cameraViewerControl.EnableVisibleTimeStamp = _details.TimeStamp;
            _cameraViewerControl.EnableVisibleLiveIndicator = _details.LiveIndicator;
            // Mouse PTZ on the image is turned off, so PTZ reaches the camera only through
            // SendPTZCommand.
            _cameraViewerControl.EnableMouseControlledPtz = false;

            _loggingOracle.LogVideoViewerOverlaysConfigured(_deviceInfo);

            _audioPlayerControl = ClientControl.Instance.GenerateAudioPlayerControl();
            parentPanel.Controls.Add(_audioPlayerControl);

            _speakerController = new OutgoingSpeakerController();
            // Captures the dispatcher of the thread calling InitialiseUI for the speaker
            // controller's UI work.
            _speakerController.UIDispatcher = Dispatcher.CurrentDispatcher;
            _speakerController.DoRetryConnect = true;

            _digitalPtzController = new DigitalPtzController(_cameraViewerControl);

            return true;
        }

        /// <summary>
        /// Connect to the device being viewed.
        /// </summary>
        /// <param name="wait">Wait for the device to connect shold pause execution until the device has connected.</param>
        /// <returns>True if device connected succesfully</returns>
        public bool Connect(bool wait)
        {
            // The parent recorder is registered with the SDK manager before the camera lookup that
            // depends on it.
            MilestoneSdkManager.RegisterDevice(_deviceInfo.ParentDevice);
            _loggingOracle.LogVideoViewerConnected(_deviceInfo);

            _cameraItem = MilestoneSdkManager.GetCameraItem(_deviceInfo, _details);
            // When no camera item is found, displayError throws, so _cameraItem is never used
            // while null below.
            if (_cameraItem == null)
            {
                displayError(TS.TranslateFS("Unable to get camera item for camera id '{0}' device '{1}' in integration '{2}'", 0, _deviceInfo.Name, IntegrationName));
            }
            
            _loggingOracle.LogVideoViewerCameraRetrieved(_deviceInfo);
            // Each Connect creates its own playback controller, so this viewer's playback position
            // stays independent of other viewers.
            _clientControlPlaybackController = ClientControl.Instance.GeneratePlaybackController();

            _cameraViewerControl.CameraFQID = _cameraItem.FQID;
            _cameraViewerControl.PlaybackControllerFQID = _clientControlPlaybackController;
            // The camera and playback controller FQIDs must be assigned before Initialize and
            // Connect are called on the viewer.
            _cameraViewerControl.Initialize();
            _cameraViewerControl.Connect();
            _cameraViewerControl.Selected = true;

            _loggingOracle.LogVideoViewerCameraConnected(_deviceInfo);
            // Receives every UpdateItemMessage; OnItemReceived keeps only those sent by this
            // viewer's playback controller.
            _onItemReceivedMessageFilter =
                EnvironmentManager.Instance.RegisterReceiver(
                    OnItemReceived,
                    new MessageIdFilter("UpdateItemMessage"));
            // InitAudio must run before RetrieveDeviceCapabilities, because the audio capabilities
            // depend on the microphone and speaker it finds.
            InitAudio();
            RetrieveDeviceCapabilities();

            // Result reflects only whether a camera item was resolved; the viewer's own connection
            // state is not checked.
            return IsConnected();
        }

        /// <summary>
        /// Forwards the message data, cast to DateTime and converted to local time, as the time of
        /// the latest frame; the cast assumes the message carries a DateTime.
        /// </summary>
        private object OnItemReceived(Message message, FQID dest, FQID sender)
        {
            if (sender?.ObjectId == _clientControlPlaybackController?.ObjectId)
                _notifier.NotifyReceivedFrame(((DateTime)message.Data).ToLocalTime());
            return null;
        }

        /// <summary>
        /// Is the IDeviceViewer connected to it's device.
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            // True once Connect has resolved a camera item; command methods use this as their
            // guard.
            return _cameraItem != null;
        }

        /// <summary>
        /// Destroyes the IDeviceViewer connection.
        /// </summary>
        public void DestroyConnection()
        {
            _digitalPtzController.Stop();
            // The message receiver is removed before the controls are torn down, so no frame
            // notifications arrive during disposal.
            if (_onItemReceivedMessageFilter != null)
                EnvironmentManager.Instance.UnRegisterReceiver(_onItemReceivedMessageFilter);

            if (_cameraViewerControl != null)
            {
                _cameraViewerControl.Disconnect();
                _cameraViewerControl.Close();
                _cameraViewerControl.Dispose();
            }

            if (_audioPlayerControl != null)
            {
                _audioPlayerControl.Disconnect();
                _audioPlayerControl.Close();
                _audioPlayerControl.Dispose();
            }

            if (_speakerController != null)
            {
                _speakerController.Close(100);
                _speakerController.Dispose();
            }

            _loggingOracle.LogVideoViewerDisconnected(_deviceInfo);
        }
        #endregion

        #region Implementation of ICCTVVideoViewer
        /// <summary>
        /// Put the IDeviceViewer in live mode. This does not mean that the video is live.
        /// (This is probably changing soon, attaching little meaning to this setting)
        /// </summary>
        public void SendLiveCommand()
        {
            // The error overlay is hidden and digital zoom is reset even when the viewer is
            // already live or not connected.
            _errorControl.Hide();
            _digitalPtzController.ResetDigitalPTZ();
            if (_currentStreamMode == StreamMode.StreamLive)
                return;
            if (!IsConnected())
                return;
            // Audio is disconnected before the mode switch; it has to be restarted with
            // AudioStartLive to play in live mode.
            SendAudioCommand(AudioCommand.AudioCease, 0);
            _loggingOracle.LogVideoViewerSwitchToLive(_deviceInfo);
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.System.ModeChangeCommand, Mode.Live), _clientControlPlaybackController);
            // Recording the mode makes a repeated live command return early and makes the next
            // playback command switch back to review.
            _currentStreamMode = StreamMode.StreamLive;
        }

        /// <summary>
        /// Send commands to the IDevieViewer to have it take action on the current player.
        /// </summary>
        /// <param name="request">The request to send to the device player.</param>
        public void SendPlaybackCommand(AdvancedCCTVPlaybackControlRequest request)
        {
            // Each playback command first builds commandData, then optionally jumps to a time, and
            // sends commandData last.
            _errorControl.Hide();
            _loggingOracle.LogVideoViewerPlaybackCommand(_deviceInfo, request.Command);
            var commandData = new PlaybackCommandData();
            switch (request.Command)
            {
                case PlaybackCommand.Stop:
                    commandData.Command = PlaybackCommandData.Stop;
                    break;
                case PlaybackCommand.PlayForward:
                    commandData.Command = PlaybackCommandData.PlayForward;
                    commandData.Speed = 1;
                    break;
                case PlaybackCommand.StepForward:
                    // Playback is stopped before the single-frame step, so stepping works from a
                    // paused position instead of adding to ongoing play.
                    EnvironmentManager.Instance.SendMessage(new Message("ControlPlaybackMessage", new PlaybackCommandData() { Command = PlaybackCommandData.Stop }), _clientControlPlaybackController);
                    commandData.Command = PlaybackCommandData.FrameForward;
                    break;
                case PlaybackCommand.StepReverse:
                    EnvironmentManager.Instance.SendMessage(new Message("ControlPlaybackMessage", new PlaybackCommandData() { Command = PlaybackCommandData.Stop }), _clientControlPlaybackController);
                    commandData.Command = PlaybackCommandData.FrameReverse;
                    break;
                case PlaybackCommand.FastForward:
                    commandData.Command = PlaybackCommandData.FastForward;
                    // A positive requested speed is used as is; zero or negative falls back to 4,
                    // so Speed 8 gives 8 and Speed 0 gives 4.
                    commandData.Speed = request.Speed > 0 ? request.Speed : 4;
                    break;
                case PlaybackCommand.Live:
                    SendLiveCommand();
                    return;
                case PlaybackCommand.PlayReverse:
                    commandData.Command = PlaybackCommandData.PlayReverse;
                    commandData.Speed = 1;
                    break;
                case PlaybackCommand.FastReverse:
                    // Fast reverse is sent as PlayReverse with a positive speed: a requested -8
                    // becomes 8, while zero or any positive value falls back to 4.
                    commandData.Command = PlaybackCommandData.PlayReverse;
                    commandData.Speed = request.Speed < 0 ? -request.Speed : 4;
                    break;
                case PlaybackCommand.GotoPlaybackTime:
                case PlaybackCommand.Snapshot:
                    // Both commands pause the viewer, so it shows the frame at the jump time sent
                    // below.
                    commandData.Command = PlaybackCommandData.Stop;
                    break;
                default:
                    // displayError throws, so an unsupported command never reaches the sends
                    // below.
                    displayError(TS.TranslateFS("Unsupported playback command '{0}' for device '{1}'", request.Command, _deviceInfo.Name));
                    break;
            }
            // Enters review mode when the viewer is not already in playback or an explicit time
            // was given. For example, PlayForward from live with no time jumps to now and plays at
            // speed 1, while a later PlayForward during playback with no time skips the jump.
            if (_currentStreamMode != StreamMode.StreamPlayback || request.GoToTime != DateTimeOffset.MinValue)
            {
                var goToTime = request.GoToTime != DateTimeOffset.MinValue ? request.GoToTime : DateTimeOffset.Now;
                SendAudioCommand(AudioCommand.AudioCease, 0);
                _loggingOracle.LogVideoViewerPlaybackTime(_deviceInfo, goToTime);
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.System.ModeChangeCommand, Mode.Review), _clientControlPlaybackController);
                // The target time is sent as UTC, so offsets in the request are resolved before
                // the controller sees the time.
                EnvironmentManager.Instance.SendMessage(new Message("ControlPlaybackMessage", new PlaybackCommandData() { Command = PlaybackCommandData.DirectToSpecificTime, DateTime = goToTime.UtcDateTime }), _clientControlPlaybackController);
                _currentStreamMode = StreamMode.StreamPlayback;
            }
            EnvironmentManager.Instance.SendMessage(new Message("ControlPlaybackMessage", commandData), _clientControlPlaybackController);
        }

        /// <summary>
        /// Convenience function to move the IDeviceViewer to the given time, and (optionally) start playback from that time.
        /// </summary>
        /// <param name="time">The time to move the viewer to.</param>
        /// <param name="startPlayback">Whether or not playback should be started from the given time.</param>
        public void GotoPlaybackTime(DateTime time, bool startPlayback)
        {
            // The DateTime converts implicitly to DateTimeOffset, where an Unspecified kind is
            // treated as local time; with startPlayback false the viewer pauses at that time.
            SendPlaybackCommand(new AdvancedCCTVPlaybackControlRequest() { Command = startPlayback ? PlaybackCommand.PlayForward : PlaybackCommand.GotoPlaybackTime, GoToTime = time });
        }

        /// <summary>
        /// Sets the mode of operation for the current IDeviceViewer.
        /// Most commonly used to set the playback mode of the viewer. Fires off an event
        /// to notify controling controller to change mode.
        /// Can be used for requesting a snapshot of the video too.
        /// </summary>
        /// <param name="command">The command to Process</param>
        public void SendPlaybackCommand(PlaybackCommand command)
        {
            SendPlaybackCommand(new AdvancedCCTVPlaybackControlRequest() { Command = command });
        }

        /// <summary>
        /// Always reports Stop, whatever _currentStreamMode holds.
        /// </summary>
        public PlaybackCommand GetPlaybackMode()
        {
            return PlaybackCommand.Stop;
        }

        public ExportCCTVFootageResult Export(ExportCCTVFootageRequest request)
        {
            // Export work is delegated, passing the recorder details and the image viewer control.
            return MilestoneFootageExporter.Export(request, _details, _loggingOracle, _cameraViewerControl);
        }

        public void SendPTZCommand(AdvancedCCTVPtzControlRequest request)
        {
            if (!IsConnected())
                return;

            _loggingOracle.LogVideoViewerPtzCommand(_deviceInfo, request);

            // In playback, or when the camera lacks physical PTZ, commands the digital controller
            // supports are applied as digital zoom and pan on the image.
            if (_currentStreamMode == StreamMode.StreamPlayback || !_capabilities.SupportsPhysicalPtz)
            {
                if (_digitalPtzController.IsSupportedCommand(request.Command))
                {
                    // StartMovement maps to argument 1 to begin the movement and 0 to end it.
                    _digitalPtzController.DigitalPtzCommand(request.Command, request.StartMovement ? 1 : 0);
                    return;
                }
            }

            // Everything not handled digitally goes to the camera's physical PTZ using the
            // recorder details.
            MilestonePTZController.SendPTZCommand(_loggingOracle, request, _details, _cameraItem);
        }

        #endregion

        public void SendPtzCommand(PtzCommand command, int argument)
        {
            // Any non-zero argument is treated as starting the movement.
            SendPTZCommand(new AdvancedCCTVPtzControlRequest(_deviceInfo, command, argument != 0));
        }

        public void GotoPtzPreset(int preset)
        {
            // The preset number is passed as its decimal string.
            SendPTZCommand(new AdvancedCCTVPtzControlRequest(_deviceInfo, preset.ToString()));
        }

        #region IAudioControl

        /// <summary>
        /// Set after the first InitAudio run so a later Connect does not search related devices or
        /// re-create the speaker connection again.
        /// </summary>
        private bool _audioControlInitialised;
        /// <summary>
        /// Cached volume on a 0 to 1 scale, kept in step with the audio player by VolumeSet.
        /// </summary>
        private double _audioVolume;
   
        public void SendAudioCommand(AudioCommand command, int argument)
        {
            if (!IsConnected())
                return;

            _loggingOracle.LogVideoViewerAudioCommand(_deviceInfo, command, argument);

            switch (command)
            {
                case AudioCommand.AudioStartLive:
                    // Audio follows the video mode: live audio when the viewer is live, recorded
                    // audio in any other mode.
                    _audioPlayerControl.Connect();
                    if (_currentStreamMode == StreamMode.StreamLive)
                    {
                        _audioPlayerControl.StartLive();
                    }
                    else
                    {
                        _audioPlayerControl.StartBrowse();
                    }

                    break;
                case AudioCommand.AudioCease:
                    _audioPlayerControl.Disconnect();
                    break;
                case AudioCommand.AudioSetVolume:
                    // The argument is a percentage: 50 gives 1.0 times 0.5, a volume of 0.5; the
                    // value is not clamped here.
                    VolumeSet(VOLUME_SET * (argument / 100.0));
                    break;
                case AudioCommand.AudioVolumeUp1:
                    VolumeIncrement(VOLUME_INCREMENT);
                    break;
                case AudioCommand.AudioVolumeDown1:
                    VolumeIncrement(-VOLUME_INCREMENT);
                    break;
                case AudioCommand.AudioSpeakerTransmitToServer:
                    // Transmit needs the speaker found by InitAudio; without it the command only
                    // logs a warning.
                    if (_serverSpeaker == null || _speakerController == null)
                    {
                        _loggingOracle.WriteToLog(IR.Logging.LogLevel.Warning, "Unable to communicate with speaker '" + _deviceInfo.Name + "' due to a missing speaker definition in Integriti!");
                        break;
                    }
                    // Only argument 1 starts transmitting; any other value stops it.
                    if (argument == 1)
                    {
                        _speakerController.TransmitStart();
                    }
                    else
                    {
                        _speakerController.TransmitStop();
                    }
                    break;
                default:
                    // Unrecognised commands throw rather than being ignored.
                    throw new Exception(string.Format("Unknown audio command '{0}' for device '{1}'", command, _deviceInfo.Name));
            }

        }

        /// <summary>
        /// Sets up the audio streams & viewer ready for playing audio.
        /// </summary>
        private void InitAudio()
        {
            if (_audioControlInitialised)
                return;
            _loggingOracle.LogVideoViewerAudioControlInitialising(_deviceInfo);
            // Only the first related microphone and the first related speaker are kept; later ones
            // of the same kind are skipped.
            var camRelatedAudio = _cameraItem.GetRelated();
            foreach (var relatedItem in camRelatedAudio)
            {
                if (_serverMicrophone == null && relatedItem.FQID.Kind == Kind.Microphone)
                {
                    _serverMicrophone = relatedItem;
                    _loggingOracle.WriteToLog(IR.Logging.LogLevel.Verbose, "Server Microphone found '" + _serverMicrophone.Name + "' for camera '" + _cameraItem.Name + "'");
                    _audioPlayerControl.MicrophoneFQID = _serverMicrophone.FQID;
                    _audioPlayerControl.Initialize();
                    // Continue skips the speaker check for an item already taken as the
                    // microphone.
                    continue;
                }

                if (_serverSpeaker == null && relatedItem.FQID.Kind == Kind.Speaker)
                {
                    _serverSpeaker = relatedItem;
                    _loggingOracle.WriteToLog(IR.Logging.LogLevel.Verbose, "Server Speaker found '" + _serverSpeaker.Name + "' for camera '" + _cameraItem.Name + "'");
                    // The speaker controller is closed before Init and Connect so it starts again
                    // on the newly found speaker.
                    _speakerController.Close(0);
                    _speakerController.Init(ClientControl.Instance.GeneratePcAudioRecorder());
                    _speakerController.Connect(_serverSpeaker.FQID, 0);
                }
            }
            // The cache starts from the player's current volume, so relative steps build on the
            // real level.
            _audioVolume = _audioPlayerControl.Volume;
            _audioControlInitialised = true;
        }
        /// <summary>
        /// Clamps the result to the range 0 to 1 and skips the update when already at that limit.
        /// For example, 0.95 plus 0.1 becomes 1.0, and a further step up at 1.0 returns without
        /// logging.
        /// </summary>
        private void VolumeIncrement(double increment)
        {
            var finalVol = _audioVolume + increment;
            if (finalVol <= 0)
            {
                if (_audioVolume == 0)
                {
                    return;
                }
                finalVol = 0;
            }
            else if (finalVol >= 1.0)
            {
                if (_audioVolume == 1.0)
                {
                    return;
                }
                finalVol = 1.0;
            }
            VolumeSet(finalVol);
        }

        /// <summary>
        /// Writes the player volume and the cache together, so the next relative step starts from
        /// this value.
        /// </summary>
        private void VolumeSet(double newVolume)
        {
            _audioPlayerControl.Volume = newVolume;
            _audioVolume = newVolume;
            _loggingOracle.LogVideoViewerAudioVolumeUpdated(_deviceInfo, _audioVolume);
        }

        /// <summary>
        /// Arbritrary at present, possibly needs to be settable
        /// </summary>
        private const double VOLUME_INCREMENT = 0.1;
        /// <summary>
        /// Full scale for AudioSetVolume, multiplied by the percentage fraction.
        /// </summary>
        private const double VOLUME_SET = 1.0;



        #endregion

       #region IAdvancedDeviceViewer

        /// <summary>
        /// method to retrieve basic capabilites about the device. Will determine what functionality should be available on client side
        /// </summary>
        private void RetrieveDeviceCapabilities()
        {
            // Rebuilt on every Connect; presets are the camera's children of kind Preset,
            // identified by their FQID string.
            var capabilities = new DeviceCapabilities();
            var camPresets = MilestoneSdkManager.FindChildrenOfKind(_cameraItem, Kind.Preset);
            
            capabilities.AvailablePresets = camPresets.Select(i=> new PtzPresetDetails(i.FQID.ToString(), i.Name)).ToList();

            // Listen and volume commands are advertised only when a related microphone was found.
            if (_serverMicrophone != null)
                capabilities.SupportedAudioCommands |= AudioCommand.AudioSetVolume | AudioCommand.AudioStartLive |
                                                       AudioCommand.AudioCease |
                                                       AudioCommand.AudioVolumeUp1 |
                                                       AudioCommand.AudioVolumeDown1;
            
            if (_serverSpeaker != null)
                capabilities.SupportedAudioCommands |= AudioCommand.AudioSpeakerTransmitToServer;

            // Export commands and the playback commands below are advertised for every camera
            // regardless of its hardware.
            capabilities.SupportedExportCommands = ExportCommand.Snapshot | ExportCommand.Export | ExportCommand.StopExport;

            capabilities.SupportedPlaybackCommands = PlaybackCommand.Live | PlaybackCommand.Stop | PlaybackCommand.PlayForward | PlaybackCommand.PlayReverse | PlaybackCommand.StepForward | PlaybackCommand.StepReverse | PlaybackCommand.FastReverse | PlaybackCommand.FastForward | PlaybackCommand.GotoPlaybackTime | PlaybackCommand.Snapshot;

            // Fixed list of speeds offered to the client, from -32 to 32, including 0 and half
            // speed.
            capabilities.SupportedPlaySpeeds = new List<double>
                {
                    -32
                    , -16
                    , -8
                    , -4
                    , -2
                    , -1
                    , -0.5
                    , 0
                    , 0.5
                    , 1
                    , 2
                    , 4
                    , 8
                    , 16
                    , 32
                };

            capabilities.SupportedPtzCommands = PtzCommand.ZoomIn | PtzCommand.ZoomOut | PtzCommand.ZoomStop |
                PtzCommand.FocusInStart | PtzCommand.FocusInStop | PtzCommand.FocusOutStart | PtzCommand.FocusOutStop |
                PtzCommand.MoveUpLeftStart | PtzCommand.MoveUpStart | PtzCommand.MoveUpRightStart |
                PtzCommand.MoveLeftStart | PtzCommand.CenterStop | PtzCommand.MoveRightStart |
                PtzCommand.MoveDownLeftStart | PtzCommand.MoveDownStart | PtzCommand.MoveDownRightStart |
                PtzCommand.MoveStop | PtzCommand.GotoPreset;

            // Physical PTZ is reported only when the property equals the exact string "True",
            // compared case-sensitively; a null Properties collection gives false.
            capabilities.SupportsPhysicalPtz = _cameraItem.Properties?["PTZSupported"] == bool.TrueString;

            _capabilities = capabilities;

        }

        /// <summary>
        /// returns currently available device capabilities
        /// </summary>
        /// <returns></returns>
        public DeviceCapabilities GetDeviceCapabilities(DeviceInfo deviceInfo)
        {
            // The deviceInfo argument is ignored; this returns the set built during Connect, which
            // is null before Connect.
            return _capabilities;
        }

        #endregion
    }
}
