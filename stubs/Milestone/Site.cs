// Stand-in for the Milestone XProtect VMS: the site it serves, read from a site file (XML) that the setting
// MILESTONE_SITE names (else MilestoneSite.xml beside the program). The file holds the users that may log in
// (basic, or Windows with Type="Windows"), the item tree (<Item Kind=".." Id=".." Name=".."> with
// <Property Name=".." Value=".."/>; cameras carry State, RecordedFrom and RecordedTo, presets Pan, Tilt and Zoom),
// and the <Alarm>, <Event> and <Analytics> (with <Object> and <Snapshot/>) that the VMS raises once a client
// subscribes. What the VMS does prints one line.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    internal static class Site
    {
        public const string Setting = "MILESTONE_SITE";

        static readonly object Sync = new object();
        static XElement _root = new XElement("Site");
        static List<Item> _items = new List<Item>();
        static readonly Dictionary<string, Tuple<ICredentials, bool>> Added = new Dictionary<string, Tuple<ICredentials, bool>>();
        static readonly HashSet<Guid> LoggedIn = new HashSet<Guid>();
        static readonly Dictionary<Guid, Alarm> Alarms = new Dictionary<Guid, Alarm>();

        internal static void Print(string line)
        {
            lock (Sync) Console.WriteLine("VMS: " + line);
        }

        internal static void Load()
        {
            var path = System.Environment.GetEnvironmentVariable(Setting) ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MilestoneSite.xml");
            lock (Sync)
            {
                _root = XElement.Load(path);
                _items = new List<Item>();
                foreach (var server in _root.Elements("Item"))
                    Parse(server, null, null);
                Alarms.Clear();
                foreach (var alarm in _root.Elements("Alarm").Select(ToAlarm))
                    Alarms[alarm.EventHeader.ID] = alarm;
            }
        }

        static Item Parse(XElement e, Item parent, ServerId server)
        {
            var kind = (Guid)typeof(Kind).GetField((string)e.Attribute("Kind")).GetValue(null);
            var item = new Item { Element = e, Parent = parent, Name = (string)e.Attribute("Name") };
            foreach (var p in e.Elements("Property"))
                item.Properties[(string)p.Attribute("Name")] = (string)p.Attribute("Value");
            var id = Guid.Parse((string)e.Attribute("Id"));
            if (kind == Kind.Server)
                server = new ServerId { Id = id, ServerHostname = item.Properties["Address"], Serverport = (int?)e.Attribute("Port") ?? 80 };
            item.FQID = new FQID { ServerId = server, ObjectId = id, Kind = kind, ParentId = parent?.FQID.ObjectId ?? Guid.Empty };
            _items.Add(item);
            foreach (var child in e.Elements("Item"))
                item.Children.Add(Parse(child, item, server));
            return item;
        }

        /// <summary>The items of the site; with <paramref name="loggedInOnly"/>, of the servers that are logged in.</summary>
        internal static List<Item> Items(bool loggedInOnly)
        {
            lock (Sync)
                return _items.Where(i => !loggedInOnly || LoggedIn.Contains(i.FQID.ServerId.Id)).ToList();
        }

        static Item Server(Uri uri) => Items(false).FirstOrDefault(i => i.FQID.Kind == Kind.Server && string.Equals(i.FQID.ServerId.ServerHostname, uri.Host, StringComparison.OrdinalIgnoreCase));

        internal static void AddServer(Uri uri, ICredentials credentials, bool secureOnly)
        {
            lock (Sync) Added[uri.Authority.ToLowerInvariant()] = Tuple.Create(credentials, secureOnly);
        }

        internal static void Login(Uri uri)
        {
            Tuple<ICredentials, bool> added;
            lock (Sync)
                if (!Added.TryGetValue(uri.Authority.ToLowerInvariant(), out added))
                    throw new InvalidOperationException($"The server {uri} has not been added");
            var server = Server(uri) ?? throw new WebException($"No VMS server answers at {uri}");
            if (added.Item2 && uri.Scheme != Uri.UriSchemeHttps)
                throw new WebException($"Only a secure connection is allowed, but {uri} is not secure");
            // a basic user logs in with the Basic scheme, a Windows user (Type="Windows") with Negotiate
            bool Accepts(XElement u, NetworkCredential c) => c != null && string.Equals((string)u.Attribute("Name"), c.UserName, StringComparison.OrdinalIgnoreCase) && (string)u.Attribute("Password") == c.Password;
            if (!_root.Elements("User").Any(u => Accepts(u, added.Item1?.GetCredential(uri, (string)u.Attribute("Type") == "Windows" ? "Negotiate" : "Basic"))))
                throw new UnauthorizedAccessException($"The VMS refused the login of '{(added.Item1?.GetCredential(uri, "Basic") ?? added.Item1?.GetCredential(uri, "Negotiate"))?.UserName}'");
            lock (Sync) LoggedIn.Add(server.FQID.ServerId.Id);
        }

        internal static bool IsLoggedIn(Uri uri)
        {
            var server = Server(uri);
            lock (Sync) return server != null && LoggedIn.Contains(server.FQID.ServerId.Id) && Added.ContainsKey(uri.Authority.ToLowerInvariant());
        }

        internal static void Logout(Uri uri)
        {
            var server = Server(uri);
            lock (Sync) if (server != null) LoggedIn.Remove(server.FQID.ServerId.Id);
        }

        internal static void RemoveServer(Uri uri)
        {
            lock (Sync) Added.Remove(uri.Authority.ToLowerInvariant());
        }

        internal static void RemoveAll()
        {
            lock (Sync)
            {
                Added.Clear();
                LoggedIn.Clear();
            }
        }

        internal static Alarm FindAlarm(Guid id)
        {
            lock (Sync) return Alarms.TryGetValue(id, out var alarm) ? alarm : null;
        }

        static Item Source(XElement e) => Items(false).First(i => i.FQID.ObjectId == Guid.Parse((string)e.Attribute("Source")));

        static EventHeader Header(XElement e, Item source) => new EventHeader
        {
            ID = (Guid?)e.Attribute("Id") ?? Guid.NewGuid(),
            Timestamp = (DateTime?)e.Attribute("Time") ?? DateTime.UtcNow,
            Type = (string)e.Attribute("Type"),
            Message = (string)e.Attribute("Message"),
            Priority = (ushort)((int?)e.Attribute("Priority") ?? 2),
            PriorityName = (string)e.Attribute("PriorityName"),
            CustomTag = (string)e.Attribute("CustomTag"),
            Source = new EventSource { FQID = source.FQID, Name = source.Name },
        };

        static Alarm ToAlarm(XElement e)
        {
            return new Alarm
            {
                EventHeader = Header(e, Source(e)),
                State = (int?)e.Attribute("State") ?? 1,
                StateName = (string)e.Attribute("StateName") ?? "New",
                AssignedTo = (string)e.Attribute("AssignedTo"),
                RuleList = e.Attributes("Rule").Select(r => new Rule { Name = (string)r }).ToList(),
            };
        }

        static BaseEvent ToEvent(XElement e)
        {
            var source = Source(e);
            var header = Header(e, source);
            if (e.Name != "Analytics")
                return new BaseEvent { EventHeader = header };
            return new AnalyticsEvent
            {
                EventHeader = header,
                ObjectList = e.Elements("Object").Select(o => new AnalyticsObject
                {
                    Type = (string)o.Attribute("Type"),
                    Name = (string)o.Attribute("Name"),
                    Value = (string)o.Attribute("Value"),
                    Confidence = (double?)o.Attribute("Confidence") ?? 0,
                    Color = (string)o.Attribute("Color"),
                    Description = (string)o.Attribute("Description"),
                    Motion = o.Attribute("Speed") == null ? null : new Motion { Speed = (double)o.Attribute("Speed"), SpeedUnit = (string)o.Attribute("SpeedUnit") },
                }).ToList(),
                SnapshotList = e.Elements("Snapshot").Select(s => new Snapshot { Image = Frames.Render(source, header.Timestamp) }).ToList(),
            };
        }

        /// <summary>What the VMS raises to a new subscriber of <paramref name="messageId"/> on a server.</summary>
        internal static List<Message> MessagesFor(string messageId, ServerId serverId)
        {
            lock (Sync)
            {
                if (messageId == MessageId.SubscribeAlarm)
                    return Alarms.Values.Where(a => a.EventHeader.Source.FQID.ServerId.Id == serverId.Id).Select(a => new Message(messageId, a)).ToList();
                if (messageId == MessageId.SubscribeEvent)
                    return _root.Elements().Where(e => e.Name == "Event" || e.Name == "Analytics").Select(ToEvent)
                        .Where(ev => ev.EventHeader.Source.FQID.ServerId.Id == serverId.Id)
                        .Select(ev => new Message(messageId, new List<BaseEvent> { ev })).ToList();
                return new List<Message>();
            }
        }

        internal static Collection<ItemState> CameraStates(ServerId serverId) => new Collection<ItemState>(
            Items(true).Where(i => i.FQID.Kind == Kind.Camera && i.FQID.ServerId.Id == serverId.Id)
                .Select(i => new ItemState { FQID = i.FQID, State = i.Attribute("State") ?? "Responding" }).ToList());

        /// <summary>The VMS acts on a message sent to an item (or, without one, to the VMS itself).</summary>
        internal static void Act(Message message, FQID destination)
        {
            if (destination?.Kind == Kind.PlaybackController)
            {
                ClientControl.Instance.Playback(message, destination);
                return;
            }
            if (message.MessageId == "AddAlarm")
            {
                var alarm = (Alarm)message.Data;
                lock (Sync) Alarms[alarm.EventHeader.ID] = alarm;
                Print($"alarm {alarm.EventHeader.ID} added on {alarm.EventHeader.Source?.Name}: {alarm.EventHeader.Message}, priority {alarm.EventHeader.Priority}");
                MessageCommunicationManager.Deliver(alarm.EventHeader.Source.FQID.ServerId, new Message(MessageId.SubscribeAlarm, alarm));
                return;
            }
            var item = Items(true).FirstOrDefault(i => i.FQID.ObjectId == destination?.ObjectId)
                       ?? throw new InvalidOperationException($"No item {destination} on a server that is logged in");
            switch (message.MessageId)
            {
                case MessageId.Control.PTZMoveStartWithParamsCommand:
                    var move = (PTZMoveStartCommandData2)message.Data;
                    Print($"camera {item.Name} moves pan {move.Pan} at {move.PanSpeed:0.##}, tilt {move.Tilt} at {move.TiltSpeed:0.##}, zoom {move.Zoom} at {move.ZoomSpeed:0.##}");
                    break;
                case MessageId.Control.PTZMoveStart:
                    Print(message.Data as string == "" ? $"camera {item.Name} stops focus and iris" : $"camera {item.Name} starts {message.Data}");
                    break;
                case MessageId.Control.PTZMoveStopCommand:
                    Print($"camera {item.Name} stops moving");
                    break;
                case MessageId.Control.PTZMoveAbsoluteCommand:
                    var to = (PTZMoveAbsoluteCommandData)message.Data;
                    Print($"camera {item.Name} moves to pan {to.Pan}, tilt {to.Tilt}, zoom {to.Zoom} at speed {to.Speed}");
                    break;
                case MessageId.Control.TriggerCommand when item.FQID.Kind == Kind.Preset:
                    Print($"camera {item.Parent.Name} goes to preset {item.Name} (pan {item.Attribute("Pan")}, tilt {item.Attribute("Tilt")}, zoom {item.Attribute("Zoom")})");
                    break;
                case MessageId.Control.TriggerCommand when item.FQID.Kind == Kind.TriggerEvent:
                    Print($"user-defined event {item.Name} triggered");
                    var header = new EventHeader { ID = Guid.NewGuid(), Timestamp = DateTime.UtcNow, Type = "UserDefinedEvent", Message = item.Name, Source = new EventSource { FQID = item.FQID, Name = item.Name } };
                    MessageCommunicationManager.Deliver(item.FQID.ServerId, new Message(MessageId.SubscribeEvent, new List<BaseEvent> { new BaseEvent { EventHeader = header } }));
                    break;
            }
        }
    }
}
