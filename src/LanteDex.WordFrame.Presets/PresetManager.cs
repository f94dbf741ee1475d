using System;
using System.IO;
using System.Linq;
using LanteDex.WordFrame.Presets.Utils;
using LanteDex.WordFrame.Presets.Compression;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Linq;
using System.Diagnostics;

namespace LanteDex.WordFrame.Presets
{
    /// <summary>
    /// WordFrame Preset Manager
    /// </summary>
    public class PresetManager
    {
        #region Private Fields

        private static readonly Guid CORE_APPLICATION_ID = new Guid("BBBBBBBB-BBBB-BBBB-BBBB-BBBBBBBBBBBB");

        #endregion

        #region Methods

        /// <summary>
        /// Creates a WordFrame template file.
        /// </summary>
        /// <param name="name">Template name.</param>
        /// <param name="description">Template description.</param>
        /// <param name="outputFilePath">The full file path to the output file.</param>
        /// <param name="wordframeCoreDatabaseConnectionString">The WordFrame core database connection string.</param>
        public void CreatePreset(string name, string description, string outputFilePath, string wordframeCoreDatabaseConnectionString)
        {
            // Delegates with null credentials, so the overload below writes the output file in its
            // else branch, outside the impersonation wrapper.
            CreatePreset(name, description, outputFilePath, null, wordframeCoreDatabaseConnectionString);
        }

        /// <summary>
        /// Creates a WordFrame template file.
        /// </summary>
        /// <param name="name">Template name.</param>
        /// <param name="description">Template description.</param>
        /// <param name="outputFilePath">The output file path.</param>
        /// <param name="credentials">The credentials to impersonate.</param>
        /// <param name="wordframeCoreDatabaseConnectionString">The WordFrame core database connection string.</param>
        public void CreatePreset(string name, string description, string outputFilePath, NetworkCredentials credentials,
                                    string wordframeCoreDatabaseConnectionString)
        {
            // Builds the working layout: <temp>\Preset holds DatabaseBackups, Site and Core and is
            // the only folder zipped, while preset.xml and preset.zip sit beside it in <temp>, so
            // the XML travels uncompressed in the header and the zip is not asked to contain
            // itself.
            string tempWorkingFolder = CreateTemporaryWorkingFolder();
            string tempPresetFolder = Path.Combine(tempWorkingFolder, "Preset");
            Directory.CreateDirectory(tempPresetFolder);
            string databaseBackupFolderPath = Path.Combine(tempPresetFolder, "DatabaseBackups");
            Directory.CreateDirectory(databaseBackupFolderPath);
            string siteRoot = Path.Combine(tempPresetFolder, "Site");
            Directory.CreateDirectory(siteRoot);
            string coreRoot = Path.Combine(tempPresetFolder, "Core");
            Directory.CreateDirectory(coreRoot);
            string presetTempFile = Path.Combine(tempWorkingFolder, "preset.xml");

            // Only the database name of the core connection string is kept; it is compared with
            // each wf_application row's sql_database_name to set IsCoreDatabase in the manifest.
            string coreDatabaseName =
                new SqlConnectionStringBuilder(wordframeCoreDatabaseConnectionString).InitialCatalog;

            // This connection only reads the two tables; the backups themselves use the connection
            // strings stored in wf_sql_connection_string, not this one.
            SqlConnection conn = new SqlConnection(wordframeCoreDatabaseConnectionString);
            try
            {
                conn.Open();

                // Get the list of WordFrame databases.
                DataTable wfDataTable = new DataTable();
                // Both tables are loaded whole into memory with SqlDataAdapter.Fill, so the match
                // between applications and connection strings is done in LINQ below rather than in
                // SQL.
                SqlCommand cmd = new SqlCommand("SELECT * FROM wf_application", conn);
                cmd.CommandType = CommandType.Text;
                new SqlDataAdapter(cmd).Fill(wfDataTable);

                // Get the list of connection strings available in the core.
                DataTable wfConnectionStringsDataTable = new DataTable();
                cmd = new SqlCommand("SELECT * FROM wf_sql_connection_string", conn);
                cmd.CommandType = CommandType.Text;
                new SqlDataAdapter(cmd).Fill(wfConnectionStringsDataTable);

                // Closed as soon as both tables are buffered, before any backup starts.
                conn.Close();

                // preset.xml is the manifest LoadPresetInformation reads back: a WordFramePreset
                // root with Name and Description as CDATA, CreatedOn, Version, and one Database
                // element per backup made.
                XDocument presetInfo = new XDocument();
                XElement presetElement = new XElement("WordFramePreset");
                presetInfo.Add(presetElement);

                presetElement.Add(new XElement("Name", new XCData(name)));
                presetElement.Add(new XElement("Description", new XCData(description)));
                // CreatedOn stores DateTime.ToBinary as a decimal string, which
                // LoadPresetInformation turns back with long.Parse and DateTime.FromBinary;
                // ToBinary keeps the UTC kind through the round trip.
                presetElement.Add(new XElement("CreatedOn", DateTime.UtcNow.ToBinary().ToString()));
                presetElement.Add(new XElement("Version", "1"));

                XElement databasesElement = new XElement("Databases");
                presetElement.Add(databasesElement);

                // For each WordFrame database (site or core).
                foreach (DataRow row in wfDataTable.Rows)
                {
                    // Both casts use 'as', so a DBNull column gives null rather than throwing. The
                    // LINQ lookup compares each Guid with the boxed nullable through
                    // Equals(object), which is false for null, so a row with only a database name
                    // finds no connection string and is skipped. SingleOrDefault throws if two
                    // connection string rows share the id.
                    Guid? connectionStringID = row["wf_sql_connection_string_id"] as Guid?;
                    string databaseName = row["sql_database_name"] as string;

                    // If there is a database to be backed and backed (use at least one).
                    if ((connectionStringID.HasValue || !string.IsNullOrEmpty(databaseName)))
                    {
                        // ... Get the corresponding connection string.
                        string connectionString = ((from r in wfConnectionStringsDataTable.AsEnumerable()
                                                    where r.Field<Guid>("wf_sql_connection_string_id").Equals(connectionStringID)
                                                    select r.Field<string>("connection_string"))).SingleOrDefault();

                        // Backup the database and store the file in the backups folder.
                        // Check if there is a matching connection string in the core.
                        if (connectionString != null)
                        {
                            // The backup file is created before the backup runs and gets a GUID
                            // suffix if the name is taken; its FileStream name later becomes
                            // BackupFileName. A null databaseName would produce the file name
                            // '.bak'.
                            Stream stream = CreateDatabaseBackupFileStream(databaseName, databaseBackupFolderPath);

                            try
                            {
                                // The database is reached through the row's own connection string,
                                // which may point somewhere other than the core connection passed
                                // to this method.
                                DatabaseUtil.BackupDatabase(databaseName, connectionString, stream);

                                // Update the preset.xml file.
                                XElement databaseElement = new XElement("Database");
                                // DatabaseSize is the stream length after the backup, that is, the
                                // size of the .bak file. connectionStringID.Value cannot throw
                                // here, because a connection string is only found when the id has
                                // a value. IsCoreDatabase uses ordinal string equality, so a case
                                // difference from the core InitialCatalog yields false.
                                databaseElement.Add(
                                    new XElement("DatabaseName", new XCData(databaseName ?? string.Empty)),
                                    new XElement("SqlConnectionStringId", connectionStringID.Value),
                                    new XElement("DatabaseSize", stream.Length),
                                    new XElement("BackupFileName", new XCData(Path.GetFileName(((FileStream)stream).Name))),
                                    new XElement("IsCoreDatabase", (coreDatabaseName == databaseName))
                                );
                                databasesElement.Add(databaseElement);
                            }
                            finally
                            {
                                // Closed in finally so the file handle is released before the
                                // folder is zipped or, on failure, before the catch below deletes
                                // it.
                                stream.Close();
                            }
                        }
                    }
                }

                // The manifest is saved only after every application row has been processed; an
                // exception above skips the save.
                presetInfo.Save(presetTempFile);
            }
            catch
            {
                // On any failure while reading the tables or backing up, the connection is closed
                // and the whole temp tree, including partial backups, is removed. The bare throw
                // then rethrows the original exception with its stack trace.
                conn.Close();
                Directory.Delete(tempWorkingFolder, true);

                throw;
            }

            // Copy the site files
            SaveRepositoryToFS(siteRoot, "/fs/site/", wordframeCoreDatabaseConnectionString);

            // Copy the core files
            SaveRepositoryToFS(coreRoot, "/fs/core/", wordframeCoreDatabaseConnectionString);

            // At this point Site and Core hold the repository dumps from the two
            // SaveRepositoryToFS calls above, each made over its own connection; any existing
            // output file is removed before the archive is built.
            if (File.Exists(outputFilePath)) File.Delete(outputFilePath);

            // The zip is written next to Preset, not inside it, so CompressFolder does not pick it
            // up.
            string presetZipFile = Path.Combine(tempWorkingFolder, "preset.zip");
            // CreateZipFile compresses Preset into preset.zip and returns a read stream that this
            // using disposes. A second, independent read stream on the same file is opened below
            // for the copy, which File.OpenRead's read sharing allows.
            using (Stream zipStream = CreateZipFile(presetZipFile, tempPresetFolder))
            {
                using (Stream zipFileStream = File.OpenRead(presetZipFile))
                {
                    using (Stream xmlFileStream = File.OpenRead(presetTempFile))
                    {
                        // The header is the XML file's byte length as an 8-byte Int64 from
                        // BitConverter. Example: a 1,500-byte preset.xml is followed by the zip at
                        // offset 1,508, which is where readers seek.
                        byte[] xmlFileStreamLengthInBytes = BitConverter.GetBytes(xmlFileStream.Length);

                        // Write the preset but first check if the impersonation is needed.
                        if (credentials != null)
                        {
                            string outputFileDirectory = Path.GetDirectoryName(outputFilePath);
                            // The output file is written inside the using of
                            // ImpersonateUserAndCheckFileSystemAccess, built from the credentials
                            // and the output directory, and that object is disposed once the write
                            // completes or fails.
                            using (ImpersonateUserAndCheckFileSystemAccess impersonateUserAndCheckFileSystemAccess = new ImpersonateUserAndCheckFileSystemAccess(credentials, outputFileDirectory))
                            {

                                if (File.Exists(outputFilePath))
                                    File.Delete(outputFilePath);

                                using (Stream outputFile = File.Create(outputFilePath))
                                {
                                    // Write the 64 bit integer with the XML file length.
                                    outputFile.Write(xmlFileStreamLengthInBytes, 0, xmlFileStreamLengthInBytes.Length);
                                    // Write the XML file data.
                                    StreamCopy(xmlFileStream, outputFile);
                                    // Write the ZIP file data.
                                    zipFileStream.Seek(0, SeekOrigin.Begin);
                                    // The zip stream is rewound first because StreamCopy reads
                                    // from the current position to the end; the XML stream is
                                    // freshly opened and already starts at zero.
                                    StreamCopy(zipFileStream, outputFile);

                                    outputFile.Close();
                                }
                            }
                        }
                        else
                        {
                            if (File.Exists(outputFilePath))
                                File.Delete(outputFilePath);

                            using (Stream outputFile = File.Create(outputFilePath))
                            {
                                // Write the 64 bit integer with the XML file length.
                                outputFile.Write(xmlFileStreamLengthInBytes, 0, xmlFileStreamLengthInBytes.Length);
                                // Write the XML file data.
                                StreamCopy(xmlFileStream, outputFile);
                                // Write the ZIP file data.
                                zipFileStream.Seek(0, SeekOrigin.Begin);
                                // Same write order as the impersonated branch: length header, XML
                                // bytes, then the zip from its start. LoadPresetInformation and
                                // RestorePreset depend on exactly this layout.
                                StreamCopy(zipFileStream, outputFile);

                                outputFile.Close();
                            }
                        }



                        zipStream.Close();
                        xmlFileStream.Close();
                    }
                }
            }

            // Reached only on success; removes the backups, dumps, preset.xml and preset.zip,
            // leaving only outputFilePath.
            Directory.Delete(tempWorkingFolder, true);
        }

