using System;
using System.IO;
using EvmeFen.License.UI;

namespace Example
{
    /// <summary>
    /// The licensed program's part: check the license at start, where "Install License" saves it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string applicationName = "TotalControl Lite";
            // The license sits in the all-users application data folder, so every account on this
            // machine shares one license file.
            string licenseFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "EvmeFen", applicationName, "license.lic");

            new UILicenseManager().Run(licenseFilePath, applicationName);

            Console.WriteLine(applicationName + " runs licensed.");
        }
    }
}
