/*
 * Backs up a SQL Server database into a caller's stream and restores one from a stream, picking a
 * path by whether this machine and the server share the server's backup directory. On the shared
 * path the .bak file is moved with plain file I/O. Otherwise everything goes over the SQL
 * connection. xp_cmdshell and OLE automation are switched on for single steps, and an embedded
 * dbfscon.exe is written into a fresh server folder and run there to move the .bak between the
 * server's disk and numbered rows of a global temp table, which SqlDatabaseStream reads or writes.
 * Most connections use the caller's connection string with its catalog switched to tempdb.
 * Restores first rename any existing database of the target name aside, then restore with the
 * files moved under a given folder.
 */
namespace LanteDex.WordFrame.Presets.Utils
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Data.SqlClient;
    using System.Data;
    using System.IO;
    using Resources;
    using System.Security.AccessControl;
    using System.Security.Principal;
	
    /// <summary>
    /// Holds only static members; the backup and restore paths share the buffered copy loop, the
    /// global temp table layout (ID int, bck varbinary(max)) and the xp_cmdshell helper.
    /// </summary>
    public class DatabaseUtil
    {
        /// <summary>
        /// Byte count 1,048,576,000 (1000 × 1,048,576). A remote restore whose input reaches it is
        /// split across several temp table rows, and it also caps the bytes written into each such
        /// row.
        /// </summary>
        private const int MAX_TRANSFER_CHUNK = 1048576000;  //1GB
        /// <summary>
        /// Largest copy buffer, 10,485,760 bytes (10 × 1,048,576). Each copy loop shrinks it to the
        /// source length when the source is smaller, so a 3,000-byte source allocates only 3,000
        /// bytes.
        /// </summary>
        internal const int TRANSFER_BUFFER_SIZE = 10485760; // 10MB

		#region Back database
        /// <summary>
        /// Writes a full copy-only backup of databaseName into outputStream; IsDatabaseLocal
        /// decides whether the .bak is read from disk here or moved through the SQL connection.
        /// </summary>
        public static void BackupDatabase(string databaseName, string sqlConnectionString, Stream outputStream)
        {
            if (IsDatabaseLocal(sqlConnectionString))
                BackupLocalDatabase(databaseName, sqlConnectionString, outputStream);
            else
                BackupRemoteDatabase(databaseName, sqlConnectionString, outputStream);

        }

        /// <summary>
        /// Backs up through the connection alone. The .bak is written into a new folder under the
        /// server's backup directory and copied into rows of a global temp table by dbfscon.exe,
        /// run through xp_cmdshell. Those rows are then read back in ID order into outputStream.
        /// The folder and the table share the name BACKUP_&lt;identifier&gt;.
        /// </summary>
        private static void BackupRemoteDatabase(string databaseName, string sqlConnectionString, Stream outputStream)
        {
            var sequenceID = DatabaseUtil.GetUniqueIdentifier();
            var connectionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);
            //To open connection to tempdb
            connectionStringBuilder.InitialCatalog = "tempdb";
            var connectionString = connectionStringBuilder.ToString();

            var tempDatabase = "BACKUP_" + sequenceID;
            // A server-side path such as <backup dir>\BACKUP_<17-digit id>; this process never
            // opens it, it is only created and removed through shell commands on the server.
            var sqlBackupDirectory = DatabaseUtil.GetMSSQLServerBackupDirectory(sqlConnectionString) + "\\" + tempDatabase;

            var connection = new SqlConnection(connectionString);
            // This single connection stays open to the end, because a global temp table created on
            // it is dropped once its creating session ends, and the chunk reads below need that
            // table.
            connection.Open();

            // The folder is created by the server's own shell, since IsDatabaseLocal found this
            // path is not reachable from here.
            DatabaseUtil.ExecuteShellCommand(connection, "md \"" + sqlBackupDirectory + "\"");

            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            // Zero removes the command timeout, so long CHECKDB, BACKUP and shell steps on large
            // databases are not cut off.
            command.CommandTimeout = 0;

            // Set target database's recovery model to simple
            command.CommandText = string.Format("USE {0}", QuoteSqlName(databaseName));
            // The USE must run first: the shrink batch finds the log through DB_NAME() and DBCC
            // SHRINKFILE acts on the current database, so both would otherwise target tempdb.
            command.ExecuteNonQuery();
            command.CommandText = string.Format("ALTER DATABASE {0} SET RECOVERY SIMPLE ", QuoteSqlName(databaseName));
            command.ExecuteNonQuery();
            command.CommandText = "CHECKPOINT";
            command.ExecuteNonQuery();
            // Looks up the logical name of the current database's log file (type 1) and truncates
            // free space at its end; with several log files the variable keeps the name from the
            // last row returned.
            command.CommandText = @"DECLARE @log_name nvarchar(1000)
			  SELECT @log_name= name	FROM sys.master_files WHERE database_id = DB_ID( DB_NAME() ) AND type = 1
			  DBCC SHRINKFILE (@log_name, TRUNCATEONLY);";
            command.ExecuteNonQuery();
            command.CommandText = string.Format("ALTER DATABASE {0} SET RECOVERY SIMPLE", QuoteSqlName(databaseName));
            command.ExecuteNonQuery();

            //Check database integrity
            command.CommandText = String.Format("DBCC CHECKDB ({0}) WITH NO_INFOMSGS,TABLERESULTS", QuoteSqlString(databaseName));
            // TABLERESULTS returns CHECKDB findings as rows and NO_INFOMSGS leaves out
            // informational ones, so a database without findings yields an empty table and passes
            // the loop below.
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            command.CommandType = CommandType.Text;
            DataTable rows = new DataTable();
            adapter.Fill(rows);

            foreach (DataRow row in rows.Rows)
            {
                // Any row whose Status column differs from 10 aborts the backup before a backup
                // file is written.
                if ((int)row["Status"] != 10)
                    throw new Exception("DBCC CHECKDB verification failed for database: " + databaseName);
            }

            //Switching to tempdb
            command.CommandText = String.Format("USE tempdb");
            // Puts the session back on tempdb, the catalog this connection was opened with, before
            // the backup and the temp table work.
            command.ExecuteNonQuery();

            // Backup with checksum
            var backupFilePath = String.Format("{0}\\{1}.bak", sqlBackupDirectory, tempDatabase);
            // COPY_ONLY keeps this backup out of the database's regular backup sequence, FORMAT
            // and INIT overwrite whatever media is already at the path, and CHECKSUM writes the
            // checksums that VerifyBackupFileChecksums tests next.
            String commandText = String.Format(@"BACKUP DATABASE {0} TO DISK = {1} WITH  CHECKSUM, FORMAT, COPY_ONLY, INIT, NAME = {2}, SKIP ",
                                                                        QuoteSqlName(databaseName), QuoteSqlString(backupFilePath), QuoteSqlString(databaseName + " - Full Database Backup"));

            command.CommandText = commandText;
            command.ExecuteNonQuery();

            //Verify checksum for backup databse file 
            VerifyBackupFileChecksums(connectionString, backupFilePath);

            // Drop old temp table if it exists
            commandText = String.Format("IF OBJECT_ID('tempdb..##{0}') IS NOT NULL DROP TABLE ##{0}", tempDatabase);
            command.CommandText = commandText;
            command.ExecuteNonQuery();

            // Create new temp table
            commandText = String.Format("CREATE TABLE ##{0} (ID int, bck VARBINARY(MAX))", tempDatabase);
            // A global (##) table, so dbfscon.exe, which connects in its own session, can see it
            // by name; each row holds one piece of the backup keyed by ID.
            command.CommandText = commandText;
            command.ExecuteNonQuery();

            //Upload DBFS binary to backup directory in sql server filesystem.
            UploadDBFSConOnSQLServer(connection, sqlBackupDirectory);


            //Execute dbfscon.exe
            {
                // EscapeDirectoryToSql quotes only path segments holding spaces and ends with a
                // backslash, so the exe name can be appended directly.
                string cmdText = EscapeDirectoryToSql(sqlBackupDirectory) + "dbfscon.exe ";
                // Passes the verb upload, the bare .bak file name, the quoted ##table name and the
                // caller's original connection string; the steps after this expect the table to
                // hold the file in rows numbered from 1.
                cmdText += "upload "
                            + tempDatabase
                            + ".bak \"##" + tempDatabase + "\""
                            + "  \"" + sqlConnectionString + "\"";
                DatabaseUtil.ExecuteShellCommand(connection, cmdText);

            }
            //Delete sqlserver backup directory
            DatabaseUtil.ExecuteShellCommand(connection, "rd /S /Q \"" + sqlBackupDirectory + "\"");

            // Get number of chunks from newly created temp table
            command.CommandText = "SELECT MAX( ID ) FROM ##" + tempDatabase;
            // MAX(ID) is taken as the number of rows to read, so rows must be numbered 1..n
            // without gaps; a table with no rows gives NULL here rather than a number.
            adapter = new SqlDataAdapter(command);
            DataTable maxIdTable = new DataTable();
            adapter.Fill(maxIdTable);

            // Read all chunks in to the output stream
            int chunkCount = (int)maxIdTable.Rows[0][0];

            // Rows are read in ascending ID, so the output receives the pieces in the order they
            // were numbered.
            for (int i = 1; i <= chunkCount; i++)
            {
                long bufferSize = TRANSFER_BUFFER_SIZE;

                // Opens a stream over the bck value of the row whose ID equals i; each row is read
                // to its end before the next one is opened.
                SqlDatabaseStream stream = new SqlDatabaseStream(connection, String.Format("##{0}", tempDatabase), "bck", "ID", i.ToString());

                // A zero-length row allocates an empty buffer, Read then returns 0 at once and the
                // row adds nothing to the output.
                if (stream.Length < bufferSize)
                    bufferSize = stream.Length;

                byte[] buffer = new byte[bufferSize];
                int bytesRead;

                // Copies until Read returns 0, writing exactly the bytes each read returned.
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                    outputStream.Write(buffer, 0, bytesRead);
            }

            // Drop temp table
            commandText = String.Format("DROP TABLE ##{0}", tempDatabase);
            command.CommandText = commandText;
            command.ExecuteNonQuery();
            connection.Close();
        }

        /// <summary>
        /// Backs up through a folder in this machine's temp path. The server writes the .bak there
        /// directly, and the file is then copied into outputStream with file I/O and the folder
        /// deleted.
        /// </summary>
        private static void BackupLocalDatabase(string databaseName, string sqlConnectionString, Stream outputStream)
        {
            var sequenceID = DatabaseUtil.GetUniqueIdentifier();
            var connectionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);
            //To open connection to tempdb
            connectionStringBuilder.InitialCatalog = "tempdb";
            var connectionString = connectionStringBuilder.ToString();


            // A GUID-named folder, for example <temp>\_WFI-<guid>, so concurrent backups never
            // share a folder.
            var sqlBackupDirectory = Path.Combine(Path.GetTempPath(), "_WFI-" + Guid.NewGuid());

            if (!Directory.Exists(sqlBackupDirectory))
                Directory.CreateDirectory(sqlBackupDirectory);

            // Widens the folder's permissions so the server process, which may run under another
            // account, can create the backup file here; failures are ignored.
            SetEveryoneAccessToBackupFolder(sqlBackupDirectory);

            var connection = new SqlConnection(connectionString);
            connection.Open();

            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            command.CommandTimeout = 0;

            // Set target database's recovery model to simple
            command.CommandText = string.Format("USE {0}", QuoteSqlName(databaseName));
            // As in the remote path, this USE scopes the DB_NAME() lookup and SHRINKFILE below to
            // the target database.
            command.ExecuteNonQuery();

            command.CommandText = string.Format("ALTER DATABASE {0} SET RECOVERY SIMPLE ", QuoteSqlName(databaseName));
            command.ExecuteNonQuery();
            command.CommandText = "CHECKPOINT";
            command.ExecuteNonQuery();
            command.CommandText = @"DECLARE @log_name nvarchar(1000)
			  SELECT @log_name= name FROM sys.master_files WHERE database_id = DB_ID( DB_NAME() ) AND type = 1
			  DBCC SHRINKFILE (@log_name, TRUNCATEONLY);";
            command.ExecuteNonQuery();
            command.CommandText = string.Format("ALTER DATABASE {0} SET RECOVERY SIMPLE", QuoteSqlName(databaseName));
            command.ExecuteNonQuery();

            //Check database integrity
            command.CommandText = String.Format("DBCC CHECKDB ({0}) WITH NO_INFOMSGS,TABLERESULTS", QuoteSqlString(databaseName));
            // Findings come back as rows; a database without findings yields an empty table.
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            command.CommandType = CommandType.Text;
            DataTable rows = new DataTable();
            adapter.Fill(rows);

            foreach (DataRow row in rows.Rows)
            {
                // A Status other than 10 on any row stops the backup before the BACKUP command
                // runs.
                if ((int)row["Status"] != 10)
                    throw new Exception("DBCC CHECKDB verification failed for database: " + databaseName);
            }

            //Switching to tempdb
            command.CommandText = String.Format("USE tempdb");
            command.ExecuteNonQuery();

            // Backup with checksum
            var backupFilePath = String.Format("{0}\\{1}{2}.bak", sqlBackupDirectory, databaseName, sequenceID);
            // The file is named <databaseName><identifier>.bak inside the per-call folder.
            String commandText = String.Format(@"BACKUP DATABASE {0} TO DISK = {1} WITH  CHECKSUM, FORMAT, COPY_ONLY, INIT, NAME = {2}, SKIP ",
                                                                        QuoteSqlName(databaseName), QuoteSqlString(backupFilePath), QuoteSqlString(databaseName + " - Full Database Backup"));

            command.CommandText = commandText;
            command.ExecuteNonQuery();
            // No global temp table lives on this session, so it can close before verification
            // opens its own connection.
            connection.Close();

            //Verify checksum for backup databse file 
            VerifyBackupFileChecksums(connectionString, backupFilePath);

            // Reads the finished .bak straight from disk, with the same buffer sizing as the
            // remote path.
            Stream inputStream = File.OpenRead(backupFilePath);
            long bufferSize = TRANSFER_BUFFER_SIZE;

            if (inputStream.Length < bufferSize)
                bufferSize = inputStream.Length;

            byte[] buffer = new byte[bufferSize];
            int bytesRead;

            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
                outputStream.Write(buffer, 0, bytesRead);

            inputStream.Close();

            // Recursively removes the per-call folder together with the .bak.
            Directory.Delete(sqlBackupDirectory, true);
        }
        #endregion

        #region Restore database
        /// <summary>
        /// Restores the database.
        /// </summary>
        /// <param name="restoreToDatabaseName"></param>
        /// <param name="databaseFilesPath"></param>
        /// <param name="sqlConnectionString"></param>
        /// <param name="inputStream"></param>
        public static void RestoreDatabase(string restoreToDatabaseName, string databaseFilesPath, string sqlConnectionString, Stream inputStream)
        {
            
            // Dispatches on the same locality probe that BackupDatabase uses.
            if (IsDatabaseLocal(sqlConnectionString))
                RestoreLocalDatabase(restoreToDatabaseName, databaseFilesPath, sqlConnectionString, inputStream);
            else
                RestoreRemoteDatabase(restoreToDatabaseName, databaseFilesPath, sqlConnectionString, inputStream);
        }

        /// <summary>
        /// Restores inputStream into restoreToDatabaseName. The stream is written as backup.bak
        /// under the server's backup directory with plain file I/O, and any existing database of
        /// that name is renamed aside. RESTORE then runs with the data and log files moved under
        /// databaseFilesPath. Called directly, it relies on this machine seeing the server's backup
        /// directory.
        /// </summary>
        public static void RestoreLocalDatabase(string restoreToDatabaseName, string databaseFilesPath, string sqlConnectionString, Stream inputStream)
        {

            PresetManager.WriteLog(String.Format("Starting restore of the database '{0}'", restoreToDatabaseName));

            var uniqueId = DatabaseUtil.GetUniqueIdentifier();
            var connectionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);

            // The connection string's original catalog is used only in the temporary folder name
            // below.
            var restoreFromDatabaseName = connectionStringBuilder.InitialCatalog;

            //To open connection to tempdb
            connectionStringBuilder.InitialCatalog = "tempdb";
            var connectionString = connectionStringBuilder.ToString();
            // For example <backup dir>\<source catalog><17-digit id>; with no catalog in the
            // connection string the folder is named by the identifier alone.
            var sqlBackupDirectory = DatabaseUtil.GetMSSQLServerBackupDirectory(sqlConnectionString) + "\\" + restoreFromDatabaseName + uniqueId;

            SqlConnection connection = new SqlConnection(connectionString);
            connection.Open();

            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            command.CommandTimeout = 0;
            //Create temporary folder in sql server filesystem and copy backup there as backup.bak file.
            Directory.CreateDirectory(sqlBackupDirectory);
            // Lets the server process read backup.bak from a folder this process created;
            // permission errors are ignored.
            SetEveryoneAccessToBackupFolder(sqlBackupDirectory);

            // The input must support Length, so it has to be seekable; the value sizes the copy
            // buffer.
            long length = inputStream.Length;
            long bufferSize = TRANSFER_BUFFER_SIZE;
            // File.OpenWrite does not truncate, but the folder is new on every call, so backup.bak
            // starts empty.
            Stream outputStream = File.OpenWrite(Path.Combine(sqlBackupDirectory, "backup.bak"));
            if (length < bufferSize)
                bufferSize = length;

            byte[] buffer = new byte[bufferSize];
            int bytesRead;

            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
                outputStream.Write(buffer, 0, bytesRead);

            outputStream.Close();

            PresetManager.WriteLog(String.Format("Check and drop database '{0}' if it exists.", restoreToDatabaseName));
            //Rename database '{0}' if it exists.
            var dateTimeNow = DateTime.UtcNow;
            // The existing database is renamed to <name>_DEL_<UTC date>_<time> instead of dropped,
            // so its data stays on the server under that name.
            string oldDatabaseName = restoreToDatabaseName + "_DEL_" + dateTimeNow.ToString("yyyy_MM_dd_hhmmss");
            // If the target exists, the batch kills every other session using it and ignores KILL
            // errors. It cycles the database offline and online with a 10-second rollback
            // allowance and forces single-user mode. It then renames the database to
            // oldDatabaseName and returns it to multi-user. {0} and {1} are bracketed names, and
            // {2} is the target as a string literal for the lookups.
            string commandText = String.Format(
@"USE tempdb

IF  EXISTS (SELECT name FROM sys.databases WHERE name = {2})
BEGIN 
	DECLARE @execSql nvarchar(4000)  
	DECLARE @dbid int

	SELECT @dbid = dbid FROM master..sysdatabases
	WHERE [name] = {2}

	IF @dbid IS NOT NULL
	BEGIN
		
		DECLARE @nFetchStatus int
		DECLARE @nKillProcess int
		DECLARE @sTemp nvarchar(4000) 

		DECLARE curProcesses CURSOR LOCAL FAST_FORWARD READ_ONLY
		FOR SELECT spid FROM master..sysprocesses
		WHERE DBID  = @dbid AND 
			  DBID <> 0  AND 
			  spid <> @@spid 

		OPEN curProcesses

			FETCH NEXT FROM curProcesses  INTO @nKillProcess
			SET @nFetchStatus = @@FETCH_STATUS
	  
			WHILE @nFetchStatus = 0
			BEGIN
				SET @sTemp ='KILL ' + CAST(@nKillProcess as varchar(5))
				BEGIN TRY
					EXEC(@sTemp)
				END TRY
				BEGIN CATCH
				END CATCH
			
				FETCH NEXT FROM curProcesses INTO  @nKillProcess
				SET @nFetchStatus = @@FETCH_STATUS
			END
	
		CLOSE curProcesses
		DEALLOCATE curProcesses

		ALTER DATABASE {0} SET OFFLINE WITH ROLLBACK AFTER 10 SECONDS
		ALTER DATABASE {0} SET ONLINE 
		ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE
	END

	ALTER DATABASE {0} MODIFY NAME = {1}
	ALTER DATABASE {1} SET MULTI_USER WITH ROLLBACK IMMEDIATE
END


", QuoteSqlName(restoreToDatabaseName), QuoteSqlName(oldDatabaseName), QuoteSqlString(restoreToDatabaseName));

            command.CommandText = commandText;
            command.ExecuteNonQuery();

            PresetManager.WriteLog(String.Format("Getting logical info from database backup file."));
            //Gets backup file names
            DataTable rows = new DataTable();
            // FILELISTONLY lists the files inside the backup, one row per file, with Type and
            // LogicalName columns.
            commandText = String.Format("RESTORE FILELISTONLY FROM DISK = {0}", QuoteSqlString(sqlBackupDirectory + "\\backup.bak"));
            command.CommandText = commandText;
            new SqlDataAdapter(command).Fill(rows);

            // Takes the first data file (Type D) and first log file (Type L) by logical name. A
            // missing type leaves null, which QuoteSqlString turns into an empty literal, and only
            // these two files get MOVE clauses.
            string MDFLogicalName = rows.AsEnumerable().Where(r => r.Field<string>("Type").ToLowerInvariant().Equals("d")).Select(r => r.Field<string>("LogicalName")).FirstOrDefault();
            string LOGLogicalName = rows.AsEnumerable().Where(r => r.Field<string>("Type").ToLowerInvariant().Equals("l")).Select(r => r.Field<string>("LogicalName")).FirstOrDefault();

            //Restores database.
            if (!databaseFilesPath.EndsWith("\\"))
                databaseFilesPath += "\\";

            // Creates the target folder through the server's shell so it exists on the server's
            // disk; the shell's result is not checked, so an existing folder does not stop the
            // restore.
            DatabaseUtil.ExecuteShellCommand(connection, "md \"" + databaseFilesPath + "\"");

            PresetManager.WriteLog(String.Format("Starting restore database process."));
            // REPLACE overwrites any database of the target name, and files land at
            // <path><name>.mdf and <path><name>_log.ldf; for example D:\Data\ with Shop gives
            // D:\Data\Shop.mdf and D:\Data\Shop_log.ldf.
            commandText = String.Format("RESTORE DATABASE {0} FROM DISK = {1} WITH REPLACE, MOVE {2} TO {3} ,MOVE {4} TO {5}",
                QuoteSqlName(restoreToDatabaseName), QuoteSqlString(sqlBackupDirectory + "\\backup.bak"),
                QuoteSqlString(MDFLogicalName), QuoteSqlString(databaseFilesPath + restoreToDatabaseName + ".mdf"),
                QuoteSqlString(LOGLogicalName), QuoteSqlString(databaseFilesPath + restoreToDatabaseName + "_log.ldf"));
            command.CommandText = commandText;
            command.ExecuteNonQuery();
            PresetManager.WriteLog(String.Format("The restore database process has finished successfully."));
            connection.Close();

            //Delete sqlserver backup directory
            Directory.Delete(sqlBackupDirectory, true);

            //Set database owner if the user id does not equal sa in connection string.

            connectionStringBuilder.InitialCatalog = restoreToDatabaseName;

            // Runs for any login other than sa, compared case-insensitively; with integrated
            // security UserID is empty, which also enters this branch.
            if (connectionStringBuilder.UserID.ToLowerInvariant() != "sa")
            {
                connection = new SqlConnection(connectionStringBuilder.ToString());
                connection.Open();
                try
                {
                    // First tries to add the login as a database user in db_owner. If that fails,
                    // for instance because a user of that name already exists in the restored
                    // database, sp_change_users_login maps that user to the login of the same
                    // name. A failure of both is swallowed, and the log line below is written
                    // either way.
                    commandText = "exec sp_adduser @loginame=@userName, @name_in_db=@userName, @grpname='db_owner'";
                    command = new SqlCommand(commandText, connection);
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@userName", connectionStringBuilder.UserID);
                    command.ExecuteNonQuery();
                }
                catch
                {
                    try
                    {
                        commandText = "EXEC sp_change_users_login 'Update_one', @userName, @userName";
                        command = new SqlCommand(commandText, connection);
                        command.CommandType = CommandType.Text;
                        command.Parameters.AddWithValue("@userName", connectionStringBuilder.UserID);
                        command.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }
                connection.Close();
                PresetManager.WriteLog(String.Format("New database owner '{0}' has been set.", connectionStringBuilder.UserID));
            }
        }

        /// <summary>
        /// Restores through the connection alone. inputStream goes into numbered rows of a global
        /// temp table, and dbfscon.exe, placed by UploadDBFSConOnSQLServer, writes those rows out
        /// as backup.bak in a server folder. From there the steps mirror RestoreLocalDatabase, with
        /// folder work done by xp_cmdshell.
        /// </summary>
        public static void RestoreRemoteDatabase(string restoreToDatabaseName, string databaseFilesPath, string sqlConnectionString, Stream inputStream)
        {

            PresetManager.WriteLog(String.Format("Starting restore of the database '{0}'", restoreToDatabaseName));

            var uniqueId = DatabaseUtil.GetUniqueIdentifier();
            var connectionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);

            var restoreFromDatabaseName = connectionStringBuilder.InitialCatalog;

            //To open connection to tempdb
            connectionStringBuilder.InitialCatalog = "tempdb";
            var connectionString = connectionStringBuilder.ToString();
            // Shared name for the server folder and the global temp table, RESTORE_<identifier>.
            var tempDatabaseName = "RESTORE_" + uniqueId;
            var sqlBackupDirectory = DatabaseUtil.GetMSSQLServerBackupDirectory(sqlConnectionString) + "\\" + tempDatabaseName;

            SqlConnection connection = new SqlConnection(connectionString);
            connection.Open();

            //Create temporary folder in sql server filesystem and copy backup there as backup.bak file.
            DatabaseUtil.ExecuteShellCommand(connection, "md \"" + sqlBackupDirectory + "\"");
            PresetManager.WriteLog(String.Format("The Sql server backup folder has been retrieved successfully and temporary folder '{0}' has been created.", sqlBackupDirectory));

            PresetManager.WriteLog(String.Format("Starting upload the database backup file to sql server 'tempdb' database."));
            //Upload backup file to tempdb
            #region upload
            //Upload dbfscon.exe binary to backup directory in sql server filesystem.
            UploadDBFSConOnSQLServer(connection, sqlBackupDirectory);

            // Every step below uses this one connection: the global temp table exists only while
            // its creating session is open, and dbfscon reads it by name from its own session.
            SqlCommand command = new SqlCommand();
            command.Connection = connection;
            command.CommandTimeout = 0;
            // Drop old temp table if it exists
            String commandText = String.Format("IF OBJECT_ID('tempdb..##{0}') IS NOT NULL DROP TABLE ##{0}", tempDatabaseName);
            command.CommandText = commandText;
            command.ExecuteNonQuery();

            // Create new temp table
            commandText = String.Format("CREATE TABLE ##{0} (ID int, bck VARBINARY(MAX))", tempDatabaseName);
            command.CommandText = commandText;
            command.ExecuteNonQuery();

            //Read data from stream.
            //If the size of the stream is less than about 1GB then upload it to the tempdb database
            //in one row:
            //INSERT INTO ##TEMP VALUES( 1, CAST( N'0x' AS varbinary(MAX)) )
            //else creates one row per chunk:
            //INSERT INTO ##TEMP VALUES( x, CAST( N'0x' AS varbinary(MAX)) )
            //Where x - number of chunk.


            long length = inputStream.Length;
            // For example, a 500,000,000-byte input is below 1,048,576,000 and goes into a single
            // row with ID 1, while 2,500,000,000 bytes takes the chunked branch.
            if (length < MAX_TRANSFER_CHUNK)
            {
                // Seeds the row with an empty varbinary, so the stream below has an existing row
                // keyed 1 to write into.
                commandText = String.Format("INSERT INTO ##{0} VALUES( 1, CAST( N'0x' AS varbinary(MAX)) )", tempDatabaseName);
                command.CommandText = commandText;
                command.ExecuteNonQuery();

                //Writes in stream
                long bufferSize = TRANSFER_BUFFER_SIZE;

                // Stream over the bck column of the row whose ID is 1.
                SqlDatabaseStream stream = new SqlDatabaseStream(connection, String.Format("##{0}", tempDatabaseName), "bck", "ID", "1");
                if (length < bufferSize)
                    bufferSize = length;

                byte[] buffer = new byte[bufferSize];
                int bytesRead;

                while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
                    stream.Write(buffer, 0, bytesRead);

                stream.Close();
            }
            else
            {
                // Integer division plus one: 2,500,000,000 bytes gives 2 + 1 = 3 rows of
                // 1,048,576,000, 1,048,576,000 and 402,848,000 bytes. For an exact multiple the
                // last row receives no bytes and reads back empty.
                int chunks = (int)(length / MAX_TRANSFER_CHUNK) + 1;
                for (int i = 1; i <= chunks; i++)
                {
                    //Creates new row in the temp tables:
                    //INSERT INTO ##TEMP VALUES( x, CAST( N'0x' AS varbinary(MAX)) )
                    commandText = String.Format("INSERT INTO ##{0} VALUES( {1}, CAST( N'0x' AS varbinary(MAX)) )", tempDatabaseName, i);
                    command.CommandText = commandText;
                    command.ExecuteNonQuery();

                    //Writes in stream
                    long bufferSize = TRANSFER_BUFFER_SIZE;

                    // Each new row is seeded empty by the INSERT above before this stream writes
                    // into it.
                    SqlDatabaseStream stream = new SqlDatabaseStream(connection, String.Format("##{0}", tempDatabaseName), "bck", "ID", i.ToString());
                    // Within this branch length is at least MAX_TRANSFER_CHUNK, so the buffer
                    // keeps the full TRANSFER_BUFFER_SIZE.
                    if (length < TRANSFER_BUFFER_SIZE)
                        bufferSize = length;

                    byte[] buffer = new byte[bufferSize];
                    int bytesRead;
                    int bytesReadTotal = 0;

                    // Fills the current row until it holds at least MAX_TRANSFER_CHUNK bytes,
                    // which is exactly 100 full buffers; short reads can push a row past the cap
                    // by less than one buffer. The next row continues from the input's current
                    // position.
                    while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                        bytesReadTotal += bytesRead;
                        if (bytesReadTotal >= MAX_TRANSFER_CHUNK)
                            break;
                    }
                    stream.Close();
                }


            }
            #endregion
            PresetManager.WriteLog(String.Format("The database backup file has been uploaded successfully to 'tempdb'."));
            //Execute dbfscon.exe
            {
                // Passes the verb download, the target name backup.bak, the table and the caller's
                // original connection string; FILELISTONLY below reads <folder>\backup.bak, which
                // this step is expected to create.
                string cmdText = EscapeDirectoryToSql(sqlBackupDirectory) + "dbfscon.exe ";
                cmdText += "download "
                            + "backup.bak \"##" + tempDatabaseName + "\""
                            + "  \"" + sqlConnectionString + "\"";

                DatabaseUtil.ExecuteShellCommand(connection, cmdText);


            }
            PresetManager.WriteLog(String.Format("The database backup file has been download from the 'tempdb' database to sql server filesystem."));
            // Drop temp table
            commandText = String.Format("DROP TABLE ##{0}", tempDatabaseName);
            command.CommandText = commandText;
            command.ExecuteNonQuery();


            // Captured before the rename: the folder of the existing target's log file, or of
            // tempdb's log when the lookup fails, for instance because no such database exists. It
            // is removed with rd after the restore, which without /S deletes only an empty folder.
            string databaseDirectory = GetDatabaseFSDirectory(sqlConnectionString, restoreToDatabaseName);
            PresetManager.WriteLog(String.Format("The database backup file has been uploaded successfully to 'tempdb'."));
            PresetManager.WriteLog(String.Format("Check and drop database '{0}' if it exists.", restoreToDatabaseName));
            //Rename database '{0}' if it exists.
            var dateTimeNow = DateTime.UtcNow;
            string oldDatabaseName = restoreToDatabaseName + "_DEL_" + dateTimeNow.ToString("yyyy_MM_dd_hhmmss");
            commandText = String.Format(
@"USE tempdb

IF  EXISTS (SELECT name FROM sys.databases WHERE name = {2})
BEGIN 
	DECLARE @execSql nvarchar(4000)  
	DECLARE @dbid int

	SELECT @dbid = dbid FROM master..sysdatabases
	WHERE [name] = {2}

	IF @dbid IS NOT NULL
	BEGIN
		
		DECLARE @nFetchStatus int
		DECLARE @nKillProcess int
		DECLARE @sTemp nvarchar(4000) 

		DECLARE curProcesses CURSOR LOCAL FAST_FORWARD READ_ONLY
		FOR SELECT spid FROM master..sysprocesses
		WHERE DBID  = @dbid AND 
			  DBID <> 0  AND 
			  spid <> @@spid 

		OPEN curProcesses

			FETCH NEXT FROM curProcesses  INTO @nKillProcess
			SET @nFetchStatus = @@FETCH_STATUS
	  
			WHILE @nFetchStatus = 0
			BEGIN
				SET @sTemp ='KILL ' + CAST(@nKillProcess as varchar(5))
				BEGIN TRY
					EXEC(@sTemp)
				END TRY
				BEGIN CATCH
				END CATCH
			
				FETCH NEXT FROM curProcesses INTO  @nKillProcess
				SET @nFetchStatus = @@FETCH_STATUS
			END
	
		CLOSE curProcesses
		DEALLOCATE curProcesses

		ALTER DATABASE {0} SET OFFLINE WITH ROLLBACK AFTER 10 SECONDS
		ALTER DATABASE {0} SET ONLINE 
		ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE
	END

	ALTER DATABASE {0} MODIFY NAME = {1}
	ALTER DATABASE {1} SET MULTI_USER WITH ROLLBACK IMMEDIATE
END


", QuoteSqlName(restoreToDatabaseName), QuoteSqlName(oldDatabaseName), QuoteSqlString(restoreToDatabaseName));

            // Same rename-aside batch as the local restore, run on the server that now holds
            // backup.bak.
            command.CommandText = commandText;
            command.ExecuteNonQuery();

            PresetManager.WriteLog(String.Format("Getting logical info from database backup file."));
            //Gets backup file names
            DataTable rows = new DataTable();
            commandText = String.Format("RESTORE FILELISTONLY FROM DISK = {0}", QuoteSqlString(sqlBackupDirectory + "\\backup.bak"));
            command.CommandText = commandText;
            // Reads the file list from the backup.bak written by dbfscon.
            new SqlDataAdapter(command).Fill(rows);

            // First data and first log logical names; a missing type leaves null, which becomes an
            // empty literal in the MOVE clause.
            string MDFLogicalName = rows.AsEnumerable().Where(r => r.Field<string>("Type").ToLowerInvariant().Equals("d")).Select(r => r.Field<string>("LogicalName")).FirstOrDefault();
            string LOGLogicalName = rows.AsEnumerable().Where(r => r.Field<string>("Type").ToLowerInvariant().Equals("l")).Select(r => r.Field<string>("LogicalName")).FirstOrDefault();

            //Restores database.
            if (!databaseFilesPath.EndsWith("\\"))
                databaseFilesPath += "\\";

            // The shell's result is not checked, so an already existing folder does not stop the
            // restore.
            DatabaseUtil.ExecuteShellCommand(connection, "md \"" + databaseFilesPath + "\"");

            PresetManager.WriteLog(String.Format("Starting restore database process."));
            // Moves the two files under databaseFilesPath as <name>.mdf and <name>_log.ldf,
            // overwriting any database of that name.
            commandText = String.Format("RESTORE DATABASE {0} FROM DISK = {1} WITH REPLACE, MOVE {2} TO {3} ,MOVE {4} TO {5}",
                QuoteSqlName(restoreToDatabaseName), QuoteSqlString(sqlBackupDirectory + "\\backup.bak"),
                QuoteSqlString(MDFLogicalName), QuoteSqlString(databaseFilesPath + restoreToDatabaseName + ".mdf"),
                QuoteSqlString(LOGLogicalName), QuoteSqlString(databaseFilesPath + restoreToDatabaseName + "_log.ldf"));
            command.CommandText = commandText;
            command.ExecuteNonQuery();
            PresetManager.WriteLog(String.Format("The restore database process has finished successfully."));
            //Delete database directory on sql server filesystem.
            if (databaseDirectory != null)
                DatabaseUtil.ExecuteShellCommand(connection, "rd \"" + databaseDirectory + "\"");


            //Delete sqlserver backup directory
            DatabaseUtil.ExecuteShellCommand(connection, "rd /S /Q \"" + sqlBackupDirectory + "\"");
            connection.Close();

            //Set database owner if the user id does not equal sa in connection string.

            connectionStringBuilder.InitialCatalog = restoreToDatabaseName;

            // Entered for every login except sa, including an empty UserID under integrated
            // security.
            if (connectionStringBuilder.UserID.ToLowerInvariant() != "sa")
            {
                connection = new SqlConnection(connectionStringBuilder.ToString());
                connection.Open();
                try
                {
                    // Adds the login to db_owner, falling back to remapping an existing user of
                    // that name; errors from both attempts are swallowed.
                    commandText = "exec sp_adduser @loginame=@userName, @name_in_db=@userName, @grpname='db_owner'";
                    command = new SqlCommand(commandText, connection);
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@userName", connectionStringBuilder.UserID);
                    command.ExecuteNonQuery();
                }
                catch
                {
                    try
                    {
                        commandText = "EXEC sp_change_users_login 'Update_one', @userName, @userName";
                        command = new SqlCommand(commandText, connection);
                        command.CommandType = CommandType.Text;
                        command.Parameters.AddWithValue("@userName", connectionStringBuilder.UserID);
                        command.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }
                connection.Close();
                PresetManager.WriteLog(String.Format("New database owner '{0}' has been set.", connectionStringBuilder.UserID));
            }
        }

        #endregion

		#region DBFSCON UTILS
        /// <summary>
        /// Uploads dbfscon.exe on sql server filesystm
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="sqlServerBackupFolder">The SQL server backup folder.</param>
        private static void UploadDBFSConOnSQLServer(SqlConnection connection, string sqlServerBackupFolder)
        {
            // A fresh UPLOAD_<identifier> global table holds the executable's bytes in a single
            // row with ID 1.
            var tempTableName = "UPLOAD_" + GetUniqueIdentifier();

            SqlCommand command = new SqlCommand();
            command.Connection = connection;

            string commandText = String.Format("IF OBJECT_ID('tempdb..##{0}') IS NOT NULL DROP TABLE ##{0}", tempTableName);
            command.CommandText = commandText;
            command.ExecuteNonQuery();

            commandText = String.Format("CREATE TABLE ##{0} (ID int, bck VARBINARY(MAX))", tempTableName);
            command.CommandText = commandText;
            command.ExecuteNonQuery();

            commandText = String.Format("INSERT INTO ##{0} VALUES( 1, CAST( N'0x' AS varbinary(MAX)) )", tempTableName);
            command.CommandText = commandText;
            command.ExecuteNonQuery();

            //Writes dbfscon.exe in stream.
            Stream inputStream = ResourceManager.GetDBFSCON();
            // Buffer shrinks to the resource length when that is under TRANSFER_BUFFER_SIZE.
            long bufferSize = TRANSFER_BUFFER_SIZE;

            // Writes into the row seeded with ID 1 above.
            SqlDatabaseStream stream = new SqlDatabaseStream(connection, String.Format("##{0}", tempTableName), "bck", "ID", "1");
            if (inputStream.Length < bufferSize)
                bufferSize = inputStream.Length;

            byte[] buffer = new byte[bufferSize];
            int bytesRead;

            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
                stream.Write(buffer, 0, bytesRead);

            stream.Close();


            //Creates dbfscon.exe file on sql server filesystem
            DatabaseUtil.EnableOleAutomationProcedures(connection, true);
            // With OLE automation on, a binary ADODB.Stream (Type 1) receives the row in SUBSTRING
            // slices of up to 104857 bytes, and @position advances by each slice's actual length.
            // SaveToFile then writes the result as dbfscon.exe in the target folder. For example,
            // 250,000 bytes go in as slices of 104857, 104857 and 40,286 bytes.
            commandText = String.Format(
@"
DECLARE @len int
SELECT @len = DATALENGTH(bck) FROM ##{0}
DECLARE @position int
SET @position = 1

DECLARE @ObjectToken INT
EXEC sp_OACreate 'ADODB.Stream', @ObjectToken OUTPUT
EXEC sp_OASetProperty @ObjectToken, 'Type', 1
EXEC sp_OAMethod @ObjectToken, 'Open'

DECLARE @buffer varbinary(max)
DECLARE @chunk_len int
WHILE @position <= @len
BEGIN
	
	SELECT @buffer=SUBSTRING( bck, @position, 104857) FROM ##{0}
	SET @chunk_len = DATALENGTH( @buffer )
	SET @position = @position + @chunk_len
	EXEC sp_OAMethod @ObjectToken, 'Write', NULL, @buffer
END

EXEC sp_OAMethod @ObjectToken, 'SaveToFile', NULL, '{1}'
EXEC sp_OAMethod @ObjectToken, 'Close'
EXEC sp_OADestroy @ObjectToken"
                , tempTableName, sqlServerBackupFolder + "\\dbfscon.exe");
            command.CommandText = commandText;
            command.ExecuteNonQuery();
            // Turns OLE automation off again right after the one batch that needs it.
            DatabaseUtil.EnableOleAutomationProcedures(connection, false);

            commandText = String.Format("DROP TABLE ##{0}", tempTableName);
            command.CommandText = commandText;
            command.ExecuteNonQuery();
        }
        #endregion

        /// <summary>
        /// Executes shell command.
        /// </summary>
        /// <param name="sqlConnectionString">SQL server connection string.</param>
        /// <param name="cmdShellCommandText">Command text.</param>
        public static void ExecuteShellCommand(string sqlConnectionString, string cmdShellCommandText)
        {
            // Opens a dedicated tempdb connection for one command and closes it in finally, even
            // when the command throws.
            var connectionString = SetSqlConnectionStringCatalogToTempDB(sqlConnectionString);
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                conn.Open();
                ExecuteShellCommand(conn, cmdShellCommandText);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Executes shell command.
        /// </summary>
        /// <param name="connection">SQL server connection.</param>
        /// <param name="cmdShellCommandText">Command text.</param>
        public static void ExecuteShellCommand(SqlConnection connection, string cmdShellCommandText)
        {
            // 'show advanced options' must be on before xp_cmdshell can be configured, and each
            // sp_configure change takes effect only after RECONFIGURE; this helper leaves 'show
            // advanced options' at 1.
            SqlCommand command = new SqlCommand("EXEC sp_configure 'show advanced options', 1", connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("RECONFIGURE", connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("exec sp_configure 'xp_cmdshell', 1 -- enable", connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("RECONFIGURE", connection);
            command.ExecuteNonQuery();
            // The shell text goes in as a varchar(8000) parameter, so quotes inside it need no SQL
            // escaping. ExecuteNonQuery discards the output rows, so a failing shell command is
            // not reported here.
            command = new SqlCommand("EXEC xp_cmdshell @command", connection);
            command.Parameters.Add("@command", SqlDbType.VarChar, 8000).Value = cmdShellCommandText;
            command.CommandTimeout = 0;
            command.ExecuteNonQuery();
            // Switches xp_cmdshell off again once the command has returned.
            command = new SqlCommand("exec sp_configure 'xp_cmdshell', 0 -- disable", connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("RECONFIGURE", connection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets 'Ole Automation Procedures' to 1 or 0. It first turns on 'show advanced options',
        /// which that setting requires, and turns it back off at the end.
        /// </summary>
        public static void EnableOleAutomationProcedures(SqlConnection connection, bool enable)
        {
            SqlCommand command = new SqlCommand("EXEC sp_configure 'show advanced options', 1", connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("RECONFIGURE", connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("exec sp_configure 'Ole Automation Procedures', " + (enable ? "1" : "0"), connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("RECONFIGURE", connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("exec sp_configure 'show advanced options', 0", connection);
            command.ExecuteNonQuery();
            command = new SqlCommand("RECONFIGURE", connection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets the SQL back up directory.
        /// </summary>
        /// <param name="sqlConnectionString">The SQL connection string.</param>
        /// <returns></returns>
        public static String GetMSSQLServerBackupDirectory(String sqlConnectionString)
        {
            var connectionString = SetSqlConnectionStringCatalogToTempDB(sqlConnectionString);
            var connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                // xp_instance_regread maps this registry path to the current instance and returns
                // its BackupDirectory value through the OUTPUT parameter, which the final SELECT
                // turns into the scalar; callers append a backslash and a folder name to it.
                string sql = string.Format("DECLARE {0} nvarchar(1000)EXECUTE master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'SOFTWARE\\Microsoft\\MSSQLServer\\MSSQLServer', N'BackupDirectory', @param = {0} OUTPUT SELECT {0}", "@retval");
                SqlCommand command = new SqlCommand(sql, connection);
                return command.ExecuteScalar().ToString();
            }
            finally
            {
                connection.Close();
            }
        }



        /// <summary>
        /// Gets the SQL server data base directory.
        /// </summary>
        /// <param name="sqlConnectionString">The SQL connection string.</param>
        /// <returns></returns>
        public static String GetMSSQLServerDataDirectory(String sqlConnectionString)
        {
            var connectionString = SetSqlConnectionStringCatalogToTempDB(sqlConnectionString);
            var connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                // Cuts the last 10 characters from master's primary file path; for example
                // ...\DATA\master.mdf becomes ...\DATA\, keeping the trailing backslash that
                // CreateRestoreDataDirectory appends to directly.
                string sql = "SELECT SubString( filename , 1, Len( filename ) - 10 ) FROM master..sysdatabases WHERE name = 'master'";
                SqlCommand command = new SqlCommand(sql, connection);
                return command.ExecuteScalar().ToString();
            }
            finally
            {
                connection.Close();
            }
        }

        public static String GetDatabaseFSDirectory(String sqlConnectionString, string databaseName)
        {
            var connectionString = SetSqlConnectionStringCatalogToTempDB(sqlConnectionString);
            var connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                // Type 1 rows in sys.master_files are log files. If the database does not exist,
                // DB_ID gives NULL, the scalar is null and ToString throws, so the catch answers
                // with tempdb's log folder.
                string sql = "SELECT physical_name FROM sys.master_files WHERE database_id = DB_ID( @databaseName ) AND type = 1";
                SqlCommand command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@databaseName", (object)databaseName ?? DBNull.Value);
                string database_file_path = command.ExecuteScalar().ToString();
                return Path.GetDirectoryName(database_file_path);
            }
            catch
            {
                string sql = "SELECT physical_name FROM sys.master_files WHERE database_id = DB_ID( 'tempdb' ) AND type = 1";
                SqlCommand command = new SqlCommand(sql, connection);
                string database_file_path = command.ExecuteScalar().ToString();
                return Path.GetDirectoryName(database_file_path);
            }
            finally
            {
                connection.Close();
            }
        }

        private static string SetSqlConnectionStringCatalogToTempDB(string sqlConnectionString)
        {
            //To open connection to tempdb
            SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);
            // Only the catalog changes; server, credentials and other settings carry over
            // unchanged.
            connectionStringBuilder.InitialCatalog = "tempdb";
            return connectionStringBuilder.ToString();
        }

        /// <summary>
        /// Creates the restore data directory and returns string with path.
        /// </summary>
        /// <param name="sqlConnectionString">SQL server connection string</param>
        public static string CreateRestoreDataDirectory(string sqlConnectionString)
        {
            // For example, data folder ...\DATA\ gives ...\DATA\WFI_<17-digit id>\. The trailing
            // backslash means RestoreDatabase adds none, and the server's shell creates the folder
            // on the server's disk.
            string databaseMainDirectory = GetMSSQLServerDataDirectory(sqlConnectionString) + "WFI_" + GetUniqueIdentifier() + "\\";
            ExecuteShellCommand(sqlConnectionString, "md \"" + databaseMainDirectory + "\"");
            return databaseMainDirectory;
        }

		#region GetUniqueIdentifier

        internal static string GetUniqueIdentifier()
        {
            // UTC year followed by month, day, hour (24-hour), minute and second padded to two
            // digits and milliseconds padded to three, 17 digits for a four-digit year; two calls
            // within the same millisecond return equal strings.
            DateTime dt = DateTime.UtcNow;
            return dt.Year + dt.Month.ToString().PadLeft(2, '0') + dt.Day.ToString().PadLeft(2, '0') +
                dt.Hour.ToString().PadLeft(2, '0') + dt.Minute.ToString().PadLeft(2, '0') + dt.Second.ToString().PadLeft(2, '0') + dt.Millisecond.ToString().PadLeft(3, '0');
        }
        #endregion
		#region EscapeDirectoryToSql
        /// <summary>
        /// Splits on backslashes and keeps the first segment as is. Each later segment containing a
        /// space is wrapped in double quotes, and every segment is followed by a backslash. For
        /// example, C:\Program Files\SQL\Backup\RESTORE_1 becomes C:\"Program
        /// Files"\SQL\Backup\RESTORE_1\.
        /// </summary>
        private static String EscapeDirectoryToSql(String directory)
        {
            StringBuilder result = new StringBuilder();
            string[] temp = directory.Split('\\');
            result.Append(temp[0] + "\\");
            for (int i = 1; i < temp.Length; i++)
            {
                String dir = temp[i];
                if (dir.Contains(" "))
                {
                    result.Append("\"" + dir + "\"");
                }
                else
                {
                    result.Append(dir);
                }
                result.Append("\\");
            }

            return result.ToString();
        }
        #endregion

        private static string QuoteSqlName(string name)
        {
            // Wraps an identifier in brackets and doubles any closing bracket; a]b becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string QuoteSqlString(string value)
        {
            // Builds an N'…' Unicode literal, doubling single quotes; O'Hara becomes N'O''Hara',
            // and null becomes N''.
            return "N'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
        //Verify checksum for backup databse file 
        private static void VerifyBackupFileChecksums(String sqlConnectionString, String backupFilePath)
        {
            // Uses its own tempdb connection, so callers may already have closed theirs.
            var connectionString = SetSqlConnectionStringCatalogToTempDB(sqlConnectionString);
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                conn.Open();

                //Checks Backup file header to ensure that database has backup checksum. 
                string sql = "RESTORE HEADERONLY FROM DISK = @backupFilePath";
                SqlCommand command = new SqlCommand(sql, conn);
                command.Parameters.AddWithValue("@backupFilePath", (object)backupFilePath ?? DBNull.Value);
                command.CommandTimeout = 0;
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                command.CommandType = CommandType.Text;
                DataTable rows = new DataTable();
                adapter.Fill(rows);
                // Verification is skipped without error when the header does not yield exactly one
                // backup set or that set carries no checksums.
                if (rows.Rows.Count == 1)
                {
                    if (!(bool)rows.Rows[0]["HasBackupChecksums"])
                        return; //Database backup file has not been created with checksums.
                }
                else
                    return;

                //Checks checksum for the database backup.
                command.CommandText = "BEGIN TRY RESTORE VERIFYONLY FROM DISK = @backupFilePath"
                    + " WITH CHECKSUM  END TRY BEGIN CATCH  SELECT  @@error END CATCH";
                // VERIFYONLY WITH CHECKSUM rereads the file against its checksums. Errors are
                // caught in T-SQL and returned as a one-row @@error result, so any row in errRows
                // means failure, while a clean run returns none.
                adapter = new SqlDataAdapter(command);
                command.CommandType = CommandType.Text;
                DataTable errRows = new DataTable();
                adapter.Fill(errRows);
                if (errRows.Rows.Count > 0)
                    throw new Exception("RESTORE VERIFYONLY failed for backup file:" + backupFilePath);
            }
            finally
            {
                conn.Close();
            }

        }


        /// <summary>
        /// Adds an Allow rule for the Everyone (World) SID with Modify and Synchronize, inherited
        /// by subfolders and files; any failure is swallowed, and the folder keeps its existing
        /// permissions.
        /// </summary>
        private static void SetEveryoneAccessToBackupFolder(String path)
        {
            try
            {
                DirectorySecurity ds = Directory.GetAccessControl(path);
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                ds.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.Modify | FileSystemRights.Synchronize,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(path, ds);
            }
            catch
            {

            }
        }

		#region IsDatabaseLocal

        /// <summary>
        /// Treats the server as local when this machine sees the server's backup directory and the
        /// server, through xp_fileexist, also sees a folder created here. Any exception yields
        /// false.
        /// </summary>
        private static bool IsDatabaseLocal(String sqlConnectionString)
        {
            string backupDirectory = DatabaseUtil.GetMSSQLServerBackupDirectory(sqlConnectionString);
            // If the server's backup path does not exist on this machine, the two cannot share it.
            if (!Directory.Exists(backupDirectory))
                return false;

            // A GUID-named probe folder does not collide with existing content; the outer finally
            // removes it on every path.
            Guid testTempFolder = Guid.NewGuid();
            var testTempFolderPath = backupDirectory + "\\" + testTempFolder;

            try
            {
                Directory.CreateDirectory(testTempFolderPath);
                if (!Directory.Exists(testTempFolderPath))
                    return false;

                // Uses the caller's connection string unchanged, catalog included, so a catalog
                // that cannot be opened makes Open throw and the probe returns false.
                SqlConnection conn = new SqlConnection(sqlConnectionString);
                try
                {
                    conn.Open();
                    string sql = "EXEC Master.dbo.xp_fileexist @path";
                    SqlCommand command = new SqlCommand(sql, conn);
                    command.Parameters.AddWithValue("@path", testTempFolderPath);

                    DataTable rows = new DataTable();
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    adapter.Fill(rows);

                    if (rows.Rows.Count != 1)
                        return false;

                    // The second column of xp_fileexist's single row is 1 when the server sees the
                    // path as a directory; any other value falls through to return false.
                    if ((byte)rows.Rows[0][1] == 1)
                        return true;
                }
                finally
                {
                    conn.Close();
                }
            }
            catch { return false; }
            finally
            {
                try
                {
                    if (Directory.Exists(testTempFolderPath))
                    {
                        Directory.Delete(testTempFolderPath);
                    }
                }
                catch
                {
                }
            }

            return false;
        }
        #endregion

    }
}
