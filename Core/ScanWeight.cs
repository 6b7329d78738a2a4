using System;

namespace Core
{
    /// <summary>
    /// A weighing adapter, as the host system imports it through MEF.
    /// </summary>
    public interface ScanWeight
    {
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Starts the adapter, which hands every weight it sends to dataReceived.
        /// </summary>
        void Start(Action<ScanWeightData> dataReceived);

        /// <summary>
        /// 停止
        /// </summary>
        void Stop();
    }
}
