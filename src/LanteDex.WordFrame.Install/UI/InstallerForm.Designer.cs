#region Using Directives

using System.Windows.Forms;
using LanteDex.WordFrame.Install.Properties;
using LanteDex.WordFrame.Install.UI.Controls;

#endregion

namespace LanteDex.WordFrame.Install.UI
{
    /// <summary>
    /// Provides a GUI based wizard to install the WordFrame Integra platform.
    /// </summary>
    internal partial class InstallerForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.PictureBox topImagePictureBox;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Panel pnlStepControls;

        #region Windows Designer Generated Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallerForm));
            this.pnlTop = new System.Windows.Forms.Panel();
            this.topImagePictureBox = new System.Windows.Forms.PictureBox();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnlStepControls = new System.Windows.Forms.Panel();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.topImagePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.topImagePictureBox);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(658, 46);
            this.pnlTop.TabIndex = 0;
            // 
            // topImagePictureBox
            // 
            this.topImagePictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.topImagePictureBox.Image = ((System.Drawing.Image)(Resources.TopBackground));
            this.topImagePictureBox.Location = new System.Drawing.Point(0, 0);
            this.topImagePictureBox.Name = "topImagePictureBox";
            this.topImagePictureBox.Size = new System.Drawing.Size(658, 46);
            this.topImagePictureBox.TabIndex = 0;
            this.topImagePictureBox.TabStop = false;
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackgroundImage = ((System.Drawing.Image)(Resources.BottomBackground));
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 368);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(658, 48);
            this.pnlBottom.TabIndex = 1;
            // 
            // pnlStepControls
            // 
            this.pnlStepControls.BackColor = System.Drawing.Color.White;
            this.pnlStepControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlStepControls.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.pnlStepControls.Location = new System.Drawing.Point(0, 46);
            this.pnlStepControls.Name = "pnlStepControls";
            this.pnlStepControls.Size = new System.Drawing.Size(658, 322);
            this.pnlStepControls.TabIndex = 1;
            // 
            // InstallerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(658, 416);
            this.Controls.Add(this.pnlStepControls);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "InstallerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = " WordFrame Integra platform installer";
            this.pnlTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.topImagePictureBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
