// Stand-in for the Milestone MIP SDK's data (VideoOS.Platform.Data): alarms, events and states that the VMS
// raises, and its recordings: JPEG frames that it renders for a camera and a time inside the camera's recorded
// range (one a second, the camera's name and the time drawn), and exporters that write the frames of a range
// as a Motion-JPEG stream into a file with the extension the exporter names.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VideoOS.Platform.Data
{
    public class EventSource
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
    }

    public class EventHeader
    {
        public Guid ID { get; set; }
        public DateTime Timestamp { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public ushort Priority { get; set; }
        public string PriorityName { get; set; }
        public string CustomTag { get; set; }
        public EventSource Source { get; set; }
    }

    public class BaseEvent
    {
        public EventHeader EventHeader { get; set; }
    }

    public class Motion
    {
        public double Speed { get; set; }
        public string SpeedUnit { get; set; }
    }

    public class AnalyticsObject
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public double Confidence { get; set; }
        public string Color { get; set; }
        public string Description { get; set; }
        public Motion Motion { get; set; }
    }

    public class Snapshot
    {
        public byte[] Image { get; set; }
    }

    public class AnalyticsEvent : BaseEvent
    {
        public List<AnalyticsObject> ObjectList { get; set; }
        public List<Snapshot> SnapshotList { get; set; }
    }

    public class Rule
    {
        public string Name { get; set; }
    }

    public class Alarm
    {
        public EventHeader EventHeader { get; set; }
        public List<Rule> RuleList { get; set; }
        public int State { get; set; }
        public string StateName { get; set; }
        public string AssignedTo { get; set; }
    }

    public class ItemState
    {
        public FQID FQID { get; set; }
        public string State { get; set; }
    }

    /// <summary>The recordings of the stand-in VMS.</summary>
    internal static class Frames
    {
        static DateTime? Recorded(Item camera, string attribute) =>
            DateTime.TryParse(camera.Attribute(attribute), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t) ? t : (DateTime?)null;

        /// <summary>The times of the recorded frames of a camera from one time to another (UTC).</summary>
        internal static List<DateTime> Times(Item camera, DateTime fromUtc, DateTime toUtc)
        {
            var times = new List<DateTime>();
            var first = Recorded(camera, "RecordedFrom");
            var last = Recorded(camera, "RecordedTo");
            if (first == null || last == null)
                return times;
            var from = fromUtc > first.Value ? fromUtc : first.Value;
            var t = new DateTime((from.Ticks + TimeSpan.TicksPerSecond - 1) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            for (; t <= toUtc && t <= last.Value; t = t.AddSeconds(1))
                times.Add(t);
            return times;
        }

        internal static byte[] Render(Item camera, DateTime utc)
        {
            using (var bitmap = new Bitmap(320, 240))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 14))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.DarkSlateGray);
                graphics.DrawString(camera.Name, font, Brushes.White, 10, 10);
                graphics.DrawString(utc.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC", font, Brushes.White, 10, 40);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        internal static void RequireLogin(Item camera)
        {
            if (Configuration.Instance.GetItem(camera?.FQID) == null)
                throw new InvalidOperationException($"Camera {camera?.Name} is not on a server that is logged in");
        }
    }

    public class JPEGData
    {
        public DateTime DateTime { get; set; }
        public byte[] Bytes { get; set; }
    }

    public class JPEGVideoSource
    {
        readonly Item _camera;

        public JPEGVideoSource(Item camera) { _camera = camera; }

        public void Init() => Frames.RequireLogin(_camera);

        /// <summary>Up to <paramref name="count"/> recorded frames from a time, within <paramref name="within"/> of it.</summary>
        public List<object> Get(DateTime time, TimeSpan within, int count) =>
            Frames.Times(_camera, time.ToUniversalTime(), time.ToUniversalTime() + within).Take(count)
                .Select(t => (object)new JPEGData { DateTime = t, Bytes = Frames.Render(_camera, t) }).ToList();
    }

    public interface IExporter
    {
        string Path { get; set; }
        List<Item> CameraList { get; set; }
        List<Item> AudioList { get; set; }
        int Progress { get; }
        int LastError { get; }
        string LastErrorString { get; }
        void Init();
        bool StartExport(DateTime startUtc, DateTime endUtc);
        void EndExport();
    }

    public abstract class ExporterBase : IExporter
    {
        bool _ended;

        protected abstract string Extension { get; }

        public string Filename { get; set; }
        public string Path { get; set; }
        public List<Item> CameraList { get; set; } = new List<Item>();
        public List<Item> AudioList { get; set; } = new List<Item>();
        public int Progress { get; private set; }
        public int LastError { get; private set; }
        public string LastErrorString { get; private set; } = "";

        public void Init()
        {
            if (!SDK.Export.Environment.Initialized)
                throw new InvalidOperationException("The export environment is not initialized");
            if (string.IsNullOrEmpty(Path) || string.IsNullOrEmpty(Filename))
                throw new InvalidOperationException("The export needs a path and a file name");
        }

        /// <summary>
        /// Audio sources are only counted in the closing message and never written, whereas the
        /// SDK's exporters include the audio they are given in the export.
        /// </summary>
        public bool StartExport(DateTime startUtc, DateTime endUtc)
        {
            var camera = CameraList.FirstOrDefault();
            Frames.RequireLogin(camera);
            var times = Frames.Times(camera, startUtc, endUtc);
            if (times.Count == 0)
            {
                LastError = 1;
                LastErrorString = $"No recordings of camera {camera.Name} from {startUtc:u} to {endUtc:u}";
                return false;
            }
            var file = System.IO.Path.Combine(Path, Filename + "." + Extension);
            Task.Run(() =>
            {
                try
                {
                    using (var output = File.Create(file))
                        for (var i = 0; i < times.Count && !_ended; i++)
                        {
                            var frame = Frames.Render(camera, times[i]);
                            output.Write(frame, 0, frame.Length);
                            Progress = Math.Min(99, (i + 1) * 100 / times.Count);
                        }
                }
                catch (Exception e)
                {
                    LastErrorString = e.Message;
                    LastError = 2;
                    return;
                }
                Progress = 100;
                Site.Print($"exported {times.Count} frames of camera {camera.Name}{Describe()} to {System.IO.Path.GetFileName(file)}");
            });
            return true;
        }

        protected virtual string Describe() => AudioList.Count > 0 ? $" with {AudioList.Count} audio sources" : "";

        public void EndExport() => _ended = true;
    }

    public class AVIExporter : ExporterBase
    {
        protected override string Extension => "avi";
        /// <summary>
        /// Codec and AudioSampleRate are used only in the message Describe builds here; the SDK's
        /// AVIExporter uses them to encode the file.
        /// </summary>
        public string Codec { get; set; }
        public int AudioSampleRate { get; set; }
        protected override string Describe() => $" as {Codec}" + (AudioList.Count > 0 ? $" with {AudioList.Count} audio sources at {AudioSampleRate} Hz" : "");
    }

    public class MKVExporter : ExporterBase
    {
        protected override string Extension => "mkv";
    }
}
