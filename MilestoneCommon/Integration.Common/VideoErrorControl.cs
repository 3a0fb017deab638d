using System.Drawing;
using System.Windows.Forms;

namespace Integration.Common
{
    /// <summary>
    /// An error shown over the video of a viewer, hidden until there is one.
    /// </summary>
    public class VideoErrorControl : Label
    {
        public VideoErrorControl()
        {
            // Fills the video control so the message covers the video completely.
            AutoSize = false;
            Dock = DockStyle.Fill;
            TextAlign = ContentAlignment.MiddleCenter;
            ForeColor = Color.White;
            BackColor = Color.Black;
            Visible = false;
        }

        /// <summary>
        /// Places the error over the given video control.
        /// </summary>
        public void Initialise(Control video)
        {
            // As a child of the video control it is moved and disposed with it.
            video.Controls.Add(this);
        }

        public void Show(string message)
        {
            Text = message;
            Visible = true;
            // Keeps the message above any child controls of the video added after it.
            BringToFront();
        }
    }
}
