/*
 * Lets the user pick a local template or backup file as one step of the installer wizard. The form
 * places the step in its panel and calls Initialize, which sets the wizard buttons.
 * ValidateInstallData checks the typed or browsed path, and SaveInstallData records the choice in
 * the installer settings. Moving backward skips both the check and the save. Saving builds the
 * preset info again from the same text, so it expects the path to still parse as it did during
 * validation.
 */
#region Using Directives
using System.Windows.Forms;
#endregion

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// Provides controls to select an installation template from local disk.
    /// </summary>
    internal class LocalPresetFileSelectionStep : Controls.StepControl
    {
        #region Private Fields
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox picBoxBack;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox tbxPresetFile;
        private System.Windows.Forms.OpenFileDialog openFileDialogTemplate;
        private System.Windows.Forms.GroupBox gbxSelection;
        #endregion

        #region Constructor
        public LocalPresetFileSelectionStep()
        {
            InitializeComponent();
        }
        #endregion

        #region Local Preset Selection Overrides
        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            // Form must be assigned before the button calls below, since they go through it.
            Form = form;

            // Both form methods first hide or disable all five buttons and then turn on only the
            // listed ones, so Finish and Exit end up hidden and disabled.
            Form.ShowButtons(UI.Controls.InstallerButtonType.Cancel, UI.Controls.InstallerButtonType.Back, UI.Controls.InstallerButtonType.Next);
            Form.EnableButtons(UI.Controls.InstallerButtonType.Cancel, UI.Controls.InstallerButtonType.Back, UI.Controls.InstallerButtonType.Next);

            base.Initialize(form, workflowAction);
        }

        public override void SaveInstallData(InstallWorkflowAction workflowAction)
        {
            // Going back leaves any earlier saved presets unchanged.
            if (workflowAction == InstallWorkflowAction.MoveBackward)
            {
                return;
            }

            Form.Installer.Settings.LocalSelectedPreset = new IO.LocalInstallPresetInfo(tbxPresetFile.Text);
            // The web preset is cleared so that only the local choice remains selected.
            Form.Installer.Settings.WebSelectedPreset = null;

            Tracer.WriteLine(string.Format("Local template '{0}' selected.", Form.Installer.Settings.LocalSelectedPreset.Name));
        }

        public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            if (workflowAction == InstallWorkflowAction.MoveBackward)
            {
                return true;
            }

            // A path of only spaces, such as "   ", fails here, but the untrimmed text is what
            // gets parsed below.
            if (string.IsNullOrEmpty(tbxPresetFile.Text.Trim()))
            {
                ShowValidationError("The template file is not specified.");

                return false;
            }

            try
            {
                // The parsed object is discarded; any exception from the constructor counts as an
                // invalid template.
                new IO.LocalInstallPresetInfo(tbxPresetFile.Text);
            }
            catch
            {
                ShowValidationError("The specified template file is not a valid WordFrame integra template.");

                return false;
            }

            return true;
        }
        #endregion

        #region UI Event Handlers
        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            // If the dialog is cancelled, the text box keeps its current path.
            if (openFileDialogTemplate.ShowDialog() == DialogResult.OK)
            {
                tbxPresetFile.Text = openFileDialogTemplate.FileName;
            }
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LocalPresetFileSelectionStep));
            this.picBoxBack = new System.Windows.Forms.PictureBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.tbxPresetFile = new System.Windows.Forms.TextBox();
            this.openFileDialogTemplate = new System.Windows.Forms.OpenFileDialog();
            this.gbxSelection = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxBack)).BeginInit();
            this.gbxSelection.SuspendLayout();
            this.SuspendLayout();
            // 
            // picBoxBack
            // 
            this.picBoxBack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picBoxBack.Location = new System.Drawing.Point(29, 49);
            this.picBoxBack.Name = "picBoxBack";
            this.picBoxBack.Size = new System.Drawing.Size(128, 229);
            this.picBoxBack.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picBoxBack.TabIndex = 22;
            this.picBoxBack.TabStop = false;
            // 
            // btnBrowse
            // 
            this.btnBrowse.BackColor = System.Drawing.Color.Gainsboro;
            this.btnBrowse.Location = new System.Drawing.Point(339, 30);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(64, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = false;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // tbxPresetFile
            // 
            this.tbxPresetFile.Location = new System.Drawing.Point(6, 32);
            this.tbxPresetFile.Name = "tbxPresetFile";
            this.tbxPresetFile.Size = new System.Drawing.Size(327, 22);
            this.tbxPresetFile.TabIndex = 2;
            // 
            // openFileDialogTemplate
            // 
            this.openFileDialogTemplate.Filter = " (*.wfibackup)|*.wfibackup|All Files (*.*)|*.*";
            // 
            // gbxSelection
            // 
            this.gbxSelection.BackColor = System.Drawing.Color.Transparent;
            this.gbxSelection.Controls.Add(this.tbxPresetFile);
            this.gbxSelection.Controls.Add(this.btnBrowse);
            this.gbxSelection.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.gbxSelection.Location = new System.Drawing.Point(190, 100);
            this.gbxSelection.Name = "gbxSelection";
            this.gbxSelection.Size = new System.Drawing.Size(409, 84);
            this.gbxSelection.TabIndex = 6;
            this.gbxSelection.TabStop = false;
            this.gbxSelection.Text = "Select local template / backup file";
            // 
            // LocalPresetFileSelectionStep
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.gbxSelection);
            this.Name = "LocalPresetFileSelectionStep";
            this.Size = new System.Drawing.Size(658, 322);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxBack)).EndInit();
            this.gbxSelection.ResumeLayout(false);
            this.gbxSelection.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
