/*
 * Keeps one capture device and one player in static state, so every caller works on the same
 * camera. Callers set IsDisplay to true, assign SourcePlayer, call UpdateCameraDevices to fill the
 * device list, then call SetCameraDevice to start a device that feeds the player. CaptureImage
 * saves the player's current frame as a JPEG, and ClearCaptureImage removes a whole folder of such
 * files. CloseDevice stops the player and device and clears the list, so UpdateCameraDevices must
 * run again before another device can be opened.
 */
using AForge.Controls;
using AForge.Video;
using AForge.Video.DirectShow;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace EBM
{
    /// <summary>
    /// 摄像头视频信息获取静态类
    /// </summary>
    public class CameraHelper
    {
        /// <summary>
        /// 日志
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The device currently feeding the player; null until SetCameraDevice runs, and null again
        /// after CloseDevice.
        /// </summary>
        static VideoCaptureDevice device = null;

        /// <summary>
        /// 摄像头设备列表
        /// </summary>
        static FilterInfoCollection _cameraDevices;



        /// <summary>
        /// 摄像头列表
        /// </summary>
        public static FilterInfoCollection CameraDevices { get => _cameraDevices; set => _cameraDevices = value; }

        static VideoSourcePlayer sourcePlayer = new VideoSourcePlayer();


        /// <summary>
        /// 是否显示图像
        /// </summary>
        static bool _isDisplay = false;



        /// <summary>
        /// 是否显示摄像头图像
        /// </summary>
        public static bool IsDisplay
        {
            get => _isDisplay;
            set => _isDisplay = value;
        }


        /// <summary>
        /// Set once a player has been assigned through SourcePlayer; while it is still false,
        /// SetCameraDevice clears IsDisplay.
        /// </summary>
        static bool isSet = false;
        /// <summary>
        ///  视屏播放器,此属性同时设置了IsDisplay 为可显示
        /// </summary>
        public static VideoSourcePlayer SourcePlayer
        {
            get
            {
                return sourcePlayer;
            }
            set
            {
                // The player is replaced only while IsDisplay is true, so IsDisplay has to be set
                // before this property, otherwise the assignment is silently dropped.
                if (_isDisplay)
                {
                    sourcePlayer = value;
                    isSet = true;
                }

            }
        }

        /// <summary>
        /// 更新设备列表
        /// </summary>
        public static void UpdateCameraDevices()
        {
            _cameraDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
        }

        /// <summary>
        /// 设置当前设备信息
        /// </summary>
        /// <param name="index">摄像头设备列表中的索引号,特殊值：0：默认打开,-1：关闭摄像头</param>
        /// <returns>是否成功</returns>
        public static bool SetCameraDevice(int index)
        {
            // Without an assigned player, IsDisplay is reset to false even if a caller set it to
            // true.
            if (!isSet)
                _isDisplay = false;
            // A negative index, an empty list or an index past the end returns false and leaves
            // any running device as it is; _cameraDevices is read here, so UpdateCameraDevices has
            // to run first.
            if (_cameraDevices.Count <= 0 || index < 0)
                return false;
            else if (index > _cameraDevices.Count - 1)
                return false;
            else
            {
                // A device that is still running is stopped first. The new device is attached to
                // the player, and then both are started.
                device?.SignalToStop();
                device = new VideoCaptureDevice(_cameraDevices[index].MonikerString);
                sourcePlayer.VideoSource = device;
                device.Start();
                sourcePlayer.Start();
                return true;
            }
        }


        /// <summary>
        /// 拍照,如果不传fileName不能为空，则生成时间文件名
        /// </summary>
        /// <param name="filePath">保存文件路径</param>
        /// <param name="fileName"></param>
        /// <returns>文件名</returns>
        public static string CaptureImage(string filePath, string fileName = null)
        {
            logger.Debug("进入拍照方法");
            if (sourcePlayer.VideoSource == null)
                return null;
            else
            {
                // The folder is created outside the try, so a failure here reaches the caller
                // instead of returning null.
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                logger.Debug("文件夹检查完毕");
                try
                {
                    logger.Debug("开始拍照");
                    var image = sourcePlayer.GetCurrentVideoFrame();
                    // Without a fileName the local time to the millisecond is used, and the file
                    // is that timestamp followed by -cap.jpg.
                    if (fileName == null)
                        fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    var path = Path.Combine(filePath, $"{fileName}-cap.jpg");
                    image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                    image.Dispose();
                    logger.Debug("拍照成功，存储路径:" + path);
                    return path;
                }
                catch (Exception e)
                {
                    logger.Error("拍照失败" + e.Message);
                    return null;
                }



            }


        }

        /// <summary>
        /// 清理缓存目录
        /// </summary>
        public static void ClearCaptureImage(string filePath)
        {
            try
            {
                logger.Debug("开始清理缓存目录:" + filePath);
                DirectoryInfo di = new DirectoryInfo(filePath);
                //删除目录（字要删除的文件夹）  
                if (di.Exists)
                {
                    // Deletes the folder itself with every file and subfolder; CaptureImage
                    // creates it again on the next snapshot.
                    di.Delete(true);

                }
                logger.Debug("理缓存目录清理完毕");

            }
            catch (Exception)
            {

                // Exceptions reach the caller unchanged.
                throw;
            }

        }

        /// <summary>
        /// 关闭设备
        /// </summary>
        public static void CloseDevice()
        {
            // Does nothing when no device exists or it is not running, and in that case the device
            // list is kept.
            if (device != null && device.IsRunning)
            {

                sourcePlayer.Stop();
                device.SignalToStop();
                device = null;
                _cameraDevices = null;
            }
        }


    }
}
