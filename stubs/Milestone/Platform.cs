// Stand-in for the Milestone XProtect VMS and its MIP SDK (VideoOS.Platform): the item tree of a site, the
// configuration of the servers that are logged in, and the environment that carries messages to the VMS.
// A plain stand-in driven by a site file (XML, see Site.cs); only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public static class Kind
    {
        public static readonly Guid Server = new Guid("00000000-0000-0000-0000-00000000000a");
        public static readonly Guid Hardware = new Guid("00000000-0000-0000-0000-00000000000b");
        public static readonly Guid Camera = new Guid("00000000-0000-0000-0000-00000000000c");
        public static readonly Guid Microphone = new Guid("00000000-0000-0000-0000-00000000000d");
        public static readonly Guid Speaker = new Guid("00000000-0000-0000-0000-00000000000e");
        public static readonly Guid Preset = new Guid("00000000-0000-0000-0000-00000000000f");
        public static readonly Guid TriggerEvent = new Guid("00000000-0000-0000-0000-000000000010");
        public static readonly Guid PlaybackController = new Guid("00000000-0000-0000-0000-000000000011");
    }

    public enum HasChildren { No, Yes }

    public enum Mode { Live, Review }

    [Serializable]
    public class ServerId
    {
        public Guid Id { get; set; }
        public string ServerHostname { get; set; }
        public int Serverport { get; set; } = 80;

        [XmlIgnore]
        public Uri Uri => new Uri($"http://{ServerHostname}:{Serverport}/");
    }

    /// <summary>Fully qualified id of an item: its server, its own id, its kind and its parent.</summary>
    [Serializable]
    public class FQID
    {
        public ServerId ServerId { get; set; }
        public Guid ObjectId { get; set; }
        public Guid Kind { get; set; }
        public Guid ParentId { get; set; }

        public string ObjectIdString => ObjectId.ToString();

        public override string ToString() => $"{ServerId?.ServerHostname}/{ObjectIdString}";

        public override bool Equals(object obj) => obj is FQID other && other.ObjectId == ObjectId && other.Kind == Kind;

        public override int GetHashCode() => ObjectId.GetHashCode();
    }

    public class Item
    {
        internal Item Parent;
        internal readonly List<Item> Children = new List<Item>();
        internal XElement Element;

        public FQID FQID { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
        public HasChildren HasChildren => Children.Count > 0 ? HasChildren.Yes : HasChildren.No;

        public List<Item> GetChildren() => Children.ToList();

        /// <summary>The microphones and speakers on the same hardware.</summary>
        public List<Item> GetRelated() =>
            (Parent?.Children ?? new List<Item>()).Where(i => i.FQID.Kind == VideoOS.Platform.Kind.Microphone || i.FQID.Kind == VideoOS.Platform.Kind.Speaker).ToList();

        internal string Attribute(string name) => Element?.Attribute(name)?.Value;
    }

    /// <summary>The items of the servers that are logged in.</summary>
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        public List<Item> GetItems() => Site.Items(true).ToList();

        public List<Item> GetItemsByKind(Guid kind) => Site.Items(true).Where(i => i.FQID.Kind == kind).ToList();

        public Item GetItem(FQID fqid) => fqid == null ? null : GetItem(fqid.ObjectId, fqid.Kind);

        public Item GetItem(Guid id, Guid kind) => Site.Items(true).FirstOrDefault(i => i.FQID.ObjectId == id && i.FQID.Kind == kind);

        public Item GetItem(ServerId serverId, Guid id, Guid kind) => Site.Items(true).FirstOrDefault(i => i.FQID.ServerId.Id == serverId?.Id && i.FQID.ObjectId == id && i.FQID.Kind == kind);
    }

    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    /// <summary>Carries messages to the VMS and to the client's own controllers.</summary>
    public class EnvironmentManager
    {
        readonly List<Tuple<MessageReceiver, MessageIdFilter>> _receivers = new List<Tuple<MessageReceiver, MessageIdFilter>>();

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public bool TraceFunctionCalls { get; set; }
        public bool TraceMessageCommunication { get; set; }
        public bool TraceSendDetails { get; set; }
        public Dictionary<string, string> EnvironmentOptions { get; } = new Dictionary<string, string>();

        /// <summary>Nothing in the stand-in depends on the environment options.</summary>
        public void FireEnvironmentOptionsChangedEvent() { }

        public FQID MasterSite => Configuration.Instance.GetItemsByKind(Kind.Server).FirstOrDefault()?.FQID;

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            var registration = Tuple.Create(receiver, filter);
            lock (_receivers) _receivers.Add(registration);
            return registration;
        }

        public void UnRegisterReceiver(object registration)
        {
            lock (_receivers) _receivers.Remove(registration as Tuple<MessageReceiver, MessageIdFilter>);
        }

        internal void Notify(Message message, FQID sender)
        {
            List<Tuple<MessageReceiver, MessageIdFilter>> receivers;
            lock (_receivers) receivers = _receivers.Where(r => r.Item2.MessageId == message.MessageId).ToList();
            foreach (var r in receivers)
                r.Item1(message, null, sender);
        }

        public List<object> SendMessage(Message message) => SendMessage(message, null);

        /// <summary>
        /// Always returns an empty list here, while the SDK's SendMessage returns the answers of
        /// the receivers that handled the message.
        /// </summary>
        public List<object> SendMessage(Message message, FQID destination)
        {
            Site.Act(message, destination);
            return new List<object>();
        }

        public void PostMessage(Message message, FQID destination) => Task.Run(() => Site.Act(message, destination));
    }
}
