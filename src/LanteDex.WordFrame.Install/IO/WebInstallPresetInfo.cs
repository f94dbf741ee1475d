using System;
using LanteDex.WordFrame.Presets;

namespace LanteDex.WordFrame.Install.IO
{
    /// <summary>
    /// Describes one downloadable installation template and where its file sits in the local cache.
    /// PresetInfo stays null until LoadPresetInfo succeeds.
    /// </summary>
    class WebInstallPresetInfo
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the file path in local cache.
        /// </summary>
        public string LocalCacheFilePath { get; set; }

        /// <summary>
        /// Gets if the file is found in the local cache.
        /// </summary>
        public bool FoundInLocalCache { get; set; }

        /// <summary>
        /// Gets or sets the preset info.
        /// </summary>
        public PresetInfo PresetInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebInstallPresetInfo"/> class.
        /// </summary>
        public WebInstallPresetInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebInstallPresetInfo"/> class.
        /// </summary>
        public WebInstallPresetInfo(string id, string name, string description, long size, string location)
        {
            // LocalCacheFilePath, FoundInLocalCache and PresetInfo are left unset, so
            // LoadPresetInfo throws until the caller fills them.
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Size = size;
            this.Location = location;
        }

        public void LoadPresetInfo()
        {
            // FoundInLocalCache is the only guard; LocalCacheFilePath is passed on as set.
            if(!this.FoundInLocalCache)
            {
                throw new Exception("Template file is not found in local cache.");
            }

            PresetManager presetManager = new PresetManager();

            // Each call replaces PresetInfo with a fresh load.
            PresetInfo = presetManager.LoadPresetInformation(LocalCacheFilePath);
        }
    }
}