        /// <summary>
        /// Creates a stream of the new database backup file (unique name in subfolder).
        /// </summary>
        /// <param name="databaseName">The database name to use when creating the database file name.</param>
        /// <param name="backupFolder">The full path to the folder of the database backups.</param>
        /// <returns>The database backup file output stream.</returns>
        private static Stream CreateDatabaseBackupFileStream(string databaseName, string backupFolder)
        {
            // Names the file '<databaseName>.bak' in the backup folder. If that file exists, the
            // recursive call appends '_' and a new GUID, so a taken 'Main.bak' becomes
            // 'Main_<guid>.bak', and the new name is checked again before File.Create.
            string output = Path.Combine(backupFolder, databaseName + ".bak");

            if (File.Exists(output))
            {
                return CreateDatabaseBackupFileStream(string.Concat(databaseName, "_", Guid.NewGuid()),
                    backupFolder);
            }

            // File.Create returns a FileStream that the caller owns and must close; CreatePreset
            // casts it back to FileStream to read its Name.
            return File.Create(output);
        }

        /// <summary>
        /// Creates the ZIP file stream.
        /// </summary>
        /// <param name="zipFileName">Name of the zip file.</param>
        /// <param name="archiveRootFolder">The archive root folder.</param>
        /// <returns></returns>
        internal static Stream CreateZipFile(string zipFileName, string archiveRootFolder)
        {
            // Compresses the whole folder into the given file first, then reopens it for reading;
            // the returned stream belongs to the caller.
            ZipArchiver.CompressFolder(archiveRootFolder, zipFileName);
            return File.OpenRead(zipFileName);
        }

