namespace LanteDex.WordFrame.Install
{
    /// <summary>
    /// What the installer sets up: a template from the repository, a local template file, or the agent alone.
    /// </summary>
    public enum InstallType
    {
        Web,
        Local,
        Agent
    }
}
