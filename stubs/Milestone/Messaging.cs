// Stand-in for the Milestone MIP SDK's messaging (VideoOS.Platform.Messaging): messages, their ids and data,
// and the message communication with a VMS server over which it raises alarms, events and device states.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VideoOS.Platform.Messaging
{
    public class MessageEndPoint
    {
        public ServerId ServerId { get; set; }
    }

    public class Message
    {
        public Message(string messageId) : this(messageId, null) { }

        public Message(string messageId, object data)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; set; }
        public MessageEndPoint ExternalMessageSourceEndPoint { get; set; }
    }

    public static class MessageId
    {
        public const string SubscribeAlarm = "SubscribeAlarm", SubscribeEvent = "SubscribeEvent", SubscribeDeviceState = "SubscribeDeviceState";

        public static class Control
        {
            public const string ServerCommand = "Control.ServerCommand", TriggerCommand = "Control.TriggerCommand",
                PTZMoveStartWithParamsCommand = "Control.PTZMoveStartWithParamsCommand", PTZMoveStart = "Control.PTZMoveStart",
                PTZMoveStopCommand = "Control.PTZMoveStopCommand", PTZMoveAbsoluteCommand = "Control.PTZMoveAbsoluteCommand";
        }

        public static class System
        {
            public const string ModeChangeCommand = "System.ModeChangeCommand";
        }
    }

    public class CommunicationIdFilter
    {
        public CommunicationIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public class PTZMoveStartCommandData2
    {
        public double Pan { get; set; }
        public double PanSpeed { get; set; }
        public double Tilt { get; set; }
        public double TiltSpeed { get; set; }
        public double Zoom { get; set; }
        public double ZoomSpeed { get; set; }
    }

    /// <summary>The focus and iris movements a camera starts on <see cref="MessageId.Control.PTZMoveStart"/>.</summary>
    public static class PTZMoveStartCommandData
    {
        public const string FocusNear = "focus near", FocusFar = "focus far", IrisOpen = "iris open", IrisClose = "iris close";
    }

    public class PTZMoveAbsoluteCommandData
    {
        public double Pan { get; set; }
        public double Tilt { get; set; }
        public double Zoom { get; set; }
        public double Speed { get; set; }
    }

    public class PlaybackCommandData
    {
        public const string PlayForward = "PlayForward", PlayReverse = "PlayReverse", FastForward = "FastForward", Stop = "Stop",
            FrameForward = "FrameForward", FrameReverse = "FrameReverse", DirectToSpecificTime = "DirectToSpecificTime";

        public string Command { get; set; }
        public double Speed { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ServerId serverId) { ServerId = serverId; }
        public ServerId ServerId { get; }
    }

    /// <summary>The message communications with the VMS servers, one a server.</summary>
    public static class MessageCommunicationManager
    {
        static readonly ConcurrentDictionary<Guid, MessageCommunication> Communications = new ConcurrentDictionary<Guid, MessageCommunication>();

        public static event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChangedEvent;

        /// <summary>Starts the communication with a server; it connects in the background, then reports its state.</summary>
        public static void Start(ServerId serverId)
        {
            var communication = Communications.GetOrAdd(serverId.Id, _ => new MessageCommunication(serverId));
            Task.Delay(100).ContinueWith(_ =>
            {
                communication.IsConnected = Site.IsLoggedIn(serverId.Uri) && Get(serverId) == communication;
                ConnectionStateChangedEvent?.Invoke(communication, new ConnectionStateChangedEventArgs(serverId));
            });
        }

        public static MessageCommunication Get(ServerId serverId) =>
            serverId != null && Communications.TryGetValue(serverId.Id, out var communication) ? communication : null;

        public static void Stop(ServerId serverId)
        {
            if (Communications.TryRemove(serverId.Id, out var communication))
                communication.Close();
        }

        internal static void Deliver(ServerId serverId, Message message) => Get(serverId)?.Deliver(message);
    }

    public class MessageCommunication
    {
        readonly ServerId _serverId;
        readonly List<Tuple<MessageReceiver, CommunicationIdFilter>> _filters = new List<Tuple<MessageReceiver, CommunicationIdFilter>>();

        internal MessageCommunication(ServerId serverId) { _serverId = serverId; }

        public bool IsConnected { get; internal set; }

        /// <summary>Subscribes to messages of the filter's id; the VMS then raises what it holds for the subscriber.</summary>
        public object RegisterCommunicationFilter(MessageReceiver receiver, CommunicationIdFilter filter)
        {
            var registration = Tuple.Create(receiver, filter);
            lock (_filters) _filters.Add(registration);
            var pending = Site.MessagesFor(filter.MessageId, _serverId);
            Task.Run(() => pending.ForEach(m => Send(registration, m)));
            return registration;
        }

        public void UnRegisterCommunicationFilter(object registration)
        {
            lock (_filters) _filters.Remove(registration as Tuple<MessageReceiver, CommunicationIdFilter>);
        }

        /// <summary>Sends a message to the server; a server command is answered with the states of its cameras.</summary>
        public void TransmitMessage(Message message, FQID destination, FQID related, FQID sender)
        {
            // The destination, related and sender arguments are ignored and nothing reaches a
            // server; the only reply is to a ServerCommand, which delivers the logged-in cameras'
            // states to this communication's own SubscribeDeviceState subscribers. The MIP SDK
            // instead passes each transmitted message on to the server's event server.
            if (!IsConnected)
                throw new InvalidOperationException($"The message communication with {_serverId.ServerHostname} is not connected");
            if (message.MessageId == MessageId.Control.ServerCommand)
                Task.Run(() => Deliver(new Message(MessageId.SubscribeDeviceState, Site.CameraStates(_serverId))));
        }

        internal void Deliver(Message message)
        {
            List<Tuple<MessageReceiver, CommunicationIdFilter>> registrations;
            lock (_filters) registrations = _filters.Where(f => f.Item2.MessageId == message.MessageId).ToList();
            registrations.ForEach(r => Send(r, message));
        }

        void Send(Tuple<MessageReceiver, CommunicationIdFilter> registration, Message message)
        {
            lock (_filters)
                if (!_filters.Contains(registration))
                    return;
            message.ExternalMessageSourceEndPoint = new MessageEndPoint { ServerId = _serverId };
            registration.Item1(message, null, null);
        }

        internal void Close()
        {
            IsConnected = false;
            lock (_filters) _filters.Clear();
        }
    }
}
