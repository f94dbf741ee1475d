using System;
using System.IO;

namespace LanteDex.WordFrame.Presets.Compression
{
    /// <summary>
    /// Computes CRC32 data checksum of a data stream.
    /// The actual CRC32 algorithm is described in RFC 1952
    /// (GZIP file format specification version 4.3).
    /// Can be used to get the CRC32 over a stream if used with CrcCalculatorStream.
    /// </summary>
    internal class CRC32
    {
        // Buffer size used when reading the input stream
        private const int BUFFER_SIZE = 8192;

        // The following is the table of CRC-32 x^32,x^26,...,x^1,1
        // polynomial values, bit reversed
        private readonly uint[] crc32Table;

        // Number of bytes read from the input stream
        private int totalBytesRead;
        
        /// <summary>
        /// Returns the number of bytes read from the input stream.
        /// </summary>
        public int TotalBytesRead
        {
            get { return totalBytesRead; }
        }

        /// <summary>
        /// Builds the 256-entry lookup table once per instance; each entry is its byte value run
        /// through eight reflected shift/xor steps.
        /// </summary>
        public CRC32()
        {
            // This is the official polynomial used by CRC32 in PKZip.
            // Often the polynomial shown reversed as 0x04C11DB7.
            const uint dwPolynomial = 0xEDB88320;
            
            crc32Table = new uint[256];
            
            for (uint i = 0; i < 256; i++)
            {
                uint dwCrc = i;
                for (uint j = 8; j > 0; j--)
                {
                    // A set low bit means the polynomial is xored in after the shift; a clear one
                    // means a plain shift.
                    if ((dwCrc & 1) == 1)
                    {
                        dwCrc = (dwCrc >> 1) ^ dwPolynomial;
                    }
                    else
                    {
                        dwCrc >>= 1;
                    }
                }
                crc32Table[i] = dwCrc;
            }
        }
        
        /// <summary>
        /// Returns the CRC32 data checksum of the input stream.
        /// </summary>
        public uint GetCrc32(Stream input)
        {
            return GetCrc32AndCopy(input, null);
        }

        /// <summary>
        /// Returns the CRC32 data checksum of the input stream.
        /// Version that also copies data to the output stream.
        /// </summary>
        public uint GetCrc32AndCopy(Stream input, Stream output)
        {
            unchecked
            {
                // The register starts at all ones and is complemented on return, so an empty
                // stream yields 0.
                uint crc32Result = 0xffffffff;
                byte[] buffer = new byte[BUFFER_SIZE];
                int readSize = BUFFER_SIZE;
                
                // Reset on every call, so TotalBytesRead reflects only the most recent stream.
                totalBytesRead = 0;
                // The first read is outside the loop so it is copied and counted too; a zero-byte
                // read ends the loop.
                int count = input.Read(buffer, 0, readSize);
                
                if (output != null) output.Write(buffer, 0, count);
                totalBytesRead += count;

                while (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // The data byte xor the register's low byte selects the table entry; the
                        // register shifts right one byte.
                        crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
                    }

                    count = input.Read(buffer, 0, readSize);
                    
                    if (output != null) output.Write(buffer, 0, count);
                    totalBytesRead += count;
                }
                
                return ~crc32Result;
            }
        }
    }
}
