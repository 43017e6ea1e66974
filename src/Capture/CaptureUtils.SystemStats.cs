/*
 * Collects facts about the machine into the _stats dictionary, keyed by the collector's stat
 * names. Init fills each entry from WMI, the registry or the runtime and stores "N/A" when a value
 * is missing; GetStats copies the entries out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace Capture
{
    public partial class SystemStatsCollector
    {
        /// <summary>Reads each stat from WMI where it holds it, and from the runtime where it knows it.</summary>
        protected void Init()
        {
            _stats[SystemOS] = Environment.OSVersion.VersionString;
            _stats[SystemCpuType] = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            _stats[SystemCpuName] = Module1.GetWmiProperty("Win32_Processor", "Name");
            _stats[SystemCpuCount] = Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture);
            string width = Module1.GetWmiProperty("Win32_VideoController", "CurrentHorizontalResolution");
            string height = Module1.GetWmiProperty("Win32_VideoController", "CurrentVerticalResolution");
            _stats[ScreenResolution] = width == "N/A" || height == "N/A" ? "N/A" : width + "x" + height;
            string dpi = Module1.GetWmiProperty("Win32_DesktopMonitor", "PixelsPerXLogicalInch");
            int dpiValue;
            // The DPI is scaled against 96 in integer math: 144 gives 144*100/96 = "150%", 120
            // gives "125%"; any text that is not a whole number gives "N/A".
            _stats[ScreenZoomLevel] = int.TryParse(dpi, out dpiValue) ? (dpiValue * 100 / 96).ToString(CultureInfo.InvariantCulture) + "%" : "N/A";
            // Windows scales the XP way when DPI scaling is off for the user.
            object dpiScaling = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop", "UseDpiScaling", null);
            // "True" when the registry value is 0; a missing key or value gives null and therefore
            // "N/A".
            _stats[UseWinXpStyleScaling] = dpiScaling == null ? "N/A" : (Convert.ToInt32(dpiScaling) == 0).ToString();
            _stats[Country] = RegionInfo.CurrentRegion.EnglishName;
            _stats[SystemDotNetVersions] = Environment.Version.ToString();
            string ramBytes = Module1.GetWmiProperty("Win32_ComputerSystem", "TotalPhysicalMemory");
            ulong bytes;
            // Bytes divided by 1024³ and shown with at most one decimal: 17179869184 gives "16"
            // and 9126805504 gives "8.5".
            _stats[SystemPhysicalRamGB] = ulong.TryParse(ramBytes, out bytes) ? (bytes / (1024.0 * 1024 * 1024)).ToString("0.#", CultureInfo.InvariantCulture) : "N/A";
            _stats[SystemVideoCardName] = Module1.GetWmiProperty("Win32_VideoController", "Name");
        }

        /// <summary>Copies every stat the collector holds.</summary>
        public void GetStats(Dictionary<string, string> stats)
        {
            // Passes a list of all current keys to the overload that takes key names.
            GetStats(new List<string>(_stats.Keys), stats);
        }
    }
}
