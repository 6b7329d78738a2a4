// Stand-in for the AForge DirectShow camera classes: a camera is a device, so this lists one camera
// that, while running, delivers blank frames of a fixed size. No DirectShow, no file, no network.
using AForge.Video;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public const string VideoInputDevice = "VideoInputDevice";
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
        }

        public string MonikerString { get; }
    }

    /// <summary>
    /// The devices of a category: always the one stand-in camera.
    /// </summary>
    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(string category)
        {
            Add(new FilterInfo(category + "/0"));
        }
    }

    public class VideoCaptureDevice : IVideoSource
    {
        private Timer timer;

        public VideoCaptureDevice(string monikerString)
        {
        }

        public event Action<Bitmap> NewFrame;

        public bool IsRunning => timer != null;

        public void Start()
        {
            timer = new Timer(state => DeliverFrame(), null, 0, 40);
        }

        public void SignalToStop()
        {
            timer?.Dispose();
            timer = null;
        }

        private void DeliverFrame()
        {
            using (var frame = new Bitmap(640, 480))
            {
                NewFrame?.Invoke(frame);
            }
        }
    }
}
