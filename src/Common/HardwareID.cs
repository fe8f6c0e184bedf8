using System.Management;

namespace EvmeFen.License.Common
{
    public static class HardwareID
    {
        /// <summary>
        /// The Windows serial number, read through WMI, that identifies this machine.
        /// </summary>
        public static string GetWindowSerialFromManagement()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_OperatingSystem"))
            {
                // The first object's SerialNumber is returned; if WMI gives no object, the empty
                // string comes back.
                foreach (ManagementBaseObject operatingSystem in searcher.Get())
                {
                    return operatingSystem["SerialNumber"].ToString();
                }
            }

            return string.Empty;
        }
    }
}
