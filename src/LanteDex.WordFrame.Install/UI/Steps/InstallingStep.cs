/*
 * A wizard step that runs the installer on a BackgroundWorker while a marquee progress bar shows
 * activity. Initialize locks the form's actions and starts the worker. DoInstall runs Install off
 * the UI thread and keeps any exception in a field. InstallCompleted then runs back on the UI
 * thread, unlocks the form, and either raises that exception or moves the wizard to the next step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    internal class InstallingStep : StepControl
    {
        private IContainer components;
        private Label lblInstalling;
        private ProgressBar installProgress;
        private Exception installationException;

        public InstallingStep()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( InstallingStep ) );
            this.lblInstalling = new Label();
            this.installProgress = new ProgressBar();
            this.SuspendLayout();
            // 
            // lblInstalling
            // 
            this.lblInstalling.AutoSize = true;
            this.lblInstalling.BackColor = Color.Transparent;
            this.lblInstalling.Font = new Font( "Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.lblInstalling.Location = new Point( 291, 161 );
            this.lblInstalling.Name = "lblInstalling";
            this.lblInstalling.Size = new Size( 341, 16 );
            this.lblInstalling.TabIndex = 0;
            this.lblInstalling.Text = "WordFrame Integra is currently installing. Please wait . . .";
            // 
            // installProgress
            // 
            this.installProgress.BackColor = Color.WhiteSmoke;
            this.installProgress.ForeColor = Color.LightSalmon;
            this.installProgress.Location = new Point( 294, 183 );
            this.installProgress.Name = "installProgress";
            this.installProgress.Size = new Size( 315, 23 );
            this.installProgress.TabIndex = 4;
            // 
            // InstallingStep
            // 
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ( (Image)( resources.GetObject( "$this.BackgroundImage" ) ) );
            this.Controls.Add( this.installProgress );
            this.Controls.Add( this.lblInstalling );
            this.Name = "InstallingStep";
            this.Size = new Size( 658, 322 );
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        public override void Initialize( InstallerForm form, InstallWorkflowAction workflowAction )
        {
            // Form is assigned before LockFormActions because that call goes through it.
            Form = form;
            Form.LockFormActions();

            base.Initialize( form, workflowAction );

            Form.ShowButtons( InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Finish );
            Form.EnableButtons();

            //Installation start
            installProgress.Style = ProgressBarStyle.Marquee;
            // The worker reports no progress, so the bar stays in marquee mode until the worker
            // completes.
            BackgroundWorker installWork = new BackgroundWorker();
            installWork.DoWork += DoInstall;
            installWork.RunWorkerCompleted += InstallCompleted;
            installWork.RunWorkerAsync();
        }

        /// <summary>
        /// Raised through the synchronization context captured by RunWorkerAsync, so the exception
        /// goes to Application.ThreadException on the UI thread rather than on the worker thread.
        /// </summary>
        private void InstallCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            Form.UnlockFormActions();

            if (installationException != null)
            {
                //The installation exception should be handled by the wizard and not show an exception of this class
                Application.OnThreadException( installationException );
            }
            else
            {
                // The wizard moves on only when Install returned without throwing.
                Form.Installer.MoveToNextStep();
            }
        }           
        

        private void DoInstall( object obj, DoWorkEventArgs args )
        {
            // Cleared on each run so that an error from an earlier run cannot be raised again
            // after a successful one.
            installationException = null;
            try
            {               
                Install();               
            }
            catch( Exception ex )
            {
                // Caught here rather than left to BackgroundWorker, so InstallCompleted checks
                // this field and never reads e.Error.
                installationException = ex;                
            }
        }

        /// <summary>
        /// The install that runs on the worker thread; AgentInstallingStep runs the agent only install.
        /// </summary>
        protected virtual void Install()
        {
            Form.Installer.DoInstall();
        }
    }
}
