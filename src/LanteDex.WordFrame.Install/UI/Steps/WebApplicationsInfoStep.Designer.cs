namespace LanteDex.WordFrame.Install.UI.Steps
{
    partial class WebApplicationsInfoStep
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebApplicationsInfoStep));
            this.tbxInstanceName = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.tbxInstallDirectory = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblValidating = new System.Windows.Forms.Label();
            this.picBoxValidating = new System.Windows.Forms.PictureBox();
            this.cmbWebSites = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.fbdInstallDirectory = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxValidating)).BeginInit();
            this.SuspendLayout();
            // 
            // tbxInstanceName
            // 
            this.tbxInstanceName.Location = new System.Drawing.Point(226, 146);
            this.tbxInstanceName.Name = "tbxInstanceName";
            this.tbxInstanceName.Size = new System.Drawing.Size(389, 20);
            this.tbxInstanceName.TabIndex = 2;
            // 
            // btnBrowse
            // 
            this.btnBrowse.BackColor = System.Drawing.Color.Gainsboro;
            this.btnBrowse.Location = new System.Drawing.Point(591, 96);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(24, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = false;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // tbxInstallDirectory
            // 
            this.tbxInstallDirectory.Location = new System.Drawing.Point(226, 98);
            this.tbxInstallDirectory.Name = "tbxInstallDirectory";
            this.tbxInstallDirectory.Size = new System.Drawing.Size(359, 20);
            this.tbxInstallDirectory.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(223, 130);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(359, 14);
            this.label3.TabIndex = 43;
            this.label3.Text = "Instance name (used for the web applications and pool name generation)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(223, 82);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(94, 14);
            this.label2.TabIndex = 41;
            this.label2.Text = "Destination folder:";
            // 
            // lblValidating
            // 
            this.lblValidating.BackColor = System.Drawing.Color.Transparent;
            this.lblValidating.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblValidating.Location = new System.Drawing.Point(20, 260);
            this.lblValidating.Name = "lblValidating";
            this.lblValidating.Size = new System.Drawing.Size(128, 23);
            this.lblValidating.TabIndex = 45;
            this.lblValidating.Text = "Validating. Please wait...";
            this.lblValidating.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblValidating.Visible = false;
            // 
            // picBoxValidating
            // 
            this.picBoxValidating.Image = global::LanteDex.WordFrame.Install.Properties.Resources.loadingAnimation;
            this.picBoxValidating.Location = new System.Drawing.Point(58, 207);
            this.picBoxValidating.Name = "picBoxValidating";
            this.picBoxValidating.Size = new System.Drawing.Size(54, 50);
            this.picBoxValidating.TabIndex = 44;
            this.picBoxValidating.TabStop = false;
            this.picBoxValidating.Visible = false;
            // 
            // cmbWebSites
            // 
            this.cmbWebSites.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWebSites.FormattingEnabled = true;
            this.cmbWebSites.Location = new System.Drawing.Point(226, 190);
            this.cmbWebSites.Name = "cmbWebSites";
            this.cmbWebSites.Size = new System.Drawing.Size(244, 21);
            this.cmbWebSites.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(223, 173);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(327, 14);
            this.label5.TabIndex = 47;
            this.label5.Text = "Web site ( the web applications will be created as part of this site)";
            // 
            // WebApplicationsInfoStep
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.cmbWebSites);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lblValidating);
            this.Controls.Add(this.picBoxValidating);
            this.Controls.Add(this.tbxInstanceName);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.tbxInstallDirectory);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Name = "WebApplicationsInfoStep";
            this.Size = new System.Drawing.Size(658, 322);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxValidating)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tbxInstanceName;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox tbxInstallDirectory;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblValidating;
        private System.Windows.Forms.PictureBox picBoxValidating;
        private System.Windows.Forms.ComboBox cmbWebSites;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.FolderBrowserDialog fbdInstallDirectory;
    }
}
