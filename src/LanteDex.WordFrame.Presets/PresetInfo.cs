using System;
using System.Collections;

namespace LanteDex.WordFrame.Presets
{
    /// <summary>
    /// Contains information about a WordFrame template and how it is restored.
    /// </summary>
    [Serializable]
    public class PresetInfo
    {
        /// <summary>
        /// Creates the preset information with empty connection string tables.
        /// </summary>
        public PresetInfo()
        {
            SqlConnectionStringsTable = new Hashtable();
            SqlConnectionNamesTable = new Hashtable();
        }

        /// <summary>
        /// Gets or sets the template name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the template description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the template format version.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the full path to the template file.
        /// </summary>
        public string PresetFile { get; set; }

        /// <summary>
        /// Gets or sets the template file size (in bytes).
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets when the template was created (UTC).
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets the databases held by the template.
        /// </summary>
        public DatabaseInfoCollection DatabaseInfoCollection { get; set; }

        /// <summary>
        /// Gets or sets the connection strings (string) by connection string id (Guid).
        /// </summary>
        public Hashtable SqlConnectionStringsTable { get; set; }

        /// <summary>
        /// Gets or sets the connection string names (string) by connection string id (Guid).
        /// </summary>
        public Hashtable SqlConnectionNamesTable { get; set; }

        /// <summary>
        /// Gets or sets whether the site and core files are written to the file system.
        /// </summary>
        public bool ShouldRestoreFileSystem { get; set; }

        /// <summary>
        /// Gets or sets whether every application is pointed at the core connection string.
        /// </summary>
        public bool ResetConnectionStringsToCore { get; set; }

        /// <summary>
        /// Gets or sets the folder the core files are written to.
        /// </summary>
        public string CoreRoot { get; set; }

        /// <summary>
        /// Gets or sets the folder the site files are written to.
        /// </summary>
        public string SiteRoot { get; set; }

        /// <summary>
        /// Gets or sets the site URL stored in the SiteRoot setting.
        /// </summary>
        public string WWWSiteRoot { get; set; }

        /// <summary>
        /// Gets or sets the core URL stored in the CoreRoot setting.
        /// </summary>
        public string WWWCoreRoot { get; set; }
    }
}
