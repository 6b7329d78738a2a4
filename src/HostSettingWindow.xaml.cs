using System;
using System.Windows;
using System.Windows.Controls;

namespace EBM
{
    /// <summary>
    /// HostSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HostSettingWindow : Window
    {
        /// <summary>
        /// Must be set before Save, which writes into this instance.
        /// </summary>
        public HostSetting Setting
        {
            get;set;
        }

        /// <summary>
        /// main
        /// </summary> 
        public HostSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Save(object sender, RoutedEventArgs e)
        {
           
            // Checks run in order. The first failure shows a message and keeps the dialog open.
            if (string.IsNullOrWhiteSpace(TxtHost.Text))
            {
                MessageBox.Show("请设置IP地址");
            }
            else if (string.IsNullOrWhiteSpace(TxtPort.Text))
            {
                MessageBox.Show("请设置端口号");
            }
            else
            {
                int port = -1;
                // Any text that int.TryParse accepts after trimming is taken as the port, for
                // example " 8080 ", if it is from 1 to 65535.
                if (!int.TryParse(TxtPort.Text.Trim(), out port) || port < 1 || port > 65535)
                {
                    MessageBox.Show("端口号无效");
                }
                else
                {
                    Setting.Ip = TxtHost.Text.Trim();
                    Setting.Port =port;
                    DialogResult = true;
                }
            }
        }

        /// <summary>
        /// button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(Setting==null || Setting.Ip == null || Setting.Port == null)
            {
                TxtHost.Text = HostSetting.DefaultIP;
                TxtPort.Text = HostSetting.DefaultPort.ToString();
            }
            else
            {

                TxtHost.Text = Setting.Ip;
                TxtPort.Text = Setting.Port.ToString();
            }
        }
    }
}
