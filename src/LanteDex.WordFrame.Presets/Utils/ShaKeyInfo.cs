namespace LanteDex.WordFrame.Presets.Utils {

    /// <summary>
    /// Purpose: Class holding information representing a machine.config style SHA1 and AES keys
    /// </summary>
    internal class ShaKeyInfo {

        //Attributes
        public string ValidationKey {
            get; set;
        }

        /// <summary>
        /// Filled by GenerateKey: 48 hex digits here, 128 in ValidationKey.
        /// </summary>
        public string DecryptionKey {
            get; set;
        }

        public string ValidationMethod {
            get; set;
        }

        public string DecryptionMethod {
            get; set;
        }
    }
}
