using System;

namespace LanteDex.WordFrame.Presets
{
    /// <summary>
    /// Contains information about the databases to be restored during installation.
    /// </summary>
    [Serializable]
    public class DatabaseInfo
    {
        /// <summary>
        /// Gets or sets the SQL connection string's GUID to locate the database on (in web.config's SQLConnectionStringCollection).
        /// </summary>
        public Guid SqlConnectionStringID { get; set; }

        /// <summary>
        /// <para>
        ///  Set as Nullable since this element may not be present on items added on version preceding 2.1
        /// </para>
        /// Gets or sets the optional restore-as connection string to locate the database on (in web.config's SQLConnectionStringCollection).
        /// </summary>
        public Guid? RestoreAsSqlConnectionStringID { get; set; }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// <para>
        ///  May be null since this element may not be present on items added on version preceding 2.1
        /// </para>
        /// Gets or sets the name the database is restored as.
        /// </summary>
        public string RestoreAsDatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the backup file name.
        /// </summary>
        public string BackupFileName { get; set; }

        /// <summary>
        /// Gets or sets the total size in of the database (in Megabytes)
        /// </summary>
        public long DatabaseSize { get; set; }

        /// <summary>
        /// Gets or sets whether the database content is part of the Core.
        /// </summary>
        public bool IsCoreDatabase { get; set; }
    }
}