        /// <summary>
        /// Copies the repository files (from the core database) to the file system.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="repositoryPath">The repository path.</param>
        /// <param name="wordframeCoreDatabaseConnectionString">The WordFrame core database connection string.</param>
        private static void SaveRepositoryToFS(string rootFolder, string repositoryPath, string wordframeCoreDatabaseConnectionString)
        {
            // Opens its own connection to the core database and writes the repository entries
            // under repositoryPath in two passes: .template files go into rootFolder and .dll
            // files into rootFolder\bin.
            using (SqlConnection conn = new SqlConnection(wordframeCoreDatabaseConnectionString))
            {
                conn.Open();

                // Copy the templates
                DataTable repositoryFileDataTable = new DataTable();
                // The stored procedure is called with @path and @extension. Fill buffers the whole
                // result before the loop, which leaves the connection free for the per-file
                // content query in GetRepositoryFileBytes.
                SqlCommand cmd = new SqlCommand("wfc_sys_repository_file_by_path_and_ext_sel", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@path", repositoryPath));
                cmd.Parameters.Add(new SqlParameter("@extension", ".template"));
                new SqlDataAdapter(cmd).Fill(repositoryFileDataTable);

                foreach (DataRow row in repositoryFileDataTable.Rows)
                {
                    string fileName = row["name"] as string;
                    // Content is fetched one file at a time with a separate query per repository
                    // id, so only one file's bytes are in memory at once, besides the list itself.
                    byte[] content = GetRepositoryFileBytes((Guid) row["wf_sys_repository_id"], conn);

                    // Template files usually are stored as [xxx.aspx.template]. Limits to ignore the .template part.
                    fileName = fileName.Substring(0, fileName.Length - 9);
                    // Only the file name is combined, so every template lands directly in
                    // rootFolder, and File.Create below overwrites a file of the same name.
                    string file = Path.Combine(rootFolder, fileName);

                    using (Stream f = File.Create(file))
                    {
                        f.Write(content, 0, content.Length);
                        f.Close();
                    }
                }

                // Copy the assemblies
                string webBin = Path.Combine(rootFolder, "bin");
                // RestorePreset copies one level of subfolders under Site and Core, which covers
                // this bin folder.
                Directory.CreateDirectory(webBin);
                DataTable webAssembliesDT = new DataTable();
                cmd = new SqlCommand("wfc_sys_repository_file_by_path_and_ext_sel", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@path", repositoryPath));
                cmd.Parameters.Add(new SqlParameter("@extension", ".dll"));
                new SqlDataAdapter(cmd).Fill(webAssembliesDT);

                foreach (DataRow asm in webAssembliesDT.Rows)
                {
                    // Unlike the template pass, the name is cast directly, so a NULL name throws
                    // InvalidCastException; the '.dll' name is kept whole.
                    string fileName = (string)asm["name"];
                    byte[] content = GetRepositoryFileBytes((Guid)asm["wf_sys_repository_id"], conn);

                    string file = Path.Combine(webBin, fileName);

                    using (Stream f = File.Create(file))
                    {
                        f.Write(content, 0, content.Length);
                        f.Close();
                    }
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Gets the bytes of the referenced repository file.
        /// </summary>
        /// <param name="repositoryId">The repository file id.</param>
        /// <param name="connection">An open connection to the core database.</param>
        /// <returns></returns>
        private static byte[] GetRepositoryFileBytes(Guid repositoryId, SqlConnection connection)
        {
            // Runs wfc_sys_repository_file_sel on the caller's connection, which must already be
            // open; this method neither opens nor closes it.
            DataTable contentDT = new DataTable();
            SqlCommand cmd = new SqlCommand("wfc_sys_repository_file_sel", connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@wf_sys_repository_id", repositoryId));
            new SqlDataAdapter(cmd).Fill(contentDT);

            // Only the first row is read. An empty result throws IndexOutOfRangeException, while a
            // NULL content column yields an empty array and therefore a zero-byte file in
            // SaveRepositoryToFS.
            if (contentDT.Rows[0]["content"] != DBNull.Value)
                return (byte[])contentDT.Rows[0]["content"];
            else
                return new byte[0];
        }

        #endregion

        #region Installation

        /// <summary>
        /// Loads presets information from WordFrame templates.
        /// </summary>
        /// <param name="presetFilePath">The template file name.</param>
        /// <returns></returns>
        public PresetInfo LoadPresetInformation(string presetFilePath)
        {
            // Null credentials read the file without the impersonation wrapper.
            return LoadPresetInformation(presetFilePath, null);
        }

        /// <summary>
        /// Loads presets information from WordFrame templates.
        /// </summary>
        /// <param name="presetFilePath">The template file name.</param>
        /// <returns></returns>
        public PresetInfo LoadPresetInformation(string presetFilePath, NetworkCredentials credentials)
        {
            // Both branches fill presetXmlBytes and fileLength the same way; only the header and
            // the XML are read, and the zip part of the file is left untouched.
            byte[] presetXmlBytes;

            long fileLength;
            // Check if the impersonation is needed.
            if (credentials != null)
            {
                string presetFileDirectory = Path.GetDirectoryName(presetFilePath);
                using (ImpersonateUserAndCheckFileSystemAccess impersonateUserAndCheckFileSystemAccess = new ImpersonateUserAndCheckFileSystemAccess(credentials, presetFileDirectory))
                {
                    // A missing file throws a plain Exception before any open is attempted, inside
                    // the using just like the read itself.
                    if (!File.Exists(presetFilePath))
                        throw new Exception("File does not exist or invalid!");

                    using (Stream presetFileStream = File.OpenRead(presetFilePath))
                    {
                        // The Size reported to callers is the length of the whole preset file:
                        // header, XML and zip together.
                        fileLength = presetFileStream.Length;

                        // Read the length of the XML file in bytes
                        var reader = new BinaryReader(presetFileStream);
                        // Reads the 8-byte length header written by CreatePreset; a header value
                        // of 1,500 makes the next 1,500 bytes the XML.
                        var presetXmlFileLength = reader.ReadInt64();

                        // Extract the XML file.
                        presetXmlBytes = new byte[presetXmlFileLength];
                        // The byte array is sized from the header value, and the length is cast to
                        // int for Read, so the XML must fit in an int-sized buffer.
                        reader.Read(presetXmlBytes, 0, (int)presetXmlFileLength);

                        presetFileStream.Close();
                    }
                }
            }
            else
            {
                if (!File.Exists(presetFilePath))
                    throw new Exception("File does not exist or invalid!");

                using (Stream presetFileStream = File.OpenRead(presetFilePath))
                {
                    fileLength = presetFileStream.Length;

                    // Read the length of the XML file in bytes
                    var reader = new BinaryReader(presetFileStream);
                    var presetXmlFileLength = reader.ReadInt64();

                    // Extract the XML file.
                    presetXmlBytes = new byte[presetXmlFileLength];
                    reader.Read(presetXmlBytes, 0, (int)presetXmlFileLength);

                    presetFileStream.Close();
                }
            }


            // StreamReader decodes the bytes as UTF-8 unless a byte-order mark says otherwise, and
            // the text is parsed whole. A missing element in the lookups below surfaces as a
            // NullReferenceException on Value.
            XDocument presetInfoInXdocument = XDocument.Parse(new StreamReader(new MemoryStream(presetXmlBytes)).ReadToEnd());

            PresetInfo presetInfo = new PresetInfo();
            // Name and Description were written as CDATA; Value returns their text without the
            // CDATA markers.
            presetInfo.Name = presetInfoInXdocument.Element("WordFramePreset").Element("Name").Value;
            presetInfo.Description = presetInfoInXdocument.Element("WordFramePreset").Element("Description").Value;
            // Version and CreatedOn are parsed strictly, so a non-numeric value throws
            // FormatException. CreatedOn reverses the ToBinary encoding from CreatePreset.
            presetInfo.Version = int.Parse(presetInfoInXdocument.Element("WordFramePreset").Element("Version").Value);
            presetInfo.PresetFile = presetFilePath;
            presetInfo.Size = fileLength;
            presetInfo.CreatedOn = DateTime.FromBinary(long.Parse(presetInfoInXdocument.Element("WordFramePreset").Element("CreatedOn").Value));
            // A fresh collection is filled from the Database elements. A preset with no backups
            // gives an empty collection, and RestorePreset then restores no databases.
            presetInfo.DatabaseInfoCollection = new DatabaseInfoCollection();
            var queryResult = presetInfoInXdocument.Element("WordFramePreset").Element("Databases").Elements("Database");
            foreach (var element in queryResult)
            {
                DatabaseInfo databaseInfo = new DatabaseInfo();
                databaseInfo.DatabaseName = element.Element("DatabaseName").Value;
                databaseInfo.BackupFileName = element.Element("BackupFileName").Value;
                // These parse values written by XElement: DatabaseSize is a decimal long,
                // IsCoreDatabase is 'true' or 'false', which bool.Parse accepts in any case, and
                // the Guid uses the hyphenated form that new Guid(string) reads.
                databaseInfo.DatabaseSize = long.Parse(element.Element("DatabaseSize").Value);
                databaseInfo.IsCoreDatabase = bool.Parse(element.Element("IsCoreDatabase").Value);
                databaseInfo.SqlConnectionStringID = new Guid(element.Element("SqlConnectionStringId").Value);

                presetInfo.DatabaseInfoCollection.Add(databaseInfo);
            }

            return presetInfo;
        }

        #endregion

        #region Restore Operation

        /// <summary>
        /// Restores the preset.
        /// </summary>
        /// <param name="presetInfo">The preset info.</param>
        public void RestorePreset(PresetInfo presetInfo)
        {
            // Null credentials read the preset file without the impersonation wrapper.
            RestorePreset(presetInfo, null);
        }

        /// <summary>
        /// Restores the preset.
        /// </summary>
        /// <param name="presetInfo">The preset info.</param>
        /// <param name="credentials">The credentials to impersonate.</param>
        public void RestorePreset(PresetInfo presetInfo, NetworkCredentials credentials)
        {
            // Create a temporary folder to work on.
            string tempWorkingFolder = CreateTemporaryWorkingFolder();
            // All intermediate files of the restore live under this random folder, which the
            // finally block tries to delete whatever happens.
            WriteLog(string.Format("The temporary working folder '{0}' has been created sucessfully.", tempWorkingFolder));

            try
            {
                // Extract the ZIP file.
                WriteLog("Starting extraction of the template file.");
                // The zip part of the preset file is copied out to preset.zip beside Preset, and
                // Preset receives the extracted DatabaseBackups, Site and Core folders.
                // DatabaseBackups is not created here because the extraction produces it.
                string zippedFile = Path.Combine(tempWorkingFolder, "preset.zip");

                // Extract the ZIP file into the preset folder.
                string presetFolder = Path.Combine(tempWorkingFolder, "Preset");
                string databaseBackupsFolder = Path.Combine(presetFolder, "DatabaseBackups");
                Directory.CreateDirectory(presetFolder);

                // Extract the zipped ile.
                Stream zipFileStream = File.Create(zippedFile);

                // Check if the impersonation is needed.
                if (credentials != null)
                {
                    string presetFileDirectory = Path.GetDirectoryName(presetInfo.PresetFile);
                    using (ImpersonateUserAndCheckFileSystemAccess impersonateUserAndCheckFileSystemAccess = new ImpersonateUserAndCheckFileSystemAccess(credentials, presetFileDirectory))
                    {
                        using (Stream presetFileStream = File.OpenRead(presetInfo.PresetFile))
                        {
                            var reader = new BinaryReader(presetFileStream);
                            // Reads the XML length and seeks past the header and the XML. For a
                            // length of 1,500 the seek lands on offset 1,508, the first byte of
                            // the zip, and StreamCopy copies from there to the end.
                            var presetXmlFileLength = reader.ReadInt64();
                            // Move the stream to the 8 byte will the position will be on the very beginning of the ZIP file.
                            presetFileStream.Seek(presetXmlFileLength + 8, SeekOrigin.Begin);
                            // Dump all the information into the temporary ZIP file.
                            StreamCopy(presetFileStream, zipFileStream);
                            presetFileStream.Close();
                        }
                    }
                }
                else
                {
                    using (Stream presetFileStream = File.OpenRead(presetInfo.PresetFile))
                    {
                        var reader = new BinaryReader(presetFileStream);
                        var presetXmlFileLength = reader.ReadInt64();
                        // Move the stream to the 8 byte will the position will be on the very beginning of the ZIP file.
                        presetFileStream.Seek(presetXmlFileLength + 8, SeekOrigin.Begin);
                        // Dump all the information into the temporary ZIP file.
                        StreamCopy(presetFileStream, zipFileStream);
                        presetFileStream.Close();
                    }
                }

                // The temp zip is rewound after writing so the extractor reads from its start. If
                // ZipArchiver.ExtractFile reports false, the same stream is rewound again and
                // extracted with Compression.ZipFile as a second attempt, whose temporary files
                // are then cleared.
                zipFileStream.Seek(0, SeekOrigin.Begin);
                if (!ZipArchiver.ExtractFile(zipFileStream, presetFolder))
                {
                    zipFileStream.Seek(0, SeekOrigin.Begin);
                    Compression.ZipFile presetZipFile = Compression.ZipFile.Read(zipFileStream);
                    presetZipFile.ExtractAll(presetFolder);
                    zipFileStream.Close();
                    ZipFile.ClearTempFiles();
                }
                // This is also reached after the fallback path has already closed the stream;
                // closing a FileStream a second time has no further effect.
                zipFileStream.Close();
                WriteLog("The template file was extracted successfully.");

                string webConnectionString = string.Empty;
                // Computed once before the loop, so every database restored in this call gets an
                // MDF path built from the same unique name in its server's data directory.
                string uniqueDatabaseName = "WFI_" + DatabaseUtil.GetUniqueIdentifier();
                string coreConnectionString = string.Empty;

                // webConnectionString and coreConnectionString start empty and are set only by a
                // database flagged IsCoreDatabase. If several are flagged the last one wins; if
                // none is, ExecutePostRestoreSetup receives an empty string.
                foreach (DatabaseInfo databaseInfo in presetInfo.DatabaseInfoCollection)
                {
                    string targetConnectionString = null;
                    // The target server is looked up in SqlConnectionStringsTable by
                    // RestoreAsSqlConnectionStringID when it is set, otherwise by the id stored in
                    // the preset; the two null checks are the same test on a Nullable<Guid>.
                    if (databaseInfo.RestoreAsSqlConnectionStringID != null && databaseInfo.RestoreAsSqlConnectionStringID.HasValue)
                    {
                        targetConnectionString = (string)presetInfo.SqlConnectionStringsTable[databaseInfo.RestoreAsSqlConnectionStringID.Value];
                    }
                    else
                    {
                        targetConnectionString = (string)presetInfo.SqlConnectionStringsTable[databaseInfo.SqlConnectionStringID];
                    }

                    if (databaseInfo.IsCoreDatabase)
                    {
                        // For the core database, the target connection string is re-pointed at the
                        // restored name: RestoreAsDatabaseName when given, else the original.
                        // Example: 'Data Source=db1;Initial Catalog=master' with
                        // RestoreAsDatabaseName 'WF_Test' becomes 'Data Source=db1;Initial
                        // Catalog=WF_Test'.
                        SqlConnectionStringBuilder sqlConnectionBuilder = new SqlConnectionStringBuilder(targetConnectionString);
                        if (!string.IsNullOrEmpty(databaseInfo.RestoreAsDatabaseName))
                        {
                            sqlConnectionBuilder.InitialCatalog = databaseInfo.RestoreAsDatabaseName;
                            coreConnectionString = sqlConnectionBuilder.ToString();
                        }
                        else
                        {
                            sqlConnectionBuilder.InitialCatalog = databaseInfo.DatabaseName;
                            coreConnectionString = sqlConnectionBuilder.ToString();
                        }
                        // Both strings end up with the same value. webConnectionString is passed
                        // to ExecutePostRestoreSetup and the Site wfi.config, and
                        // coreConnectionString goes into the Core wfi.config.
                        webConnectionString = sqlConnectionBuilder.ToString();
                    }

                    // BackupFileName comes from the preset XML, so the combined path is normalised
                    // with GetFullPath and must start with the backups folder plus a trailing
                    // separator; a name such as '..\other.bak' resolves outside and throws. The
                    // trailing separator keeps a sibling such as 'DatabaseBackupsX' from passing
                    // the prefix test, and the comparison ignores case.
                    string databaseBackupFile = Path.GetFullPath(Path.Combine(databaseBackupsFolder,
                                                             databaseInfo.BackupFileName));
                    string databaseBackupsRoot = Path.GetFullPath(databaseBackupsFolder)
                                                     .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                                 + Path.DirectorySeparatorChar;
                    if (!databaseBackupFile.StartsWith(databaseBackupsRoot, StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid database backup file name in the preset!");

                    // The backup stream is closed in finally whether or not the restore succeeds,
                    // so a failure leaves no open handle that would block deletion of the temp
                    // folder.
                    Stream backupFileStream = File.OpenRead(databaseBackupFile);
                    try
                    {
                        // The data directory is taken from the target server through its own
                        // connection string, since the MDF path has to be valid on that server.
                        string sqlMdfFileDestinyFolder = DatabaseUtil.GetMSSQLServerDataDirectory(targetConnectionString);
                        string mdfFullPath = Path.Combine(sqlMdfFileDestinyFolder, uniqueDatabaseName);

                        // The database is restored under RestoreAsDatabaseName when one is given,
                        // otherwise under its original name from the preset.
                        if (!string.IsNullOrEmpty(databaseInfo.RestoreAsDatabaseName))
                        {
                            DatabaseUtil.RestoreDatabase(databaseInfo.RestoreAsDatabaseName,
                                                 mdfFullPath,
                                                targetConnectionString, backupFileStream);
                        }
                        else
                        {
                            DatabaseUtil.RestoreDatabase(databaseInfo.DatabaseName,
                                                     mdfFullPath,
                                                    targetConnectionString, backupFileStream);
                        }
                    }
                    finally
                    {
                        // Release the file
                        backupFileStream.Close();
                    }
                }
                // Every database is restored before ExecutePostRestoreSetup runs on the next line,
                // because that method edits tables inside the restored core database through
                // webConnectionString.
                WriteLog("All databases has been created successfully.");

                // Initializes the recently restored databases.
                ExecutePostRestoreSetup(webConnectionString, presetInfo);

                // Copy the files to the file system.
                if (presetInfo.ShouldRestoreFileSystem)
                {
                    // Files are copied only when ShouldRestoreFileSystem is set, and only after
                    // the database setup, so a database failure leaves SiteRoot and CoreRoot
                    // untouched.
                    WriteLog("Starting extraction of the files needed for web sites or application");

                    // Copy the Site to file system.
                    DirectoryInfo siteDirectoryInfo = new DirectoryInfo(Path.Combine(presetFolder, "Site"));
                    // Each immediate subfolder of the extracted Site, such as the bin folder
                    // written by SaveRepositoryToFS, replaces the folder of the same name under
                    // SiteRoot. The old folder is deleted with its contents, recreated empty and
                    // filled with the subfolder's direct files; deeper nesting is not walked.
                    DirectoryInfo[] directories = siteDirectoryInfo.GetDirectories();
                    foreach (DirectoryInfo directoryInfo in directories)
                    {
                        string destinyFolder = Path.Combine(presetInfo.SiteRoot, directoryInfo.Name);
                        if (Directory.Exists(destinyFolder))
                        {
                            // This may fail if there are assemblies loaded from the GAC or other references.
                            Directory.Delete(destinyFolder, true);
                        }

                        Directory.CreateDirectory(destinyFolder);

                        FileInfo[] filesInfo = directoryInfo.GetFiles();
                        foreach (FileInfo fileInfo in filesInfo)
                        {
                            // MoveFile copies through streams and leaves the source in place; the
                            // cleanup in the finally block removes the sources.
                            string fileDest = Path.Combine(destinyFolder, fileInfo.Name);
                            if (File.Exists(fileDest))
                            {
                                File.Delete(fileDest);
                            }

                            // File.Move does not work with UNC path from another machine.
                            MoveFile(fileInfo.FullName, fileDest);
                        }
                    }


                    // Other files (ex. web.config and global.asax).
                    FileInfo[] otherSiteFilesInfo = siteDirectoryInfo.GetFiles();
                    // Files lying directly in Site are copied into SiteRoot without clearing the
                    // other files there. wfi.config and web.config are adjusted in the temp copy
                    // first, and ToLowerInvariant makes the name match case-insensitive.
                    foreach (FileInfo fileInfo in otherSiteFilesInfo)
                    {
                        // Assigns the connection string to the configuration file.
                        if (fileInfo.Name.ToLowerInvariant().Equals("wfi.config"))
                        {
                            // Every occurrence of the placeholder is replaced with
                            // webConnectionString. The reader is closed before File.Create
                            // truncates and rewrites the same path, and StreamWriter writes the
                            // text back as UTF-8.
                            StreamReader sr = new StreamReader(File.Open(fileInfo.FullName, FileMode.Open));
                            string content = sr.ReadToEnd();
                            content = content.Replace("$$$SQL_CONNECTION_STRING$$$", webConnectionString);
                            sr.Close();

                            StreamWriter sw = new StreamWriter(File.Create(fileInfo.FullName));
                            sw.Write(content);
                            sw.Close();
                        }
                        else if (fileInfo.Name.ToLowerInvariant().Equals("web.config"))
                        {
                            // Generates a new sha key.
                            ShaKeyGenerator.GenerateAndSaveInWebConfig(fileInfo.FullName);
                        }

                        // The adjusted temp copy, not the file as it came from the zip, is what
                        // lands in SiteRoot.
                        MoveFile(fileInfo.FullName, Path.Combine(presetInfo.SiteRoot, fileInfo.Name));
                    }


                    // Copy the Core to the file system.
                    DirectoryInfo coreDirectoryInfo = new DirectoryInfo(Path.Combine(presetFolder, "Core"));
                    // The Core tree is handled exactly like Site, but against CoreRoot and with
                    // coreConnectionString in its wfi.config.
                    directories = coreDirectoryInfo.GetDirectories();
                    foreach (DirectoryInfo directoryInfo in directories)
                    {
                        string destinyFolder = Path.Combine(presetInfo.CoreRoot, directoryInfo.Name);
                        if (Directory.Exists(destinyFolder))
                        {
                            // This may fail if there are assemblies loaded from the GAC or other references.
                            Directory.Delete(destinyFolder, true);
                        }

                        Directory.CreateDirectory(destinyFolder);

                        FileInfo[] filesInfo = directoryInfo.GetFiles();
                        foreach (FileInfo fileInfo in filesInfo)
                        {
                            string fileDest = Path.Combine(destinyFolder, fileInfo.Name);
                            if (File.Exists(fileDest))
                            {
                                File.Delete(fileDest);
                            }

                            // File.Move does not work with UNC path from another machine.
                            MoveFile(fileInfo.FullName, fileDest);
                        }
                    }

                    // Other files (ex. web.config and global.asax).
                    otherSiteFilesInfo = coreDirectoryInfo.GetFiles();
                    foreach (FileInfo fileInfo in otherSiteFilesInfo)
                    {
                        // Assigns the connection string to the configuration file.
                        if (fileInfo.Name.ToLowerInvariant().Equals("wfi.config"))
                        {
                            StreamReader sr = new StreamReader(File.Open(fileInfo.FullName, FileMode.Open));
                            string content = sr.ReadToEnd();
                            // coreConnectionString holds the same value as webConnectionString
                            // here, since both come from the same builder.
                            content = content.Replace("$$$SQL_CONNECTION_STRING$$$", coreConnectionString);
                            sr.Close();

                            StreamWriter sw = new StreamWriter(File.Create(fileInfo.FullName));
                            sw.Write(content);
                            sw.Close();
                        }
                        else if (fileInfo.Name.ToLowerInvariant().Equals("web.config"))
                        {
                            // Generates a new sha key.
                            ShaKeyGenerator.GenerateAndSaveInWebConfig(fileInfo.FullName);
                        }

                        MoveFile(fileInfo.FullName, Path.Combine(presetInfo.CoreRoot, fileInfo.Name));
                    }
                }

                WriteLog("All files have been successfully copied to the file system.");
            }
            finally
            {
                // A failed deletion is only logged, so a cleanup error never replaces an exception
                // from the restore itself; the leftover folder stays under the temp path.
                try
                {
                    Directory.Delete(tempWorkingFolder, true);
                    WriteLog("The temporary folders has been deleted.");
                }
                catch
                {
                    WriteLog("The temporary folders has not been deleted because they are being used by another process.");
                }
            }
        }

        /// <summary>
        /// Execute the necessary process to initialize the core database (FKs,
        /// delete clear sessions and entries on the wm_server table and
        /// update the system database).
        /// </summary>
        /// <param name="coreConnectionString">The new core connection string.</param>
        /// <param name="presetInfo">The installation preset.</param>
        private static void ExecutePostRestoreSetup(string coreConnectionString, PresetInfo presetInfo)
        {
            // Rewrites configuration tables inside the restored core database.
            // ResetConnectionStringsToCore collapses everything onto one connection string.
            // Otherwise the single- or multi-connection-string branch maps each application to its
            // restored database, and both of those branches then finish with the shared cleanup at
            // the end.
            WriteLog("Executing databases initialization.");

            SqlConnection.ClearAllPools(); // Used to free all connections from the previous conneciton string object setting (this is used. when the target db has same name and uses SqlImpl)

            // Create a connection to the core.
            SqlConnection conn = new SqlConnection(coreConnectionString);
            // An empty coreConnectionString, which occurs when no DatabaseInfo was flagged as
            // core, makes Open throw InvalidOperationException.
            conn.Open();

            // Create a command that will be used for data manipulation operations. 
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            // One command object is reused for every statement below, so each step clears
            // Parameters before adding its own; the 600-second timeout applies to each statement
            // separately.
            cmd.CommandTimeout = 10*60; // Have this 10 minutes.
            cmd.CommandType = CommandType.Text;

            if (presetInfo.ResetConnectionStringsToCore)
            {
                // Get a single connection string that will be used as core
                cmd.CommandText = "SELECT ss.wf_sql_connection_string_id  FROM wf_sql_connection_string ss"
                           + "\r\nINNER JOIN wf_application wa ON wa.wf_sql_connection_string_id = ss.wf_sql_connection_string_id"
                           + "\r\nWHERE wa.wf_application_id = @core_application_id";
                // Finds the connection string id of the application whose id is
                // CORE_APPLICATION_ID; Rows[0] throws IndexOutOfRangeException when no such row
                // exists.
                cmd.Parameters.Add(new SqlParameter("@core_application_id", CORE_APPLICATION_ID));
                DataTable cmdDataTable = new DataTable();
                new SqlDataAdapter(cmd).Fill(cmdDataTable);

                Guid overallCoreConnectionStringId = (Guid)cmdDataTable.Rows[0][0];

                // With no WHERE clause, every wf_application row, including rows that had no
                // connection string, is pointed at the core's connection string id.
                cmd.CommandText = "UPDATE wf_application SET wf_sql_connection_string_id = @core_con_string_id";
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlParameter("@core_con_string_id", overallCoreConnectionStringId));
                cmd.ExecuteNonQuery();

                // Update all connection strings to the new created database.
                cmd.CommandText = "UPDATE wf_sql_connection_string SET connection_string=@connection_string WHERE wf_sql_connection_string_id=@core_con_string_id";
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlParameter("@core_con_string_id", overallCoreConnectionStringId));
                cmd.Parameters.Add(new SqlParameter("@connection_string", coreConnectionString));
                // The kept connection string row gets the new core connection string, and the next
                // statement deletes every other row, leaving exactly one entry.
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM wf_sql_connection_string WHERE wf_sql_connection_string_id<>@core_con_string_id";
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlParameter("@core_con_string_id", overallCoreConnectionStringId));
                cmd.ExecuteNonQuery();


                // Update the databases names.
                foreach (DatabaseInfo dbInfo in presetInfo.DatabaseInfoCollection)
                {
                    // Renames by matching the old database name across all applications, so
                    // applications that share a database name are renamed together.
                    if (!string.IsNullOrEmpty(dbInfo.RestoreAsDatabaseName))
                    {
                        cmd.CommandText = "UPDATE wf_application SET sql_database_name = @new_database_name WHERE sql_database_name = @old_database_name";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@new_database_name", dbInfo.RestoreAsDatabaseName));
                        cmd.Parameters.Add(new SqlParameter("@old_database_name", dbInfo.DatabaseName));
                        cmd.ExecuteNonQuery();
                    }
                }


                // Cleanup the cached data.
                cmd.CommandText = "DELETE FROM wf_cache_data";
                cmd.Parameters.Clear();
                // In this branch only cache, software account and license rows are deleted. The
                // session, web state, compile file and server status cleanup further down belongs
                // to the other branch and does not run here.
                cmd.ExecuteNonQuery();

                // Clear the task manager and scheduling service.
                cmd.CommandText = "DELETE FROM wf_software_account";
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM wf_software_license";
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();


                // Assign the new WWW Root and other folders.
                if (!string.IsNullOrEmpty(presetInfo.WWWSiteRoot))
                {
                    // Looks up the SiteRoot setting id by name, and Rows[0] throws if that setting
                    // row is missing. The value is stored wrapped in a value element, so
                    // 'D:\Sites\wf' becomes '<value>D:\Sites\wf</value>'.
                    cmd.CommandText = "SELECT wf_setting_id FROM wf_setting WHERE  name = N'SiteRoot'";
                    cmd.Parameters.Clear();
                    DataTable d = new DataTable();
                    new SqlDataAdapter(cmd).Fill(d);

                    Guid rootSettingId = (Guid)d.Rows[0][0];
                    cmd.Parameters.Clear();
                    cmd.CommandText = "UPDATE wf_setting_value SET value = @setting_value WHERE wf_setting_id = @setting_id";
                    cmd.Parameters.Add(new SqlParameter("@setting_value", "<value>" + presetInfo.WWWSiteRoot + "</value>"));
                    cmd.Parameters.Add(new SqlParameter("@setting_id", rootSettingId));
                    cmd.ExecuteNonQuery();
                }

                // Assign the new WWW Core Root.
                if (!string.IsNullOrEmpty(presetInfo.WWWCoreRoot))
                {
                    // Same pattern as SiteRoot, applied to the CoreRoot setting.
                    cmd.CommandText = "SELECT wf_setting_id FROM wf_setting WHERE  name = N'CoreRoot'";
                    cmd.Parameters.Clear();
                    DataTable d = new DataTable();
                    new SqlDataAdapter(cmd).Fill(d);

                    Guid rootSettingId = (Guid)d.Rows[0][0];
                    cmd.Parameters.Clear();
                    cmd.CommandText = "UPDATE wf_setting_value SET value = @setting_value WHERE wf_setting_id = @setting_id";
                    cmd.Parameters.Add(new SqlParameter("@setting_value", "<value>" + presetInfo.WWWCoreRoot + "</value>"));
                    cmd.Parameters.Add(new SqlParameter("@setting_id", rootSettingId));
                    cmd.ExecuteNonQuery();
                }

            }
            else
            {
                // If there is only one connection string, that's the assumption that there is only one database.
                if (presetInfo.SqlConnectionStringsTable.Count == 1)
                {
                    // Cleanup the cached data.
                    cmd.CommandText = "DELETE FROM wf_cache_data";
                    // Reached when not resetting and SqlConnectionStringsTable has exactly one
                    // entry; zero or several entries go to the else branch. The cache is cleared
                    // first, then the core's connection string id is looked up as in the reset
                    // branch.
                    cmd.Parameters.Clear();
                    cmd.ExecuteNonQuery();

                    cmd.CommandText =
                        "SELECT ss.wf_sql_connection_string_id  FROM wf_sql_connection_string ss"
                        + "\r\nINNER JOIN wf_application wa ON wa.wf_sql_connection_string_id = ss.wf_sql_connection_string_id"
                        + "\r\nWHERE wa.wf_application_id = @core_application_id";
                    cmd.Parameters.Add(new SqlParameter("@core_application_id", CORE_APPLICATION_ID));
                    DataTable cmdDataTable = new DataTable();
                    new SqlDataAdapter(cmd).Fill(cmdDataTable);

                    Guid overallCoreConnectionStringId = (Guid)cmdDataTable.Rows[0][0];

                    // Only rows with a connection string id are loaded, so the Guid parse of that
                    // column below always sees a value.
                    cmd.CommandText = "SELECT wf_application_id, wf_sql_connection_string_id, sql_database_name " +
                                      "\r\nFROM\twf_application " +
                                      "\r\nWHERE wf_sql_connection_string_id IS NOT NULL";
                    cmd.Parameters.Clear();
                    DataTable applicationDt = new DataTable();
                    new SqlDataAdapter(cmd).Fill(applicationDt);
                    for (int j = 0; j < applicationDt.Rows.Count; j++)
                    {
                        foreach (DatabaseInfo databaseInfo in presetInfo.DatabaseInfoCollection)
                        {
                            // An application row matches a DatabaseInfo when both the connection
                            // string id and the database name equal the preset's values. A NULL
                            // sql_database_name becomes an empty string through ToString and only
                            // matches an empty DatabaseName.
                            if (databaseInfo.SqlConnectionStringID ==
                                new Guid(applicationDt.Rows[j]["wf_sql_connection_string_id"].ToString()) &&
                                databaseInfo.DatabaseName == applicationDt.Rows[j]["sql_database_name"].ToString())
                            {
                                bool dbRenamed = !string.IsNullOrEmpty(databaseInfo.RestoreAsDatabaseName);
                                // The SET clause always repoints the connection string and adds
                                // the rename only when RestoreAsDatabaseName is given. For a
                                // renamed database it reads 'wf_sql_connection_string_id =
                                // @connection_string_id, sql_database_name = @sql_database_name'.
                                string values = string.Format("{0}{1}", "wf_sql_connection_string_id = @connection_string_id",
                                    dbRenamed ? ", sql_database_name = @sql_database_name" : string.Empty);

                                // Update 
                                cmd.CommandText = string.Format("UPDATE wf_application SET {0} WHERE wf_application_id = @wf_application_id", values);
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@wf_application_id", new Guid(applicationDt.Rows[j]["wf_application_id"].ToString())));
                                cmd.Parameters.Add(new SqlParameter("@connection_string_id", overallCoreConnectionStringId));
                                if (dbRenamed)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@sql_database_name",
                                                                        databaseInfo.RestoreAsDatabaseName));
                                }
                                cmd.ExecuteNonQuery();

                                // Only the first matching DatabaseInfo updates a given application
                                // row.
                                break;
                            }
                        }

                    }

                    // Update all connection strings to the new created database.
                    cmd.CommandText =
                        "UPDATE wf_sql_connection_string SET connection_string=@connection_string WHERE wf_sql_connection_string_id=@core_con_string_id";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlParameter("@core_con_string_id", overallCoreConnectionStringId));
                    cmd.Parameters.Add(new SqlParameter("@connection_string", coreConnectionString));
                    // As in the reset branch, the kept row gets the new core connection string and
                    // all other rows are deleted.
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE FROM wf_sql_connection_string WHERE wf_sql_connection_string_id<>@core_con_string_id";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlParameter("@core_con_string_id", overallCoreConnectionStringId));
                    cmd.ExecuteNonQuery();

                    // Update the databases names.
                    foreach (DatabaseInfo dbInfo in presetInfo.DatabaseInfoCollection)
                    {
                        // This pass renames, by name, any application still carrying an old
                        // database name; rows already renamed above no longer match.
                        if (!string.IsNullOrEmpty(dbInfo.RestoreAsDatabaseName))
                        {
                            cmd.CommandText = "UPDATE wf_application SET sql_database_name = @new_database_name WHERE sql_database_name = @old_database_name";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@new_database_name", dbInfo.RestoreAsDatabaseName));
                            cmd.Parameters.Add(new SqlParameter("@old_database_name", dbInfo.DatabaseName));
                            cmd.ExecuteNonQuery();
                        }
                    }


                }
                else
                {
                    // The first step is to update the connection string table.
                    // Then, update only the sql_database_name field in the connection string set as core based on the
                    // database name of the database that was moved to be the core database.

                    // Get a list of all connection strings set in the core database
                    cmd.CommandText = "SELECT wf_sql_connection_string_id, connection_string FROM wf_sql_connection_string";
                    // Multi-connection-string branch: the existing rows are read once, before any
                    // insert, and that snapshot drives both the update-or-insert choice and the
                    // final delete.
                    cmd.Parameters.Clear();

                    DataTable conSQLStringDt = new DataTable();
                    new SqlDataAdapter(cmd).Fill(conSQLStringDt);

                    // Run through all the included sites to check if the used one exist in the core database.
                    foreach (Guid connectionStringId in presetInfo.SqlConnectionStringsTable.Keys)
                    {
                        bool found = false;

                        foreach (DataRow row in conSQLStringDt.Rows)
                        {
                            if (new Guid(row["wf_sql_connection_string_id"].ToString()) == connectionStringId)
                            {
                                found = true;
                                break;
                            }
                        }

                        // Ids already present in the core are updated with the preset's connection
                        // string, and new ones are inserted with their name from
                        // SqlConnectionNamesTable. Values are read with ToString, so a null entry
                        // in SqlConnectionStringsTable throws NullReferenceException.
                        if (found)
                        {
                            // Update the connection string
                            cmd.CommandText = "UPDATE wf_sql_connection_string SET connection_string = @connection_string WHERE wf_sql_connection_string_id = @connection_string_id";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@connection_string_id", connectionStringId));
                            cmd.Parameters.Add(new SqlParameter("@connection_string",
                                presetInfo.SqlConnectionStringsTable[connectionStringId].ToString()));
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Insert the connection string
                            cmd.CommandText = "INSERT INTO wf_sql_connection_string( "
                                + "wf_sql_connection_string_id, name, connection_string) "
                                + "\r\nVALUES (@connection_string_id, @name, @connection_string)";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@connection_string_id", connectionStringId));
                            cmd.Parameters.Add(new SqlParameter("@name",
                                presetInfo.SqlConnectionNamesTable[connectionStringId]));
                            cmd.Parameters.Add(new SqlParameter("@connection_string",
                                presetInfo.SqlConnectionStringsTable[connectionStringId].ToString()));
                            cmd.ExecuteNonQuery();
                        }
                    }

                    cmd.CommandText = "SELECT wf_application_id, wf_sql_connection_string_id, sql_database_name " +
                                      "\r\nFROM\twf_application " +
                                      "\r\nWHERE wf_sql_connection_string_id IS NOT NULL";
                    cmd.Parameters.Clear();
                    DataTable applicationDt = new DataTable();
                    new SqlDataAdapter(cmd).Fill(applicationDt);
                    for (int j = 0; j < applicationDt.Rows.Count; j++)
                    {
                        foreach (DatabaseInfo databaseInfo in presetInfo.DatabaseInfoCollection)
                        {
                            // updateRequired becomes true only when RestoreAsSqlConnectionStringID
                            // has a value that differs from the stored id; dbRenamed is true when
                            // RestoreAsDatabaseName is set.
                            bool updateRequired = false;
                            if (databaseInfo.SqlConnectionStringID ==
                                new Guid(applicationDt.Rows[j]["wf_sql_connection_string_id"].ToString()) &&
                                databaseInfo.DatabaseName == applicationDt.Rows[j]["sql_database_name"].ToString())
                            {
                                bool dbRenamed = !string.IsNullOrEmpty(databaseInfo.RestoreAsDatabaseName);

                                if (databaseInfo.RestoreAsSqlConnectionStringID != null &&
                                    databaseInfo.RestoreAsSqlConnectionStringID.HasValue)
                                {
                                    if (databaseInfo.RestoreAsSqlConnectionStringID.Value != databaseInfo.SqlConnectionStringID)
                                    {
                                        updateRequired = true;
                                    }
                                }


                                // With nothing to change, the loop stops at the first matching
                                // DatabaseInfo and leaves the row as it is, just as it stops after
                                // an update.
                                if (!updateRequired && !dbRenamed)
                                {
                                    break;
                                }

                                // Builds the SET clause from fixed fragments only. A change of id
                                // alone gives 'wf_sql_connection_string_id =
                                // @connection_string_id'. Both changes add ', sql_database_name =
                                // @sql_database_name'. A rename alone gives only the name
                                // assignment.
                                string values = string.Format("{0}{1}{2}",
                                    updateRequired ? "wf_sql_connection_string_id = @connection_string_id" : string.Empty,
                                    updateRequired && dbRenamed ? ", " : string.Empty,
                                    dbRenamed ? "sql_database_name = @sql_database_name" : string.Empty);

                                // Update 
                                cmd.CommandText = string.Format("UPDATE wf_application SET {0} WHERE wf_application_id = @wf_application_id;", values);
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(
                                    new SqlParameter("@wf_application_id",
                                                     new Guid(applicationDt.Rows[j]["wf_application_id"].ToString())));
                                // Whenever updateRequired is true, RestoreAsSqlConnectionStringID
                                // has a value, so the conditional always binds that value.
                                if (updateRequired)
                                {
                                    cmd.Parameters.Add(
                                        new SqlParameter("@connection_string_id",
                                            (databaseInfo.RestoreAsSqlConnectionStringID.HasValue) ? databaseInfo.RestoreAsSqlConnectionStringID.Value : databaseInfo.SqlConnectionStringID));
                                }
                                if (dbRenamed)
                                {
                                    cmd.Parameters.Add(
                                        new SqlParameter("@sql_database_name",
                                                         databaseInfo.RestoreAsDatabaseName));
                                }
                                cmd.ExecuteNonQuery();

                                break;
                            }
                        }

                    }


                    // Collects the snapshot rows whose id is not a key of
                    // SqlConnectionStringsTable into one parameterised IN list. Parameters were
                    // cleared just before, so the names follow the growing count: two stale rows
                    // give '@connection_string_id0, @connection_string_id1'.
                    string connectionStringIdsToDelete = string.Empty;
                    cmd.Parameters.Clear();
                    // Remove no longer used connection strings (as some cache occurrences can reference them as app cache).
                    foreach (DataRow row in conSQLStringDt.Rows)
                    {
                        bool exist = false;
                        foreach (Guid connStrId in presetInfo.SqlConnectionStringsTable.Keys)
                        {
                            if (new Guid(row["wf_sql_connection_string_id"].ToString()) == connStrId)
                            {
                                exist = true;
                                break;
                            }
                        }

                        if (!exist)
                        {
                            string parameterName = "@connection_string_id" + cmd.Parameters.Count;
                            connectionStringIdsToDelete += connectionStringIdsToDelete != string.Empty ? ", " + parameterName : parameterName;
                            cmd.Parameters.Add(new SqlParameter(parameterName, new Guid(row["wf_sql_connection_string_id"].ToString())));
                        }
                    }

                    // When every snapshot id is still in use, the DELETE is skipped, since an
                    // empty IN list would not be valid SQL.
                    if (connectionStringIdsToDelete != string.Empty)
                    {
                        cmd.CommandText = string.Format("DELETE FROM wf_sql_connection_string WHERE wf_sql_connection_string_id in ({0})", connectionStringIdsToDelete);
                        cmd.ExecuteNonQuery();
                    }
                }


                // ----------------------------------------------
                // Restart the server update status.
                // ----------------------------------------------
                // Clean the temporary file cache.
                cmd.CommandText = "DELETE FROM wf_server_compile_file";
                // This cleanup sits inside the non-reset branch, so both the single and the multi
                // connection string paths end with it: the compiled file cache, cache data,
                // sessions and web state are emptied.
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();

                // Clean cache table
                cmd.CommandText = "DELETE FROM wf_cache_data";
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();

                // Clean the session table.
                cmd.CommandText = "DELETE FROM wf_session";
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();

                // Clean the web state table.
                cmd.CommandText = "DELETE FROM wf_web_state";
                cmd.Parameters.Clear();
                cmd.ExecuteNonQuery();

                // Update the server to be reset.
                cmd.CommandText = "UPDATE wf_server SET wf_server_update_status_id = 3";
                cmd.Parameters.Clear();
                // Every wf_server row gets wf_server_update_status_id 3.
                cmd.ExecuteNonQuery();
            }

            conn.Close();

            WriteLog("The databases initialization has finished successfully.");
        }

        #endregion


        #region Utils Methods

        /// <summary>
        /// Writes the log.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void WriteLog(string message)
        {
            // Each message is prefixed with the UTC time in the current culture's general 'G'
            // pattern and a tab, then flushed at once so listeners receive it even if the process
            // ends soon after.
            Trace.WriteLine(string.Format("{0} :\t {1}", DateTime.UtcNow.ToString("G"), message));
            Trace.Flush();
        }

        /// <summary>
        /// Creates the temporary working folder to handle zip files.
        /// </summary>
        /// <returns></returns>
        private static string CreateTemporaryWorkingFolder()
        {
            // GetRandomFileName gives a random name under the system temp path. If a folder of
            // that name already exists, the method calls itself for another name until it finds a
            // free one, which it creates and returns.
            string tempFolderName = Path.GetRandomFileName();
            string tempFolder = Path.Combine(Path.GetTempPath(), tempFolderName);
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
                return tempFolder;
            }
            else
            {
                return CreateTemporaryWorkingFolder();
            }
        }

