using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Integration.Util;
using IR.Logging;
using IR.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using Transitions = IR.Integriti.Integration.Interface.Transitions;

namespace MilestoneCommon.PluginDescription
{
    #region Milestone connection details to hold most stuff.
    /// <summary>
    /// Static manager for Milestone persisted connections. Each connection is either active, or
    /// inactive and waiting for the polling timer to reconnect it. ConnectionsByRecorderId maps a
    /// recorder server id to its connection so that incoming messages can be routed.
    /// </summary>
    public class MilestonePersistedConnection
    {
        #region ConnectionDetails
        /// <summary>
        /// State kept for one recorder connection: login details, server id, message communication
        /// and the objects returned when its filters were registered.
        /// </summary>
        public class MilestoneConnectionDetails : ConnectionDetails
        {
            /// <summary>
            /// The details required to login to the recorder.
            /// </summary>
            public RecorderConnectionDetails LoginDetails{get;set;}

            /// <summary>
            /// The server id this connection is connected to.
            /// </summary>
            public ServerId ServerId { get; set; }


            /// <summary>
            /// The callback object that is returned when subscribing to the events.
            /// </summary>
            public object EventCallbackObject { get; set; }

            /// <summary>
            /// The callback object returned when subscribing to alarms
            /// </summary>
            public object AlarmCallbackObject { get; set; }

            /// <summary>
            /// The callback object returned when subscribing to device states.
            /// </summary>
            public object DeviceStateCallbackObject { get; set; }

            /// <summary>
            /// The message communication object used to communicate between the server and the client.
            /// </summary>
            public MessageCommunication MessageCommunication { get; set; }

            /// <summary>
            /// The list of events snapshots to save to the Integriti Event Evidence.
            /// </summary>
            public List<SupportedSnapshotEvents> AutoSaveEventSnapshotsToEvidence { get; set; }

            /// <summary>
            /// Whether the connection subscribed to events - done if the message comms reports it connected.
            /// </summary>
            public bool SubscribedToEvents { get; set; }

            /// <summary>
            /// The LPR Interface for the plugin.
            /// </summary>
            public ILicencePlateRecognitionInterface LprInterface { get; set; }

            public MilestoneConnectionDetails(RecorderConnectionDetails loginDetails, List<SupportedSnapshotEvents> autoSaveEventSnapshotsToEvidence)
            {
                // Both arguments are required. Null throws instead of failing later when events
                // arrive.
                LoginDetails = loginDetails ?? throw new ArgumentNullException(nameof(loginDetails));
                AutoSaveEventSnapshotsToEvidence = autoSaveEventSnapshotsToEvidence ?? throw new ArgumentNullException(nameof(autoSaveEventSnapshotsToEvidence));
            }
        }
        #endregion ConnectionDetails

        #region Fields

        /// <summary>
        /// The dictionary of currently running persisted connections.
        /// </summary>
        internal static readonly ConcurrentDictionary<Guid, MilestoneConnectionDetails> ActiveConnections = new ConcurrentDictionary<Guid, MilestoneConnectionDetails>();

        /// <summary>
        /// Connections that were lost or failed to start, kept here so PollingTimer can retry them.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, MilestoneConnectionDetails> InactivePersistedConnections = new ConcurrentDictionary<Guid, MilestoneConnectionDetails>();

        /// <summary>
        /// Keyed by the recorder's server id so alarm, event and device state callbacks can find
        /// their connection.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, MilestoneConnectionDetails> ConnectionsByRecorderId = new ConcurrentDictionary<Guid, MilestoneConnectionDetails>();

        /// <summary>
        /// Guards InactivePersistedConnections so a retry pass and StopPersistedConnection don't
        /// interleave.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// Created with an infinite due time, so the timer stays idle until
        /// DeActivatePersistedConnection calls Change. After that it keeps firing every 60 seconds.
        /// When nothing is inactive, each tick just walks an empty list.
        /// </summary>
        private static readonly Timer Timer = new Timer(PollingTimer, null, Timeout.Infinite, 60000);

        /// <summary>
        /// The supported transitions that can be found on milestone event strings.
        /// </summary>
        public static readonly Dictionary<string, Transitions> SupportedTransitions = new Dictionary<string, Transitions>();

        /// <summary>
        /// The Integration name - used for logging when the connection has errored.
        /// </summary>
        private static string _integrationName;

        #endregion Fields

        #region Constructor / Shutdown / Initialize
        static MilestonePersistedConnection()
        {
            // Fills the transition table before any callback can call GetTransitionValue.
            PopulateSupportedTransitions();
        }

        /// <summary>
        /// Initializes the connection messaging pipe and about to connection events.
        /// </summary>
        public static void Initialize()
        {
            // Must run before any connection is started. Callbacks are only registered from this
            // handler.
            MessageCommunicationManager.ConnectionStateChangedEvent += HandleConnectionStateChangedEvent;
        }

        /// <summary>
        /// Stops listening for connection state changes.
        /// </summary>
        public static void Shutdown()
        {
            // Only detaches the handler. Connections and the polling timer are left as they are.
            MessageCommunicationManager.ConnectionStateChangedEvent -= HandleConnectionStateChangedEvent;
        }
        #endregion Constructor / Shutdown / Initialize


        /// <summary>
        /// Property accessor for setting the last integration name the server started with.
        /// </summary>
        public static string IntegrationName
        {
            get => _integrationName;
            set => _integrationName = value;
        }

        /// <summary>
        /// Determines if persisited connections are enabled for the specified Recorder device Id.
        /// </summary>
        /// <param name="deviceId">The device id to check for.</param>
        /// <returns>True or false if persisted connections are enabled for the particular recorder.</returns>
        public static bool PersistedConnectionEnabled(Guid deviceId)
        {
            // An inactive connection that is waiting to be retried also counts as enabled.
            return ActiveConnections.ContainsKey(deviceId) || InactivePersistedConnections.ContainsKey(deviceId);
        }

