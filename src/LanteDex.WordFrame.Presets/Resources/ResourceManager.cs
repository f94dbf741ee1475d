using System.IO;

namespace LanteDex.WordFrame.Presets.Resources
{
    /// <summary>
    /// Описывает доступ к ресурсам.
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// Получить поток исполняемого файла DBFSCON.
        /// </summary>
        /// <returns>Поток исполняемого файла DBFSCON.</returns>
        public static Stream GetDBFSCON()
        {
            // The resource name is the default namespace plus the file name.
            // GetManifestResourceStream returns null when no such resource is embedded.
            return typeof(ResourceManager).Assembly.GetManifestResourceStream("LanteDex.WordFrame.Presets.Resources.dbfscon.exe");
        }
    }
}
