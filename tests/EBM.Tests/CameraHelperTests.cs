/*
 * Exercises CameraHelper's static camera life cycle against a VideoSourcePlayer: listing devices,
 * picking one by index, capturing the current frame to a JPEG in a folder, clearing that folder
 * and closing the device.
 */
using AForge.Controls;
using AForge.Video.DirectShow;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;

namespace EBM.Tests
{
    public class CameraHelperTests
    {
        [Fact]
        public void CameraOpensCapturesAndCloses()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ebm-capture-" + Guid.NewGuid());
            var player = new VideoSourcePlayer();
            CameraHelper.IsDisplay = true;
            CameraHelper.SourcePlayer = player;
            CameraHelper.UpdateCameraDevices();
            // An index equal to the device count is one past the end and must be refused.
            Assert.False(CameraHelper.SetCameraDevice(CameraHelper.CameraDevices.Count));
            Assert.True(CameraHelper.SetCameraDevice(0));
            var first = (VideoCaptureDevice)player.VideoSource;
            Assert.True(CameraHelper.SetCameraDevice(0));
            // Picking a device again stops the previous device.
            Assert.False(first.IsRunning);
            // Frames arrive on a timer thread, so this waits up to 5 s for the first one.
            Assert.True(SpinWait.SpinUntil(() => player.GetCurrentVideoFrame() != null, 5000));

            var file = CameraHelper.CaptureImage(folder);
            using (var frame = player.GetCurrentVideoFrame())
            using (var image = new Bitmap(file))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);
                // The saved JPEG must have the same size as the frame the player shows.
                Assert.Equal(frame.Size, image.Size);
            }
            CameraHelper.ClearCaptureImage(folder);
            Assert.False(Directory.Exists(folder));

            var device = (VideoCaptureDevice)player.VideoSource;
            CameraHelper.CloseDevice();
            Assert.False(device.IsRunning);
        }
    }
}