        /// <summary>
        /// Begin persisted connection to Milestone.  The connection properties are stored in the 
        /// device attributes of the specified LED or recorder device info object.
        /// </summary>
        /// <param name="deviceInfo">The LED or recorder device info object.</param>
        /// <param name="hostInterface">The host interface object.</param>
        public static void BeginPersistedConnection(DeviceInfo deviceInfo, IHostInterface hostInterface, string integrationName, ILicencePlateRecognitionInterface lprInterface)
        {
            // Set even when the connection already exists. The name is static and shared by all
            // connections, so the last caller wins.
            IntegrationName = integrationName;

            // A device that is already active or inactive is left alone. Changed attributes only
            // take effect after StopPersistedConnection.
            if (PersistedConnectionEnabled(deviceInfo.ID))
            {
                return;
            }

            var connectionDetails = GetConnectionDetails(deviceInfo, hostInterface, integrationName, lprInterface);
            // The entry is stored before connecting. A failed first attempt therefore passes
            // DeActivatePersistedConnection's ActiveConnections check and is parked as inactive
            // for the polling timer to retry.
            ActiveConnections[connectionDetails.Id] = connectionDetails;

            // ConnectToRecorder does not register any callbacks. Alarm, event and device state
            // filters are only registered once HandleConnectionStateChangedEvent sees the
            // communication object connected, which needs Initialize to have been called.
            if (!ConnectToRecorder(connectionDetails))
            {
                // something went wrong.. 
                DeActivatePersistedConnection(connectionDetails, false);
            }

        }
        /// <summary>
        /// Gets persisted connection details for Milestone.  The connection properties are stored in the 
        /// device attributes of the specified LED or recorder device info object.
        /// </summary>
        /// <param name="deviceInfo">The LED or recorder device info object.</param>
        private static MilestoneConnectionDetails GetConnectionDetails(DeviceInfo deviceInfo, IHostInterface hostInterface, string integrationName, ILicencePlateRecognitionInterface lprInterface)
        {
            // The recorder settings come from the device's serialized attributes. Details supplies
            // the login, log verbosity and auto save list.
            var recorderData = SerializeHelper.DeserializeItem<MilestoneRecorderData>(deviceInfo.Attributes);

            return new MilestoneConnectionDetails(recorderData.Details, Misc.ConvertCommaSeparatedStringToEnumList<SupportedSnapshotEvents>(recorderData.Details.AutoSaveEventSnapshotsToEvidence))
            {
                Id = deviceInfo.ID,
                Device = deviceInfo,
                LoggingOracle = new LoggingOracle(integrationName, hostInterface, recorderData.Details.LogVerbosity),
                LprInterface = lprInterface
            };
        }

        /// <summary>
        /// Connects to the Milestone recorder.
        /// </summary>
        /// <returns>True or False - true if PersistedConnection has connected.</returns>
        private static bool ConnectToRecorder(MilestoneConnectionDetails connectionDetails)
        {
            var persistedConnectedSuccess = false;

            try
            {
                // Steps run in order. A failure stops at that step, and the earlier steps stay in
                // place until StopConnection runs.
                ValidateSdkIsLoaded(connectionDetails);
                GetCommunicationObject(connectionDetails);
                PopulateDeviceMap(connectionDetails);

                persistedConnectedSuccess = true;

                connectionDetails.LoggingOracle.LogPersistedConnectionStarted(connectionDetails.Device);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a false result, so callers decide whether
                // to deactivate or retry.
                connectionDetails.LoggingOracle.LogPersistedConnectionFailedToBegin(connectionDetails.Device, ex);
            }

            return persistedConnectedSuccess;
        }

        /// <summary>
        /// Checks whether the Milestone SDK has been loaded.
        /// </summary>
        /// <param name="ConnectionDetails">The persisted connection</param>
        private static void ValidateSdkIsLoaded(MilestoneConnectionDetails ConnectionDetails)
        {
            // A false result from RegisterDevice is turned into an exception so ConnectToRecorder
            // reports the failure.
            if (!MilestoneSdkManager.RegisterDevice(ConnectionDetails.Device))
            {
                throw new Exception(IR.Util.TS.Translate("Integration_MilestonePersistedConnection_FailedToInitializeMilestone_Message", IntegrationName, ConnectionDetails.Device.Name));
            }
        }

        /// <summary>
        /// Gets an initialized MessageCommunication object used to interact with the recorder.
        /// </summary>
        /// <param name="connectionDetails">The persisted connection used for this integration.</param>
        private static void GetCommunicationObject(MilestoneConnectionDetails connectionDetails)
        {
            connectionDetails.LoggingOracle.WriteToLog(LogLevel.Information, $"Getting message communication object for {connectionDetails.LoginDetails.Name}");

            var serverItem = MilestoneSdkManager.GetServerItem(SerializeHelper.DeserializeItem<MilestoneRecorderData>(connectionDetails.Device.Attributes).Details) ?? throw new Exception($"Failed to find recorder device {connectionDetails.Device.Name} at {connectionDetails.LoginDetails.Address}");

            // convert the id for this just to easily store in the dictionary
            connectionDetails.ServerId = serverItem.FQID.ServerId;
            // Registered before MessageCommunicationManager.Start so that a connection state event
            // raised once communication starts can be matched back to this connection. The key is
            // the server id, so a second device pointing at the same server replaces this entry.
            ConnectionsByRecorderId[serverItem.FQID.ServerId.Id] = connectionDetails;

            // start communications
            MessageCommunicationManager.Start(serverItem.FQID.ServerId);

            // get the comms object.
            connectionDetails.MessageCommunication = MessageCommunicationManager.Get(serverItem.FQID.ServerId);

            // The hash code matches the one logged by HandleConnectionStateChangedEvent, so the
            // two log lines can be matched up.
            connectionDetails.LoggingOracle.WriteToLog(LogLevel.Information, $"Connected to messaging object {connectionDetails.MessageCommunication.GetHashCode()}");
        }

        /// <summary>
        /// Populates the dictionary of this and all children devices for this milestone recorder specified.
        /// </summary>
        /// <param name="connectionDetails">The persisted connection to use for the integration.</param>
        private static void PopulateDeviceMap(MilestoneConnectionDetails connectionDetails)
        {
            foreach (var childDevice in connectionDetails.Device.ChildrenDevices)
            {
                // Keyed by the child's DeviceId. Callbacks look devices up by the Milestone object
                // id, so the two must match. A later child with the same id replaces the earlier
                // one.
                connectionDetails.DeviceMap[childDevice.DeviceId] = childDevice;
            }
        }

        /// <summary>
        /// Registers call backs for events from the server back to the integration.
        /// </summary>
        /// <remarks>
        /// Registers alarm, event and device state callbacks.
        /// </remarks>
        /// <param name="ConnectionDetails">The persisted connections to use for the integration.</param>
        private static void RegisterCallbacks(MilestoneConnectionDetails ConnectionDetails)
        {
            // Alarms here - separate events could be supported but this keeps it simple.
            ConnectionDetails.AlarmCallbackObject = ConnectionDetails.MessageCommunication.RegisterCommunicationFilter(OnAlarmReceived, new CommunicationIdFilter(MessageId.SubscribeAlarm));
            ConnectionDetails.LoggingOracle.LogPersistedConnectionSubscribedAlarms(ConnectionDetails.Device);

            // Events here
            ConnectionDetails.EventCallbackObject = ConnectionDetails.MessageCommunication.RegisterCommunicationFilter(OnEventReceived, new CommunicationIdFilter(MessageId.SubscribeEvent));
            ConnectionDetails.LoggingOracle.LogPersistedConnectionSubscribedEvents(ConnectionDetails.Device);

            // Set before the device state subscription, so a failure there doesn't cause
            // HandleConnectionStateChangedEvent to register the alarm and event filters again.
            ConnectionDetails.SubscribedToEvents = true;

            // Device States here
            ConnectionDetails.LoggingOracle.WriteToLog(LogLevel.Information, $"Subscribing to device states for connection {ConnectionDetails.LoginDetails.Name}");

            var filter = new CommunicationIdFilter(MessageId.SubscribeDeviceState);
            // The device state filter is registered before UpdateAllDeviceStates sends its
            // request, so the states the recorder sends back have a receiver.
            ConnectionDetails.DeviceStateCallbackObject = ConnectionDetails.MessageCommunication.RegisterCommunicationFilter(OnDeviceStateChangeReceived, filter);

            // Actively tell the recorder to send out device state information
            UpdateAllDeviceStates(ConnectionDetails);
        }

