/*
 * Shows a wizard page with a template list box and a caption over a background image loaded from
 * resources. On Initialize it shows and enables Cancel, Back and Next, copies the settings' local
 * preset into the list box, then calls the base step. Validation always passes, and saving only
 * traces the chosen preset's name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// Wizard page that lists the local templates and marks the one already held in the installer
    /// settings.
    /// </summary>
    internal class LocalPresetSelectionStep : StepControl
    {
        private IContainer components;
        private LocalPresetListBox presetsListBox;
        private Label lblInformation;
        private PictureBox picBoxBack;

        public LocalPresetSelectionStep()
        {
            InitializeComponent();
        }

        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            Form = form;
            // Form has to be set first, because both button calls go through it.
            Form.ShowButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);
            Form.EnableButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);
            // The list box gets its preset before base.Initialize runs.
            SetSelection();
            base.Initialize(form, workflowAction);
        }

        private void SetSelection()
        {
            // Whatever the settings hold, including null, goes straight to the list box unchecked.
            presetsListBox.Preset = Installer.Current.Settings.LocalSelectedPreset;
        }

        public override void SaveInstallData(InstallWorkflowAction workflowAction)
        {
            // This only logs and never writes settings. It expects LocalSelectedPreset to be
            // non-null, since its Name is read directly.
            Tracer.WriteLine(String.Format("Local template '{0}' selected.",
                                           Form.Installer.Settings.LocalSelectedPreset.Name));
        }

        public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            // Every input is accepted, so this step never blocks moving on.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // Only owned components are disposed, and only on an explicit Dispose, not from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout stays suspended while properties are set, so it runs once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PresetSelectionStep));
            this.presetsListBox = new LocalPresetListBox();
            this.lblInformation = new Label();
            this.picBoxBack = new PictureBox();
            ((ISupportInitialize)(this.picBoxBack)).BeginInit();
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
            // picBoxBack
            // 
            this.picBoxBack.Dock = DockStyle.Fill;
            this.picBoxBack.Location = new Point(29, 49);
            this.picBoxBack.Name = "picBoxBack";
            this.picBoxBack.Size = new Size(128, 229);
            this.picBoxBack.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picBoxBack.TabIndex = 22;
            this.picBoxBack.TabStop = false;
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
            ((ISupportInitialize)(this.picBoxBack)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
