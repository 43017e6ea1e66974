/*
 * Holds one process-wide set of named system statistics behind a lazily created singleton. Callers
 * copy out just the entries they ask for by key. The public static strings are the key names used
 * in the stats dictionary.
 */
using System.Collections.Generic;
using System.Management;

namespace Capture
{
    public partial class SystemStatsCollector
    {
        
        /// <summary>
        /// Filled by Init, which Instance calls once after construction.
        /// </summary>
        protected Dictionary<string, string> _stats;

		public static string SystemOS = "SystemOS";
        public static string SystemCpuType = "SystemCpuType";
        public static string SystemCpuName = "SystemCpuName";
        public static string SystemCpuCount = "SystemCpuCount";
        public static string ScreenResolution = "ScreenResolution";
        public static string ScreenZoomLevel = "ScreenZoomLevel";
        public static string UseWinXpStyleScaling = "UseWinXpStyleScaling";
        public static string Country = "Country";
        public static string SystemDotNetVersions = "SystemDotNetVersions";
        public static string SystemPhysicalRamGB = "SystemPhysicalRamGB";
        public static string SystemVideoCardName = "SystemVideoCardName";

        protected static object instanceGuard = new object();
        protected static SystemStatsCollector _instance = null;

        public static SystemStatsCollector Instance
        {
            get
            {
                // Every access takes the lock, so only one instance is ever built. Any caller
                // racing the first one waits until Init has finished.
                lock (instanceGuard)
                {
                    if (_instance == null)
                    {
                        _instance = new SystemStatsCollector();
                        _instance.Init();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Copies only the requested keys that exist in the collected stats, overwriting any
        /// existing entries in stats with the same key. Unknown keys are skipped. A null list or
        /// dictionary makes the call return without changes.
        /// </summary>
        public void GetStats(List<string> props, Dictionary<string, string> stats)
        {
            if ((stats == null) || (props == null))
            {
                return;
            }

            foreach (var key in props)
            {
                if (_stats.ContainsKey(key))
                {
                    stats[key] = _stats[key];
                }
            }
        }

        protected SystemStatsCollector() 
        {
            _stats = new Dictionary<string, string>();
        }


    }

    class CaptureUtils
    {
    }
}
