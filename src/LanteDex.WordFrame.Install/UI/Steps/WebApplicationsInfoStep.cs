/*
 * Collects the install folder, instance name and IIS web site for installs that create web
 * applications inside an existing site. When the settings ask for separate web sites instead, the
 * step hides itself and moves on in the direction of travel. Moving forward, validation first
 * checks that the fields are filled. It then asks IIS whether the instance name is free as an
 * application pool and as a virtual directory at the site root, showing a wait indicator with the
 * inputs disabled meanwhile. SaveInstallData then copies the values into the installer settings.
 */
using LanteDex.WordFrame.Install.IIS;
using LanteDex.WordFrame.Install.Properties;
using LanteDex.WordFrame.Install.UI.Controls;
using LanteDex.WordFrame.Install.UI.Steps;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    internal partial class WebApplicationsInfoStep : StepControl
    {
        public WebApplicationsInfoStep()
        {
            // Builds the designer layout. base.Initialize later runs the base class's own private
            // layout method, which resets Name and Size.
            InitializeComponent();
        }

        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            Visible = !form.Installer.Settings.IisSettings.CreateWebSitesInsteadOfApplications;

            // The site list is filled on the first visible entry while it is still empty, even when
            // an earlier hidden entry already ran base.Initialize, so going back and forth does not
            // add duplicates.
            if (cmbWebSites.Items.Count == 0 && Visible)
            {
                // Site names come from the installer's IIS manager. The first one is preselected
                // so that validation finds a selection unless IIS returns no sites.
                List<string> sites = form.Installer.IisManager.GetAllSites();

                foreach (string site in sites)
                {
                    cmbWebSites.Items.Add(site);
                }

                if (cmbWebSites.Items.Count > 0)
                {
                    cmbWebSites.SelectedIndex = 0;
                }
            }

            base.Initialize(form, workflowAction);

            // In site mode the step passes on the same navigation direction, so the wizard never
            // stops on this hidden page.
            if (Form.Installer.Settings.IisSettings.CreateWebSitesInsteadOfApplications)
            {
                if (workflowAction == InstallWorkflowAction.MoveForward)
                {
                    Form.Installer.MoveToNextStep();
                }
                else
                {
                    Form.Installer.MoveToPreviousStep();
                }
            }
            else
            {
                Form.ShowButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Finish);
                Form.EnableButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Finish);
            }
        }

        private void SetValidationState(bool validating)
        {
            if (validating)
            {
                Form.UseWaitCursor = true;
                lblValidating.Visible = true;
                picBoxValidating.Visible = true;
                tbxInstallDirectory.Enabled = false;
                btnBrowse.Enabled = false;
                tbxInstanceName.Enabled = false;
                Form.EnableButtons();
            }
            else
            {
                Form.UseWaitCursor = false;
                lblValidating.Visible = false;
                picBoxValidating.Visible = false;
                tbxInstallDirectory.Enabled = true;
                tbxInstanceName.Enabled = true;
                btnBrowse.Enabled = true;
                Form.EnableButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Finish);
            }
        }

        public override void ShowValidationError(string errorMessage)
        {
            // Clears the busy state before the message box appears. Each failed check below relies
            // on this to undo SetValidationState(true).
            SetValidationState(false);
            base.ShowValidationError(errorMessage);
        }

        public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            // Going back needs no valid input on this page.
            if (workflowAction == InstallWorkflowAction.MoveBackward)
            {
                return true;
            }

            if (Form.Installer.Settings.IisSettings.CreateWebSitesInsteadOfApplications)
            {
                return true;
            }

            SetValidationState(true);

            if (string.IsNullOrEmpty(tbxInstallDirectory.Text))
            {
                ShowValidationError("Destination folder is not specified.");
                return false;
            }

            if (string.IsNullOrEmpty(tbxInstanceName.Text))
            {
                ShowValidationError("Instance name is not specified.");
                return false;
            }

            if (cmbWebSites.SelectedItem == null)
            {
                ShowValidationError("Web site is not specified.");
                return false;
            }

            // The instance name must be free both as an application pool and as a virtual
            // directory at the root of the chosen site. For example, name Shop fails if either a
            // pool or a root application called Shop already exists.
            IisManagement iisMgmt = IisManagement.CreateManager();

            if (!iisMgmt.IsAvailableAppPool(tbxInstanceName.Text))
            {
                ShowValidationError("Specified instance name is not available.");
                return false;
            }

            if (!iisMgmt.IsAvailableVirtualDirectory(cmbWebSites.SelectedItem.ToString(), "/", tbxInstanceName.Text))
            {
                ShowValidationError("Specified instance name is not available.");
                return false;
            }

            SetValidationState(false);
            return true;
        }

        public override void SaveInstallData(InstallWorkflowAction workflowAction)
        {
            // In site mode these fields were never validated and may be empty, so nothing is
            // stored.
            if (!Form.Installer.Settings.IisSettings.CreateWebSitesInsteadOfApplications)
            {
                Form.Installer.Settings.DirectorySettings.InstallFolder = tbxInstallDirectory.Text;
                Form.Installer.Settings.IisSettings.CreateWebSitesInsteadOfApplications = false;
                Form.Installer.Settings.IisSettings.InstanceName = tbxInstanceName.Text;
                Form.Installer.Settings.IisSettings.WebAppSiteName = cmbWebSites.SelectedItem.ToString();
            }
        }

        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            // The text box changes only when the dialog is confirmed; cancelling keeps what was
            // typed.
            if (fbdInstallDirectory.ShowDialog() == DialogResult.OK)
            {
                tbxInstallDirectory.Text = fbdInstallDirectory.SelectedPath;
            }
        }
    }
}