        /// <summary>
        /// Sends out a message to the recorder to update all device states.  This is done to ensure the integration
        /// Has been properly received by the recorder.
        /// </summary>
        /// <param name="ConnectionDetails"></param>
        private static void UpdateAllDeviceStates(MilestoneConnectionDetails ConnectionDetails)
        {
            try
            {
                ConnectionDetails.LoggingOracle.WriteToLog(LogLevel.Verbose, "Sending a update all device states message to recorder.");
                // Asks the recorder to push current device states so the stored states are filled
                // without waiting for a change.
                ConnectionDetails.MessageCommunication.TransmitMessage(new Message(MessageId.Control.ServerCommand), null, null, null);
            }
            catch (Exception ex)
            {
                try
                {
                    // This is to catch situations where the connection may have been lost.  We retrieve the message communications object for the current
					//server and send the message again if it exists.
                    var messageCommunications = MessageCommunicationManager.Get(ConnectionDetails.ServerId);
                    if (messageCommunications != null)
                    {
                        messageCommunications.TransmitMessage(new Message(MessageId.Control.ServerCommand), null, null, null);
                    }
                    else
                    {
                        ConnectionDetails.LoggingOracle.WriteExceptionToLog($"Connection to server was lost while sending initial update device states message for device {ConnectionDetails.Device.Name}.", ex);
                    }
                }
                catch (Exception retryException)
                {
                    ConnectionDetails.LoggingOracle.WriteExceptionToLog($"Connection to server was lost while sending initial update device states message for device {ConnectionDetails.Device.Name}.", retryException);
                }
            }
        }

        /// <summary>
        /// Stops the specified persisited connection.
        /// </summary>
        /// <param name="deviceId">The device id that represents the persisted connection.</param>
        public static void StopPersistedConnection(Guid deviceId)
        {
            MilestoneConnectionDetails inactiveConnectionDetails;
            lock (Locker)
            {
                // Removed under Locker so a running retry pass can't reactivate the entry after it
                // is stopped.
                if (InactivePersistedConnections.TryGetValue(deviceId, out inactiveConnectionDetails))
                {
                    InactivePersistedConnections.TryRemove(deviceId, out _);
                }
            }

            // The active entry is removed before being torn down, so no other caller finds it
            // halfway through stopping.
            if (ActiveConnections.TryGetValue(deviceId, out var connectionDetails))
            {
                ActiveConnections.TryRemove(deviceId, out _);
                StopConnection(connectionDetails);
            }

            // Logs once, using whichever entry was found. Nothing is logged for an unknown device
            // id.
            var logObject = connectionDetails ?? inactiveConnectionDetails;
            logObject?.LoggingOracle.LogPersistedConnectionStopped(logObject.Device);
        }

        /// <summary>
        /// Stops the specified Milestons persistent connection and stops listening for events.
        /// </summary>
        /// <param name="connectionDetails">The persisited connection details to use.</param>
        private static void StopConnection(MilestoneConnectionDetails connectionDetails)
        {
            try
            {
                // A connection that failed before getting a server id has a null ServerId. The
                // fallback key keeps this line from throwing.
                ConnectionsByRecorderId.TryRemove(connectionDetails?.ServerId?.Id ?? Guid.Empty, out _);

                new LoggingOracle(MilestoneSdkManager.LastIntegrationName).WriteToLog(LogLevel.Information, "Stopping Milestone persisted connection.");

                // Unregister the callbacks.
                Unsubscribe(connectionDetails);

                MilestoneSdkManager.RemoveConnection(connectionDetails.Id);
            }
            catch (Exception ex)
            {
                connectionDetails.LoggingOracle.WriteExceptionToLog("Encountered an error while stopping a Milestone persistent connection.", ex);
            }
        }

        /// <summary>
        /// Unsubscribes the connection from the events.
        /// </summary>
        /// <param name="connectionDetails">The connection details to use.</param>
        private static void Unsubscribe(MilestoneConnectionDetails connectionDetails)
        {
            connectionDetails.LoggingOracle.WriteToLog(LogLevel.Verbose, "Unsubscribing from events...");

            connectionDetails.SubscribedToEvents = false;

            // The manager's communication for the server is stopped only if one exists. The
            // filters are then unregistered on the object this connection holds.
            if (connectionDetails.ServerId != null)
            {
                if(MessageCommunicationManager.Get(connectionDetails.ServerId) != null)
                {
                    MessageCommunicationManager.Stop(connectionDetails.ServerId);
                }
            }

            // Nothing was registered if communication never got this far.
            if (connectionDetails.MessageCommunication == null) return;

            if (connectionDetails.EventCallbackObject != null)
            {
                connectionDetails.MessageCommunication.UnRegisterCommunicationFilter(connectionDetails.EventCallbackObject);
                connectionDetails.LoggingOracle.LogPersistedConnectionUnsubscribedEvents(connectionDetails.Device);
            }
            if (connectionDetails.AlarmCallbackObject != null)
            {
                connectionDetails.MessageCommunication.UnRegisterCommunicationFilter(connectionDetails.AlarmCallbackObject);
                connectionDetails.LoggingOracle.LogPersistedConnectionUnsubscribedAlarms(connectionDetails.Device);
            }
            if (connectionDetails.DeviceStateCallbackObject != null)
            {
                connectionDetails.MessageCommunication.UnRegisterCommunicationFilter(connectionDetails.DeviceStateCallbackObject);
            }

            connectionDetails.LoggingOracle.WriteToLog(LogLevel.Verbose, "Unsubscribed from events...");
        }

        /// <summary>
        /// Deactivates the persisted connection, and moves it to the InactivePersistedConnections object for connection restoration later.
        /// </summary>
        /// <param name="ConnectionDetails">The connection to fully deactivate.</param>
        private static void DeActivatePersistedConnection(MilestoneConnectionDetails ConnectionDetails, bool ExtraLogging)
        {
            // Torn down first, even for a connection that is not active.
            StopConnection(ConnectionDetails);

            // Only do this if this has been given a persisted connection here, if this is the first time attempting
            // We don't want to do any of this stuff..
            if (!ActiveConnections.ContainsKey(ConnectionDetails.Id)) return;

            if (ExtraLogging)
            {
                ConnectionDetails.LoggingOracle.LogPersistedConnectionLost(ConnectionDetails.Device);
            }
            // Between this removal and the insert below, the connection is in neither dictionary,
            // so PersistedConnectionEnabled briefly returns false.
            ActiveConnections.TryRemove(ConnectionDetails.Id, out _);

            lock (Locker)
            {
                InactivePersistedConnections[ConnectionDetails.Id] = ConnectionDetails;
            }

            // Each deactivation resets the due time, so the first retry runs 10 seconds after the
            // most recent loss, then every 60 seconds. Several losses in a row keep pushing that
            // first retry back.
            Timer.Change(10000, 60000);
        }

