/*
 * Checks a license file's text against this machine and the vendor's signature. The constructor
 * only stores the text, and Verify does all the work, reporting through a new LicenseFileDetails
 * whose IsValid stays false unless every check passes. The checks run in a fixed order: format,
 * then machine, then signature. Each one that fails sets its own Message and returns at once, so a
 * malformed file never reaches the hardware query or the RSA code.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using EvmeFen.License.Common;
using EvmeFen.License.Common.Model;

namespace EvmeFen.License.Client
{
    // The license file is made by the vendor from an activation request:
    //
    //   <License>
    //     <Application>TotalControl Lite</Application>
    //     <Customer>registration name</Customer>
    //     <LicenseKey>license key</LicenseKey>
    //     <MachineCode>HardwareID.GetWindowSerialFromManagement() of the customer's machine</MachineCode>
    //     <Signature>base64</Signature>
    //   </License>
    //
    // Signature is RSA (PKCS #1 v1.5) with SHA-256, made with the vendor's private key, over the UTF-8 text of
    // Application, Customer, LicenseKey and MachineCode, in that order, each followed by "\n".
    public class ValidateLicenseFile
    {
        #region private members

        // The vendor's RSA public key (SubjectPublicKeyInfo, base64). Only the vendor holds its private half.
        private const string VendorPublicKey =
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnI+RupZA3HHrIn3Vglqd1YDGZg8LUfEK1ewdFzGDXNc+45O6iRkwdHvzZlE2" +
            "hzFd1XZsx5Yoj0iIOljZOUJXhqnNCWJhdU6Al/hsJEUTQCaWyO+wv//I7RL2fRafVp+7W54dM1oWp4zW9VY37pAE/4lO3DtsQvjf54gj" +
            "1Do9QT4zgzmzPxVVNcmqrKkUTHbp/9zt/0I9+cnJw5NpBS1g7qh6WtM01nnXZUz4wNswJAL1g5bNhEj6cCEa+vSUIbeVme9ewShkJnBc" +
            "tzFOQB2tECTE525YtCMa1sWGzhDnbdKYKY6FqlzsWJTSpx7sEYGWSsxr16LszQ/BZHnvgKPdtwIDAQAB";

        /// <summary>
        /// The signature covers these fields' values joined in exactly this order, each followed by
        /// "\n". Reordering or adding a name changes the bytes that are checked, and every existing
        /// license then fails.
        /// </summary>
        private static readonly string[] SignedFields = { "Application", "Customer", "LicenseKey", "MachineCode" };

        /// <summary>
        /// The text is kept raw and not parsed until Verify, so a bad file is not noticed at
        /// construction.
        /// </summary>
        private string _licenseFileText;

        #endregion

        #region constructors

        public ValidateLicenseFile(string licenseFileText)
        {
            this._licenseFileText = licenseFileText;
        }

        #endregion

        #region public methods

        /// <summary>
        /// IsValid is true only when all three checks pass, and in that case Message stays null.
        /// </summary>
        public LicenseFileDetails Verify()
        {
            LicenseFileDetails details = new LicenseFileDetails();

            // Example: Application "A", Customer "B", LicenseKey "K" and MachineCode "M" give
            // "A\nB\nK\nM\n", and its UTF-8 bytes are what the signature must match.
            // XElement.Value joins all descendant text, so whitespace inside an element is part of
            // it.
            StringBuilder signedText = new StringBuilder();
            string machineCode;
            byte[] signature;
            try
            {
                XElement license = XElement.Parse(this._licenseFileText);
                if (license.Name != "License")
                {
                    throw new FormatException("The root element is not License.");
                }

                foreach (string field in SignedFields)
                {
                    signedText.Append(ReadField(license, field)).Append('\n');
                }
                // MachineCode is already in signedText; it is read again because it is compared
                // with this machine below.
                machineCode = ReadField(license, "MachineCode");
                signature = Convert.FromBase64String(ReadField(license, "Signature"));
            }
            catch (Exception exception) when (exception is XmlException || exception is FormatException)
            {
                // An XmlException from Parse (text that is not XML) and a FormatException from a
                // wrong root, a missing field or bad base64 all end here. Other exceptions
                // propagate to the caller.
                details.Message = "This is not a license file.";
                return details;
            }

            // This is an ordinal string comparison with the live WMI serial. Because it runs
            // before the signature check, a genuine license copied to another machine gets this
            // message rather than the signature one.
            if (machineCode != HardwareID.GetWindowSerialFromManagement())
            {
                details.Message = "This license is for another machine.";
                return details;
            }

            using (RSA vendorKey = RSA.Create())
            {
                vendorKey.ImportSubjectPublicKeyInfo(Convert.FromBase64String(VendorPublicKey), out _);
                // VerifyData gives false when the text was altered or was signed with another key.
                details.IsValid = vendorKey.VerifyData(Encoding.UTF8.GetBytes(signedText.ToString()), signature,
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }

            if (!details.IsValid)
            {
                details.Message = "The license file's signature is not valid.";
            }

            return details;
        }

        #endregion

        #region private methods

        /// <summary>
        /// An absent child throws FormatException, so Verify's single catch also covers missing
        /// fields. An empty element gives "" and passes this check.
        /// </summary>
        private static string ReadField(XElement license, string name)
        {
            XElement field = license.Element(name);
            if (field == null)
            {
                throw new FormatException("The license has no " + name + ".");
            }

            return field.Value;
        }

        #endregion
    }
}
