using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace LanteDex.WordFrame.Presets.Utils {

    /// <summary>
    /// Purpose: Class to generate random SHA1 and AES keys suitable for security sensitive items,
    ///			 such as validation and encryption keys in the machine.config file and authentication tickets.
    ///			 
    /// Random keys are generated using RNGCryptoServiceProvider and saved to the config file.
    /// Additional information for full securty is provided see:
    /// http://msdn.microsoft.com/msdnmag/issues/06/05/SecurityBriefs/default.aspx 
    /// Providing additional context to the generated <machineKey..> you should include an indication of Compatibility="Framework20SP1"
    ///	Lots of discussion:  http://forums.asp.net/t/1082027.aspx Hints to avoiding encoding errors with ReadOnly files
    /// </summary>
    internal class ShaKeyGenerator {

        /// <summary>
        /// 512 bits maximum - as described in MSDN article
        /// </summary>
        private const int MAX_VALIDATION_KEY_LENGTH = 64;

        /// <summary>
        /// 192 bits maximum - as described in MSDN article
        /// </summary>
        private const int MAX_DECRYPTION_KEY_LENGTH = 24;

        /// <summary>
        /// One static provider is shared by every GetRandomBytes call.
        /// </summary>
        private static readonly RNGCryptoServiceProvider randomGeneratorCryptoServiceProvider = new RNGCryptoServiceProvider();

        // METHODS -----------------------------------------------

        /// <summary>
        /// Method to generate w/o saving to the web.config
        /// 
        /// NOTE: The algoritms are hard-coded as "SHA1" and "AES" for decryption.
        ///  </summary>
        public static ShaKeyInfo GenerateKey() {
            // 64 random bytes give a 128-digit hex validation key and 24 bytes a 48-digit
            // decryption key; the method names are fixed.
            return new ShaKeyInfo { ValidationKey = WriteBytesAsHexDigits(GetRandomBytes(MAX_VALIDATION_KEY_LENGTH)), DecryptionKey = WriteBytesAsHexDigits(GetRandomBytes(MAX_DECRYPTION_KEY_LENGTH)), ValidationMethod = "SHA1", DecryptionMethod = "AES" };
        }

        public static void GenerateAndSaveInWebConfig(string webConfigPath) {
            // Check and remove readonly if set
            var webConfigFileInfo = new FileInfo(webConfigPath);

            // Only an existing file is edited; a missing path throws instead of creating a new
            // config.
            if (!webConfigFileInfo.Exists) {
                throw new ArgumentException("Invalid webConfigPath.");
            }

            // Cleared so the later save can overwrite the file; the flag is left cleared
            // afterwards.
            if (webConfigFileInfo.IsReadOnly) {
                webConfigFileInfo.IsReadOnly = false;
            }

            // Get key info
            ShaKeyInfo keyInfo = GenerateKey();

            // Open the Web.config as a filestream and  use Linq for easier nodes and attributes remotion or manipulation
            Stream fs = null;

            try {
                fs = File.Open(webConfigFileInfo.FullName, FileMode.Open);
                XDocument xDoc = XDocument.Load(fs);

                // The whole document is loaded and the stream closed before saving to the same
                // path, which opens the file again for writing.
                fs.Close();

                // A document with no root element is left untouched and nothing is saved.
                if (xDoc.Root == null) {
                    return;
                }

                XElement systemWeb = xDoc.Root.Element("system.web");

                // Missing system.web or machineKey elements are created, so a save always writes
                // all four attributes.
                if (systemWeb == null) {
                    systemWeb = new XElement("system.web");
                    xDoc.Root.Add(systemWeb);
                }

                // System.Web
                XElement machineKey = systemWeb.Element("machineKey");

                if (machineKey == null) {
                    machineKey = new XElement("machineKey");
                    systemWeb.Add(machineKey);
                }

                // MachineKey
                XAttribute attrValidationKey = machineKey.Attribute("validationKey");

                // Each attribute is overwritten when present and appended otherwise; other
                // machineKey attributes are kept.
                if (attrValidationKey != null) {
                    attrValidationKey.Value = keyInfo.ValidationKey;
                }
                else {
                    machineKey.Add(new XAttribute("validationKey", keyInfo.ValidationKey));
                }

                XAttribute attrDecryptionKey = machineKey.Attribute("decryptionKey");

                if (attrDecryptionKey != null) {
                    attrDecryptionKey.Value = keyInfo.DecryptionKey;
                }
                else {
                    machineKey.Add(new XAttribute("decryptionKey", keyInfo.DecryptionKey));
                }

                XAttribute attrValidation = machineKey.Attribute("validation");

                if (attrValidation != null) {
                    attrValidation.Value = keyInfo.ValidationMethod;
                }
                else {
                    machineKey.Add(new XAttribute("validation", keyInfo.ValidationMethod));
                }

                XAttribute attrDecryption = machineKey.Attribute("decryption");

                if (attrDecryption != null) {
                    attrDecryption.Value = keyInfo.DecryptionMethod;
                }
                else {
                    machineKey.Add(new XAttribute("decryption", keyInfo.DecryptionMethod));
                }

                //Save
                xDoc.Save(webConfigFileInfo.FullName);
            }
            finally {
                // Also closes the stream when Load throws before the explicit close.
                if (fs != null) {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Method to get random bytes
        /// MSDN:  http://msdn.microsoft.com/en-us/library/system.security.cryptography.rngcryptoserviceprovider.aspx
        /// "Represents a cryptographic random number generator that uses the Windows Cryptography API.  
        /// helps to generate site-unique high-entroy keys".
        /// </summary>
        private static byte[] GetRandomBytes(int cb) {
            byte[] buffer = new byte[cb];
            // cb counts bytes, not bits: 64 bytes are 512 bits.
            randomGeneratorCryptoServiceProvider.GetBytes(buffer);

            return buffer;
        }

        /// <summary>
        /// Method to GET the HEX/Human readable variants fo the bits
        /// </summary>
        private static string WriteBytesAsHexDigits(byte[] bytes) {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < bytes.Length; i++) {
                // X2 pads each byte to two uppercase digits, e.g. 0x0A becomes "0A", so the text
                // is always twice the byte count.
                sb.Append(string.Format("{0:X2}", bytes[i]));
            }

            return sb.ToString();
        }
    }
}
