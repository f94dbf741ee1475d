using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.IO;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// Downloads the selected template into the local cache, then loads its details and moves on.
    /// A template already in the local cache is not downloaded again.
    /// </summary>
    internal class DownloadPresetStep : StepControl
    {
        private IContainer components;
        private Label lblDownloading;
        private Label lblProgress;
        private ProgressBar downloadProgress;
        private WebInstallPresetManager webInstallPresetManager;

        public DownloadPresetStep()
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DownloadPresetStep));
            this.lblDownloading = new Label();
            this.lblProgress = new Label();
            this.downloadProgress = new ProgressBar();
            this.SuspendLayout();
            // 
            // lblDownloading
            // 
            this.lblDownloading.BackColor = Color.Transparent;
            this.lblDownloading.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblDownloading.Location = new Point(291, 125);
            this.lblDownloading.Name = "lblDownloading";
            this.lblDownloading.Size = new Size(341, 52);
            this.lblDownloading.TabIndex = 0;
            this.lblDownloading.TextAlign = ContentAlignment.BottomLeft;
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.BackColor = Color.Transparent;
            this.lblProgress.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblProgress.Location = new Point(291, 212);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new Size(0, 14);
            this.lblProgress.TabIndex = 1;
            // 
            // downloadProgress
            // 
            this.downloadProgress.BackColor = Color.WhiteSmoke;
            this.downloadProgress.ForeColor = Color.LightSalmon;
            this.downloadProgress.Location = new Point(294, 183);
            this.downloadProgress.Name = "downloadProgress";
            this.downloadProgress.Size = new Size(315, 23);
            this.downloadProgress.TabIndex = 4;
            // 
            // DownloadPresetStep
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.downloadProgress);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.lblDownloading);
            this.Name = "DownloadPresetStep";
            this.Size = new Size(658, 322);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            Form = form;

            // Coming back from the next step the template is already loaded, so the step is passed
            // on to the template choice.
            if (workflowAction == InstallWorkflowAction.MoveBackward)
            {
                Form.Installer.MoveToPreviousStep();
                return;
            }

            webInstallPresetManager = form.Installer.WebInstallPresetManager;

            // Handlers are attached only on the first visit, so one download result cannot move
            // the wizard on more than once.
            if (!isInitialized)
            {
                webInstallPresetManager.DownloadingPreset += new WebInstallPresetManager.DownloadingDelegate(DownloadingPreset);
                webInstallPresetManager.DownloadedPreset += new WebInstallPresetManager.DownloadedDelegate(DownloadedPreset);
            }

            base.Initialize(form, workflowAction);

            // Only Cancel stays enabled until the download result arrives.
            Form.ShowButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);
            Form.EnableButtons(InstallerButtonType.Cancel);

            lblDownloading.Text = String.Format("Downloading the template '{0}'. Please wait . . .", Form.Installer.Settings.WebSelectedPreset.Name);
            lblProgress.Text = String.Empty;
            downloadProgress.Value = 0;

            // DownloadPresetFile skips the download itself when the file is found in the local cache.
            webInstallPresetManager.DownloadPresetFile(Form.Installer.Settings.WebSelectedPreset);
        }

        private void SetProgress(DownloadEventArgs args)
        {
            downloadProgress.Value = args.Percentage;
            lblProgress.Text = String.Format("{0} % ({1} KB of {2} KB, {3} KB/s)", args.Percentage,
                args.DownloadedBytes / 1024, args.Preset.Size / 1024, args.BytesPerSecond / 1024);
        }

        private void DownloadCompleted(bool success)
        {
            if (success)
            {
                Tracer.WriteLine(String.Format("Template '{0}' is ready to install.", Form.Installer.Settings.WebSelectedPreset.Name));
                Form.Installer.MoveToNextStep();
            }
            else
            {
                lblDownloading.Text = "The template could not be downloaded. Go back to try again.";
                Form.EnableButtons(InstallerButtonType.Cancel, InstallerButtonType.Back);
                MessageBox.Show(this, "Unable to download the template from WordFrame Integra template repository, or the file downloaded is not a valid WordFrame Integra template.",
                    "Download failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private delegate void SetProgressDelegate(DownloadEventArgs args);

        private delegate void DownloadCompletedDelegate(bool success);

        /// <summary>
        /// Raised on the download worker thread, so the update is marshalled to the UI thread.
        /// </summary>
        void DownloadingPreset(DownloadEventArgs args)
        {
            if (InvokeRequired)
                Invoke(new SetProgressDelegate(SetProgress), args);
            else
                SetProgress(args);
        }

        /// <summary>
        /// Raised on the download worker thread. The details are read there, and a file that can't
        /// be read counts as a failed download.
        /// </summary>
        void DownloadedPreset(bool success)
        {
            if (success)
            {
                try
                {
                    Form.Installer.Settings.WebSelectedPreset.LoadPresetInfo();
                }
                catch (Exception ex)
                {
                    Tracer.WriteLine("Unable to read the downloaded template: " + ex.Message);
                    success = false;
                }
            }

            if (InvokeRequired)
                Invoke(new DownloadCompletedDelegate(DownloadCompleted), success);
            else
                DownloadCompleted(success);
        }
    }
}
