/*
 * Shows a loading animation and a status label while the installer's web preset manager connects
 * to the template repository, then either moves the wizard on or ends setup. Initialize takes the
 * shared manager from the installer and skips the step when it is already connected. Otherwise it
 * subscribes to the manager's connecting and connected events once and calls Connect.
 * ConnectingToService writes a status line to the label. ConnectedToService either completes the
 * form with an error message or enables Back and Next and moves to the next step.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using LanteDex.WordFrame.Install.UI.Controls;
using LanteDex.WordFrame.Install.IO;
using LanteDex.WordFrame.Install.UI.Steps;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    internal class PresetsServiceConnectStep : StepControl
    {
        private IContainer components;
        private PictureBox picBoxConnecting;
        private Label lblInformation;
        /// <summary>
        /// Set from the installer on each Initialize call; its events drive the rest of this step.
        /// </summary>
        WebInstallPresetManager webInstallPresetManager;
        public PresetsServiceConnectStep()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Releases the designer container only when disposing and it exists, then lets the base
        /// control dispose its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PresetsServiceConnectStep));
            this.picBoxConnecting = new PictureBox();
            this.lblInformation = new Label();
            ((ISupportInitialize)this.picBoxConnecting).BeginInit();
            this.SuspendLayout();
            // 
            // picBoxConnecting
            // 
            this.picBoxConnecting.BackColor = Color.Transparent;
            this.picBoxConnecting.Image = LanteDex.WordFrame.Install.Properties.Resources.loadingAnimation;
            this.picBoxConnecting.Location = new Point(421, 135);
            this.picBoxConnecting.Name = "picBoxConnecting";
            this.picBoxConnecting.Size = new Size(54, 50);
            this.picBoxConnecting.TabIndex = 0;
            this.picBoxConnecting.TabStop = false;
            // 
            // lblInformation
            // 
            this.lblInformation.BackColor = Color.Transparent;
            this.lblInformation.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblInformation.Location = new Point(225, 199);
            this.lblInformation.Name = "lblInformation";
            this.lblInformation.Size = new Size(447, 30);
            this.lblInformation.TabIndex = 2;
            this.lblInformation.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // PresetsServiceConnectStep
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.lblInformation);
            this.Controls.Add(this.picBoxConnecting);
            this.Name = "PresetsServiceConnectStep";
            this.Size = new Size(658, 322);
            ((ISupportInitialize)this.picBoxConnecting).EndInit();
            this.ResumeLayout(false);
        }

        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            this.Form = form;

            this.webInstallPresetManager = form.Installer.WebInstallPresetManager;

            // When already connected, the step is skipped in the direction of travel; any other
            // action falls through and connects again.
            if (this.webInstallPresetManager.IsConnected)
            {
                if (workflowAction == InstallWorkflowAction.MoveForward)
                {
                    // Returning here skips Connect, so no new connection attempt is made while
                    // already connected.
                    this.Form.Installer.MoveToNextStep();
                    return;
                }
                else if (workflowAction == InstallWorkflowAction.MoveBackward)
                {
                    this.Form.Installer.MoveToPreviousStep();
                    return;
                }
            }

            // Handlers are attached only on the first visit, so one connection result cannot
            // advance the wizard more than once.
            if (!this.isInitialized)
            {
                // The handlers are bound to the manager fetched in the first call;
                // ConnectedToService later moves the wizard forward on its own.
                this.webInstallPresetManager.ConnectedToService += new IO.WebInstallPresetManager.ConnectedToRepositoryDelegate(ConnectedToService);
                this.webInstallPresetManager.ConnectingToService += new WebInstallPresetManager.ConnectingToRepositoryDelegate(ConnectingToService);
            }

            // Only Back stays enabled until the connection result arrives.
            this.Form.EnableButtons(InstallerButtonType.Back);

            // Connect is called after the handlers are attached so its events are not missed.
            this.webInstallPresetManager.Connect();

            base.Initialize(form, workflowAction);
        }

        /// <summary>
        /// Always returns true, so validation never blocks leaving this step in either direction.
        /// </summary>
        public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            return true;
        }

        public void SetInfo(string text)
        {
            this.lblInformation.Text = text;
        }

        /// <summary>
        /// Matches SetInfo's signature so Invoke can pass the status string through to it.
        /// </summary>
        public delegate void SetStatusDelegate(string status);

        void ConnectingToService()
        {
            // The event may come from a worker thread, so the label update is marshalled to the UI
            // thread.
            if (this.InvokeRequired)
                this.Invoke(new SetStatusDelegate(this.SetInfo), "Connecting to WordFrame Integra template repository");
            else
                this.SetInfo("Connecting to WordFrame Integra template repository");
        }

        void ConnectedToService(bool success)
        {
            // A failed connection ends setup only when the agent is not updated and
            // GetSetupAgentVersion returns -1; otherwise the wizard moves on even though success
            // is false.
            if (!success && !Installer.Current.AgentServiceManager.IsAgentUpdated
                && Installer.Current.AgentServiceManager.GetSetupAgentVersion() == -1)
            {
                // Form.Complete is given the error text to show, and no step move follows it.
                this.Form.Complete("Unable to connect to WordFrame Integra template repository. There may be a problem with your internet connectivity or template repository is in maintanance.");
            }
            else
            {
                // Restores Next alongside Back, which Initialize left as the only enabled button,
                // before moving on.
                this.Form.EnableButtons(InstallerButtonType.Back, InstallerButtonType.Next);

                Tracer.WriteLine("Connection to template repository established.");
                this.Form.Installer.MoveToNextStep();
            }
        }
    }
}
