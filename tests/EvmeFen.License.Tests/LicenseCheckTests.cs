/*
 * Exercises the license check without the vendor's key. Licenses signed with a locally made key
 * must each be refused with the message for the first check they fail. UILicenseManager.Run must
 * go on to its license window both when the file is absent and when it holds a refused license.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using EvmeFen.License.Client;
using EvmeFen.License.Common;
using EvmeFen.License.Common.Model;
using EvmeFen.License.UI;
using Xunit;

namespace EvmeFen.License.Tests
{
    public class LicenseCheckTests
    {
        [Fact]
        public void LicensesThatAreNotTheVendorsForThisMachineAreRefused()
        {
            // Using the value the checker itself reads lets the third license pass the machine
            // check, so it can fail only on its signature.
            string thisMachine = HardwareID.GetWindowSerialFromManagement();

            // This text is not XML, so parsing fails before any field is read.
            AssertRefused("not a license", "This is not a license file.");
            AssertRefused(ForgedLicense("another-machine"), "This license is for another machine.");
            AssertRefused(ForgedLicense(thisMachine), "The license file's signature is not valid.");
        }

        [Fact]
        public void RunWithAMissingOrRefusedLicenseGoesOnToTheLicenseWindow()
        {
            // A fresh GUID name ensures that no file exists for the first call, which covers the
            // missing-license case.
            string licenseFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic");

            AssertOpensWindow(licenseFilePath);
            File.WriteAllText(licenseFilePath, ForgedLicense(HardwareID.GetWindowSerialFromManagement()));
            try
            {
                AssertOpensWindow(licenseFilePath);
            }
            finally
            {
                // The temporary file is deleted even when the assertion fails.
                File.Delete(licenseFilePath);
            }
        }

        private static void AssertRefused(string licenseFileText, string message)
        {
            LicenseFileDetails details = new ValidateLicenseFile(licenseFileText).Verify();

            Assert.False(details.IsValid);
            Assert.Equal(message, details.Message);
        }

        // The window is WPF, which is missing where these tests run: Run stops where it would open it.
        private static void AssertOpensWindow(string licenseFilePath)
        {
            FileNotFoundException missingWpf = Assert.Throws<FileNotFoundException>(
                () => new UILicenseManager().Run(licenseFilePath, "TotalControl Lite"));
            // WPF assembly names start with "Presentation", so this failed load is taken as Run
            // having reached the window.
            Assert.StartsWith("Presentation", missingWpf.FileName);
        }

        // Signed with a key made here, not the vendor's.
        private static string ForgedLicense(string machineCode)
        {
            // The text is laid out exactly as ValidateLicenseFile rebuilds it, so the signature
            // differs from a vendor one only in the key. The machine code is inserted into the XML
            // unescaped.
            string signedText = "TotalControl Lite\nJane Doe\nTCL-1234-5678\n" + machineCode + "\n";
            using (RSA forger = RSA.Create(2048))
            {
                byte[] signature = forger.SignData(Encoding.UTF8.GetBytes(signedText), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return "<License><Application>TotalControl Lite</Application><Customer>Jane Doe</Customer>" +
                    "<LicenseKey>TCL-1234-5678</LicenseKey><MachineCode>" + machineCode + "</MachineCode>" +
                    "<Signature>" + Convert.ToBase64String(signature) + "</Signature></License>";
            }
        }
    }
}
