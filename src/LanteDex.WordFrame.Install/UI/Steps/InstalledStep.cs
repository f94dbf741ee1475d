/*
 * Closing page of a successful install. After base initialization it leaves Exit as the only
 * button shown and enabled. It then fills the second label with the public and core site URLs from
 * the installer's IIS settings, and this is done again on every visit.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// Last step of a finished install: tells so, shows where the two sites answer and offers Exit.
    /// </summary>
    internal class InstalledStep : StepControl
    {
        private IContainer components;
        private Label lblInstalled;
        /// <summary>
        /// Empty in the designer and auto-sized, so it grows to fit the two URL lines set in
        /// Initialize.
        /// </summary>
        private Label lblSiteUrls;

        public InstalledStep()
        {
            InitializeComponent();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InstalledStep));
            this.lblInstalled = new Label();
            this.lblSiteUrls = new Label();
            this.SuspendLayout();
            // 
            // lblInstalled
            // 
            this.lblInstalled.AutoSize = true;
            this.lblInstalled.BackColor = Color.Transparent;
            this.lblInstalled.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblInstalled.Location = new Point(291, 135);
            this.lblInstalled.Name = "lblInstalled";
            this.lblInstalled.Size = new Size(341, 16);
            this.lblInstalled.TabIndex = 0;
            this.lblInstalled.Text = "WordFrame Integra has been installed successfully.";
            // 
            // lblSiteUrls
            // 
            this.lblSiteUrls.AutoSize = true;
            this.lblSiteUrls.BackColor = Color.Transparent;
            this.lblSiteUrls.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblSiteUrls.Location = new Point(291, 165);
            this.lblSiteUrls.Name = "lblSiteUrls";
            this.lblSiteUrls.Size = new Size(0, 16);
            this.lblSiteUrls.TabIndex = 1;
            // 
            // InstalledStep
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.lblSiteUrls);
            this.Controls.Add(this.lblInstalled);
            this.Name = "InstalledStep";
            this.Size = new Size(658, 322);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            // Form is read only after this call.
            base.Initialize(form, workflowAction);

            Form.ShowButtons(InstallerButtonType.Exit);
            Form.EnableButtons(InstallerButtonType.Exit);

            // The URLs are read from the bindings of the sites the install has just created.
            IisSettings iisSettings = Form.Installer.Settings.IisSettings;
            lblSiteUrls.Text = String.Format("Public site: {0}\r\nCore site: {1}", iisSettings.SiteUrl, iisSettings.CoreUrl);
        }
    }
}
