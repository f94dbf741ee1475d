/*
 * Lets the user pick one template from the repository list, which is filled once from the web
 * preset manager's Presets. Each visit shows and enables Cancel, Back and Next. On a forward move,
 * validation demands a selection and saving copies it to Settings.WebSelectedPreset, which
 * DownloadPresetStep then names and downloads. A backward move skips both the check and the save.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// Wizard page that lists the templates of the repository and keeps the one chosen as the
    /// web selected preset.
    /// </summary>
    internal class PresetSelectionStep : StepControl
    {
        private IContainer components;
        private PresetListBox presetsListBox;
        private Label lblInformation;

        public PresetSelectionStep()
        {
            InitializeComponent();
        }

        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            // Assigned first because the button calls below use Form before base.Initialize runs.
            Form = form;
            Form.ShowButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);
            Form.EnableButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);

            // The list is filled on the first visit only, so the selection survives going back and
            // forth. The repository list no longer changes once connected.
            if (!isInitialized)
            {
                // Taken from Installer.Current rather than from the form argument.
                presetsListBox.Presets = Installer.Current.WebInstallPresetManager.Presets;
            }

            base.Initialize(form, workflowAction);
        }

        public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            // A backward move is always accepted, whether or not anything is selected.
            if (workflowAction == InstallWorkflowAction.MoveBackward)
            {
                return true;
            }

            // SelectedPreset can't be read with nothing selected, since -1 goes to the indexer.
            if (presetsListBox.SelectedIndex < 0)
            {
                ShowValidationError("Select the WordFrame template you want to install.");
                return false;
            }

            return true;
        }

        public override void SaveInstallData(InstallWorkflowAction workflowAction)
        {
            // Going back saves nothing, so a template chosen on an earlier pass stays in the
            // settings unchanged.
            if (workflowAction == InstallWorkflowAction.MoveBackward)
            {
                return;
            }

            // Replaces any earlier choice; DownloadPresetStep reads the template from this
            // setting.
            Form.Installer.Settings.WebSelectedPreset = presetsListBox.SelectedPreset;

            Tracer.WriteLine(String.Format("Web template '{0}' selected.", Form.Installer.Settings.WebSelectedPreset.Name));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PresetSelectionStep));
            this.presetsListBox = new PresetListBox();
            this.lblInformation = new Label();
            this.SuspendLayout();
            // 
            // presetsListBox
            // 
            this.presetsListBox.BorderStyle = BorderStyle.FixedSingle;
            this.presetsListBox.DrawMode = DrawMode.OwnerDrawVariable;
            this.presetsListBox.FormattingEnabled = true;
            this.presetsListBox.Location = new Point(165, 39);
            this.presetsListBox.Name = "presetsListBox";
            this.presetsListBox.Size = new Size(464, 270);
            this.presetsListBox.TabIndex = 0;
            // 
            // lblInformation
            // 
            this.lblInformation.AutoSize = true;
            this.lblInformation.BackColor = Color.Transparent;
            this.lblInformation.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblInformation.Location = new Point(162, 20);
            this.lblInformation.Name = "lblInformation";
            this.lblInformation.Size = new Size(389, 16);
            this.lblInformation.TabIndex = 1;
            this.lblInformation.Text = "Click below to select the WordFrame template you want to install:";
            // 
            // PresetSelectionStep
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.presetsListBox);
            this.Controls.Add(this.lblInformation);
            this.Name = "PresetSelectionStep";
            this.Size = new Size(658, 322);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
