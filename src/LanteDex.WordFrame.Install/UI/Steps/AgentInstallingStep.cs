namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// InstallingStep's twin for the agent only install: the same page and worker, running
    /// Installer.DoInstallAgent instead of DoInstall.
    /// </summary>
    internal class AgentInstallingStep : InstallingStep
    {
        protected override void Install()
        {
            Form.Installer.DoInstallAgent();
        }
    }
}
