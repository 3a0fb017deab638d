// Stand-in for the Milestone MIP SDK's client controls (VideoOS.Platform.Client): plain Windows Forms controls
// and controllers that keep the state the viewer sets, and the client's playback controllers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;

namespace VideoOS.Platform.Client
{
    public class ImageViewerControl : UserControl
    {
        public bool EnableVisibleHeader { get; set; }
        public bool EnableVisibleCameraName { get; set; }
        public bool EnableVisibleTimeStamp { get; set; }
        public bool EnableVisibleLiveIndicator { get; set; }
        public bool EnableMouseControlledPtz { get; set; }
        public FQID CameraFQID { get; set; }
        public FQID PlaybackControllerFQID { get; set; }
        public bool Selected { get; set; }
        public bool Connected { get; private set; }
        /// <summary>The part of the image shown (as fractions of it): the whole image unless digitally zoomed.</summary>
        public RectangleF DigitalZoomArea { get; set; } = new RectangleF(0, 0, 1, 1);

        public void Initialize()
        {
            if (CameraFQID == null)
                throw new InvalidOperationException("The image viewer has no camera");
        }

        public void Connect() => Connected = true;
        public void Disconnect() => Connected = false;
        public void Close() => Visible = false;

        public Bitmap GetCurrentDisplayedImageAsBitmap()
        {
            var bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
            DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return bitmap;
        }
    }

    public class AudioPlayerControl : UserControl
    {
        public FQID MicrophoneFQID { get; set; }
        public double Volume { get; set; } = 1.0;
        public bool Connected { get; private set; }
        public bool Live { get; private set; }

        public void Initialize()
        {
            if (MicrophoneFQID == null)
                throw new InvalidOperationException("The audio player has no microphone");
        }

        public void Connect() => Connected = true;
        public void Disconnect() => Connected = false;
        public void StartLive() => Live = true;
        public void StartBrowse() => Live = false;
        public void Close() => Visible = false;
    }

    /// <summary>The PC's microphone, as the source of what is sent to a speaker.</summary>
    public class PcAudioRecorder { }

    public class OutgoingSpeakerController : IDisposable
    {
        public Dispatcher UIDispatcher { get; set; }
        public bool DoRetryConnect { get; set; }
        public PcAudioRecorder Recorder { get; private set; }
        public FQID SpeakerFQID { get; private set; }
        public bool Transmitting { get; private set; }

        public void Init(PcAudioRecorder recorder) => Recorder = recorder;

        public bool Connect(FQID speaker, int timeoutMs)
        {
            SpeakerFQID = speaker;
            return Recorder != null && speaker != null;
        }

        public void TransmitStart() => Transmitting = SpeakerFQID != null;
        public void TransmitStop() => Transmitting = false;

        public void Close(int timeoutMs)
        {
            Transmitting = false;
            SpeakerFQID = null;
        }

        public void Dispose() => Close(0);
    }

    /// <summary>A playback controller: the mode, time and command of the views it drives.</summary>
    public class PlaybackController
    {
        public Mode Mode { get; internal set; }
        public DateTime Time { get; internal set; }
        public PlaybackCommandData LastCommand { get; internal set; }
    }

    public class ClientControl
    {
        readonly Dictionary<Guid, PlaybackController> _controllers = new Dictionary<Guid, PlaybackController>();

        public static ClientControl Instance { get; } = new ClientControl();

        public ImageViewerControl GenerateImageViewerControl() => new ImageViewerControl();
        public AudioPlayerControl GenerateAudioPlayerControl() => new AudioPlayerControl();
        public PcAudioRecorder GeneratePcAudioRecorder() => new PcAudioRecorder();

        public FQID GeneratePlaybackController()
        {
            var fqid = new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.PlaybackController };
            lock (_controllers) _controllers[fqid.ObjectId] = new PlaybackController();
            return fqid;
        }

        /// <summary>A playback controller acts on a message: a mode change, or a playback command (moving to a time tells the views).</summary>
        internal void Playback(Message message, FQID controllerFqid)
        {
            PlaybackController controller;
            lock (_controllers)
                if (!_controllers.TryGetValue(controllerFqid.ObjectId, out controller))
                    return;
            if (message.MessageId == MessageId.System.ModeChangeCommand)
                controller.Mode = (Mode)message.Data;
            else if (message.Data is PlaybackCommandData command)
            {
                controller.LastCommand = command;
                if (command.Command != PlaybackCommandData.DirectToSpecificTime)
                    return;
                controller.Time = command.DateTime;
                EnvironmentManager.Instance.Notify(new Message("UpdateItemMessage", command.DateTime), controllerFqid);
            }
        }
    }
}
