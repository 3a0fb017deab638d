/*
 * Runs Milestone commands for a device: a trigger event, a PTZ preset, adding an alarm or updating
 * an alarm. Each call first checks licensing, finds the recorder device, reads its serialized
 * connection details and builds a logger at the recorder's verbosity. The SDK work then runs as an
 * action inside ExecuteSdkCommand, which registers the recorder connection first and removes it
 * afterwards unless persisted connection is on. The static IntegrationName is overwritten on every
 * call and read by later log and error messages. A missing item inside an action is logged or
 * skipped, and the handled case still returns true.
 */
using IR.Integration.Util;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Logging;
using IR.Util;
using System;

namespace MilestoneCommon.PluginDescription
{
    public static class MilestoneCommandInvoker
    {
        /// <summary>
        /// Holds the integration name from the most recent InvokeCommand call, so calls that
        /// overlap with different names share whichever value was set last.
        /// </summary>
        public static string IntegrationName { get; set; }

        public static bool InvokeCommand(DeviceInfo deviceInfo, MilestoneCommandType commandType, BaseCommand commandData, string integrationName, IHostInterface hostInterface, int requiredVersionNumber)
        {
            // Set before any other step so the connection-failure message in ExecuteSdkCommand
            // names this integration.
            IntegrationName = integrationName;

            // Runs first, ahead of any deserialization, logging or SDK connection.
            Licensing.EnsureVersionLicensed(hostInterface, requiredVersionNumber, false);

            // A command may target the recorder itself or a child device such as a camera, but
            // only the recorder carries connection details. A child device therefore uses its
            // ParentDevice, and a child with a null parent fails on the next line.
            var recorderDevice = 
                deviceInfo.DeviceType == DeviceType.VideoRecorder ? deviceInfo : deviceInfo.ParentDevice;

            // The recorder's Attributes hold serialized MilestoneRecorderData, and its Details
            // supply the log verbosity, the server address and what camera lookups need.
            var recorderInfo = SerializeHelper.DeserializeItem<MilestoneRecorderData>(recorderDevice.Attributes).Details;

            var log = new LoggingOracle(integrationName, hostInterface, recorderInfo.LogVerbosity);

            switch (commandType)
            {
                case MilestoneCommandType.TriggerEvent:
                    {
                        // The `as` cast gives null when commandData is another type, and the next
                        // line dereferences it. A mismatched command payload therefore throws
                        // NullReferenceException.
                        var commandDetails = commandData as MilestoneEventCommand;

                        log.LogInvokeCommand(deviceInfo, nameof(MilestoneCommandType.TriggerEvent), $"Event ID * {commandDetails.EventFQID}");

                        ExecuteSdkCommand(log, recorderDevice, () =>
                        {
                            // If no configuration item matches the event FQID, nothing is posted
                            // and nothing is logged.
                            var eventItem = VideoOS.Platform.Configuration.Instance.GetItem(commandDetails.EventFQID);

                            if (eventItem == null)
                            {
                                return;
                            }

                            var msg = new VideoOS.Platform.Messaging.Message(VideoOS.Platform.Messaging.MessageId.Control.TriggerCommand);

                            VideoOS.Platform.EnvironmentManager.Instance.PostMessage(msg, eventItem.FQID);
                        });

                        return true;
                    }
                case MilestoneCommandType.PtzPreset:
                    {
                        var commandDetails = commandData as MilestonePtzComamndData;

                        log.LogInvokeCommand(deviceInfo, nameof(MilestoneCommandType.PtzPreset), $"PtzId * {commandDetails.PtzId}");

                        ExecuteSdkCommand(log, recorderDevice, () =>
                        {
                            // A camera that can't be found is logged at Information level and the
                            // preset is not sent.
                            var cameraItem = MilestoneSdkManager.GetCameraItem(deviceInfo, recorderInfo);

                            if (cameraItem == null)
                            {
                                log.WriteToLog(LogLevel.Information, $"Milestone camera not found on server ({IntegrationName}). Ensure the camera is enabled on the Milestone server. Device * {deviceInfo.Name}");
                                return;
                            }

                            MilestonePTZController.SendPTZCommand(log, new AdvancedCCTVPtzControlRequest(deviceInfo, commandDetails.PtzId), recorderInfo, cameraItem);
                        });

                        return true;
                    }
                case MilestoneCommandType.AddAlarm:
                    {
                        var commandDetails = commandData as MilestoneAddAlarmCommand;

                        log.LogInvokeCommand(deviceInfo, nameof(MilestoneCommandType.AddAlarm), commandDetails.Message);

                        ExecuteSdkCommand(log, recorderDevice, () =>
                        {
                            var cameraItem = MilestoneSdkManager.GetCameraItem(deviceInfo, recorderInfo);

                            // When no camera is found, the alarm is not sent.
                            if (cameraItem == null)
                            {
                                log.WriteToLog(LogLevel.Warning, "Milestone camera not found on server (" + recorderDevice.Name + "), using Server as source.  Ensure the camera is enabled on the Milestone server. Device * " + deviceInfo.Name);
                                return;
                            }

                            // An empty start time leaves MinValue, which the header below turns
                            // into DateTime.UtcNow. An unparsable string such as "abc" becomes
                            // local now. A parsed value is converted with ToUniversalTime.
                            DateTime alarmTime = DateTime.MinValue;
                            if (!string.IsNullOrWhiteSpace(commandDetails.StartTime))
                            {
                                if (!DateTime.TryParse(commandDetails.StartTime, out alarmTime))
                                    alarmTime = DateTime.Now;
                            }

                            // An empty ID leaves Guid.Empty, and the header replaces it with a new
                            // Guid. An invalid ID also gets a new Guid. A valid one is kept as the
                            // alarm's ID.
                            Guid alarmGuid = Guid.Empty;

                            if (!string.IsNullOrWhiteSpace(commandDetails.ID))
                            {
                                if (!Guid.TryParse(commandDetails.ID, out alarmGuid))
                                    alarmGuid = Guid.NewGuid();
                            }

                            var eventSource = new VideoOS.Platform.Data.EventSource
                            {
                                FQID = cameraItem.FQID,
                                Name = cameraItem.Name
                            };
                            var eventHeader = new VideoOS.Platform.Data.EventHeader
                            {
                                Timestamp = (alarmTime != DateTime.MinValue)? alarmTime.ToUniversalTime() : DateTime.UtcNow, 
                                ID = (alarmGuid != Guid.Empty)? alarmGuid : Guid.NewGuid(),
                                Priority = commandDetails.Priority,
                                Source = eventSource,
                                Message = commandDetails.Message
                            };

                            // State 1 and StateName "New" are set together to mark a freshly
                            // raised alarm.
                            var alarm = new VideoOS.Platform.Data.Alarm
                            {
                                AssignedTo = commandDetails.AssignedTo,
                                EventHeader = eventHeader,
                                State = 1,
                                StateName = "New"
                            };

                            VideoOS.Platform.EnvironmentManager.Instance.SendMessage(
                                new VideoOS.Platform.Messaging.Message("AddAlarm") { Data = alarm } );
                        });

                        return true;
                    }
                case MilestoneCommandType.UpdateAlarm:
                    {
                        var commandDetails = commandData as MilestoneUpdateAlarmCommand;

                        log.LogInvokeCommand(deviceInfo, nameof(MilestoneCommandType.UpdateAlarm), commandDetails.ID);

                        ExecuteSdkCommand(log, recorderDevice, () =>
                        {
                            // Updates go through the server's alarm client rather than a camera,
                            // so only the server item is needed.
                            var serverItem = MilestoneSdkManager.GetServerItem(recorderInfo);

                            if (serverItem == null)
                            {
                                log.WriteToLog(LogLevel.Warning, $"Milestone server not found for recorder * {recorderDevice.Name}. Ensure connection to server is correct and that the server is online, address * {recorderInfo.Address}");
                                return;
                            }

                            var alarmClient = new VideoOS.Platform.Proxy.AlarmClient.AlarmClientManager().GetAlarmClient(serverItem.FQID.ServerId);

                            if (alarmClient == null)
                            {
                                log.WriteToLog(LogLevel.Warning, $"Milestone server not found for recorder * {recorderDevice.Name}. Ensure connection to server is correct and that the server is online, address * {recorderInfo.Address}");
                                return;
                            }

                            // Unlike AddAlarm, an empty or invalid ID is not skipped here. The
                            // update is sent for a freshly generated Guid instead.
                            Guid alarmGuid;
                            if (Guid.TryParse(commandDetails.ID, out alarmGuid) == false)
                                alarmGuid = Guid.NewGuid();

                            // State and priority are passed as ints, and the update timestamp is
                            // always the current UTC time.
                            alarmClient.UpdateAlarm(alarmGuid, commandDetails.Text, (int)commandDetails.State, (int)commandDetails.Priority,
                                                    DateTime.UtcNow, commandDetails.AssignedTo);
                            // This is reached only if UpdateAlarm returns without throwing.
                            alarmClient.CloseClient();
                        });

                        return true;
                    }
                default:
                    // By this point licensing has been checked and the logger built;
                    // IntegrationName has also been overwritten.
                    throw new Exception("Command type is not handled: " + Misc.GetDescription(commandType));
            }
        }

        /// <summary>
        /// Wraps one SDK action for a recorder: register, log connected, run, log executed, then
        /// disconnect if persisted connection is off. A failed registration throws before the
        /// action runs. If the action throws, the later logging and the disconnect are skipped.
        /// </summary>
        private static void ExecuteSdkCommand(LoggingOracle log, DeviceInfo deviceInfo, Action toRun)
        {
            if (MilestoneSdkManager.RegisterDevice(deviceInfo) == false)
            {
                throw new Exception($"Milestone server connection not found ({IntegrationName}). Ensure connection to server is correct and that the server is online, device * {deviceInfo.Name}");
            }

            log.LogInvokeCommandConnected(deviceInfo);

            toRun();

            log.LogInvokeCommandExecuted(deviceInfo);

            //  Disconnect the SDK only if Persisted Connection is disabled.  
            if (!MilestonePersistedConnection.PersistedConnectionEnabled(deviceInfo.ID))
            { 
                // Persistence is looked up by recorder ID. When it is enabled, the connection
                // stays registered for the next command.
                MilestoneSdkManager.RemoveConnection(deviceInfo.ID);
                log.LogInvokeCommandDisconnected(deviceInfo);
            }
        }
    }    
}
