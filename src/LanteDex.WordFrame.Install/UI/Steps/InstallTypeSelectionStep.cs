/*
 * Shows the installer step where the user picks how to install: from the online template
 * repository, from a local template file, or only the agent service. Initialize decides which
 * options to offer from the agent version numbers and the repository connection. It shows an info
 * row for each hidden option and restores or forces a selection. SaveInstallData later copies the
 * checked button into Form.Installer.Settings.InstallType, writing through the Form that
 * Initialize assigns, so Initialize must run first.
 */
using System;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// Installer step for selecting type of installation (global repository, local file or agent only).
    /// </summary>
    internal partial class InstallTypeSelectionStep : StepControl
    {

        /// <summary>
        /// Initializes a new instance of the InstallTypeSelectionStep class.
        /// </summary>
        public InstallTypeSelectionStep()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called after the installer framework loads this control.
        /// </summary>
        /// <param name="form">The installer form hosting this control.</param>
        /// <param name="workflowAction">The workflow for this installation.</param>
        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            
            this.Form = form;
            // Back, Next and Cancel are shown and enabled on every entry, even when the option
            // setup below is skipped.
            Form.ShowButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);
            Form.EnableButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);
            
            

            // The options are built only while isInitialized is false, so choices and texts set on
            // an earlier visit are left as they are.
            if (!isInitialized)
            {
                bool agentUpdated = Installer.Current.AgentServiceManager.IsAgentUpdated;
                int setupAgentVersion = Installer.Current.AgentServiceManager.GetSetupAgentVersion();
                // A value of -1 means absent: an installed version of -1 means no agent service is
                // installed, and a setup version of -1 means the setup carries none.
                int installedAgentVersion = Installer.Current.AgentServiceManager.GetInstalledAgentVersion();

                // Both info rows start hidden, and each is shown below only when the option it
                // explains ends up hidden.
                pbxInfo1.Visible = false;
                lblInfo1.Visible = false;
                pbxInfo2.Visible = false;
                lblInfo2.Visible = false;
                // The repository option needs both a live connection and at least one preset, so a
                // connected repository with zero presets still hides it.
                bool webPresetsAvailable = Installer.Current.WebInstallPresetManager.IsConnected && Installer.Current.WebInstallPresetManager.Presets.Count > 0;
                rbtnWebInstall.Visible = webPresetsAvailable;
                // Example: setup 5 with installed 4 or -1 shows the option, while installed 5 or
                // setup -1 hides it.
                rbtnAgent.Visible = setupAgentVersion > -1 && installedAgentVersion < setupAgentVersion;
                // The saved InstallType is restored only when the agent is flagged as updated and
                // the repository is connected. Otherwise no button is checked here, and a saved
                // Web choice is not restored while the web option is hidden.
                if (agentUpdated && Installer.Current.WebInstallPresetManager.IsConnected)
                {
                    rbtnWebInstall.Checked = Form.Installer.Settings.InstallType == InstallType.Web && rbtnWebInstall.Visible;
                    rbtnLocalInstall.Checked = Form.Installer.Settings.InstallType == InstallType.Local;
                    rbtnAgent.Checked = Form.Installer.Settings.InstallType == InstallType.Agent;
                }
                if (!rbtnWebInstall.Visible)
                {
                    pbxInfo1.Visible = true;
                    lblInfo1.Visible = true;
                }
                if (!rbtnAgent.Visible)
                {
                    pbxInfo2.Visible = true;
                    lblInfo2.Visible = true;
                    // An installed version of -1 gives the not-installed message, and any other
                    // value, such as 5, appears in the text as v.5.
                    if (installedAgentVersion == -1)
                        lblInfo2.Text = "The WordFrame-Agent service is not installed. No setup is available or found.";
                    else
                        lblInfo2.Text = "The WordFrame-Agent service v." + installedAgentVersion + " is already installed. No updates are available or found.";
                }
                else
                {
                    // Example: installed -1 with setup 5 gives "just install … v.5", and installed
                    // 4 with setup 5 gives "just update … from v.4 to v.5".
                    if (installedAgentVersion == -1)
                        this.rbtnAgent.Text = "just install the WordFrame agent windows service v." + setupAgentVersion;
                    else
                        this.rbtnAgent.Text = "just update the WordFrame agent windows service from v." + installedAgentVersion + " to v." + setupAgentVersion;

                }
                // When both other options are hidden, local is the only choice and is checked.
                // Otherwise a restored local selection stays, and if nothing was restored no
                // button is checked.
                rbtnLocalInstall.Checked = rbtnLocalInstall.Checked || (!rbtnWebInstall.Visible && !rbtnAgent.Visible);
                if (!rbtnLocalInstall.Checked)
                {
                    rbtnLocalInstall.Checked = !rbtnWebInstall.Visible && !rbtnAgent.Visible;
                }
            }

            base.Initialize(form, workflowAction);
        }

        /// <summary>
        /// Stores the selected installation type in the installer settings.
        /// </summary>
        public override void SaveInstallData(InstallWorkflowAction workflowAction)
        {

            // The radio buttons share tlpOptions, so at most one is checked. If none is checked,
            // InstallType keeps its earlier value and nothing is traced.
            if (this.rbtnWebInstall.Checked)
            {
                Form.Installer.Settings.InstallType = InstallType.Web;
                Tracer.WriteLine("Install from global repository selected.");
            }
            if (this.rbtnLocalInstall.Checked)
            {
                Form.Installer.Settings.InstallType = InstallType.Local;
                Tracer.WriteLine("Install from local file selected.");
            }
            if (this.rbtnAgent.Checked)
            {
                Form.Installer.Settings.InstallType = InstallType.Agent;
                Tracer.WriteLine("Agent only install / update selected.");
            }
        }

        /// <summary>
        /// Called when moving to next page.
        /// </summary>
        /// <returns>Whether validation succeeded.</returns>
        public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            // Any selection, including none, is accepted when moving to the next page.
            return true;
        }

        private void label2_Click(object sender, EventArgs e)
        {

        }
    }
}
