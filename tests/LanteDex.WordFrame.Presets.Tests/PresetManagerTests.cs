/*
 * Checks that PresetManager reads a template's header and that it refuses to restore a backup
 * whose file name climbs out of its folder. WriteTemplate builds the template by hand. It zips a
 * folder holding one backup file, then writes an 8-byte length, the preset XML and the zip bytes
 * into a single file. Both tests load that file through LoadPresetInformation and delete their
 * random temp folder once the asserts pass.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using LanteDex.WordFrame.Presets.Compression;
using Xunit;

namespace LanteDex.WordFrame.Presets.Tests
{
    public class PresetManagerTests
    {
        /// <summary>
        /// Writes a template in the layout CreatePreset writes: XML length (8 bytes), preset XML, zip.
        /// </summary>
        private static string WriteTemplate(string work, string backupFileName, DateTime createdOn, Guid connectionStringId)
        {
            Directory.CreateDirectory(Path.Combine(work, "Preset", "DatabaseBackups"));
            File.WriteAllText(Path.Combine(work, "Preset", "DatabaseBackups", "WF_Core.bak"), "backup");
            // Zips the Preset folder, whose only file is the backup just written, into preset.zip
            // beside it.
            ZipArchiver.CompressFolder(Path.Combine(work, "Preset"), Path.Combine(work, "preset.zip"));

            byte[] xml = Encoding.UTF8.GetBytes(new XDocument(new XElement("WordFramePreset",
                new XElement("Name", new XCData("Demo")),
                new XElement("Description", new XCData("Demo site")),
                new XElement("CreatedOn", createdOn.ToBinary().ToString()),
                new XElement("Version", "1"),
                new XElement("Databases", new XElement("Database",
                    new XElement("DatabaseName", new XCData("WF_Core")),
                    new XElement("SqlConnectionStringId", connectionStringId),
                    new XElement("DatabaseSize", 6),
                    new XElement("BackupFileName", new XCData(backupFileName)),
                    new XElement("IsCoreDatabase", true))))).ToString());
            string presetFile = Path.Combine(work, "demo.wft");
            using (Stream output = File.Create(presetFile))
            {
                // BitConverter writes the long in the machine's byte order, eight bytes. The
                // reader needs this count to know where the XML stops and the zip starts.
                output.Write(BitConverter.GetBytes((long)xml.Length), 0, 8);
                output.Write(xml, 0, xml.Length);
                byte[] zip = File.ReadAllBytes(Path.Combine(work, "preset.zip"));
                output.Write(zip, 0, zip.Length);
            }
            return presetFile;
        }

        [Fact]
        public void LoadPresetInformationReadsTemplateFile()
        {
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            DateTime createdOn = DateTime.UtcNow;
            Guid connectionStringId = Guid.NewGuid();
            string presetFile = WriteTemplate(work, "WF_Core.bak", createdOn, connectionStringId);

            PresetInfo info = new PresetManager().LoadPresetInformation(presetFile);

            Assert.Equal("Demo", info.Name);
            Assert.Equal("Demo site", info.Description);
            Assert.Equal(1, info.Version);
            Assert.Equal(createdOn, info.CreatedOn);
            // Size is the length of the whole file, so it includes the length prefix and the XML
            // as well as the zip.
            Assert.Equal(new FileInfo(presetFile).Length, info.Size);
            DatabaseInfo database = Assert.Single(info.DatabaseInfoCollection);
            Assert.Equal("WF_Core", database.DatabaseName);
            Assert.Equal("WF_Core.bak", database.BackupFileName);
            Assert.Equal(connectionStringId, database.SqlConnectionStringID);
            Assert.True(database.IsCoreDatabase);
            Directory.Delete(work, true);
        }

        [Fact]
        public void RestoreRefusesBackupFileOutsideItsFolder()
        {
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            PresetManager presetManager = new PresetManager();
            // Only the BackupFileName in the XML points two folders up. The zip itself still holds
            // WF_Core.bak in its usual place.
            PresetInfo info = presetManager.LoadPresetInformation(WriteTemplate(work, @"..\..\WF_Core.bak", DateTime.UtcNow, Guid.NewGuid()));
            // This connection string aims at port 1, so any real connection would fail with a
            // different exception type. The test can pass only if the name check throws first.
            info.SqlConnectionStringsTable[info.DatabaseInfoCollection[0].SqlConnectionStringID] = "Data Source=127.0.0.1,1;Initial Catalog=WF_Core";

            // Assert.Throws<Exception> matches the exact type Exception, not a subclass such as
            // SqlException.
            Exception error = Assert.Throws<Exception>(() => presetManager.RestorePreset(info));

            Assert.Equal("Invalid database backup file name in the preset!", error.Message);
            Directory.Delete(work, true);
        }
    }
}