        /// <summary>
        /// Copies from the source stream to the destination sream.
        /// </summary>
        /// <param name="source">The source stream.</param>
        /// <param name="destination">The destination stream.</param>
        private static void StreamCopy(Stream source, Stream destination)
        {
            // The buffer is the smaller of DatabaseUtil.TRANSFER_BUFFER_SIZE and the source
            // length, so a 300-byte file gets a 300-byte buffer when the constant is larger.
            // Copying runs from the source's current position to its end, which is why callers
            // seek first. An empty source gives a zero-length buffer, and the loop ends at the
            // first Read.
            long bufferLength = DatabaseUtil.TRANSFER_BUFFER_SIZE;
            if (source.Length < bufferLength)
            {
                bufferLength = source.Length;
            }

            var buf = new byte[bufferLength];
            int n;
            while ((n = source.Read(buf, 0, buf.Length)) != 0)
                destination.Write(buf, 0, n);
        }

        /// <summary>
        /// Despite its name, this copies the file with StreamCopy and leaves the source in place;
        /// File.Create overwrites an existing destination. Because it works through streams on both
        /// ends, source and destination can be on different volumes or shares.
        /// </summary>
        private static void MoveFile(string source, string destination)
        {
            Stream sourceStream = null;
            Stream destinationStream = null;
            try
            {
                sourceStream = File.OpenRead(source);
                destinationStream = File.Create(destination);
                StreamCopy(sourceStream, destinationStream);
            }
            finally
            {
                // Each stream is closed only if it was opened, so a failure in OpenRead or Create
                // still releases the other handle.
                if (sourceStream != null)
                    sourceStream.Close();

                if (destinationStream != null)
                    destinationStream.Close();
            }
        }

        #endregion
    }
}
