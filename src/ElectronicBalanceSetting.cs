/*
 * Holds the serial settings of the balance as nullable values, so that
 * ElectronicBalanceSerialPortHelper.Init can reject any that are missing.
 */
using System;

namespace EBM
{
    /// <summary>
    /// 电子称设置
    /// </summary>
    [Serializable]
    public class ElectronicBalanceSetting
    {
        private string _portName = "";

        private int? _baudRate = 9600;

        private int? _dataBits = 8;

        /// <summary>
        /// Type starts as null, so Init throws until a type has been set; baud rate and data bits
        /// start at 9600 and 8.
        /// </summary>
        private int? _type = null;

        public string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                _portName = value;
            }
        }
        public int? BaudRate
        {
            get
            {
                return _baudRate;
            }
            set
            {
                _baudRate = value;
            }
        }
        public int? DataBits
        {
            get
            {
                return _dataBits;
            }
            set
            {
                _dataBits = value;
            }
        }
        public int? Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
    }
}
