// Stand-in for WMI (System.Management). Mono's own assembly throws NotImplementedException from
// ManagementObjectSearcher.Get(), so this one is built and put first on MONO_PATH instead. It has
// only the members the program calls, and answers Win32_OperatingSystem from this machine:
// /etc/os-release, /proc/meminfo and Environment, the memory figures in kilobytes as WMI gives them.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : Component
    {
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            _className = Regex.Match(queryString, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        /// <summary>
        /// Returns one object for Win32_OperatingSystem, and none for any other class.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();

            if (_className.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                objects.Add(OperatingSystem());
            }

            return new ManagementObjectCollection(objects);
        }

        private static ManagementObject OperatingSystem()
        {
            Dictionary<string, ulong> memory = ReadKeyValues("/proc/meminfo", ':')
                .ToDictionary(pair => pair.Key, pair => ulong.Parse(pair.Value.Split(' ')[0]));
            Dictionary<string, string> release = ReadKeyValues("/etc/os-release", '=');
            Version version = Environment.OSVersion.Version;

            return new ManagementObject(new Dictionary<string, object>
            {
                ["Caption"] = release.TryGetValue("PRETTY_NAME", out string name) ? name.Trim('"') : Environment.OSVersion.VersionString,
                ["CSDVersion"] = null,
                ["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit",
                ["Version"] = version.ToString(),
                ["BuildNumber"] = version.Build.ToString(),
                ["TotalVisibleMemorySize"] = memory["MemTotal"],
                ["FreePhysicalMemory"] = memory["MemAvailable"],
                ["TotalVirtualMemorySize"] = memory["MemTotal"] + memory["SwapTotal"],
                ["FreeVirtualMemory"] = memory["MemAvailable"] + memory["SwapFree"],
            });
        }

        private static Dictionary<string, string> ReadKeyValues(string path, char separator)
        {
            var values = new Dictionary<string, string>();

            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                int index = line.IndexOf(separator);
                if (index > 0)
                {
                    values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }

            return values;
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        /// <summary>
        /// Holds no handle of its own; its objects are disposed by the caller.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject : Component
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// The value of the named property; an unknown name throws, as WMI does.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                if (!_properties.TryGetValue(propertyName, out object value))
                {
                    throw new ManagementException("Not found");
                }
                return value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties)
        {
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
