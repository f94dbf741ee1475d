/*
 * Shows the closing page of an agent-only install. Entering the step shows and enables just the
 * Exit button. It also fills the label with the agent service's name and the agent version the
 * installer reports as installed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.Service;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// Last step of an agent only install: tells which agent version now runs and offers Exit.
    /// </summary>
    internal class AgentInstalledStep : StepControl
    {
        private IContainer components;
        private Label lblInstalled;

        public AgentInstalledStep()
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AgentInstalledStep));
            this.lblInstalled = new Label();
            this.SuspendLayout();
            // 
            // lblInstalled
            // 
            this.lblInstalled.BackColor = Color.Transparent;
            this.lblInstalled.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblInstalled.Location = new Point(291, 145);
            this.lblInstalled.Name = "lblInstalled";
            this.lblInstalled.Size = new Size(341, 40);
            this.lblInstalled.TabIndex = 0;
            // 
            // AgentInstalledStep
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.lblInstalled);
            this.Name = "AgentInstalledStep";
            this.Size = new Size(658, 322);
            this.ResumeLayout(false);
        }

        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            base.Initialize(form, workflowAction);

            Form.ShowButtons(InstallerButtonType.Exit);
            Form.EnableButtons(InstallerButtonType.Exit);

            // The version is asked for each time the step is entered, so the text shows what the
            // agent service manager reports at that moment.
            lblInstalled.Text = String.Format("The {0} windows service v.{1} has been installed and started successfully.",
                AgentServiceManager.SERVICE_NAME, Form.Installer.AgentServiceManager.GetInstalledAgentVersion());
        }
    }
}
