namespace LanteDex.WordFrame.Install.IIS.V6
{
    /// <summary>
    /// Whether a folder of an IIS 6 site is an application or a plain virtual directory.
    /// </summary>
    public enum IisSiteDirectoryType
    {
        ApplicationDirectory,
        VirtualDirectory
    }
}
