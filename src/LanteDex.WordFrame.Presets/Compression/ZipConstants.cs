namespace LanteDex.WordFrame.Presets.Compression
{
    /// <summary>
    /// Overall class with zip specifications constants
    /// </summary>
    internal class ZipConstants
    {
        /// <summary>
        /// End of central directory record signature = 0x06054b50
        /// </summary>
        public const uint EndOfCentralDirectorySignature = 101010256;

        /// <summary>
        /// Local entry signature: 0x04034b50
        /// </summary>
        public const int ZipEntrySignature = 0x04034b50;

        /// <summary>
        /// Data descriptor signature: 0x08074b50
        /// </summary>
        public const int ZipEntryDataDescriptorSignature = 0x08074b50;

        /// <summary>
        /// Central directory entry signature.  Various sources quote
        /// different values for this, it is relatively straightforward to
        /// figure out what it should really be.  The Pocket PC documented
        /// value is different to either the "official" or NETCF value.
        /// </summary>
        public const int ZipDirEntrySignature = 0x02014b50;
    }
}
