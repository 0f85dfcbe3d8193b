using System.Diagnostics;

namespace NetSpeedMonitor
{
    public class NetworkAdapter
    {
        public string name;
        public PerformanceCounter dlCounter;
        public PerformanceCounter ulCounter;
        public double DownloadSpeedKBps { get; private set; }
        public double UploadSpeedKBps { get; private set; }
        /// <summary>
        /// Both counters are assigned by the caller after construction, and refresh fails until
        /// they are set.
        /// </summary>
        public NetworkAdapter(string name)
        {
            this.name = name;
        }
        // Each counter's NextValue() is the rate in bytes per second since its previous sample.
        public void refresh()
        {
            // Bytes are divided by 1024, so both properties are KB per second.
            DownloadSpeedKBps = dlCounter.NextValue() / 1024;
            UploadSpeedKBps = ulCounter.NextValue() / 1024;
        }
    }
}
