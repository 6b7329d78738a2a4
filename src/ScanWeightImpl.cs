using Core;
using System;
using System.ComponentModel.Composition;

namespace EBM
{
    /// <summary>
    /// 扫描枪
    /// </summary>
    [Export(typeof(ScanWeight))]
    public class ScanWeightImpl : ScanWeight
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; } = "电子秤";

        /// <summary>
        /// 开始
        /// </summary>
        /// <param name="dataReceived"></param>
        public void Start(Action<ScanWeightData> dataReceived)
        {
            // Each call opens a new window that runs its own serial and camera session. Stop does
            // nothing, so the window stays until the user closes it.
            new ScanWeightWindow(dataReceived).Show();
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
        }
    }
}
