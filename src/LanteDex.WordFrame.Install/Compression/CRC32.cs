/*
 * Computes a CRC-32 checksum over a stream and can copy every byte it reads to a second stream at
 * the same time. The constructor fills a 256-entry lookup table once. GetCrc32AndCopy reads the
 * input in 8 KB blocks and folds each byte into a running value through that table. It stores the
 * number of bytes consumed in TotalBytesRead, which is reset at the start of each call.
 */
using System;
using System.IO;

namespace LanteDex.WordFrame.Install.Compression
{
    /// <summary>
    /// Implements the CRC32 algorithm. 
    /// </summary>
    [Serializable]
    internal class CRC32
    {
        private const int BUFFER_SIZE = 8192;
        /// <summary>
        /// Entry i holds the result of eight shift-and-xor steps applied to byte i, so the main
        /// loop handles a whole byte with one lookup.
        /// </summary>
        private readonly UInt32[] crc32Table;

        private Int32 totalBytesRead;
        public Int32 TotalBytesRead
        {
            get { return totalBytesRead; }
        }

        public CRC32()
        {
            const UInt32 DefaultPolynomial = 0xedb88320;
            crc32Table = new UInt32[256];

            for (UInt32 i = 0; i < 256; i++)
            {
                UInt32 currentWord = i;
                UInt32 j;
                for (j = 8; j > 0; j--)
                {
                    if ((currentWord & 1) == 1)
                        currentWord = (currentWord >> 1) ^ DefaultPolynomial;
                    else
                        currentWord >>= 1;
                }

                crc32Table[i] = currentWord;
            }
        }

        public UInt32 GetCrc32(Stream input)
        {
            return GetCrc32AndCopy(input, null);
        }

        public UInt32 GetCrc32AndCopy(Stream input, Stream output)
        {
            // Starts with all bits set, and the result is inverted on return, so an empty input
            // leaves 0xffffffff, which inverts to 0.
            var crc = 0xffffffff;
            var buffer = new byte[BUFFER_SIZE];
            var bufferSize = BUFFER_SIZE;

            totalBytesRead = 0;
            var count = input.Read(buffer, 0, bufferSize);

            if (output != null)
                output.Write(buffer, 0, count);

            totalBytesRead += count;

            while (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    // The low byte of the running value is xored with the input byte to pick a
                    // table entry, and that entry is xored into the value shifted right by eight.
                    crc = (crc >> 8) ^ crc32Table[(buffer[i]) ^ (crc & 0xff)];
                }

                count = input.Read(buffer, 0, bufferSize);

                if (output != null)
                    output.Write(buffer, 0, count);

                totalBytesRead += count;
            }

            return ~crc;
        }
    }
}
