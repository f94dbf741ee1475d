/*
 * Runs PresetManager against a live SQL Server on a local port taken from environment variables.
 * CreateLoadAndRestore drives the full cycle: it creates a template from WordFrameCore, loads it
 * back, points every database at one new connection string under a prefixed name, and restores the
 * databases and files into the test's temp folder. The tests then query the restored databases
 * through Scalar. A random prefix per test keeps the restored names apart from the source
 * databases and from other runs. xUnit builds a new instance for each test, so each test gets its
 * own work folder, made in the constructor and deleted in Dispose.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using LanteDex.WordFrame.Install;
using System.Xml.Linq;
using Xunit;

namespace LanteDex.WordFrame.Presets.Tests
{
    /// <summary>
    /// The create, read and restore jobs against the SQL Server stand-in that test.sh starts (stubs/env.sh).
    /// </summary>
    public class StandInTests : IDisposable
    {
        private readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public StandInTests()
        {
            // These two folders become SiteRoot and CoreRoot for the restore.
            Directory.CreateDirectory(Path.Combine(work, "site"));
            Directory.CreateDirectory(Path.Combine(work, "core"));
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        /// <summary>
        /// Builds an SQL login connection string to localhost, with port and password falling back
        /// to fixed defaults when the variables are unset. For example, ConnectionString("X") gives
        /// port 14330 with Initial Catalog=X and User ID=sa. Pooling is off, so disposing a
        /// connection really closes it.
        /// </summary>
        internal static string ConnectionString(string database, string user = "sa", string password = null)
        {
            return string.Format("Data Source=127.0.0.1,{0};Initial Catalog={1};User ID={2};Password={3};Pooling=false",
                Environment.GetEnvironmentVariable("WF_SQL_PORT") ?? "14330", database, user,
                password ?? Environment.GetEnvironmentVariable("WF_SA_PASSWORD") ?? "StandIn-sa-1");
        }

        /// <summary>
        /// Restores the template as the installer's DoInstall does: one new connection string for every
        /// database, names prefixed, connection strings reset to the core, files into the two folders.
        /// </summary>
        internal static PresetInfo CreateLoadAndRestore(string work, string prefix, string restoreConnectionString)
        {
            string template = Path.Combine(work, "sample.wfibackup");
            PresetManager presetManager = new PresetManager();
            presetManager.CreatePreset("Sample", "The sample site", template, ConnectionString("WordFrameCore"));
            PresetInfo presetInfo = presetManager.LoadPresetInformation(template);

            // One id is shared by every database, so all of them restore through the same server
            // and credentials given in restoreConnectionString.
            Guid connectionStringId = Guid.NewGuid();
            presetInfo.SqlConnectionStringsTable[connectionStringId] = restoreConnectionString;
            presetInfo.ShouldRestoreFileSystem = true;
            presetInfo.ResetConnectionStringsToCore = true;
            presetInfo.SiteRoot = Path.Combine(work, "site");
            presetInfo.CoreRoot = Path.Combine(work, "core");
            // This URL ends up as a setting value in the restored core, as
            // CreateLoadAndRestoreTemplate checks.
            presetInfo.WWWSiteRoot = "http://site.example:8080/";
            foreach (DatabaseInfo databaseInfo in presetInfo.DatabaseInfoCollection)
            {
                databaseInfo.SqlConnectionStringID = connectionStringId;
                // A prefix of "T1a2b3c4d_" turns WordFrameCore into T1a2b3c4d_WordFrameCore, so
                // the restore never writes over the databases the template came from.
                databaseInfo.RestoreAsDatabaseName = prefix + databaseInfo.DatabaseName;
            }
            presetManager.RestorePreset(presetInfo);
            return presetInfo;
        }

        internal static object Scalar(string connectionString, string sql)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, or null when there is
                // none. For the INSERTs below, the result is simply dropped.
                return new SqlCommand(sql, connection).ExecuteScalar();
            }
        }

        [Fact]
        public void CreateLoadAndRestoreTemplate()
        {
            // "T", the first 8 hex digits of a new Guid and an underscore give a prefix unique to
            // this run.
            string prefix = "T" + Guid.NewGuid().ToString("N").Substring(0, 8) + "_";
            PresetInfo presetInfo = CreateLoadAndRestore(work, prefix, ConnectionString(string.Empty));

            Assert.Equal("Sample", presetInfo.Name);
            Assert.Equal(new[] { "WordFrameCore", "WordFrameSite" }, presetInfo.DatabaseInfoCollection.Select(d => d.DatabaseName).OrderBy(n => n));
            Assert.Single(presetInfo.DatabaseInfoCollection, d => d.IsCoreDatabase && d.DatabaseName == "WordFrameCore");

            // Both databases restored under the new names, with the post-restore updates made in the core.
            string core = ConnectionString(prefix + "WordFrameCore");
            // The restored site database must hold as many wf_page rows as the source.
            Assert.Equal(Scalar(ConnectionString("WordFrameSite"), "SELECT COUNT(*) FROM wf_page"),
                Scalar(ConnectionString(prefix + "WordFrameSite"), "SELECT COUNT(*) FROM wf_page"));
            // The core's application row must now name the prefixed site database, not the source
            // one.
            Assert.Equal(prefix + "WordFrameSite", Scalar(core, "SELECT sql_database_name FROM wf_application WHERE wf_application_id = 'AAAAAAAA-AAAA-AAAA-AAAA-AAAAAAAAAAAA'"));
            // After the reset to core, exactly one connection string row remains, and the next
            // line checks that it points at the prefixed core.
            Assert.Equal(1L, Convert.ToInt64(Scalar(core, "SELECT COUNT(*) FROM wf_sql_connection_string")));
            Assert.Contains("Initial Catalog=" + prefix + "WordFrameCore", (string)Scalar(core, "SELECT connection_string FROM wf_sql_connection_string"));
            // The restore empties the cache table.
            Assert.Equal(0L, Convert.ToInt64(Scalar(core, "SELECT COUNT(*) FROM wf_cache_data")));
            Assert.Equal("<value>http://site.example:8080/</value>", Scalar(core, "SELECT value FROM wf_setting_value WHERE wf_setting_id = 'C0000000-0000-0000-0000-000000000001'"));

            // The files: the new connection string in wfi.config, a new machine key in web.config, the assemblies.
            Assert.Contains("Initial Catalog=" + prefix + "WordFrameCore", File.ReadAllText(Path.Combine(work, "site", "wfi.config")));
            Assert.Contains("Initial Catalog=" + prefix + "WordFrameCore", File.ReadAllText(Path.Combine(work, "core", "wfi.config")));
            foreach (string root in new[] { "site", "core" })
            {
                XElement machineKey = XDocument.Load(Path.Combine(work, root, "web.config")).Descendants("machineKey").Single();
                // The validationKey attribute must be 128 characters long.
                Assert.Equal(128, machineKey.Attribute("validationKey").Value.Length);
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(work, root, "bin"), "*.dll"));
            }
            // Site and core must get different machine keys, not one key copied to both.
            Assert.NotEqual(XDocument.Load(Path.Combine(work, "site", "web.config")).Descendants("machineKey").Single().Attribute("validationKey").Value,
                XDocument.Load(Path.Combine(work, "core", "web.config")).Descendants("machineKey").Single().Attribute("validationKey").Value);
        }

        [Fact]
        public void CreateSkipsAnApplicationWithoutConnectionStringAndNamesEachBackupByItsFile()
        {
            // A restored copy of the sample core, with one application that has no connection string
            // and one more on the site database.
            string prefix = "T" + Guid.NewGuid().ToString("N").Substring(0, 8) + "_";
            CreateLoadAndRestore(work, prefix, ConnectionString(string.Empty));
            string core = ConnectionString(prefix + "WordFrameCore");
            // Copies the known application under a new id with the same connection string id and
            // database name, so two applications now share the site database.
            Scalar(core, "INSERT INTO wf_application SELECT 'DDDDDDDD-DDDD-DDDD-DDDD-DDDDDDDDDDDD', 'Same database', wf_sql_connection_string_id, sql_database_name FROM wf_application WHERE wf_application_id = 'AAAAAAAA-AAAA-AAAA-AAAA-AAAAAAAAAAAA'");
            // This application has a NULL connection string id, which CreatePreset must skip
            // rather than fail on.
            Scalar(core, "INSERT INTO wf_application VALUES ('EEEEEEEE-EEEE-EEEE-EEEE-EEEEEEEEEEEE', 'No connection string', NULL, 'Nowhere')");

            string template = Path.Combine(work, "copy.wfibackup");
            PresetManager presetManager = new PresetManager();
            presetManager.CreatePreset("Copy", "The copy", template, core);

            string[] backups = presetManager.LoadPresetInformation(template).DatabaseInfoCollection.Select(d => d.BackupFileName).ToArray();
            // Three backups are expected, each with a different file name. The application without
            // a connection string adds none.
            Assert.Equal(3, backups.Length);
            Assert.Equal(3, backups.Distinct().Count());
        }

        [Fact]
        public void NewLoginFromTheInstallerIsUsedByTheRestore()
        {
            string login = "wf" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DatabaseSettings settings = new DatabaseSettings
            {
                SqlServer = "127.0.0.1," + (Environment.GetEnvironmentVariable("WF_SQL_PORT") ?? "14330"),
                Username = "sa",
                Password = Environment.GetEnvironmentVariable("WF_SA_PASSWORD") ?? "StandIn-sa-1",
                NewUserUsername = login,
                NewUserPassword = "New-login-1"
            };
            // Calls the installer's private static CreateNewSysAdminDBUser by reflection, passing
            // the sa connection string, the new login and its password. If the method is renamed,
            // GetMethod returns null and Invoke throws NullReferenceException.
            typeof(Installer).GetMethod("CreateNewSysAdminDBUser", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { settings.ConnectionString, login, settings.NewUserPassword });

            // The restore runs through the new login's connection string, and the login name
            // doubles as the database prefix.
            CreateLoadAndRestore(work, login + "_", settings.NewUserConnectionString);

            // Connecting to the restored core as the new login also proves that login can open it.
            // The core's stored connection string must then carry that login.
            Assert.Contains("User ID=" + login, (string)Scalar(ConnectionString(login + "_WordFrameCore", login, "New-login-1"),
                "SELECT connection_string FROM wf_sql_connection_string"));
        }
    }
}
