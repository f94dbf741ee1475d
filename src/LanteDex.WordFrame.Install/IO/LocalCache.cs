using System;
using System.IO;

namespace LanteDex.WordFrame.Install.IO
{
    /// <summary>
    /// The folder where downloaded template files are kept, each in a folder named by its template id.
    /// </summary>
    internal static class LocalCache
    {
        #region Properties

        public static string LocalCacheFolder { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets where the template's file sits in the local cache and whether it is there. A file
        /// whose length is not the template's size, such as a partly downloaded one, is not found.
        /// </summary>
        public static void CheckLocalCache(WebInstallPresetInfo presetInfo)
        {
            string fileName = Path.GetFileName(new Uri(presetInfo.Location).LocalPath);
            presetInfo.LocalCacheFilePath = Path.Combine(Path.Combine(LocalCacheFolder, presetInfo.Id), fileName);

            FileInfo file = new FileInfo(presetInfo.LocalCacheFilePath);
            presetInfo.FoundInLocalCache = file.Exists && file.Length == presetInfo.Size;
        }

        #endregion Methods
    }
}
