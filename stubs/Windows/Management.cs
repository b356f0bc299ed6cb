// Stand-in for WMI (System.Management): answers the plain WQL the agent sends,
//   SELECT Prop[, Prop...] FROM Class [WHERE Prop = 'text' | Prop = number]
// for Win32_ComputerSystem (/proc/meminfo, processor count, /proc/cpuinfo), Win32_OperatingSystem
// (/etc/os-release), Win32_LogicalDisk (the mounted file systems DriveInfo reports) and Win32_Service (the
// service control manager stand-in, System.ServiceProcess.ServiceManager). Any other query is refused as WMI
// refuses it ("Invalid query" / "Invalid class").
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        internal string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Wql = new Regex(
            @"^\s*SELECT\s+(?<properties>\w+(\s*,\s*\w+)*)\s+FROM\s+(?<class>\w+)" +
            @"(\s+WHERE\s+(?<property>\w+)\s*=\s*(?<value>'(?:[^'\\]|\\.)*'|[-+]?\d+))?\s*$",
            RegexOptions.IgnoreCase);

        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        /// <summary>
        /// Unlike WQL run through WMI, this stub accepts only the pattern above and reads local
        /// files at once, so a query WMI would run, such as SELECT * FROM Win32_Service, is refused
        /// here with "Invalid query".
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var match = Wql.Match(query.QueryString ?? string.Empty);
            if (!match.Success)
                throw new ManagementException("Invalid query");

            var wmiClass = WmiClass.Find(match.Groups["class"].Value) ?? throw new ManagementException("Invalid class");

            var selected = match.Groups["properties"].Value.Split(',').Select(p => p.Trim()).ToArray();
            if (selected.Any(p => !wmiClass.Properties.Contains(p, StringComparer.OrdinalIgnoreCase)))
                throw new ManagementException("Invalid query");

            var rows = wmiClass.Rows();
            if (match.Groups["property"].Success)
            {
                var property = match.Groups["property"].Value;
                if (!wmiClass.Properties.Contains(property, StringComparer.OrdinalIgnoreCase))
                    throw new ManagementException("Invalid query");
                rows = rows.Where(row => Matches(row[property], match.Groups["value"].Value));
            }

            return new ManagementObjectCollection(rows
                .Select(row => new ManagementObject(selected.ToDictionary(p => p, p => row[p], StringComparer.OrdinalIgnoreCase)))
                .ToList());
        }

        public void Dispose()
        {
        }

        private static bool Matches(object value, string literal)
        {
            if (literal[0] == '\'')
            {
                var text = Regex.Replace(literal.Substring(1, literal.Length - 2), @"\\(.)", "$1");
                return value != null && string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
            }
            // A numeric literal never matches a string property here, e.g. Name = 5 gives no rows,
            // and Convert.ToDecimal turns a null value into no match rather than an error.
            return value != null && !(value is string) && decimal.TryParse(literal, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                && Convert.ToDecimal(value, CultureInfo.InvariantCulture) == number;
        }

        /// <summary>A WMI class: its property names and how to read its instances from this machine.</summary>
        private class WmiClass
        {
            private static readonly WmiClass[] Classes =
            {
                new WmiClass("Win32_ComputerSystem", new[] { "TotalPhysicalMemory", "NumberOfLogicalProcessors", "NumberOfProcessors" },
                    () => new[] { new object[] { TotalPhysicalMemory(), (uint)Environment.ProcessorCount, PhysicalProcessors() } }),
                new WmiClass("Win32_OperatingSystem", new[] { "Caption", "OSArchitecture", "CSDVersion" },
                    () => new[] { new object[] { OperatingSystemName(), Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit", null } }),
                new WmiClass("Win32_LogicalDisk", new[] { "Caption", "DriveType", "FreeSpace", "Size" },
                    () => DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => new object[]
                        { d.Name, DriveTypeCode(d.DriveType), (ulong)d.TotalFreeSpace, (ulong)d.TotalSize })),
                new WmiClass("Win32_Service", new[] { "Name", "ProcessId" },
                    () => ServiceManager.Services().Select(s => new object[] { s.Name, s.ProcessId }))
            };

            private readonly string name;

            private readonly Func<IEnumerable<object[]>> instances;

            private WmiClass(string name, string[] properties, Func<IEnumerable<object[]>> instances)
            {
                this.name = name;
                this.instances = instances;
                Properties = properties;
            }

            public string[] Properties { get; }

            public static WmiClass Find(string name)
            {
                return Classes.FirstOrDefault(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));
            }

            public IEnumerable<Dictionary<string, object>> Rows()
            {
                return instances().Select(values => Properties
                    .Select((property, index) => new { property, value = values[index] })
                    .ToDictionary(p => p.property, p => p.value, StringComparer.OrdinalIgnoreCase));
            }

            private static ulong TotalPhysicalMemory()
            {
                var line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:", StringComparison.Ordinal));
                return ulong.Parse(Regex.Match(line, @"\d+").Value, CultureInfo.InvariantCulture) * 1024;
            }

            private static uint PhysicalProcessors()
            {
                var packages = File.ReadLines("/proc/cpuinfo")
                    .Where(l => l.StartsWith("physical id", StringComparison.Ordinal))
                    .Select(l => l.Substring(l.IndexOf(':') + 1).Trim())
                    .Distinct()
                    .Count();
                return (uint)Math.Max(packages, 1);
            }

            private static string OperatingSystemName()
            {
                const string file = "/etc/os-release";
                var line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith("PRETTY_NAME=", StringComparison.Ordinal)) : null;
                return line == null ? Environment.OSVersion.VersionString : line.Substring("PRETTY_NAME=".Length).Trim('"', '\'');
            }

            private static uint DriveTypeCode(DriveType driveType)
            {
                switch (driveType)
                {
                    case DriveType.NoRootDirectory: return 1;
                    case DriveType.Removable: return 2;
                    case DriveType.Fixed: return 3;
                    case DriveType.Network: return 4;
                    case DriveType.CDRom: return 5;
                    case DriveType.Ram: return 6;
                    default: return 0;
                }
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        /// <summary>
        /// Only enumeration is offered in this stub, while System.Management's collection also has
        /// Count and CopyTo.
        /// </summary>
        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        /// <summary>
        /// An empty body in this stub, while System.Management's collection releases the WMI
        /// objects behind its results when disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>The value of a property the query selected; any other one is "Not found", as in WMI.</summary>
        public object this[string propertyName] =>
            properties.TryGetValue(propertyName, out var value) ? value : throw new ManagementException("Not found");
    }

    /// <summary>
    /// This stub holds only a message, while System.Management's ManagementException also carries
    /// an ErrorCode.
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
