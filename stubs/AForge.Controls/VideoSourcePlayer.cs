// Stand-in for the AForge video player control, written from its callers: a WinForms control that
// shows the latest frame of its video source.
using AForge.Video;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AForge.Video
{
    /// <summary>
    /// A source of video frames.
    /// </summary>
    public interface IVideoSource
    {
        /// <summary>
        /// Raised with each new frame, which stays the source's own.
        /// </summary>
        event Action<Bitmap> NewFrame;
    }
}

namespace AForge.Controls
{
    /// <summary>
    /// Shows the frames of VideoSource between Start and Stop.
    /// </summary>
    public class VideoSourcePlayer : Control
    {
        private readonly object frameLock = new object();

        private Bitmap frame;

        public IVideoSource VideoSource { get; set; }

        public void Start()
        {
            VideoSource.NewFrame += OnNewFrame;
        }

        public void Stop()
        {
            VideoSource.NewFrame -= OnNewFrame;
        }

        /// <summary>
        /// A copy of the latest frame, or null before the first one.
        /// </summary>
        public Bitmap GetCurrentVideoFrame()
        {
            lock (frameLock)
            {
                return frame == null ? null : new Bitmap(frame);
            }
        }

        private void OnNewFrame(Bitmap newFrame)
        {
            lock (frameLock)
            {
                frame?.Dispose();
                frame = new Bitmap(newFrame);
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            lock (frameLock)
            {
                if (frame != null)
                {
                    e.Graphics.DrawImage(frame, ClientRectangle);
                }
            }
        }
    }
}
