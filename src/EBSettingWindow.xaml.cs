/*
 * Dialog for editing an ElectronicBalanceSetting that the caller assigns to Setting. Window_Loaded
 * fills the three lists and preselects the stored values. Save writes the chosen values back into
 * that same object and closes with DialogResult true, while Cancel closes with false.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace EBM
{
    /// <summary>
    /// EBSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EBSettingWindow : Window
    {
        public ElectronicBalanceSetting Setting { get; set; }

        /// <summary>
        /// main
        /// </summary> 
        public EBSettingWindow()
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

            if (CbxPortName.SelectedValue == null)
            {
                MessageBox.Show("请设置串口(COM口)");
            }
            else if (CbxBaudRate.SelectedValue == null)
            {
                MessageBox.Show("请设置波特率");
            }
            else if (CbxType.SelectedValue == null)
            {
                MessageBox.Show("请设置电子称类型");
            }
            else
            {
                Setting.PortName = CbxPortName.SelectedValue as string;
                // The list items are boxed ints, so once the null checks above have passed, the as
                // cast to int? always yields a value.
                Setting.BaudRate = (CbxBaudRate.SelectedValue as int?).Value;
                Setting.Type = (CbxType.SelectedValue as int?).Value;
                // Data bits are not offered in the dialog and are always stored as 8.
                Setting.DataBits = 8;
                DialogResult = true;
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
            CbxPortName.ItemsSource = SerialPort.GetPortNames();
            CbxBaudRate.ItemsSource = new[] { 9600, 4800, 2400, 1200 };
            CbxType.ItemsSource = new[] { 1, 2, 3, 4, 5 };
            // A stored value that is not in its list, such as a port that is no longer present,
            // leaves that box unselected, so Save asks for it again.
            if (Setting != null)
            {
                CbxPortName.SelectedValue = Setting.PortName;
                CbxBaudRate.SelectedValue = Setting.BaudRate;
                CbxType.SelectedValue = Setting.Type;
            }
        }
    }
}
