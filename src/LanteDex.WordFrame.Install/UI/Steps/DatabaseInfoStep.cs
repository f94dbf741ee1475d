/*
 * Collects the SQL Server address, the login used for the install, a database name prefix and an
 * optional new login, and writes them into the installer's DatabaseSettings. Moving backward skips
 * every check. Moving forward checks the required fields in screen order, stops at the first empty
 * one and focuses it, then saves the fields and opens a connection with the resulting connection
 * string. While the connection is tried, SetValidationState shows the progress panel and disables
 * the inputs and all buttons. The ShowValidationError override undoes that before any message is
 * shown, so each failing check leaves the page usable again.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// User control for the SQL Server settings workflow step.
    /// </summary>
    internal class DatabaseInfoStep : StepControl
    {
        #region Private Fields

        private IContainer components = null;

        private Label label1;
        private TextBox tbxSqlServer;
        private GroupBox grpLogin;
        private Label label2;
        private TextBox tbxUsername;
        private Label label3;
        private TextBox tbxPassword;
        private Label label4;
        private TextBox tbxDatabasePrefix;
        private GroupBox grpNewUser;
        private CheckBox cbxCreateNewUser;
        private Label label5;
        private TextBox tbxNewUserUsername;
        private Label label6;
        private TextBox tbxNewUserPassword;
        private PictureBox picBoxValidating;
        private Label lblValidating;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="DatabaseInfoStep"/> class.
        /// </summary>
        public DatabaseInfoStep()
        {
            InitializeComponent();
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Initializes user control each time another step moves to this step.
        /// </summary>
        /// <param name="form">Reference for <see cref="InstallerForm"/></param>
        /// <param name="workflowAction">The type of the step move</param>
        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            base.Initialize(form, workflowAction);

            Form.ShowButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);
            Form.EnableButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);

            // Focus goes to the server box each time the step is entered, whether by Next from the
            // step before or by Back from the one after.
            tbxSqlServer.Focus();
        }

        /// <summary>
        /// Validates user data before moving to the next step: required fields, then a connection
        /// with the same connection string the install uses.
        /// </summary>
        /// <param name="workflowAction">Type of the movement (forward, backward etc.).</param>
        /// <returns>Returns if the step is valid for moving.</returns>
        public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            // If movement is backward there is no validation required.
            if (workflowAction == InstallWorkflowAction.MoveBackward)
            {
                return true;
            }

            // Server and login names are trimmed before the check, so a name of only spaces counts
            // as empty; passwords are checked untrimmed, so a password of spaces passes.
            if (String.IsNullOrEmpty(tbxSqlServer.Text.Trim()))
            {
                ShowValidationError("SQL server is not specified.");
                tbxSqlServer.Focus();
                return false;
            }

            if (String.IsNullOrEmpty(tbxUsername.Text.Trim()))
            {
                ShowValidationError("SQL server login is not specified.");
                tbxUsername.Focus();
                return false;
            }

            if (String.IsNullOrEmpty(tbxPassword.Text))
            {
                ShowValidationError("SQL server login password is not specified.");
                tbxPassword.Focus();
                return false;
            }

            // The new login is required only while the check box is ticked; when it is clear,
            // whatever its boxes hold is still saved but never checked.
            if (cbxCreateNewUser.Checked && String.IsNullOrEmpty(tbxNewUserUsername.Text.Trim()))
            {
                ShowValidationError("New login name is not specified.");
                tbxNewUserUsername.Focus();
                return false;
            }

            if (cbxCreateNewUser.Checked && String.IsNullOrEmpty(tbxNewUserPassword.Text))
            {
                ShowValidationError("New login password is not specified.");
                tbxNewUserPassword.Focus();
                return false;
            }

            // The settings are filled first, so the login is tried through the very connection
            // string the install uses.
            SaveInstallData(workflowAction);

            // Show progress panel.
            SetValidationState(true);

            try
            {
                // SaveInstallData has just copied the fields, so this string is built from what is
                // typed now, for example server (local) and login sa as the designer fills them.
                using (SqlConnection connection = new SqlConnection(Form.Installer.Settings.DatabaseSettings.ConnectionString))
                {
                    // Opening the connection and disposing it at once serves only as a check of
                    // server and login; nothing is run on it.
                    connection.Open();
                }
            }
            catch (SqlException ex)
            {
                Tracer.WriteLine(String.Format("Unable to connect to SQL server '{0}': {1}", tbxSqlServer.Text, ex.Message));
                // This goes through the override, which hides the progress panel and enables the
                // buttons again before the message appears.
                ShowValidationError("Unable to connect to the SQL server with the specified login." + Environment.NewLine + ex.Message);
                tbxPassword.SelectAll();
                tbxPassword.Focus();
                return false;
            }

            Tracer.WriteLine(String.Format("Connection to SQL server '{0}' established.", tbxSqlServer.Text));

            // Hide progress panel.
            SetValidationState(false);

            // Reached only after a successful open, once the panel is hidden and the buttons are
            // enabled again.
            return true;
        }

        /// <summary>
        /// Saves install settings related to this step.
        /// </summary>
        /// <param name="workflowAction">Type of the workflow step</param>
        public override void SaveInstallData(InstallWorkflowAction workflowAction)
        {
            DatabaseSettings databaseSettings = Form.Installer.Settings.DatabaseSettings;

            // Values are stored as typed, without trimming, though the checks above trimmed them;
            // the new login fields and the flag are saved even when the check box is clear.
            databaseSettings.SqlServer = tbxSqlServer.Text;
            databaseSettings.Username = tbxUsername.Text;
            databaseSettings.Password = tbxPassword.Text;
            databaseSettings.DatabaseNamesPrefix = tbxDatabasePrefix.Text;

            databaseSettings.CreateNewDatabaseUser = cbxCreateNewUser.Checked;
            databaseSettings.NewUserUsername = tbxNewUserUsername.Text;
            databaseSettings.NewUserPassword = tbxNewUserPassword.Text;
        }

        /// <summary>
        /// Display validation error to user.
        /// </summary>
        /// <param name="errorMessage">Error message to display to the user.</param>
        public override void ShowValidationError(string errorMessage)
        {
            // The validation is brought to an end since there is an error
            SetValidationState(false);

            base.ShowValidationError(errorMessage);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets state (enables, disables etc.) related to Validating state.
        /// </summary>
        /// <param name="validating">Step is in validation state</param>
        private void SetValidationState(bool validating)
        {
            // The wait cursor covers the whole form, not only this step.
            Form.UseWaitCursor = validating;

            lblValidating.Visible = validating;
            picBoxValidating.Visible = validating;

            tbxSqlServer.Enabled = !validating;
            // Disabling a group box disables every text box inside it, so only the groups, not
            // each box, need switching.
            grpLogin.Enabled = !validating;
            tbxDatabasePrefix.Enabled = !validating;
            grpNewUser.Enabled = !validating;

            if (validating)
            {
                // No button can be used while the server is being tried.
                Form.EnableButtons();
                // The connection is tried on the UI thread, so the panel is painted before.
                Application.DoEvents();
            }
            else
            {
                // Restores the same three buttons Initialize enables, so the page returns to how
                // it was on entry.
                Form.EnableButtons(InstallerButtonType.Cancel, InstallerButtonType.Back, InstallerButtonType.Next);
            }
        }

        #endregion

        #region Events

        private void cbxCreateNewUser_CheckedChanged(object sender, EventArgs e)
        {
            // Both boxes follow the check box; the designer starts them disabled with the box
            // clear, so the two agree from the start.
            tbxNewUserUsername.Enabled = cbxCreateNewUser.Checked;
            tbxNewUserPassword.Enabled = cbxCreateNewUser.Checked;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: preset values (local) and sa, password boxes masked with an asterisk,
        /// and the progress picture and label hidden until SetValidationState shows them.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DatabaseInfoStep));
            this.label1 = new Label();
            this.tbxSqlServer = new TextBox();
            this.grpLogin = new GroupBox();
            this.label2 = new Label();
            this.tbxUsername = new TextBox();
            this.label3 = new Label();
            this.tbxPassword = new TextBox();
            this.label4 = new Label();
            this.tbxDatabasePrefix = new TextBox();
            this.grpNewUser = new GroupBox();
            this.cbxCreateNewUser = new CheckBox();
            this.label5 = new Label();
            this.tbxNewUserUsername = new TextBox();
            this.label6 = new Label();
            this.tbxNewUserPassword = new TextBox();
            this.picBoxValidating = new PictureBox();
            this.lblValidating = new Label();
            ((ISupportInitialize)(this.picBoxValidating)).BeginInit();
            this.grpLogin.SuspendLayout();
            this.grpNewUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(211, 5);
            this.label1.Name = "label1";
            this.label1.Size = new Size(61, 14);
            this.label1.TabIndex = 10;
            this.label1.Text = "SQL server";
            // 
            // tbxSqlServer
            // 
            this.tbxSqlServer.Location = new Point(214, 21);
            this.tbxSqlServer.Name = "tbxSqlServer";
            this.tbxSqlServer.Size = new Size(389, 20);
            this.tbxSqlServer.TabIndex = 0;
            this.tbxSqlServer.Text = "(local)";
            // 
            // grpLogin
            // 
            this.grpLogin.BackColor = Color.Transparent;
            this.grpLogin.Controls.Add(this.label2);
            this.grpLogin.Controls.Add(this.tbxUsername);
            this.grpLogin.Controls.Add(this.label3);
            this.grpLogin.Controls.Add(this.tbxPassword);
            this.grpLogin.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.grpLogin.Location = new Point(214, 50);
            this.grpLogin.Name = "grpLogin";
            this.grpLogin.Size = new Size(389, 66);
            this.grpLogin.TabIndex = 1;
            this.grpLogin.TabStop = false;
            this.grpLogin.Text = "SQL server login (needs rights to restore databases)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.Transparent;
            this.label2.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(3, 18);
            this.label2.Name = "label2";
            this.label2.Size = new Size(33, 14);
            this.label2.TabIndex = 10;
            this.label2.Text = "Login";
            // 
            // tbxUsername
            // 
            this.tbxUsername.Location = new Point(6, 34);
            this.tbxUsername.Name = "tbxUsername";
            this.tbxUsername.Size = new Size(180, 21);
            this.tbxUsername.TabIndex = 0;
            this.tbxUsername.Text = "sa";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.Transparent;
            this.label3.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(197, 18);
            this.label3.Name = "label3";
            this.label3.Size = new Size(53, 14);
            this.label3.TabIndex = 11;
            this.label3.Text = "Password";
            // 
            // tbxPassword
            // 
            this.tbxPassword.Location = new Point(200, 34);
            this.tbxPassword.Name = "tbxPassword";
            this.tbxPassword.PasswordChar = '*';
            this.tbxPassword.Size = new Size(180, 21);
            this.tbxPassword.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = Color.Transparent;
            this.label4.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new Point(211, 122);
            this.label4.Name = "label4";
            this.label4.Size = new Size(190, 14);
            this.label4.TabIndex = 11;
            this.label4.Text = "Database names prefix (not required)";
            // 
            // tbxDatabasePrefix
            // 
            this.tbxDatabasePrefix.Location = new Point(214, 138);
            this.tbxDatabasePrefix.Name = "tbxDatabasePrefix";
            this.tbxDatabasePrefix.Size = new Size(389, 20);
            this.tbxDatabasePrefix.TabIndex = 2;
            // 
            // grpNewUser
            // 
            this.grpNewUser.BackColor = Color.Transparent;
            this.grpNewUser.Controls.Add(this.cbxCreateNewUser);
            this.grpNewUser.Controls.Add(this.label5);
            this.grpNewUser.Controls.Add(this.tbxNewUserUsername);
            this.grpNewUser.Controls.Add(this.label6);
            this.grpNewUser.Controls.Add(this.tbxNewUserPassword);
            this.grpNewUser.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.grpNewUser.Location = new Point(214, 168);
            this.grpNewUser.Name = "grpNewUser";
            this.grpNewUser.Size = new Size(389, 95);
            this.grpNewUser.TabIndex = 3;
            this.grpNewUser.TabStop = false;
            this.grpNewUser.Text = "New login for the WordFrame databases";
            // 
            // cbxCreateNewUser
            // 
            this.cbxCreateNewUser.AutoSize = true;
            this.cbxCreateNewUser.Location = new Point(6, 20);
            this.cbxCreateNewUser.Name = "cbxCreateNewUser";
            this.cbxCreateNewUser.Size = new Size(240, 19);
            this.cbxCreateNewUser.TabIndex = 0;
            this.cbxCreateNewUser.Text = "Create a new SQL server login";
            this.cbxCreateNewUser.UseVisualStyleBackColor = true;
            this.cbxCreateNewUser.CheckedChanged += new System.EventHandler(this.cbxCreateNewUser_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = Color.Transparent;
            this.label5.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new Point(3, 46);
            this.label5.Name = "label5";
            this.label5.Size = new Size(33, 14);
            this.label5.TabIndex = 10;
            this.label5.Text = "Login";
            // 
            // tbxNewUserUsername
            // 
            this.tbxNewUserUsername.Enabled = false;
            this.tbxNewUserUsername.Location = new Point(6, 62);
            this.tbxNewUserUsername.Name = "tbxNewUserUsername";
            this.tbxNewUserUsername.Size = new Size(180, 21);
            this.tbxNewUserUsername.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.BackColor = Color.Transparent;
            this.label6.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new Point(197, 46);
            this.label6.Name = "label6";
            this.label6.Size = new Size(53, 14);
            this.label6.TabIndex = 11;
            this.label6.Text = "Password";
            // 
            // tbxNewUserPassword
            // 
            this.tbxNewUserPassword.Enabled = false;
            this.tbxNewUserPassword.Location = new Point(200, 62);
            this.tbxNewUserPassword.Name = "tbxNewUserPassword";
            this.tbxNewUserPassword.PasswordChar = '*';
            this.tbxNewUserPassword.Size = new Size(180, 21);
            this.tbxNewUserPassword.TabIndex = 2;
            // 
            // picBoxValidating
            // 
            this.picBoxValidating.Image = global::LanteDex.WordFrame.Install.Properties.Resources.loadingAnimation;
            this.picBoxValidating.Location = new Point(51, 196);
            this.picBoxValidating.Name = "picBoxValidating";
            this.picBoxValidating.Size = new Size(54, 50);
            this.picBoxValidating.TabIndex = 28;
            this.picBoxValidating.TabStop = false;
            this.picBoxValidating.Visible = false;
            // 
            // lblValidating
            // 
            this.lblValidating.BackColor = Color.Transparent;
            this.lblValidating.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblValidating.Location = new Point(17, 249);
            this.lblValidating.Name = "lblValidating";
            this.lblValidating.Size = new Size(130, 23);
            this.lblValidating.TabIndex = 29;
            this.lblValidating.Text = "Validating. Please wait...";
            this.lblValidating.TextAlign = ContentAlignment.MiddleCenter;
            this.lblValidating.Visible = false;
            // 
            // DatabaseInfoStep
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.grpNewUser);
            this.Controls.Add(this.tbxDatabasePrefix);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.grpLogin);
            this.Controls.Add(this.tbxSqlServer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblValidating);
            this.Controls.Add(this.picBoxValidating);
            this.Name = "DatabaseInfoStep";
            this.Size = new Size(658, 322);
            ((ISupportInitialize)(this.picBoxValidating)).EndInit();
            this.grpLogin.ResumeLayout(false);
            this.grpLogin.PerformLayout();
            this.grpNewUser.ResumeLayout(false);
            this.grpNewUser.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
