/*
 * Reads weights from an electronic balance over one static serial port and hands each reading, in
 * kilograms, to the DataReceived callback. Setting must be assigned before Init, which checks
 * every field, closes any open port and opens a new one with no parity. Each data event of the
 * port reads one frame and picks a parser by Setting.Type. Types 1 to 3 read a text line with
 * fixed field positions and convert pounds to kilograms, while types 4 and 5 read a 19-byte frame
 * whose digits arrive reversed. Parse errors are logged and that reading is dropped.
 */
using NLog;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace EBM
{
    /// <summary>
    /// 电子秤串口通讯
    /// </summary>
    public class ElectronicBalanceSerialPortHelper
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 串口
        /// </summary>
        private static SerialPort SerialPort
        {
            get;
            set;
        }

        /// <summary>
        /// Called with each parsed weight; ScanWeightWindow adds its handler here before calling
        /// Init.
        /// </summary>
        public static Action<decimal> DataReceived
        {
            get;
            set;
        }

        public static ElectronicBalanceSetting Setting
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化连接
        /// </summary>
        public static void Init()
        {
            logger.Info("初始化串口连接");
            // An already open port is closed and disposed first, and any error while doing so is
            // ignored, so a new port can still be opened.
            if (SerialPort != null && SerialPort.IsOpen)
            {
                try
                {
                    SerialPort.Close();
                    SerialPort.Dispose();
                }
                catch
                {

                }
            }
            // These checks run after any open port was closed, so a rejected setting leaves no
            // port open.
            if (Setting == null)
            {
                throw new Exception($"Property \"{nameof(Setting)}\" is null");
            }
            if (string.IsNullOrWhiteSpace(Setting.PortName))
            {
                throw new Exception($"Property \"{nameof(Setting)}.{nameof(Setting.PortName)}\" is null or empty");
            }
            if (Setting.BaudRate == null)
            {
                throw new Exception($"Property \"{nameof(Setting)}.{nameof(Setting.BaudRate)}\" is null");
            }
            if (Setting.DataBits == null)
            {
                throw new Exception($"Property \"{nameof(Setting)}.{nameof(Setting.DataBits)}\" is null");
            }
            if (Setting.Type == null)
            {
                throw new Exception($"Property \"{nameof(Setting)}.{nameof(Setting.Type)}\" is null");
            }

            try
            {
                logger.Debug("初始化串口：" + Setting.PortName + "\t波特率:" + Setting.BaudRate + "\t数据位:" + Setting.DataBits + "\t型号:" + Setting.Type);
                SerialPort = new SerialPort(Setting.PortName, Setting.BaudRate.Value, Parity.None, Setting.DataBits.Value);
                SerialPort.DataReceived += SerialPort_DataReceived;
                SerialPort.Open();
                logger.Debug("串口初始化完毕");
            }
            catch
            {
                // Any failure while creating or opening the port is replaced by one exception
                // naming the port, and the original message is not kept.
                throw new Exception($"Open serial port {Setting.PortName} failed");
            }
        }

        /// <summary>
        /// 数据接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            logger.Debug("串口收到数据");
            try
            {
                SerialPort sp = (SerialPort)sender;
                decimal? weight = null;
                // Type selects the frame layout; a null type or one outside 1 to 5 throws and is
                // logged below.
                switch (Setting.Type)
                {
                    case 1:
                        weight = Parse1(sp);
                        break;
                    case 2:
                        weight = Parse2(sp);
                        break;
                    case 3:
                        weight = Parse3(sp);
                        break;
                    case 4:
                        weight = Parse4(sp);
                        break;
                    case 5:
                        weight = Parse5(sp);
                        break;
                    default:
                        throw new Exception("invalid type:" + Setting.Type);
                }
                if (DataReceived != null)
                {
                    // Rounds up to three decimals toward positive infinity: 1.2341 becomes 1.235
                    // and -1.2341 becomes -1.234. Without a subscriber the reading is parsed but
                    // neither rounded nor passed on.
                    weight = Math.Ceiling(weight.Value * 1000) / 1000;
                    DataReceived(weight.Value);
                }
            }
            catch (Exception ex)
            {
                // Every error ends here at Info level, including short lines, bad numbers and
                // unknown units, and that reading is lost.
                logger.Info("串口接收异常：" + ex.Message);
            }

        }
        /// <summary>
        /// 韩国电子称
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        private static decimal Parse1(SerialPort sp)
        {
            // The line has a sign at index 0, a seven-character weight at 1 to 7 and the unit
            // after that. For "-0012.50 kg" this gives sign -, weight 0012.50 and unit kg, so the
            // result is -12.50. A line shorter than eight characters makes Substring throw.
            var data = sp.ReadLine();
            var sign = data.Substring(0, 1);
            var weight = data.Substring(1, 7);
            var unit = data.Substring(8).Trim();
            logger.Debug($"sign:{sign}");
            logger.Debug($"weight:{weight}");
            logger.Debug($"unit:{unit}");
            if (decimal.TryParse(weight, out var w))
            {
                if (sign.Equals("-"))
                {
                    w = 0 - w;
                }
                if (unit.Equals("lb"))
                {
                    // Pounds are converted to kilograms and rounded to three places; for example,
                    // 10 lb gives 4.535924 and then 4.536.
                    return decimal.Round(w * 0.4535924M, 3);
                }
                else if (unit.Equals("kg"))
                {
                    return w;
                }
                else
                {
                    throw new Exception($"type-1 invalid unit:{unit}");
                }
            }
            else
            {
                throw new Exception($"type-1 parse serial port data error");
            }
        }

        /// <summary>
        /// 韩国电子称
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        private static decimal Parse2(SerialPort sp)
        {
            // The weight is the eight characters at 6 to 13, the character at 14 is skipped and
            // the unit starts at 15. There is no separate sign field, but a minus inside the
            // weight field still parses.
            var data = sp.ReadLine();
            var weight = data.Substring(6, 8).Trim();
            var unit = data.Substring(15).Trim();
            logger.Debug($"weight:{weight}");
            logger.Debug($"unit:{unit}");
            if (decimal.TryParse(weight, out var w))
            {
                if (unit.Equals("lb"))
                {
                    return decimal.Round(w * 0.4535924M, 3);
                }
                else if (unit.Equals("kg"))
                {
                    return w;
                }
                else
                {
                    throw new Exception($"type-2 invalid unit:{unit}");
                }
            }
            else
            {
                throw new Exception($"type-2 parse serial port data error");
            }
        }

        private static decimal Parse3(SerialPort sp)
        {
            // Like type 1 but shifted: the sign is at index 6, the seven-character weight at 7 to
            // 13 and the unit from 14.
            var data = sp.ReadLine();
            var sign = data.Substring(6, 1);
            var weight = data.Substring(7, 7).Trim();
            var unit = data.Substring(14).Trim();
            logger.Debug($"sign:{sign}");
            logger.Debug($"weight:{weight}");
            logger.Debug($"unit:{unit}");
            if (decimal.TryParse(weight, out var w))
            {
                if (sign.Equals("-"))
                {
                    w = 0 - w;
                }
                if (unit.Equals("lb"))
                {
                    return decimal.Round(w * 0.4535924M, 3);
                }
                else if (unit.Equals("kg"))
                {
                    return w;
                }
                else
                {
                    throw new Exception($"type-3 invalid unit:{unit}");
                }
            }
            else
            {
                throw new Exception($"type-3 parse serial port data error");
            }
        }

        private static decimal Parse4(SerialPort sp)
        {
            // A fixed 19-byte frame is read. Read may return fewer bytes, so it reads until all 19
            // have come.
            var buffer = new byte[19];
            for (var count = 0; count < 19;)
            {
                count += sp.Read(buffer, count, 19 - count);
            }
            var data = Encoding.Default.GetString(buffer);
            logger.Debug($"原始data:{data}");
            // Characters 1 to 7 hold the weight with its characters reversed, so 05.2100 becomes
            // 0012.50 and parses as 12.50. Index and byte line up only when each byte decodes to
            // one character.
            var resultData = data.Substring(1, 7).ToCharArray();
            Array.Reverse(resultData);
             data = new string(resultData);
            logger.Debug($"反转data:{data}");
            if (decimal.TryParse(data, out var w))
            {
                return w;
            }
            else
            {
                throw new Exception($"type-4 parse serial port data error");
            }
        }

        public static decimal Parse5(SerialPort sp)
        {
            // Reads the same 19-byte frame as type 4, but only the six characters at 1 to 6 are
            // reversed; for example, 5.2100 becomes 0012.5.
            var buffer = new byte[19];
            for (var count = 0; count < 19;)
            {
                count += sp.Read(buffer, count, 19 - count);
            }
            var data = Encoding.Default.GetString(buffer);
            logger.Debug($"原始data:{data}");
            var resultData = data.Substring(1, 6).ToCharArray();
            Array.Reverse(resultData);
            data = new string(resultData);
            logger.Debug($"反转data:{data}");
            if (decimal.TryParse(data, out var w))
            {
                return w;
            }
            else
            {
                throw new Exception($"type-5 parse serial port data error");
            }
        }

    }
}
