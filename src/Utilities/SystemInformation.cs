/*
 * Collects operating system, processor and memory details once, in the constructor, and exposes
 * them as read-only values. OS text and memory sizes come from a WMI query on
 * Win32_OperatingSystem, and the processor name comes from the registry. A property that is
 * missing or cannot be read becomes an empty string or zero instead of throwing. Memory can be
 * read in any of four units.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace Utilities
{
    /// <summary>
    /// Simple wrapper for WMI queries using System.Management
    /// Gets OS, processor and memory information
    /// </summary>
    internal class SystemInformation
    {
        /// <summary>
        /// Units for the memory getters; each step is a factor of 1024.
        /// </summary>
        public enum Metrics { Bytes, KiloBytes, MegaBytes, GigaBytes };

        private string _osName;
        private string _osArchitecture;
        private string _osVersion;
        private string _osBuildNumber;
        private string _osServicePack;

        private string _processorName;

        /// <summary>
        /// The four memory fields hold kilobytes, the unit Win32_OperatingSystem reports them in;
        /// GetMemoryInMetric converts from there.
        /// </summary>
        private ulong _totalVisibleMemory;
        private ulong _totalVirtualMemory;
        private ulong _freePhysicalMemory;
        private ulong _freeVirtualMemory;

        public SystemInformation()
        {
            GetSystemInformation();
        }

        public string OSName
        {
            get { return _osName; }
        }

        public string OSServicePack
        {
            get { return _osServicePack; }
        }

        public string OSArchitecture
        {
            get { return _osArchitecture; }
        }

        public string OSVersion
        {
            get { return _osVersion; }
        }

        public string OSBuildNumber
        {
            get { return _osBuildNumber; }
        }

        public string ProcessorName
        {
            get { return _processorName; }
        }

        public double TotalVisibleMemory(Metrics metric)
        {
            return GetMemoryInMetric(_totalVisibleMemory, metric);
        }

        public double FreePhysicalMemory(Metrics metric)
        {
            return GetMemoryInMetric(_freePhysicalMemory, metric);
        }

        public double TotalVirtualMemory(Metrics metric)
        {
            return GetMemoryInMetric(_totalVirtualMemory, metric);
        }

        public double FreeVirtualMemory(Metrics metric)
        {
            return GetMemoryInMetric(_freeVirtualMemory, metric);
        }

        private void GetSystemInformation()
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
            using ManagementObjectCollection collection = searcher.Get();

            // Each returned instance overwrites the fields, so with several instances the last one
            // wins; with none, the text fields stay null rather than empty.
            foreach (var o in collection.Cast<ManagementObject>())
            {                
                GetManagementObject(o, "Caption", out _osName);
                GetManagementObject(o, "CSDVersion", out _osServicePack);
                GetManagementObject(o, "OSArchitecture", out _osArchitecture);
                GetManagementObject(o, "Version", out _osVersion);
                GetManagementObject(o, "BuildNumber", out _osBuildNumber);
                GetManagementObject(o, "FreePhysicalMemory", out _freePhysicalMemory);
                GetManagementObject(o, "FreeVirtualMemory", out _freeVirtualMemory);
                GetManagementObject(o, "TotalVirtualMemorySize", out _totalVirtualMemory);
                GetManagementObject(o, "TotalVisibleMemorySize", out _totalVisibleMemory);
                // Each object is disposed here; the searcher and collection are disposed when the
                // method returns, after the processor lookup.
                o.Dispose();
            }

            GetProcessorInfo();
        }

        private void GetManagementObject(ManagementObject managementObject, string name, out string value)
        {
            value = string.Empty;

            try
            {
                // Exceptions from the lookup, such as one for an unknown property name, are
                // swallowed, leaving the empty string.
                if (managementObject[name] != null)
                    value = managementObject[name].ToString();
            }
            catch
            {
            }
        }

        private void GetManagementObject(ManagementObject managementObject, string name, out ulong value)
        {
            value = 0;

            try
            {
                // The unboxing cast needs a boxed ulong; any other type throws, and the catch
                // leaves 0.
                if (managementObject[name] != null)
                    value = (ulong)managementObject[name];
            }
            catch
            {
            }
        }

        private void GetProcessorInfo()
        {
            // Only the first CPU's key is read; the name stays null if it is missing.
            using RegistryKey processorKey = Registry.LocalMachine.OpenSubKey(@"Hardware\Description\System\CentralProcessor\0", RegistryKeyPermissionCheck.ReadSubTree);

            if (processorKey != null && (processorKey.GetValue("ProcessorNameString") != null))
            {
                _processorName = processorKey.GetValue("ProcessorNameString").ToString();
            }
        }

        private double GetMemoryInMetric(ulong valueInKiloBytes, Metrics metric)
        {
            // KiloBytes passes through unchanged. GigaBytes divides once and then jumps into the
            // MegaBytes case for a second division. For example, 8,388,608 KB gives 8,589,934,592
            // bytes, 8,192 MB or 8 GB.
            double value = valueInKiloBytes;

            switch (metric)
            {
                case Metrics.Bytes:
                    value *= 1024;
                    break;
                case Metrics.GigaBytes:
                    value /= 1024;
                    goto case Metrics.MegaBytes;
                case Metrics.MegaBytes:
                    value /= 1024;
                    break;
            }

            return value;
        }
    }
}
