namespace LanteDex.WordFrame.Install.UI.Steps
{
  partial class TermsStep
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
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
        this.lblInformation = new System.Windows.Forms.Label();
        this.tbxTerms = new System.Windows.Forms.TextBox();
        this.cbxAgree = new System.Windows.Forms.CheckBox();
        this.SuspendLayout();
        // 
        // lblInformation
        // 
        this.lblInformation.AutoSize = true;
        this.lblInformation.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblInformation.Location = new System.Drawing.Point(26, 14);
        this.lblInformation.Name = "lblInformation";
        this.lblInformation.Size = new System.Drawing.Size(87, 16);
        this.lblInformation.TabIndex = 2;
        this.lblInformation.Text = "Terms of use:";
        // 
        // tbxTerms
        // 
        this.tbxTerms.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.tbxTerms.Location = new System.Drawing.Point(29, 34);
        this.tbxTerms.Multiline = true;
        this.tbxTerms.Name = "tbxTerms";
        this.tbxTerms.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.tbxTerms.Size = new System.Drawing.Size(606, 246);
        this.tbxTerms.TabIndex = 3;
        // 
        // cbxAgree
        // 
        this.cbxAgree.AutoSize = true;
        this.cbxAgree.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.cbxAgree.Location = new System.Drawing.Point(29, 287);
        this.cbxAgree.Name = "cbxAgree";
        this.cbxAgree.Size = new System.Drawing.Size(257, 20);
        this.cbxAgree.TabIndex = 4;
        this.cbxAgree.Text = "I have read and agree with terms of use.";
        this.cbxAgree.UseVisualStyleBackColor = true;
        this.cbxAgree.CheckedChanged += new System.EventHandler(this.cbxAgree_CheckedChanged);
        // 
        // TermsStep
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.cbxAgree);
        this.Controls.Add(this.tbxTerms);
        this.Controls.Add(this.lblInformation);
        this.Name = "TermsStep";
        this.Size = new System.Drawing.Size(658, 322);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Label lblInformation;
    private System.Windows.Forms.TextBox tbxTerms;
    private System.Windows.Forms.CheckBox cbxAgree;
  }
}
