using System.Collections.Generic;
using System.IO;

namespace LanteDex.WordFrame.Presets.Compression
{
    /// <summary>
    /// ZIP archive read entry by entry from its local headers (no central directory needed).
    /// The entries are decompressed into temporary files when read and copied out by <see cref="ExtractAll"/>.
    /// </summary>
    internal class ZipFile
    {
        // Temporary folders of every archive read, removed by ClearTempFiles.
        private static readonly List<string> tempFolders = new List<string>();

        // Entry name and its temporary file (null for a folder).
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Reads a ZIP archive from the stream position, checking every entry's CRC.
        /// </summary>
        /// <param name="stream">The ZIP archive stream (seekable).</param>
        /// <returns>The archive read.</returns>
        /// <exception cref="InvalidDataException">The archive is damaged or not a ZIP archive (Mono reports damaged deflate data as IOException).</exception>
        public static ZipFile Read(Stream stream)
        {
            ZipFile zipFile = new ZipFile();
            string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempFolder);
            tempFolders.Add(tempFolder);

            BinaryReader reader = new BinaryReader(stream);
            CRC32 crc32 = new CRC32();
            while (stream.Position < stream.Length)
            {
                // The entries end where the central directory (or the end record) starts.
                int signature = reader.ReadInt32();
                if (signature == ZipConstants.ZipDirEntrySignature || (uint)signature == ZipConstants.EndOfCentralDirectorySignature)
                    break;

                stream.Position -= 4;
                ushort method;
                uint crc, compressedSize;
                string name = ZipArchiver.ReadLocalHeader(reader, out method, out crc, out compressedSize);
                string tempFile = null;
                if (!name.EndsWith("/"))
                {
                    tempFile = Path.Combine(tempFolder, zipFile.entries.Count.ToString());
                    using (Stream output = File.Create(tempFile))
                    {
                        ZipArchiver.ReadEntryData(stream, method, crc, compressedSize, output, crc32);
                    }
                }
                zipFile.entries.Add(new KeyValuePair<string, string>(name, tempFile));
            }

            return zipFile;
        }

        /// <summary>
        /// Extracts all entries into a folder, overwriting existing files.
        /// </summary>
        /// <param name="folder">The target folder.</param>
        public void ExtractAll(string folder)
        {
            foreach (KeyValuePair<string, string> entry in entries)
            {
                string path = ZipArchiver.GetEntryPath(folder, entry.Key);
                if (entry.Value == null)
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.Copy(entry.Value, path, true);
                }
            }
        }

        /// <summary>
        /// Deletes the temporary files of every archive read.
        /// </summary>
        public static void ClearTempFiles()
        {
            foreach (string tempFolder in tempFolders)
            {
                if (Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
            }
            tempFolders.Clear();
        }
    }
}
