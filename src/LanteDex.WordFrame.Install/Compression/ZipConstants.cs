using System;

namespace LanteDex.WordFrame.Install.Compression {
    [Serializable]
    class ZipConstants {
    // Internal, due to being called from another file in namespace
        public const uint EndOfCentralDirectorySignature = 0x06054b50;

        /// <summary>
        /// All signatures fit in a positive Int32, so mixing uint and Int32 compares equal.
        /// </summary>
        public const Int32 ZipEntrySignature           = 0x04034b50;
        public const Int32 ZipEntryDataDescriptorSignature = 0x08074b50;
        public const Int32 ZipDirEntrySignature        = 0x02014b50;

    }
}
