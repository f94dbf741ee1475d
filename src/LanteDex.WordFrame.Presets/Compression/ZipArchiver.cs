using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace LanteDex.WordFrame.Presets.Compression
{
    /// <summary>
    /// Writes a folder into a ZIP archive (deflate) and extracts such an archive through its central directory.
    /// </summary>
    internal static class ZipArchiver
    {
        // Size of the end of central directory record without a comment.
        private const int END_RECORD_SIZE = 22;

        /// <summary>
        /// Compresses a folder with all its files and subfolders into a new ZIP file.
        /// </summary>
        /// <param name="folder">The folder to compress.</param>
        /// <param name="zipFile">The ZIP file to create.</param>
        public static void CompressFolder(string folder, string zipFile)
        {
            string root = GetRoot(folder);
            CRC32 crc32 = new CRC32();
            MemoryStream centralDirectory = new MemoryStream();
            BinaryWriter centralWriter = new BinaryWriter(centralDirectory);
            ushort count = 0;

            using (Stream output = File.Create(zipFile))
            {
                BinaryWriter writer = new BinaryWriter(output);
                foreach (string path in Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories))
                {
                    bool isDirectory = Directory.Exists(path);
                    byte[] name = Encoding.UTF8.GetBytes(path.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/') + (isDirectory ? "/" : string.Empty));
                    uint size = isDirectory ? 0 : (uint)new FileInfo(path).Length;
                    // Empty files and folders are stored, everything else is deflated.
                    ushort method = (ushort)(size == 0 ? 0 : 8);
                    uint time = ToDosTime(File.GetLastWriteTime(path));
                    uint offset = (uint)output.Position;
                    uint crc = 0;

                    // The local header is written first with empty CRC and sizes, then rewritten once they are known.
                    writer.Write(ZipConstants.ZipEntrySignature);
                    WriteEntryFields(writer, method, time, 0, 0, 0, name.Length);
                    writer.Write(name);
                    long dataStart = output.Position;
                    if (size > 0)
                    {
                        using (Stream input = File.OpenRead(path))
                        using (Stream deflate = new DeflateStream(output, CompressionMode.Compress, true))
                        {
                            crc = crc32.GetCrc32AndCopy(input, deflate);
                        }
                    }
                    long dataEnd = output.Position;
                    uint compressedSize = (uint)(dataEnd - dataStart);
                    output.Position = offset + 4;
                    WriteEntryFields(writer, method, time, crc, compressedSize, size, name.Length);
                    output.Position = dataEnd;

                    centralWriter.Write(ZipConstants.ZipDirEntrySignature);
                    centralWriter.Write((ushort)20);
                    WriteEntryFields(centralWriter, method, time, crc, compressedSize, size, name.Length);
                    centralWriter.Write((ushort)0);
                    centralWriter.Write((ushort)0);
                    centralWriter.Write((ushort)0);
                    centralWriter.Write(isDirectory ? 0x10 : 0);
                    centralWriter.Write(offset);
                    centralWriter.Write(name);
                    count++;
                }

                uint centralDirectoryOffset = (uint)output.Position;
                centralDirectory.WriteTo(output);

                writer.Write(ZipConstants.EndOfCentralDirectorySignature);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write(count);
                writer.Write(count);
                writer.Write((uint)centralDirectory.Length);
                writer.Write(centralDirectoryOffset);
                writer.Write((ushort)0);
            }
        }

        /// <summary>
        /// Extracts a ZIP archive (as written by <see cref="CompressFolder"/>) into a folder.
        /// On success the stream is closed; when the archive can't be read, false is returned and the stream is left open.
        /// </summary>
        /// <param name="stream">The ZIP archive stream (seekable).</param>
        /// <param name="folder">The target folder.</param>
        /// <returns>True when the archive was extracted; false when it could not be read.</returns>
        public static bool ExtractFile(Stream stream, string folder)
        {
            BinaryReader reader = new BinaryReader(stream);
            CRC32 crc32 = new CRC32();
            try
            {
                if (stream.Length < END_RECORD_SIZE)
                    return false;

                stream.Position = stream.Length - END_RECORD_SIZE;
                if (reader.ReadUInt32() != ZipConstants.EndOfCentralDirectorySignature)
                    return false;

                reader.ReadBytes(6);
                int count = reader.ReadUInt16();
                reader.ReadUInt32();
                long next = reader.ReadUInt32();

                for (int i = 0; i < count; i++)
                {
                    stream.Position = next;
                    if (reader.ReadInt32() != ZipConstants.ZipDirEntrySignature)
                        return false;

                    reader.ReadBytes(24);
                    int nameLength = reader.ReadUInt16();
                    int extraLength = reader.ReadUInt16();
                    int commentLength = reader.ReadUInt16();
                    reader.ReadBytes(8);
                    long offset = reader.ReadUInt32();
                    next = stream.Position + nameLength + extraLength + commentLength;

                    stream.Position = offset;
                    ushort method;
                    uint crc, compressedSize;
                    string name = ReadLocalHeader(reader, out method, out crc, out compressedSize);
                    string path = GetEntryPath(folder, name);
                    if (name.EndsWith("/"))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (Stream output = File.Create(path))
                    {
                        ReadEntryData(stream, method, crc, compressedSize, output, crc32);
                    }
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
            catch (IOException)
            {
                // Truncated archive, or deflate data Mono's DeflateStream reports as corrupted.
                return false;
            }

            stream.Close();
            return true;
        }

        /// <summary>
        /// Reads a local entry header at the stream position and leaves the stream at the entry data.
        /// </summary>
        /// <returns>The entry name ('/' separated, folders end with '/').</returns>
        internal static string ReadLocalHeader(BinaryReader reader, out ushort method, out uint crc, out uint compressedSize)
        {
            if (reader.ReadInt32() != ZipConstants.ZipEntrySignature)
                throw new InvalidDataException("Invalid ZIP entry header.");

            reader.ReadBytes(4);
            method = reader.ReadUInt16();
            reader.ReadUInt32();
            crc = reader.ReadUInt32();
            compressedSize = reader.ReadUInt32();
            reader.ReadUInt32();
            int nameLength = reader.ReadUInt16();
            int extraLength = reader.ReadUInt16();
            string name = Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
            reader.ReadBytes(extraLength);
            return name;
        }

        /// <summary>
        /// Decompresses the entry data at the stream position into the output and checks its CRC.
        /// Leaves the stream after the entry data.
        /// </summary>
        internal static void ReadEntryData(Stream stream, ushort method, uint crc, uint compressedSize, Stream output, CRC32 crc32)
        {
            long dataEnd = stream.Position + compressedSize;
            Stream input;
            if (method == 0)
                input = new MemoryStream(new BinaryReader(stream).ReadBytes((int)compressedSize));
            else if (method == 8)
                input = new DeflateStream(stream, CompressionMode.Decompress, true);
            else
                throw new InvalidDataException("Unsupported ZIP compression method " + method + ".");

            using (input)
            {
                if (crc32.GetCrc32AndCopy(input, output) != crc)
                    throw new InvalidDataException("ZIP entry CRC mismatch.");
            }
            stream.Position = dataEnd;
        }

        /// <summary>
        /// Returns the full path of an entry inside the target folder; an entry leading out of it is refused.
        /// </summary>
        internal static string GetEntryPath(string folder, string name)
        {
            string root = GetRoot(folder);
            string path = Path.GetFullPath(Path.Combine(root, name));
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("The ZIP entry '" + name + "' leads out of the target folder.");

            return path;
        }

        private static string GetRoot(string folder)
        {
            return Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        // Fields shared by the local header and the central directory entry, from "version needed" to the extra field length.
        private static void WriteEntryFields(BinaryWriter writer, ushort method, uint time, uint crc, uint compressedSize, uint size, int nameLength)
        {
            writer.Write((ushort)20);
            writer.Write((ushort)0x0800); // UTF-8 names
            writer.Write(method);
            writer.Write(time);
            writer.Write(crc);
            writer.Write(compressedSize);
            writer.Write(size);
            writer.Write((ushort)nameLength);
            writer.Write((ushort)0);
        }

        private static uint ToDosTime(DateTime time)
        {
            return (uint)((time.Year - 1980) << 25 | time.Month << 21 | time.Day << 16 | time.Hour << 11 | time.Minute << 5 | time.Second / 2);
        }
    }
}
