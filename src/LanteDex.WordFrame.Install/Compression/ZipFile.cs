using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace LanteDex.WordFrame.Install.Compression
{
    /// <summary>
    /// Reads a zip archive through its central directory and extracts its stored and deflated
    /// entries. The stream is read in place and left open for its owner to close.
    /// </summary>
    internal class ZipFile
    {
        private class ZipEntry
        {
            public string Name;
            public int Method;
            public uint Crc;
            public long CompressedSize;
            public long LocalHeaderOffset;
        }

        private readonly Stream stream;
        private readonly List<ZipEntry> entries = new List<ZipEntry>();

        private ZipFile(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Reads the archive's directory. The end record (22 bytes and a comment of up to 64K) is
        /// searched for backwards from the end of the stream.
        /// </summary>
        public static ZipFile Read(Stream stream)
        {
            ZipFile zipFile = new ZipFile(stream);
            BinaryReader reader = new BinaryReader(stream);

            long position = stream.Length - 22;
            long lowest = Math.Max(0, position - 0xFFFF);
            for (; position >= lowest; position--)
            {
                stream.Seek(position, SeekOrigin.Begin);
                if (reader.ReadUInt32() == ZipConstants.EndOfCentralDirectorySignature)
                    break;
            }

            if (position < lowest)
                throw new InvalidDataException("The file is not a zip archive.");

            stream.Seek(position + 10, SeekOrigin.Begin);
            int count = reader.ReadUInt16();
            stream.Seek(4, SeekOrigin.Current);
            stream.Seek(reader.ReadUInt32(), SeekOrigin.Begin);

            for (int i = 0; i < count; i++)
            {
                if (reader.ReadInt32() != ZipConstants.ZipDirEntrySignature)
                    throw new InvalidDataException("The zip archive's directory is damaged.");

                ZipEntry entry = new ZipEntry();
                stream.Seek(6, SeekOrigin.Current);
                entry.Method = reader.ReadUInt16();
                stream.Seek(4, SeekOrigin.Current);
                entry.Crc = reader.ReadUInt32();
                entry.CompressedSize = reader.ReadUInt32();
                stream.Seek(4, SeekOrigin.Current);
                int nameLength = reader.ReadUInt16();
                int extraLength = reader.ReadUInt16() + reader.ReadUInt16();
                stream.Seek(8, SeekOrigin.Current);
                entry.LocalHeaderOffset = reader.ReadUInt32();
                entry.Name = Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
                stream.Seek(extraLength, SeekOrigin.Current);

                zipFile.entries.Add(entry);
            }

            return zipFile;
        }

        /// <summary>
        /// Extracts every entry below the folder, keeping the entries' folders. An existing file is
        /// replaced only when overwrite is set; otherwise it throws. Each file's CRC is checked.
        /// </summary>
        public void ExtractAll(string folder, bool overwrite)
        {
            BinaryReader reader = new BinaryReader(stream);
            CRC32 crc32 = new CRC32();

            foreach (ZipEntry entry in entries)
            {
                string path = Path.Combine(folder, entry.Name.Replace('/', Path.DirectorySeparatorChar));

                if (entry.Name.EndsWith("/"))
                {
                    Directory.CreateDirectory(path);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(path));

                // The local header's name and extra field lengths may differ from the directory's.
                stream.Seek(entry.LocalHeaderOffset, SeekOrigin.Begin);
                if (reader.ReadInt32() != ZipConstants.ZipEntrySignature)
                    throw new InvalidDataException("The zip entry '" + entry.Name + "' is damaged.");
                stream.Seek(22, SeekOrigin.Current);
                stream.Seek(reader.ReadUInt16() + reader.ReadUInt16(), SeekOrigin.Current);

                Stream data = new MemoryStream(reader.ReadBytes((int)entry.CompressedSize));
                if (entry.Method == 8)
                    data = new DeflateStream(data, CompressionMode.Decompress);
                else if (entry.Method != 0)
                    throw new NotSupportedException("The zip entry '" + entry.Name + "' uses an unsupported compression method.");

                using (data)
                using (Stream output = File.Open(path, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    if (crc32.GetCrc32AndCopy(data, output) != entry.Crc)
                        throw new InvalidDataException("The zip entry '" + entry.Name + "' fails its CRC check.");
                }
            }
        }
    }
}
