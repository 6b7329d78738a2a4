/*
 * Holds the host address and port; Port is nullable so an unset value can be told apart, and the
 * settings window falls back to DefaultIP and DefaultPort when either value is null.
 */
using System;
using System.IO.Pipes;

namespace EBM
{
    /// <summary>
    /// 服务器设置
    /// </summary>
    [Serializable]
    public class HostSetting
    {
        public const string DefaultIP = "127.0.0.1";
        public const int DefaultPort = 11211;
        /// <summary>
        /// host
        /// </summary>
        private string _ip;


        /// <summary>
        /// 端口
        /// </summary>
        private int? _port;

        public string Ip
        {
            get
            {
                return _ip;
            }
            set
            {
                _ip = value;
            }
        }
        public int? Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }
    }
}
