// Stand-in for System.Management (WMI), which is a Windows service: only the members that
// EvmeFen.License.Common.HardwareID calls. It answers "SELECT ... FROM Win32_OperatingSystem"
// from this machine: the operating system's serial number is the machine's id in /etc/machine-id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this._queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match query = Regex.Match(this._queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            // In this stub any class other than Win32_OperatingSystem throws, whereas
            // System.Management runs the query through WMI.
            if (!query.Success || !query.Groups[1].Value.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("This stand-in answers only queries of Win32_OperatingSystem: " + this._queryString);
            }

            ManagementBaseObject operatingSystem = new ManagementBaseObject();
            // The serial comes from /etc/machine-id rather than from WMI, and the SELECT list is
            // ignored.
            operatingSystem.Properties["SerialNumber"] = File.ReadAllText("/etc/machine-id").Trim();
            return new ManagementObjectCollection(new List<ManagementBaseObject> { operatingSystem });
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this._objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return this._objects.GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return this.Properties[propertyName]; }
        }
    }
}
