using System;
using System.IO;
using System.Text;
using LanteDex.WordFrame.Presets.Compression;
using Xunit;

namespace LanteDex.WordFrame.Presets.Tests
{
    public class ZipTests : IDisposable
    {
        private readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ZipTests()
        {
            Directory.CreateDirectory(Path.Combine(work, "in", "Site", "bin"));
            File.WriteAllText(Path.Combine(work, "in", "Site", "web.config"), new string('x', 5000) + "<configuration/>");
            File.WriteAllBytes(Path.Combine(work, "in", "empty.bak"), new byte[0]);
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        private string Zip()
        {
            string zip = Path.Combine(work, "in.zip");
            ZipFile2.CompressFolder(Path.Combine(work, "in"), zip);
            return zip;
        }

        private void AssertExtracted(string folder)
        {
            Assert.Equal(File.ReadAllText(Path.Combine(work, "in", "Site", "web.config")), File.ReadAllText(Path.Combine(folder, "Site", "web.config")));
            Assert.Empty(File.ReadAllBytes(Path.Combine(folder, "empty.bak")));
            Assert.True(Directory.Exists(Path.Combine(folder, "Site", "bin")));
        }

        [Fact]
        public void ZipFile2RoundTrip()
        {
            string output = Path.Combine(work, "out");
            Assert.True(ZipFile2.ExtractFile(File.OpenRead(Zip()), output));
            AssertExtracted(output);
        }

        [Fact]
        public void ZipFileReadsZipFile2Archive()
        {
            string output = Path.Combine(work, "out");
            using (Stream stream = File.OpenRead(Zip()))
            {
                ZipFile.Read(stream).ExtractAll(output);
            }
            ZipFile.ClearTempFiles();
            AssertExtracted(output);
        }

        [Fact]
        public void DamagedArchiveIsRefused()
        {
            byte[] zip = File.ReadAllBytes(Zip());
            // Damage the compressed data of web.config, which follows its name in the local header.
            int data = Encoding.ASCII.GetString(zip).IndexOf("web.config") + 10;
            for (int i = data; i < data + 8; i++)
                zip[i] ^= 0x5A;

            Assert.False(ZipFile2.ExtractFile(new MemoryStream(zip), Path.Combine(work, "out")));
            // DeflateStream reports damaged data as InvalidDataException (.NET) or IOException (Mono).
            Exception error = Record.Exception(() => ZipFile.Read(new MemoryStream(zip)));
            Assert.True(error is InvalidDataException || error is IOException, "ZipFile.Read: " + error);
            ZipFile.ClearTempFiles();
        }
    }
}
