/*
 * Translates an integration PTZ control request into Milestone platform messages addressed to a
 * camera item. SendPTZCommand tries two handlers in order. The first covers commands that act
 * once: home, a named preset, and an absolute position. The second covers stopping, which applies
 * when StartMovement is false. Only a start request for a directional, zoom, focus or iris command
 * reaches the main switch, which builds the move data and sends it. FindPresetById resolves a
 * preset from the camera's child items and is also callable on its own.
 */
namespace MilestoneCommon.PluginDescription
{
    using IR.Integration.Util;
    using IR.Integriti.Integration.Interface;
    using InterfaceTypes = IR.Integriti.Integration.Interface.InterfaceTypes;
    using Support;
    using System;
    using System.Linq;
    using VideoOS.Platform;
    using VideoOS.Platform.Messaging;

    public static class MilestonePTZController
    {
        public static void SendPTZCommand(LoggingOracle loggingOracle, AdvancedCCTVPtzControlRequest request, RecorderConnectionDetails connectionDetails, Item camera)
        {
            // Home, preset and absolute commands are fully handled here and never reach the move
            // logic below.
            if (SendNonPTZCameraCommand(loggingOracle, request, connectionDetails, camera))
            {
                return;
            }
            // When StartMovement is false, every command ends here, whether or not a message was
            // sent, so only start requests continue.
            if (SendNormalPtzMessageCommand(loggingOracle, request, connectionDetails, camera))
            {
                return;
            }

            // Each speed uses the request value when it is positive, otherwise the recorder's
            // configured value, then scales it from a 0–100 range to 0–1 and caps it at 1. For
            // example, a request PanSpeed of 0 with a configured 50 gives 0.5, and a request of
            // 150 gives 1.
            double panSpeed = Math.Min(((double)(request.PanSpeed > 0 ? request.PanSpeed : connectionDetails.PanSpeed) / 100), 1);
            double tiltSpeed = Math.Min(((double)(request.TiltSpeed > 0 ? request.TiltSpeed : connectionDetails.TiltSpeed) / 100), 1);
            double zoomSpeed = Math.Min(((double)(request.ZoomSpeed > 0 ? request.ZoomSpeed : connectionDetails.ZoomSpeed) / 100), 1);
            object data;

            switch (request.Command)
            {
                // Stop sends nothing on a start request; actual stopping is done by
                // SendNormalPtzMessageCommand when StartMovement is false.
                case InterfaceTypes.PtzCommand.Stop:
                    return;
                case InterfaceTypes.PtzCommand.UpLeft:
                    // Pan -1 moves left and 1 moves right, Tilt -1 moves up and 1 moves down, and
                    // an axis left unset is not moved.
                    data = new PTZMoveStartCommandData2
                    {
                        Pan = -1,
                        PanSpeed = panSpeed,
                        Tilt = -1,
                        TiltSpeed = tiltSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.Up:
                    data = new PTZMoveStartCommandData2
                    {
                        Tilt = -1,
                        TiltSpeed = tiltSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.UpRight:
                    data = new PTZMoveStartCommandData2
                    {
                        Pan = 1,
                        PanSpeed = panSpeed,
                        Tilt = -1,
                        TiltSpeed = tiltSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.Left:
                    data = new PTZMoveStartCommandData2
                    {
                        Pan = -1,
                        PanSpeed = panSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.Right:
                    data = new PTZMoveStartCommandData2
                    {
                        Pan = 1,
                        PanSpeed = panSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.DownLeft:
                    data = new PTZMoveStartCommandData2
                    {
                        Pan = -1,
                        PanSpeed = panSpeed,
                        Tilt = 1,
                        TiltSpeed = tiltSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.Down:
                    data = new PTZMoveStartCommandData2
                    {
                        Tilt = 1,
                        TiltSpeed = tiltSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.DownRight:
                    data = new PTZMoveStartCommandData2
                    {
                        Pan = 1,
                        PanSpeed = panSpeed,
                        Tilt = 1,
                        TiltSpeed = tiltSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.ZoomUp:
                    data = new PTZMoveStartCommandData2
                    {
                        Zoom = 1,
                        ZoomSpeed = zoomSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.ZoomDown:
                    data = new PTZMoveStartCommandData2
                    {
                        Zoom = -1,
                        ZoomSpeed = zoomSpeed,
                    };
                    break;

                case InterfaceTypes.PtzCommand.FocusNear:
                    // Focus and iris use the platform's predefined PTZMoveStartCommandData values
                    // rather than speed-scaled PTZMoveStartCommandData2 objects.
                    data = PTZMoveStartCommandData.FocusNear;
                    break;

                case InterfaceTypes.PtzCommand.FocusFar:
                    data = PTZMoveStartCommandData.FocusFar;
                    break;

                case InterfaceTypes.PtzCommand.IrisClose:
                    data = PTZMoveStartCommandData.IrisClose;
                    break;

                case InterfaceTypes.PtzCommand.IrisOpen:
                    data = PTZMoveStartCommandData.IrisOpen;
                    break;

                // Any command not listed, including one the earlier handlers declined, is rejected
                // with an exception naming the command and device.
                default: throw new Exception($"PTZ Command [{request.Command}] for device [{request.DeviceInfo.Name}] is not supported in Milestone integration");
            }

            // Every command reaching this switch matches one case, because Stop returned and
            // unknown commands threw above. Parametrised moves and predefined focus or iris moves
            // need different message ids.
            switch (request.Command)
            {
                case InterfaceTypes.PtzCommand.Up:
                case InterfaceTypes.PtzCommand.Down:
                case InterfaceTypes.PtzCommand.Left:
                case InterfaceTypes.PtzCommand.Right:
                case InterfaceTypes.PtzCommand.DownLeft:
                case InterfaceTypes.PtzCommand.DownRight:
                case InterfaceTypes.PtzCommand.UpLeft:
                case InterfaceTypes.PtzCommand.UpRight:
                case InterfaceTypes.PtzCommand.ZoomUp:
                case InterfaceTypes.PtzCommand.ZoomDown:
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.PTZMoveStartWithParamsCommand, data), camera.FQID);
                    break;

                case InterfaceTypes.PtzCommand.IrisOpen:
                case InterfaceTypes.PtzCommand.IrisClose:
                case InterfaceTypes.PtzCommand.FocusFar:
                case InterfaceTypes.PtzCommand.FocusNear:
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.PTZMoveStart, data), camera.FQID);
                    break;
            }
        }

        /// <summary>
        /// Returns false only for a start request, passing it on to the move logic. Every stop
        /// request returns true, even when no message is sent.
        /// </summary>
        private static bool SendNormalPtzMessageCommand(LoggingOracle loggingOracle, AdvancedCCTVPtzControlRequest request, RecorderConnectionDetails connectionDetails, Item camera)
        {
            if (request.StartMovement)
            {
                return false;
            }
            switch (request.Command)
            {
                case InterfaceTypes.PtzCommand.Up:
                case InterfaceTypes.PtzCommand.Down:
                case InterfaceTypes.PtzCommand.Left:
                case InterfaceTypes.PtzCommand.Right:
                case InterfaceTypes.PtzCommand.DownLeft:
                case InterfaceTypes.PtzCommand.DownRight:
                case InterfaceTypes.PtzCommand.UpLeft:
                case InterfaceTypes.PtzCommand.UpRight:
                case InterfaceTypes.PtzCommand.ZoomUp:
                case InterfaceTypes.PtzCommand.ZoomDown:
                    // One stop message ends pan, tilt and zoom movement alike, so no direction
                    // data is needed.
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.PTZMoveStopCommand), camera.FQID);
                    return true;

                case InterfaceTypes.PtzCommand.FocusFar:
                case InterfaceTypes.PtzCommand.FocusNear:
                    // Focus is ended by sending PTZMoveStart with an empty string as its data
                    // instead of a stop command.
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.PTZMoveStart, ""), camera.FQID);
                    return true;

                // Iris, Stop and any other command send nothing on release, but still count as
                // handled.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns true when the command was a one-shot action handled here, and false for
        /// everything else so the caller keeps going.
        /// </summary>
        private static bool SendNonPTZCameraCommand(LoggingOracle loggingOracle, AdvancedCCTVPtzControlRequest request, RecorderConnectionDetails connectionDetails, Item camera)
        {
            switch (request.Command)
            {
                case InterfaceTypes.PtzCommand.Home:
                    // The home position is looked up as a preset, using an identifier read from
                    // the string resources.
                    var homePreset = FindPresetById(loggingOracle, request.DeviceInfo, camera, StringResources.ReadString(9637));
                    // A missing home preset is reported to the caller as handled, with no error.
                    // FindPresetById has already logged the failure.
                    if (homePreset == null) return true;
                    // Presets are fired by sending a trigger message to the preset's FQID, not to
                    // the camera.
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.TriggerCommand), homePreset);
                    return true;

                case InterfaceTypes.PtzCommand.Preset:
                    var preset = FindPresetById(loggingOracle, request.DeviceInfo, camera, request.PresetIdentifier);
                    // Unlike home, a missing requested preset is an error, and the message
                    // includes the identifier that was asked for.
                    if (preset == null) throw new Exception(StringResources.ReadString(9640) + request.PresetIdentifier);
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.TriggerCommand), preset);
                    return true;

                case InterfaceTypes.PtzCommand.AbsolutePosition:
                    // Absolute coordinates and speed are passed through from the request
                    // unchanged, with no scaling or clamping.
                    var data = new PTZMoveAbsoluteCommandData
                    {
                        Pan = request.AbsolutePositionX,
                        Tilt = request.AbsolutePositionY,
                        Zoom = request.AbsolutePositionZ,
                        Speed = request.AbsoluteSpeed
                    };
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.PTZMoveAbsoluteCommand, data), camera.FQID);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the preset's FQID, or null after logging when nothing matches.
        /// </summary>
        public static FQID FindPresetById(LoggingOracle loggingOracle, InterfaceTypes.DeviceInfo device, Item camera, string presetIdentifier)
        {
            var children = camera.GetChildren();
            // A child matches when either its full FQID string or its object id string equals the
            // identifier exactly.
            var possiblePreset = children.FirstOrDefault(_ => _.FQID.ToString() == presetIdentifier || _.FQID.ObjectIdString == presetIdentifier);
            if (possiblePreset == null)
            {
                // If no child matches, a numeric identifier is read as a 1-based position among
                // the children. For example, "2" with three children selects children[1], while
                // "0" or "4" selects nothing.
                if (int.TryParse(presetIdentifier, out int i))
                {
                    if (i > 0 && children.Count >= i)
                    {
                        possiblePreset = children[i - 1];
                    }
                }
            }

            if (possiblePreset != null)
            {
                return possiblePreset.FQID;
            }

            loggingOracle.LogVideoViewerPtzPresetNotExist(device, presetIdentifier);
            return null;
        }

    }
}
