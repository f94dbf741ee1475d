namespace LanteDex.WordFrame.Install.UI.Steps
{
    partial class InstallTypeSelectionStep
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallTypeSelectionStep));
            this.picBoxBack = new System.Windows.Forms.PictureBox();
            this.rbtnWebInstall = new System.Windows.Forms.RadioButton();
            this.rbtnLocalInstall = new System.Windows.Forms.RadioButton();
            this.rbtnAgent = new System.Windows.Forms.RadioButton();
            this.tlpOptions = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxOptions = new System.Windows.Forms.GroupBox();
            this.tlpInfo = new System.Windows.Forms.TableLayoutPanel();
            this.pbxInfo2 = new System.Windows.Forms.PictureBox();
            this.pbxInfo1 = new System.Windows.Forms.PictureBox();
            this.lblInfo1 = new System.Windows.Forms.Label();
            this.lblInfo2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxBack)).BeginInit();
            this.tlpOptions.SuspendLayout();
            this.groupBoxOptions.SuspendLayout();
            this.tlpInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxInfo2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxInfo1)).BeginInit();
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
            // rbtnWebInstall
            // 
            this.rbtnWebInstall.AutoSize = true;
            this.rbtnWebInstall.BackColor = System.Drawing.Color.Transparent;
            this.rbtnWebInstall.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rbtnWebInstall.Location = new System.Drawing.Point(3, 3);
            this.rbtnWebInstall.Name = "rbtnWebInstall";
            this.rbtnWebInstall.Size = new System.Drawing.Size(363, 20);
            this.rbtnWebInstall.TabIndex = 0;
            this.rbtnWebInstall.TabStop = true;
            this.rbtnWebInstall.Text = "install template from the global repository (Recommended)";
            this.rbtnWebInstall.UseVisualStyleBackColor = false;
            // 
            // rbtnLocalInstall
            // 
            this.rbtnLocalInstall.AutoSize = true;
            this.rbtnLocalInstall.BackColor = System.Drawing.Color.Transparent;
            this.rbtnLocalInstall.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rbtnLocalInstall.Location = new System.Drawing.Point(3, 29);
            this.rbtnLocalInstall.Name = "rbtnLocalInstall";
            this.rbtnLocalInstall.Size = new System.Drawing.Size(165, 20);
            this.rbtnLocalInstall.TabIndex = 1;
            this.rbtnLocalInstall.TabStop = true;
            this.rbtnLocalInstall.Text = "install local template file";
            this.rbtnLocalInstall.UseVisualStyleBackColor = false;
            // 
            // rbtnAgent
            // 
            this.rbtnAgent.AutoSize = true;
            this.rbtnAgent.BackColor = System.Drawing.Color.Transparent;
            this.rbtnAgent.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rbtnAgent.Location = new System.Drawing.Point(3, 55);
            this.rbtnAgent.Name = "rbtnAgent";
            this.rbtnAgent.Size = new System.Drawing.Size(363, 20);
            this.rbtnAgent.TabIndex = 2;
            this.rbtnAgent.TabStop = true;
            this.rbtnAgent.Text = "just install / update the WordFrame agent windows service";
            this.rbtnAgent.UseVisualStyleBackColor = false;
            // 
            // tlpOptions
            // 
            this.tlpOptions.AutoSize = true;
            this.tlpOptions.BackColor = System.Drawing.Color.Transparent;
            this.tlpOptions.ColumnCount = 1;
            this.tlpOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpOptions.Controls.Add(this.rbtnAgent, 0, 2);
            this.tlpOptions.Controls.Add(this.rbtnLocalInstall, 0, 1);
            this.tlpOptions.Controls.Add(this.rbtnWebInstall, 0, 0);
            this.tlpOptions.Location = new System.Drawing.Point(6, 29);
            this.tlpOptions.Name = "tlpOptions";
            this.tlpOptions.RowCount = 3;
            this.tlpOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpOptions.Size = new System.Drawing.Size(425, 85);
            this.tlpOptions.TabIndex = 3;
            // 
            // groupBoxOptions
            // 
            this.groupBoxOptions.BackColor = System.Drawing.Color.Transparent;
            this.groupBoxOptions.Controls.Add(this.tlpOptions);
            this.groupBoxOptions.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.groupBoxOptions.Location = new System.Drawing.Point(176, 58);
            this.groupBoxOptions.Name = "groupBoxOptions";
            this.groupBoxOptions.Size = new System.Drawing.Size(443, 118);
            this.groupBoxOptions.TabIndex = 4;
            this.groupBoxOptions.TabStop = false;
            this.groupBoxOptions.Text = "Available installation options:";
            // 
            // tlpInfo
            // 
            this.tlpInfo.BackColor = System.Drawing.Color.Transparent;
            this.tlpInfo.ColumnCount = 2;
            this.tlpInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpInfo.Controls.Add(this.pbxInfo2, 0, 1);
            this.tlpInfo.Controls.Add(this.pbxInfo1, 0, 0);
            this.tlpInfo.Controls.Add(this.lblInfo1, 1, 0);
            this.tlpInfo.Controls.Add(this.lblInfo2, 1, 1);
            this.tlpInfo.Location = new System.Drawing.Point(176, 211);
            this.tlpInfo.Name = "tlpInfo";
            this.tlpInfo.RowCount = 2;
            this.tlpInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpInfo.Size = new System.Drawing.Size(458, 100);
            this.tlpInfo.TabIndex = 7;
            // 
            // pbxInfo2
            // 
            this.pbxInfo2.Image = global::LanteDex.WordFrame.Install.Properties.Resources.information;
            this.pbxInfo2.Location = new System.Drawing.Point(3, 35);
            this.pbxInfo2.Name = "pbxInfo2";
            this.pbxInfo2.Size = new System.Drawing.Size(16, 16);
            this.pbxInfo2.TabIndex = 9;
            this.pbxInfo2.TabStop = false;
            // 
            // pbxInfo1
            // 
            this.pbxInfo1.Image = global::LanteDex.WordFrame.Install.Properties.Resources.information;
            this.pbxInfo1.Location = new System.Drawing.Point(3, 3);
            this.pbxInfo1.Name = "pbxInfo1";
            this.pbxInfo1.Size = new System.Drawing.Size(16, 16);
            this.pbxInfo1.TabIndex = 8;
            this.pbxInfo1.TabStop = false;
            // 
            // lblInfo1
            // 
            this.lblInfo1.AutoSize = true;
            this.lblInfo1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblInfo1.Location = new System.Drawing.Point(25, 0);
            this.lblInfo1.Name = "lblInfo1";
            this.lblInfo1.Size = new System.Drawing.Size(412, 32);
            this.lblInfo1.TabIndex = 5;
            this.lblInfo1.Text = "The internet connection to the global template repository could not be established. The corresponding installation option is not available. ";
            // 
            // lblInfo2
            // 
            this.lblInfo2.AutoSize = true;
            this.lblInfo2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblInfo2.Location = new System.Drawing.Point(25, 32);
            this.lblInfo2.Name = "lblInfo2";
            this.lblInfo2.Size = new System.Drawing.Size(414, 32);
            this.lblInfo2.TabIndex = 6;
            this.lblInfo2.Text = "The WordFrame-Agent service v.4 is already installed. No updates are available or found.";
            this.lblInfo2.Click += new System.EventHandler(this.label2_Click);
            // 
            // InstallTypeSelectionStep
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.groupBoxOptions);
            this.Controls.Add(this.tlpInfo);
            this.Name = "InstallTypeSelectionStep";
            this.Size = new System.Drawing.Size(658, 322);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxBack)).EndInit();
            this.tlpOptions.ResumeLayout(false);
            this.tlpOptions.PerformLayout();
            this.groupBoxOptions.ResumeLayout(false);
            this.groupBoxOptions.PerformLayout();
            this.tlpInfo.ResumeLayout(false);
            this.tlpInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxInfo2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxInfo1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox picBoxBack;
        private System.Windows.Forms.RadioButton rbtnWebInstall;
        private System.Windows.Forms.RadioButton rbtnLocalInstall;
        private System.Windows.Forms.RadioButton rbtnAgent;
        private System.Windows.Forms.TableLayoutPanel tlpOptions;
        private System.Windows.Forms.GroupBox groupBoxOptions;
        private System.Windows.Forms.Label lblInfo1;
        private System.Windows.Forms.Label lblInfo2;
        private System.Windows.Forms.TableLayoutPanel tlpInfo;
        private System.Windows.Forms.PictureBox pbxInfo1;
        private System.Windows.Forms.PictureBox pbxInfo2;
    }
}
