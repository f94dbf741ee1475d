/*
 * Final page after a failed install. On its first visit it writes a closing trace line, stops
 * tracing and puts the collected log into a read-only, unwrapped text box. On every visit it
 * leaves Exit as the only button shown and enabled.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// Shown when an install fails: ends the log and shows it, and offers Exit.
    /// </summary>
    internal class InstallFailedStep : StepControl
    {
        private IContainer components;
        private Label lblInformation;
        private TextBox tbxLog;

        public InstallFailedStep()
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
            this.lblInformation = new Label();
            this.tbxLog = new TextBox();
            this.SuspendLayout();
            // 
            // lblInformation
            // 
            this.lblInformation.AutoSize = true;
            this.lblInformation.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblInformation.Location = new Point(26, 14);
            this.lblInformation.Name = "lblInformation";
            this.lblInformation.Size = new Size(341, 16);
            this.lblInformation.TabIndex = 0;
            this.lblInformation.Text = "The installation has failed. The installation log follows:";
            // 
            // tbxLog
            // 
            this.tbxLog.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.tbxLog.Location = new Point(29, 34);
            this.tbxLog.Multiline = true;
            this.tbxLog.Name = "tbxLog";
            this.tbxLog.ReadOnly = true;
            this.tbxLog.ScrollBars = ScrollBars.Both;
            this.tbxLog.Size = new Size(606, 273);
            this.tbxLog.TabIndex = 1;
            this.tbxLog.WordWrap = false;
            // 
            // InstallFailedStep
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tbxLog);
            this.Controls.Add(this.lblInformation);
            this.Name = "InstallFailedStep";
            this.Size = new Size(658, 322);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            // Tracing stops here for good, so the log is read on the first visit only.
            if (!isInitialized)
            {
                // Written before tracing stops, so this failure note can still be part of the
                // returned log.
                Tracer.WriteLine("Installation failed.");
                tbxLog.Text = Tracer.StopTracingAndReturnLog();
            }

            base.Initialize(form, workflowAction);

            // With no Back or Cancel shown, Exit is the only way out of the wizard from here.
            Form.ShowButtons(InstallerButtonType.Exit);
            Form.EnableButtons(InstallerButtonType.Exit);
        }
    }
}
