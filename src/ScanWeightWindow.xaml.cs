/*
 * Connects the balance and the camera when the window loads, shows each weight, and reports a
 * weight with a snapshot through the static DataReceived callback. Readings arrive on the serial
 * port's thread and are moved to the UI thread, where a counter detects a weight that stays the
 * same. Once it is stable, Capture saves and shows a snapshot and NotifyServer sends the weight
 * with the image as Base64. The Send command does the same on demand, and closing the window can
 * end the whole process.
 */
using AForge.Controls;
using Core;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EBM
{
    /// <summary>
    /// ScanWeightWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScanWeightWindow : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Path of the last snapshot, or null when the capture failed; NotifyServer reads it.
        /// </summary>
        private string image;

        public DelegateCommand EBSettingCommand { get; private set; }

        public DelegateCommand SendCommand { get; private set; }

        /// <summary>
        /// Static, so each new window replaces the callback that NotifyServer of every window
        /// calls.
        /// </summary>
        public static Action<ScanWeightData> DataReceived { get; set; }

        public static readonly DependencyProperty WeightProperty = DependencyProperty.Register("Weight", typeof(decimal), typeof(ScanWeightWindow));

        public decimal Weight
        {
            get => (decimal)GetValue(WeightProperty);
            set => SetValue(WeightProperty, value);
        }

        public ScanWeightWindow(Action<ScanWeightData> dataReceived)
        {
            InitializeComponent();
            DataReceived = dataReceived;
            EBSettingCommand = new DelegateCommand(EBSettingClick);
            SendCommand = new DelegateCommand(Send);
            DataContext = this;
        }

        /// <summary>
        /// Counts identical non-zero readings after the first; -1 marks that the current stable
        /// weight was already sent.
        /// </summary>
        private int counter = 0; 

        /// <summary>
        /// 收到重量
        /// </summary>
        /// <param name="weight"></param>
        private void ReceiveWeight(decimal weight)
        {
            try
            {
                // The serial port raises its event on a worker thread, so the work runs on the UI
                // thread, where Weight and the controls may be touched.
                Dispatcher.Invoke(new Action(() =>
                {
                    //重量不为0且重量不再发生变换8次以上
                    if (Weight == weight && weight != decimal.Zero)
                    {
                        if (counter != -1)
                        {
                            counter++;
                        }
                    }
                    else
                    {
                        counter = 0;
                    }
                    //触发发送后将不会再发送数据
                    if (counter >= 8 )
                    {
                        // With a first reading of 2.5 the counter is 0, and eight more readings of
                        // 2.5 raise it to 8, so the weight is sent once. The -1 state stays until
                        // a different or zero weight resets the counter to 0, which allows the
                        // next send.
                        counter = -1;
                        Logging("稳定的重量：" + weight);
                        image = Capture();
                        NotifyServer();
                    }
                
                    // Weight is updated last, so the comparison above uses the previous reading.
                    Weight = weight;
                }));
            }
            catch (Exception ex)
            {
                logger.Error("处理重量失败：" + ex.Message);
            }
        }

    
        /// <summary>
        /// 日志输入
        /// </summary>
        /// <param name="text"></param>
        private void Logging(string text)
        {
            try
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    var blocks = RichTextBox.Document.Blocks;
                    // Old paragraphs are removed down to 100 before each new one is added, so at
                    // most 101 remain.
                    while (blocks.Count > 100)
                    {
                        blocks.Remove(blocks.FirstBlock);
                    }
                    blocks.Add(new Paragraph(new Run(text)));
                    RichTextBox.ScrollToEnd();
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 拍照
        /// </summary>
        /// <returns></returns>
        private string Capture()
        {
            try
            {
                Logging("拍照..");
                // If CaptureImage returns null, new Uri(null) throws, so the catch logs the
                // failure and null is returned.
                var file = CameraHelper.CaptureImage(AppDomain.CurrentDomain.BaseDirectory + "\\Capture");
                var img = new BitmapImage();
                img.BeginInit();
                img.UriSource = new Uri(file);
                img.EndInit();
                imgCapture.Source = img;
                imagePanel.Visibility = Visibility.Visible;


                // A one-shot timer hides the preview again after three seconds.
                var timer = new DispatcherTimer();
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    imagePanel.Visibility = Visibility.Hidden;
                };
                timer.Interval = new TimeSpan(0, 0, 3);
                timer.Start();
                return file;
            }
            catch (Exception)
            {
                Logging("拍照失败..");
                return null;
            }
        }

        /// <summary>
        /// Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Logging("连接电子称..");
                var ebs = SerializeUtils.Get<ElectronicBalanceSetting>();
                ElectronicBalanceSerialPortHelper.Setting = ebs;
                // Each load adds this handler again to the combined delegate.
                ElectronicBalanceSerialPortHelper.DataReceived += ReceiveWeight;
                ElectronicBalanceSerialPortHelper.Init();

            }
            catch (Exception ex)
            {
                Logging("连接失败：" + ex.Message);
            }
            // Camera setup has its own try, so a balance that fails to connect does not stop the
            // camera from starting.
            try
            {
                Logging("清空缓存照片..");
                // Snapshots from earlier runs are deleted before the camera starts.
                CameraHelper.ClearCaptureImage(AppDomain.CurrentDomain.BaseDirectory +"\\Capture");
                Logging("连接摄像头..");
                // IsDisplay must be true before SourcePlayer is set, otherwise CameraHelper
                // ignores the player.
                CameraHelper.IsDisplay = true;
                CameraHelper.SourcePlayer = player;
                CameraHelper.UpdateCameraDevices();
                if (CameraHelper.CameraDevices == null || CameraHelper.CameraDevices.Count == 0)
                {
                    throw new Exception("找不摄像头");
                }
                Logging("摄像头数量：" + CameraHelper.CameraDevices.Count);
                //打开第一个摄像头
                CameraHelper.SetCameraDevice(0);

            }
            catch (Exception ex)
            {
                Logging("连接失败：" + ex.Message);
            }
        }


        /// <summary>
        /// Sends the current weight at once with a new snapshot.
        /// </summary>
        public void  Send()
        {
            image = Capture();
            NotifyServer();
        }

        /// <summary>
        /// 服务器通知
        /// </summary>
        private void NotifyServer()
        {
            Logging("构造数据..");
            var swd = new ScanWeightData();
            swd.Weight = Weight;
            // Without a snapshot, or when the file cannot be read, the data is sent with no image.
            if (!string.IsNullOrWhiteSpace(image))
            {
                swd.Image = ImageToBase64String(image);
            }
            DataReceived(swd);
        }


        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Asked before the window closes. Yes ends the whole process with exit code -1, and
            // No cancels the closing, so the window stays open.
            if (MessageBox.Show("电子秤适配器一旦关闭，当前打开的系统也会关闭，您确定要关闭电子秤适配器吗", "提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                Environment.Exit(-1);

            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 电子秤设置
        /// </summary>
        private void EBSettingClick()
        {
            EBSettingWindow window = new EBSettingWindow();
            window.Setting = SerializeUtils.Get<ElectronicBalanceSetting>();
            var ret = window.ShowDialog();
            if (ret == true)
            {
                // Nothing here reopens the serial port, so the new setting is used only at the
                // next start.
                SerializeUtils.Save<ElectronicBalanceSetting>();
                MessageBox.Show("保存成功，软件重启后生效");
            }
        }


        private string ImageToBase64String(string file)
        {
            try
            {
                // The file is read through a Bitmap and encoded again as JPEG in memory, and the
                // using blocks release the file and the stream afterwards. Any error gives null.
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(file))
                using (MemoryStream ms = new MemoryStream())
                {
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    byte[] arr = new byte[ms.Length];
                    ms.Position = 0;
                    ms.Read(arr, 0, (int)ms.Length);
                    ms.Close();
                    return Convert.ToBase64String(arr);
                }
            }
            catch (Exception)
            {
                return null;
            }

        }

    }
}