        /// <summary>
        /// Called to automatically re-start any persisted connections that have been deactivated.
        /// </summary>
        /// <param name="State"></param>
        private static void PollingTimer(object State)
        {
            // The whole retry pass holds Locker. StopPersistedConnection takes the same lock to
            // remove an inactive entry, so it waits for the pass to finish, and a stopped
            // connection can't be picked up by a retry afterwards.
            lock(Locker)
            {
                // ToList takes a snapshot because successful entries are removed from the
                // dictionary inside the loop.
                foreach (var value in InactivePersistedConnections.Values.ToList())
                {
                    // Each connection is retried in its own try. One throwing connection doesn't
                    // skip the rest, and no exception escapes the timer callback, where an
                    // unhandled exception on a thread pool thread ends the process.
                    try
                    {
                        if (ConnectToRecorder(value))
                        {
                            InactivePersistedConnections.TryRemove(value.Id, out _);
                            ActiveConnections[value.Id] = value;
                            value.LoggingOracle.LogPersistedConnectionRestored(value.Device);
                        }
                        else
                        {
                            // A failed retry tears down whatever ConnectToRecorder got through,
                            // such as the recorder id entry, message communication and SDK
                            // registration. The entry stays inactive, so the next tick starts from
                            // a clean state.
                            StopConnection(value);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        #region Event Received Callback
        /// <summary>
        /// Called when an alarm event has been received from the recorder.
        /// </summary>
        private static Object OnAlarmReceived(Message message, FQID sender, FQID related)
        {
            var alarm = message.Data as Alarm;
            if (alarm == null)
                return null;

            // The alarm source's server id is tried first, then the server id of the endpoint that
            // sent the message.
            var serverId = alarm.EventHeader.Source?.FQID?.ServerId ?? message.ExternalMessageSourceEndPoint.ServerId;

            if (!ConnectionsByRecorderId.TryGetValue(serverId.Id, out var connectionDetails))
            {
                // When the server id is not known, the parent id of the configuration item is
                // tried as the recorder key.
                var deviceItem = Configuration.Instance.GetItem(alarm.EventHeader.Source?.FQID);
                if (deviceItem == null) return null;
                ConnectionsByRecorderId.TryGetValue(deviceItem.FQID.ParentId, out connectionDetails);
            }

            DeviceInfo source = null;

            // A fallback scan runs when no connection was found, or when the source is not in that
            // connection's device map.
            if (connectionDetails == null || (!connectionDetails.DeviceMap.TryGetValue(alarm.EventHeader.Source?.FQID?.ObjectId ?? Guid.Empty, out source) && alarm.EventHeader.Source != null))
            {
                // So we stumbled on a possibility - if this has found nothing and we are dealing with NVRs, do some guessing..
                foreach (var persistedConnection in ConnectionsByRecorderId)
                {
                    // A device map match is only accepted when the alarm has a source. Otherwise
                    // the loop goes on to the address test.
                    if(persistedConnection.Value.DeviceMap.TryGetValue(alarm.EventHeader.Source?.FQID?.ObjectId ?? Guid.Empty, out source))
                    {
                        if (alarm.EventHeader.Source != null)
                        {
                            connectionDetails = persistedConnection.Value;
                            break;
                        }
                    }
                    
                    // Try to match on whether the addresses are the same.
                    if(persistedConnection.Value.LoginDetails.Address.Contains(alarm.EventHeader.Source.FQID.ServerId.ServerHostname))
                    {
                        connectionDetails = persistedConnection.Value;
                        persistedConnection.Value.DeviceMap.TryGetValue(alarm.EventHeader.Source?.FQID?.ObjectId ?? Guid.Empty, out source);
                        break;
                    }
                }
            }

            if (connectionDetails == null) return null;

            // Unmapped sources are logged under a placeholder that only carries the source name.
            if(source == null)
            {
                source = new DeviceInfo
                {
                    Name = alarm.EventHeader.Source?.Name
                };
            }

            // Only the first rule's name is used. It is added to the description and is also the
            // key for the transition, which falls back to AlarmTick.
            var ruleName = alarm?.RuleList?.FirstOrDefault()?.Name ?? string.Empty;

            connectionDetails.LoggingOracle.LogAlarm(source, connectionDetails.Device,
                alarm.EventHeader.Type, $"{alarm.EventHeader.Message}, {alarm.EventHeader.PriorityName}, {alarm.StateName}, {ruleName}", GetTransitionValue(ruleName, Transitions.AlarmTick),
                alarm.EventHeader.Timestamp.ToLocalTime());

            return null;
        }

        /// <summary>
        /// Called when an event has been triggered by the recorder
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sender"></param>
        /// <param name="related"></param>
        /// <returns></returns>
        private static Object OnEventReceived(Message message, FQID sender, FQID related)
        {
            var genericEventCollection = message?.Data as IEnumerable<BaseEvent>;

            if (genericEventCollection == null)
                return null;

            // Events are grouped by server so the connection lookup runs once per recorder, not
            // once per event.
            foreach (var groupByServerId in genericEventCollection.GroupBy(eventRecord => eventRecord.EventHeader.Source?.FQID?.ServerId ?? message.ExternalMessageSourceEndPoint.ServerId))
            {
                if (!ConnectionsByRecorderId.TryGetValue(groupByServerId.Key.Id, out var connectionDetails))
                {
                   // Finds an event from this server in the whole batch so its configuration
                   // item's parent id can be tried as the recorder key.
                   var baseEvent = genericEventCollection.FirstOrDefault(c => c.EventHeader.Source?.FQID?.ServerId?.Id == groupByServerId.Key.Id);
                   var deviceItem = Configuration.Instance.GetItem(baseEvent?.EventHeader.Source.FQID);
                    if (deviceItem == null) continue;
                   ConnectionsByRecorderId.TryGetValue(deviceItem.FQID.ParentId, out connectionDetails);
                }

                foreach (var eventRecord in groupByServerId)
                {
                    // Each event has its own try, so one failing event doesn't drop the rest of
                    // the batch.
                    try
                    {
                        // Only source is reset per event. connectionDetails is shared by the whole
                        // group, so a connection picked by the fallback scan below is also the
                        // starting point for the next events in that group.
                        DeviceInfo source = null;

                        // We want to make it easier on people running NVR's so lets try to globally match the events and the devices to this connection down below
                        // if we are still having trouble finding the object ID for the specified event..
                        if (connectionDetails == null || (!connectionDetails.DeviceMap.TryGetValue(eventRecord.EventHeader.Source?.FQID?.ObjectId ?? Guid.Empty, out source) && eventRecord.EventHeader.Source != null))
                        {
                            // So we stumbled on a possibility - if this has found nothing and we are dealing with NVRs, do some guessing..
                            foreach (var persistedConnection in ConnectionsByRecorderId)
                            {
                                // As in OnAlarmReceived, a device map match only counts when the
                                // event has a source. Otherwise the address test decides.
                                if (persistedConnection.Value.DeviceMap.TryGetValue(eventRecord.EventHeader.Source?.FQID?.ObjectId ?? Guid.Empty, out source))
                                {
                                    if (eventRecord.EventHeader.Source != null)
                                    {
                                        connectionDetails = persistedConnection.Value;
                                        break;
                                    }
                                }

                                // This is a substring match of the source server's hostname within
                                // the configured address.
                                if (eventRecord.EventHeader.Source != null && persistedConnection.Value.LoginDetails.Address.Contains(eventRecord.EventHeader.Source.FQID.ServerId.ServerHostname))
                                {
                                    connectionDetails = persistedConnection.Value;
                                    persistedConnection.Value.DeviceMap.TryGetValue(eventRecord.EventHeader.Source?.FQID?.ObjectId ?? Guid.Empty, out source);
                                    break;
                                }
                            }
                        }

                        if (connectionDetails == null) continue;
                        if(source == null)
                        {
                            // For example, "Recorder A - Event of type Camera 1". The placeholder
                            // is parented to the recorder device so the event stays attached to
                            // it.
                            source = new DeviceInfo
                            {
                                Name = $"{connectionDetails.Device.Name} - Event of type {eventRecord.EventHeader.Source?.Name}",
                                ParentDevice = connectionDetails.Device
                            };
                        }
                      

                        // These four messages update the device state and then carry on. The same
                        // event is still logged by the analytics or plain event branch below.
                        if (eventRecord.EventHeader.Message == "Error" ||
                            eventRecord.EventHeader.Message == "MotionStarted" ||
                            eventRecord.EventHeader.Message == "MotionStopped" ||
                            eventRecord.EventHeader.Message == "CameraDataError")
                        {
                            DeviceStateChanged(source, eventRecord.EventHeader.Message, connectionDetails, true);
                        }

                        if (eventRecord is AnalyticsEvent analyticsEventRecord)
                        {
                            // Only the first object whose Type or Name contains "licenseplate",
                            // compared in lower case, is treated as a plate read. An analytics
                            // event without one falls through to the generic event log.
                            var analyticsObject = analyticsEventRecord.ObjectList?.FirstOrDefault(c => c != null && ((c.Type != null && c.Type.ToLower().Contains("licenseplate")) || (c.Name != null && c.Name.ToLower().Contains("licenseplate"))));
                            if (analyticsObject != null)
                            {
                                var eventCapture = connectionDetails.AutoSaveEventSnapshotsToEvidence.Contains(SupportedSnapshotEvents.LPR) ? analyticsEventRecord.SnapshotList?.FirstOrDefault() : null;
                                var attachment = eventCapture != null ? new EventSnapshot { FileExtension = DetectImageType(eventCapture.Image), Data = eventCapture.Image } : null;
                                // Confidence is scaled and truncated, not rounded: 0.876 becomes
                                // 87. The snapshot is only attached when LPR is in the auto save
                                // list, and only the first snapshot is used.
                                var lprDetails = new LicensePlateDetectedDetails
                                {
                                    Camera = source,
                                    Plate = analyticsObject.Value,
                                    Confidence = (int)(analyticsObject.Confidence * 100),
                                    DetectedDateTime = analyticsEventRecord.EventHeader.Timestamp.ToLocalTime(),
                                    Snapshot = attachment,
                                    ExtraDetails = TS.TranslateFS("The Milestone event type is {0} detects a color of {1} with a speed of {2} {3} and is described as {4}", analyticsEventRecord.EventHeader.Type, analyticsObject.Color, analyticsObject.Motion?.Speed, analyticsObject.Motion?.SpeedUnit, analyticsObject.Description)
                                };
                                // Plate reads are reported only through the LPR interface, not
                                // also as a generic event.
                                LicensePlateRecognition.LicensePlateRecognised(connectionDetails.LoggingOracle, connectionDetails.LprInterface, LicensePlateRecognition.LPRMonitoringType.LPRRead, lprDetails);
                            }
                            else
                            {
                                // Handling for if we don't recognise the event - send as much info as we can..
                                EventSnapshot attachment;

                                // Analytics snapshots are attached only when Analytics is in the
                                // auto save list.
                                if (connectionDetails.AutoSaveEventSnapshotsToEvidence.Contains(SupportedSnapshotEvents.Analytics))
                                {
                                    var eventCapture = analyticsEventRecord.SnapshotList?.FirstOrDefault();
                                    attachment = eventCapture != null ? new EventSnapshot { FileExtension = DetectImageType(eventCapture.Image), Data = eventCapture.Image } : null;
                                }
                                else
                                {
                                    attachment = null;
                                }

                                // The description joins each object as "Type | Name | Value" with
                                // ", ". For example, two objects give "Car | Vehicle | 1, Plate |
                                // LPR | ABC123 - Milestone Event Type - ..." followed by the type
                                // and custom tag.
                                connectionDetails.LoggingOracle.LogEvent(source, connectionDetails.Device,
                                    analyticsEventRecord.EventHeader.Message, $"{string.Join(", ", analyticsEventRecord.ObjectList?.Select(c => $"{c.Type} | {c.Name} | {c.Value}") ?? new List<string>())} - Milestone Event Type - {analyticsEventRecord.EventHeader.Type} - {analyticsEventRecord.EventHeader.CustomTag}",
                                    GetTransitionValue(analyticsEventRecord.EventHeader.Message, Transitions.EventAnalytics), analyticsEventRecord.EventHeader.Timestamp.ToLocalTime(), attachment);
                            }
                        }
                        else
                        {
                            connectionDetails.LoggingOracle.LogEvent(source, connectionDetails.Device,
                                eventRecord.EventHeader.Message, $"Milestone Event Type - {eventRecord.EventHeader.Type}", GetTransitionValue(eventRecord.EventHeader.Message, Transitions.EventTick), eventRecord.EventHeader.Timestamp.ToLocalTime());
                        }
                    }
                    catch (Exception ex)
                    {
                        (connectionDetails?.LoggingOracle ?? new LoggingOracle(IntegrationName)).WriteExceptionToLog("Encountered error while sending event to Integriti.", ex);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Detects the Image type of the provided buffer.
        /// </summary>
        /// <returns>The file extension - png, bmp etc.</returns>
        private static string DetectImageType(byte[] input)
        {
            var format = Misc.DetectImageFormat(input);
            // Returns an empty extension when the image format can't be detected.
            return format != null ? format.Value.ToFileExtension() : "";
        }

        /// <summary>
        /// Called when a device state event has been received - connected, disconnected or error
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sender"></param>
        /// <param name="related"></param>
        /// <returns></returns>
        private static Object OnDeviceStateChangeReceived(Message message, FQID sender, FQID related)
        {
            // Only item state collections are handled. Any other payload is ignored.
            var collection = message.Data as Collection<ItemState>;

            if (collection == null)
                return null;

            foreach (var groupByServerId in collection.GroupBy(c => c.FQID.ServerId))
            {
                if (!ConnectionsByRecorderId.TryGetValue(groupByServerId.Key.Id, out var connectionDetails))
                {
                    // Finds a state from this server so its configuration item's parent id can be
                    // tried as the recorder key.
                    var itemState = collection.FirstOrDefault(c => c.FQID.ServerId.Id == groupByServerId.Key.Id);
                    var deviceItem = Configuration.Instance.GetItem(itemState.FQID);
                    if (deviceItem == null) continue;

                    ConnectionsByRecorderId.TryGetValue(deviceItem.FQID.ParentId, out connectionDetails);
                }

                foreach (var itemState in groupByServerId)
                {
                    var item = Configuration.Instance.GetItem(itemState.FQID);

                    // Only camera states are applied.
                    if (item == null || item.FQID.Kind != Kind.Camera) continue;

                    if (connectionDetails != null && connectionDetails.DeviceMap.TryGetValue(item.FQID?.ObjectId ?? Guid.Empty, out var deviceInfo))
                    {
                        DeviceStateChanged(deviceInfo, itemState.State, connectionDetails, false);
                    }
                    else
                    {
                        // The device is searched for across all connections. The first match is
                        // used and becomes the connection for the remaining states in this group.
                        foreach (var persistedConnection in ConnectionsByRecorderId)
                        {
                            if (persistedConnection.Value.DeviceMap.TryGetValue(item.FQID?.ObjectId ?? Guid.Empty, out var deviceInfo2))
                            {
                                connectionDetails = persistedConnection.Value;
                                DeviceStateChanged(deviceInfo2, itemState.State, connectionDetails, false);
                                break;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Works out the device state from the state reported by the recorder, and either logs the change or
        /// updates the stored state of the device.
        /// </summary>
        /// <param name="device">The device whose state changed.</param>
        /// <param name="state">The state reported by the recorder.</param>
        /// <param name="connectionDetails">The persisted connection the device belongs to.</param>
        /// <param name="logStateChange">True to log the state change, false to only update the device state.</param>
        private static void DeviceStateChanged(DeviceInfo device, string state, MilestoneConnectionDetails connectionDetails, bool logStateChange)
        {
            // A device that couldn't be resolved is ignored.
            if (device == null) return;

            // Only "Error" and "CameraDataError" count as offline. Every other state, including
            // "MotionStarted" and "MotionStopped", is treated as online.
            var deviceState = state == "Error" || state == "CameraDataError" ? DeviceState.Offline : DeviceState.Online;

            // Events pass true, so the change is logged as an event. Device state subscriptions
            // pass false, so only the stored state is updated.
            if (logStateChange)
            {
                connectionDetails.LoggingOracle.LogDeviceStateChanged(device, connectionDetails.Device, deviceState, state);
                return;
            }

            connectionDetails.LoggingOracle.UpdateDeviceState(device.ID, deviceState, state);
        }

        /// <summary>
        /// Called when the connection state has been changed.  We log the change, and then if the connection is
        /// Connected we register our call backs or else we deactivate the persisted connection so it can be restored.
        /// </summary>
        /// <param name="sender">The object that initiated this event.</param>
        /// <param name="e">The EventArgs that describes the event.</param>
        private static void HandleConnectionStateChangedEvent(Object sender, ConnectionStateChangedEventArgs e)
        {
            var loggingOracle = new LoggingOracle(MilestoneSdkManager.LastIntegrationName);
            loggingOracle.WriteToLog(LogLevel.Information, $"Message communication connection has changed {sender.GetHashCode()} for server {e.ServerId.Id} new status - connection established {(sender as MessageCommunication)?.IsConnected}.");

            // try and determine the connection for this recorder id
            if (!ConnectionsByRecorderId.TryGetValue(e.ServerId.Id, out var connectionDetails) || (sender as MessageCommunication)!=connectionDetails.MessageCommunication) return;

            if (connectionDetails.MessageCommunication.IsConnected)
            {
                // The message communications object has reconnected but we don't seem to have event callback objects - try to resubscribe -happen on occasion.
                if (connectionDetails.SubscribedToEvents) return;
                RegisterCallbacks(connectionDetails);
            }
            else
            {
                // The connection has been lost, deactivate it so the polling timer can restore it
                DeActivatePersistedConnection(connectionDetails, true);
            }
        }
        #endregion Event Received Callback

        #region SupportedTransitions
        /// <summary>
        /// Populates the key-value pairs of transitions that Milestone speaks, when we receive it, we will send a corresponding Integriti transition object.
        /// </summary>
        public static void PopulateSupportedTransitions()
        {
            // Cleared first so calling this again rebuilds the table instead of throwing on
            // duplicate keys.
            SupportedTransitions.Clear();
            InsertSupportedTransition("FAILOVERRECORDINGSERVERMODE-CHANGED", Transitions.GenericLog);

            InsertSupportedTransition("FAULT-CLEARED", Transitions.GenericLog);
            InsertSupportedTransition("FAULT-CREATED", Transitions.GenericLog);
            InsertSupportedTransition("FAULT-UPDATED", Transitions.GenericLog);

            InsertSupportedTransition("HARDWARE-ADDED", Transitions.HardwareAdded);

            InsertSupportedTransition("HARDWARE-CHANGED-DEPRECATED", Transitions.HardwareChange);
            InsertSupportedTransition("HARDWARE-DATA-UPDATED", Transitions.HardwareChange);

            InsertSupportedTransition("HARDWARE-REMOVED", Transitions.HardwareRemoved);

            InsertSupportedTransition("DEVICERECORDINGSTARTED", Transitions.EventManualRecordingStart);
            InsertSupportedTransition("DEVICERECORDINGSTOPPED", Transitions.EventManualRecordingStop);

            InsertSupportedTransition("ERROR", Transitions.Error);
            InsertSupportedTransition("MOTIONSTARTED", Transitions.MotionStarted);
            InsertSupportedTransition("MOTIONSTOPPED", Transitions.MotionStopped);

            InsertSupportedTransition("SERVICES-CONNECTED", Transitions.ServicesConnected);

            InsertSupportedTransition("DEVICEFAILOVERMODECHANGED", Transitions.EventChangedRole);

            InsertSupportedTransition("BADMETADATAEXCHANGEHEADER", Transitions.BadMetaDataExchangeHeader);
            InsertSupportedTransition("BADSTORAGE", Transitions.BadStorage);

            InsertSupportedTransition("BASEFILECOULDNOTBEARCHIVED", Transitions.BaseFileCouldNotBeArchived);
            InsertSupportedTransition("BASEFILEDELETED", Transitions.BaseFileDeleted);
            InsertSupportedTransition("BASEFILESARCHIVED", Transitions.BaseFilesArchived);
            InsertSupportedTransition("BASEFILESARCHIVEDINCOMPLETELY", Transitions.BaseFilesArchivedIncompletely);
            InsertSupportedTransition("BASEFILESCOULDNOTBEARCHIVED", Transitions.BaseFilesCouldNotBeArchived);
            InsertSupportedTransition("BASEFILESNOTARCHIVED", Transitions.BaseFilesNotArchived);
            InsertSupportedTransition("BASEFILESPARTIALLYDELETED", Transitions.BaseFilesPartiallyDeleted);
            InsertSupportedTransition("BASEFILESTOOLARGE", Transitions.BaseFilesTooLarge);
            InsertSupportedTransition("BASEFOLDERSIZECHANGEDSIGNIFICANTLY", Transitions.BaseFolderSizeChangedSignificantly);
            InsertSupportedTransition("BASEFOLDERSIZEMANUALLYCHANGED", Transitions.BaseFolderSizeManuallyChanged);

            InsertSupportedTransition("CALCULATED", Transitions.EventAnalytics);
            InsertSupportedTransition("CANCELLED", Transitions.EventManualRecordingStop);

            InsertSupportedTransition("CLIENTLOGINDENIED", Transitions.EventAccessDenied);
            InsertSupportedTransition("CLIENTLOGINGRANTED", Transitions.EventAccessGranted);

            InsertSupportedTransition("CLIENTLOGOFFINVALIDATED", Transitions.EventLogout);

            InsertSupportedTransition("COMMUNICATIONSTARTED", Transitions.OnlineTick);
            InsertSupportedTransition("COMMUNICATIONSTOPPED", Transitions.OfflineTick);

            InsertSupportedTransition("CONFIGURATIONCHANGEDCONFIGURATIONAPI", Transitions.ConnectionRespond);
            InsertSupportedTransition("CONFIGURATIONCREATEDCONFIGURATIONAPI", Transitions.ConnectionRespond);
            InsertSupportedTransition("CONFIGURATIONDELETEDCONFIGURATIONAPI", Transitions.ConnectionRespond);

            InsertSupportedTransition("CONFIGURATIONCHANGED", Transitions.ConfigurationChanged);
            InsertSupportedTransition("CONFIGURATIONCREATED", Transitions.ConfigurationAdded);

            InsertSupportedTransition("CONFIGURATIONDELETED", Transitions.ConfigurationRemoved);
            InsertSupportedTransition("CONFIGURATIONLOADED", Transitions.ConfigurationChanged);

            InsertSupportedTransition("CONFIGURATIONAPILOGINGRANTED", Transitions.EventAccessGranted);
            InsertSupportedTransition("CONFIGURATIONAPILOGINDENIED", Transitions.EventAccessDenied);
            InsertSupportedTransition("CONFIGURATIONAPILOGOFF", Transitions.EventLogout);

            InsertSupportedTransition("CONFIGURATIONAPIPORTOPENED", Transitions.OnlineTick);
            InsertSupportedTransition("CONFIGURATIONAPISTOPPED", Transitions.ServicesDisconnected);

            InsertSupportedTransition("CONTROLLERCONNECTED", Transitions.EventPanelOnlineTick);
            InsertSupportedTransition("CONTROLLERDISCONNECTED", Transitions.EventPanelOffline);
            InsertSupportedTransition("CONTROLLEROUTPUTACTIVATED", Transitions.EventPanelOutput);
            InsertSupportedTransition("CONTROLLEROUTPUTDEACTIVATED", Transitions.EventPanelOutput);

            InsertSupportedTransition("DATABASECONNECTIONLOST", Transitions.ConnectionLost);
            InsertSupportedTransition("DATABASEONLINEAGAIN", Transitions.OnlineTick);

            InsertSupportedTransition("DEVICEADDED", Transitions.EventTick);
            InsertSupportedTransition("DEVICECONNECTED", Transitions.OnlineTick);
            InsertSupportedTransition("DEVICEDETECTED", Transitions.EventTick);
            InsertSupportedTransition("DEVICEDISCONNECTED", Transitions.EventOffline);

            InsertSupportedTransition("DEVICENOLONGERINCORRECTSTATE", Transitions.OnlineTick);
            InsertSupportedTransition("DEVICEPARTIALLYADDED", Transitions.Error);
            InsertSupportedTransition("DEVICEREMOVED", Transitions.OfflineTick);

            InsertSupportedTransition("DIGITALSIGNATUREATTACHED", Transitions.EventTick);
            InsertSupportedTransition("DIGITALSIGNATUREINVALIDATED", Transitions.EventOffline);
            InsertSupportedTransition("DIGITALSIGNATURERINVALIDATED", Transitions.EventOffline);

            InsertSupportedTransition("DISKATFULLSPEED", Transitions.DiskSpaceTick);
            InsertSupportedTransition("DISKBELOWACTION", Transitions.OnlineTick);
            InsertSupportedTransition("DISKBELOWLIMIT", Transitions.Error);
            InsertSupportedTransition("DISKFULL", Transitions.EventOffline);
            InsertSupportedTransition("DISKOVERUSED", Transitions.ConnectionLost);

            InsertSupportedTransition("EXCEPTIONOCCURED", Transitions.Error);
            InsertSupportedTransition("FAILOVERFAILED", Transitions.EventServicesOffline);
            InsertSupportedTransition("FIRMWAREERROR", Transitions.BadDevice);
            InsertSupportedTransition("FIRMWAREOK", Transitions.OnlineTick);

            InsertSupportedTransition("FROMCONFIGURATIONAPI", Transitions.ConnectionRespond);
            InsertSupportedTransition("GOTOLIVE", Transitions.OnlineTick);
            InsertSupportedTransition("GOTOLIVEMODE", Transitions.EventTick);
            InsertSupportedTransition("HARDWARECONNECTED", Transitions.OnlineTick);
            InsertSupportedTransition("HARDWAREDISABLED", Transitions.OfflineTick);
            InsertSupportedTransition("HARDWAREDISCONNECTED", Transitions.EventOffline);
            InsertSupportedTransition("HARDWARESTARTED", Transitions.OnlineTick);
            InsertSupportedTransition("HARDWAREUPGRADESUCCESSFUL", Transitions.EventTick);
            InsertSupportedTransition("INITIALIZED", Transitions.EventTick);

            InsertSupportedTransition("INPUTACTIVATED", Transitions.EventZoneViolation);

            InsertSupportedTransition("INPUTDEACTIVATED", Transitions.EventZoneViolationRestored);
            InsertSupportedTransition("INTERNALEXCEPTION", Transitions.ApplicationError);
            InsertSupportedTransition("LICENSECHANGED", Transitions.EventTick);

            InsertSupportedTransition("MATCHINGREMOTERECORDINGFAILED", Transitions.EventBypassed);

            InsertSupportedTransition("MATCHREMOTERECORDINGSUCCEEDED", Transitions.EventProgramModeBypassOn);
            InsertSupportedTransition("METADATACHANNELPROBLEM", Transitions.Error);
            InsertSupportedTransition("METADATACHANNELRESTORED", Transitions.OnlineTick);

            InsertSupportedTransition("MODULECHANGED", Transitions.ConfigurationChanged);
            InsertSupportedTransition("MOTIONDATAUPDATED", Transitions.EventTick);
            InsertSupportedTransition("MSSQLOFFLINE", Transitions.Error);
            InsertSupportedTransition("MSSQLONLINE", Transitions.OnlineTick);

            InsertSupportedTransition("OBJECTAPPEARED", Transitions.EventAlarmFault);

            InsertSupportedTransition("OBJECTDISAPPEARED", Transitions.EventAlarmFaultView);
            InsertSupportedTransition("OBJECTREAPPEARED", Transitions.EventAlarmFaultVerify);
            InsertSupportedTransition("OUTOFMEMORY", Transitions.OnlineTick);
            InsertSupportedTransition("OUTPUTACTIVATED", Transitions.OutputActivated);

            InsertSupportedTransition("OUTPUTDEACTIVATED", Transitions.OutputDeActivated);
            InsertSupportedTransition("PLAYBACKSTARTED", Transitions.EventTick);
            InsertSupportedTransition("PLAYBACKSTOPPED", Transitions.ServicesDisconnected);

            InsertSupportedTransition("PTZTEMPORARILYDISABLED", Transitions.Reconnect);

            InsertSupportedTransition("RECORDINGSTARTED", Transitions.OnlineTick);

            InsertSupportedTransition("RECORDINGSTOPPED", Transitions.ServicesDisconnected);

            InsertSupportedTransition("REDACTIONNOTPOSSIBLE", Transitions.EventBypassViolation);

            InsertSupportedTransition("REMOTERECORDING-DATA-RETRIEVED", Transitions.EventAlarmClear);
            InsertSupportedTransition("REMOTERECORDING-DATA-STORED-IN-DATABASE", Transitions.EventAlarmAcknowledge);
            InsertSupportedTransition("REMOTERECORDING-REQUEST", Transitions.EventTick);

            InsertSupportedTransition("REQUESTONLY-LOGGING-CONNECTION-LOST-START", Transitions.EventMessageStart);
            InsertSupportedTransition("REQUESTONLY-LOGGING-CONNECTION-LOST-STOP", Transitions.EventMessageUpdate);

            InsertSupportedTransition("SETUPCHANGED", Transitions.HardwareChange);

            InsertSupportedTransition("SOFTWARETRIGGERINPUTACTIVATED", Transitions.EventArmFailed);
            InsertSupportedTransition("SOFTWARETRIGGERINPUTDEACTIVATED", Transitions.EventDisarmFailed);
            InsertSupportedTransition("STARTED", Transitions.EventTick);
            InsertSupportedTransition("STARTMODESERVICECHANGED", Transitions.ConfigurationChanged);
            InsertSupportedTransition("STOPMODESERVICECHANGED", Transitions.ConfigurationChanged);
            InsertSupportedTransition("STOPPED", Transitions.EventOffline);

            InsertSupportedTransition("STORAGEERROR", Transitions.Error);

            InsertSupportedTransition("STORAGEFULL", Transitions.EventBypassed);

            InsertSupportedTransition("STORAGEFULLFIXED", Transitions.EventBypassViolation);

            InsertSupportedTransition("STORAGENOWOK", Transitions.OnlineTick);
            InsertSupportedTransition("STORAGEOK", Transitions.OnlineTick);
            InsertSupportedTransition("STORAGESPEEDTOOLOW", Transitions.DiskSpaceTick);
            InsertSupportedTransition("STORAGESPEEDTOOLOWFIXED", Transitions.OnlineTick);
            InsertSupportedTransition("STORAGEUNAVAILABLE", Transitions.EventOffline);
            InsertSupportedTransition("STORAGEUNAVAILABLEFIXED", Transitions.EventOnlineTick);
            InsertSupportedTransition("TOCONFIGURATIONAPI", Transitions.ConnectionRespond);

            InsertSupportedTransition("TOOMANYMETADATACHANNELPROBLEMS", Transitions.Error);

            InsertSupportedTransition("USEREVENT", Transitions.EventTick);
            InsertSupportedTransition("USERLOGGEDIN", Transitions.EventLogin);

            InsertSupportedTransition("UTILITYCRASHED", Transitions.ApplicationError);

            InsertSupportedTransition("VALUECHANGED", Transitions.ConfigurationChanged);

            InsertSupportedTransition("VIDEOLOSTRESOLVED", Transitions.OnlineTick);
            InsertSupportedTransition("VIDEOLOSTTIMEOUT", Transitions.Error);
            InsertSupportedTransition("XPROTECTMANAGEMENTSERVERLICENSEACTIVATED", Transitions.EventLogin);
            InsertSupportedTransition("XPROTECTMANAGEMENTSERVERLICENSEDEACTIVATED", Transitions.EventAccessDenied);
        }

        /// <summary>
        /// Inserts a supported transition into the dictionary
        /// </summary>
        /// <param name="milestoneString">The Milestone string to check for, in most circumstances, converting to all uppercase is required and removing any dashes.</param>
        /// <param name="transition">The integriti transition to return instead</param>
        private static void InsertSupportedTransition(string milestoneString, Transitions transition)
        {
            // Keys are stored upper case with dashes removed, so "HARDWARE-ADDED" is stored as
            // "HARDWAREADDED". Dictionary.Add throws if two entries normalise to the same key.
            SupportedTransitions.Add(milestoneString.ToUpper().Replace("-", ""), transition);
        }

        /// <summary>
        /// Attempts to get the supported transition value for the string, and if we don't support it then return the default value.
        /// </summary>
        /// <param name="milestoneString">The string to attempt to match on</param>
        /// <param name="defaultTransition">The value to return instead if we don't have a match</param>
        /// <returns></returns>
        private static Transitions GetTransitionValue(string milestoneString, Transitions defaultTransition)
        {
            // The lookup normalises the same way as InsertSupportedTransition. For example, the
            // message "MotionStarted" becomes "MOTIONSTARTED" and maps to
            // Transitions.MotionStarted. Unknown strings return the caller's default.
            if (SupportedTransitions.TryGetValue(milestoneString.ToUpper().Replace("-", ""), out var transition))
            {
                return transition;
            }

            return defaultTransition;
        }
        #endregion


    }
    #endregion
}
