// Stand-in for the Milestone MIP SDK's client controls (VideoOS.Platform.Client): plain Windows Forms controls
// and controllers that let the viewer run, and the client's playback controllers.
using System;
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
        /// <summary>The part of the image shown (as fractions of it): the whole image unless digitally zoomed.</summary>
        public RectangleF DigitalZoomArea { get; set; } = new RectangleF(0, 0, 1, 1);

        public void Initialize()
        {
            if (CameraFQID == null)
                throw new InvalidOperationException("The image viewer has no camera");
        }

        /// <summary>
        /// Connect and Disconnect do nothing in this stub, whereas the MIP SDK's ImageViewerControl
        /// starts and stops streaming the camera's video into the control.
        /// </summary>
        public void Connect() { }
        public void Disconnect() { }
        public void Close() => Visible = false;

        /// <summary>
        /// Draws the control itself, not a video frame, unlike the SDK, where this returns the
        /// camera image currently displayed.
        /// </summary>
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

        public void Initialize()
        {
            if (MicrophoneFQID == null)
                throw new InvalidOperationException("The audio player has no microphone");
        }

        public void Connect() { }
        public void Disconnect() { }
        public void StartLive() { }
        public void StartBrowse() { }
        public void Close() => Visible = false;
    }

    /// <summary>The PC's microphone, as the source of what is sent to a speaker.</summary>
    public class PcAudioRecorder { }

    public class OutgoingSpeakerController : IDisposable
    {
        public Dispatcher UIDispatcher { get; set; }
        public bool DoRetryConnect { get; set; }
        PcAudioRecorder _recorder;

        public void Init(PcAudioRecorder recorder) => _recorder = recorder;

        /// <summary>
        /// The timeout is ignored here; the result only tells whether a recorder and a speaker were
        /// given.
        /// </summary>
        public bool Connect(FQID speaker, int timeoutMs) => _recorder != null && speaker != null;

        public void TransmitStart() { }
        public void TransmitStop() { }
        public void Close(int timeoutMs) { }
        public void Dispose() { }
    }

    public class ClientControl
    {
        public static ClientControl Instance { get; } = new ClientControl();

        public ImageViewerControl GenerateImageViewerControl() => new ImageViewerControl();
        public AudioPlayerControl GenerateAudioPlayerControl() => new AudioPlayerControl();
        public PcAudioRecorder GeneratePcAudioRecorder() => new PcAudioRecorder();

        public FQID GeneratePlaybackController() => new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.PlaybackController };

        /// <summary>A playback controller acts on a message: moving to a time tells the views.</summary>
        internal void Playback(Message message, FQID controllerFqid)
        {
            if (message.Data is PlaybackCommandData command && command.Command == PlaybackCommandData.DirectToSpecificTime)
                EnvironmentManager.Instance.Notify(new Message("UpdateItemMessage", command.DateTime), controllerFqid);
        }
    }
}
