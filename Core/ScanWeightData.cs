namespace Core
{
    /// <summary>
    /// What an adapter hands the host: a weight and its snapshot.
    /// </summary>
    public class ScanWeightData
    {
        /// <summary>
        /// 重量
        /// </summary>
        public decimal Weight { get; set; }

        /// <summary>
        /// The snapshot as a Base64 JPEG, or null when none was taken.
        /// </summary>
        public string Image { get; set; }
    }
}
