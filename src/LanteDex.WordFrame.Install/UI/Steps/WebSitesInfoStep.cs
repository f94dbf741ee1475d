using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.IIS;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
    /// <summary>
    /// User control for IIS web sites installation workflow step.
    /// </summary>
    internal class WebSitesInfoStep : StepControl
    {
        #region Private Fields

        private IContainer components = null;

        private TextBox tbxInstallDirectory;
        private Label label2;
        private Button btnBrowse;
        private FolderBrowserDialog fbdInstallDirectory;
        private ComboBox cmbSiteIPAddresses;
        private TextBox tbxSitePort;
        private TextBox tbxSiteHost;
        private TextBox tbxInstanceName;
        private Label label3;
        private Label label1;
        private Label label5;
        private Label label4;
        private PictureBox picBoxValidating;
        private Label lblValidating;
        private GroupBox grpPublicSite;
        private GroupBox groupBox2;
        private ComboBox cmbCoreIPAddresses;
        private Label label6;
        private TextBox tbxCorePort;
        private Label label7;
        private TextBox tbxCoreHost;
        private Label label8;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="WebSitesInfoStep"/> class.
        /// </summary>
        public WebSitesInfoStep()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the IP address of the public web site (selected by user)
        /// </summary>
        public string SiteIPAddress
        {
            get
            {
                if (cmbSiteIPAddresses.SelectedIndex == 0)
                {
                    // "(All Unassigned)" is selected.
                    return String.Empty;
                }
                else
                {
                    // Some specific IP address is selected.
                    return cmbSiteIPAddresses.SelectedItem.ToString();
                }
            }
        }

        /// <summary>
        /// Gets the IP address of the core web site (selected by user)
        /// </summary>
        public string CoreIPAddress
        {
            get
            {
                // Same mapping as SiteIPAddress. Both combo boxes hold the same items in the same
                // order.
                if (cmbCoreIPAddresses.SelectedIndex == 0)
                {
                    // "(All Unassigned)" is selected.
                    return String.Empty;
                }
                else
                {
                    // Some specific IP address is selected.
                    return cmbCoreIPAddresses.SelectedItem.ToString();
                }
            }
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Initializes user control (called only once when another step moves to this step).
        /// </summary>
        /// <param name="form">Reference for <see cref="InstallerForm"/></param>
        /// <param name="workflowAction">The type of the step move</param>
        public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            // The guard stops the address list from being appended again each time the user comes
            // back to this step.
            if (!isInitialized)
            {
                // IP addresses of current host (server) are retrieved once
                List<string> ipAddresses = GetIPAddressList();

                // ...then added to drop-down (combo box) items.
                foreach (string ipAddress in ipAddresses)
                {
                    // Both boxes are filled in the same loop, so an index means the same address
                    // in each. The clash check in ValidateInstallData relies on this when it
                    // compares SelectedIndex.
                    cmbSiteIPAddresses.Items.Add(ipAddress);
                    cmbCoreIPAddresses.Items.Add(ipAddress);
                }

                // First item ('(All Unassigned)') is selected from the drop-down items
                cmbSiteIPAddresses.SelectedIndex = 0;
                cmbCoreIPAddresses.SelectedIndex = 0;

                tbxInstallDirectory.Focus();
            }

            base.Initialize(form, workflowAction);

            // IIS web sites step is hidden If not requested by user.
            Visible = Form.Installer.Settings.IisSettings.CreateWebSitesInsteadOfApplications;

            // The step is passed through in the direction of travel. This keeps Back from the
            // following step from landing on a hidden page.
            if (!Form.Installer.Settings.IisSettings.CreateWebSitesInsteadOfApplications)
            {
                if (workflowAction == InstallWorkflowAction.MoveForward)
                {
                    Form.Installer.MoveToNextStep();
                }
                else
                {
                    Form.Installer.MoveToPreviousStep();
                }
            }
            else
            {
                // Step buttons are shown-enabled.
                Form.ShowButtons(InstallerButtonType.None, 
                                                InstallerButtonType.Back, 
                                                InstallerButtonType.Finish);
                Form.EnableButtons(InstallerButtonType.None, 
                                                InstallerButtonType.Back,
                                                InstallerButtonType.Finish);
            }
        }

        /// <summary>
        /// Validates user data before moving to the next, previous or another step (validations etc.).
        /// </summary>
        /// <param name="workflowAction">Type of the movement (forward, backward etc.).</param>
        /// <returns>Returns if the step is valid for moving.</returns>
        public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            // If movement is backward there is no validation required.
            if (workflowAction == InstallWorkflowAction.MoveBackward)
            {
                // Nothing is checked on Back, so the fields may hold unvalidated text when the
                // user leaves this way.
                return true;
            }

            // If web sites are not being created instead of applications, validation is not required.
            if (!Form.Installer.Settings.IisSettings.CreateWebSitesInsteadOfApplications)
            {
                return true;
            }

            #region Some Validations

            // Show progress panel.
            SetValidationState(true);

            // Extract host name if there is a schema on a specified host
            tbxCoreHost.Text = ProcessHostName(tbxCoreHost.Text);
            // The boxes are overwritten before any check runs, so the stripped host is what gets
            // validated, compared and later saved.
            tbxSiteHost.Text = ProcessHostName(tbxSiteHost.Text);

            // Make sure that install path is specified
            if (String.IsNullOrEmpty(tbxInstallDirectory.Text))
            {
                // Every failure path goes through ShowValidationError, which also ends the
                // validating state. A new early return that skips it would leave the inputs
                // disabled and the wait cursor on.
                ShowValidationError("Destination folder is not specified.");
                tbxInstallDirectory.Focus();
                return false;
            }

            // Make sure that instance name is specified
            if (String.IsNullOrEmpty(tbxInstanceName.Text))
            {
                ShowValidationError("Instance name  is not specified.");
                tbxInstanceName.Focus();
                return false;
            }

            // Make sure that instance name contains only letters, numbers and underscores
            if (!ValidateLetterDigitAndUnderscore(tbxInstanceName.Text))
            {
                ShowValidationError("The instance name is not valid. It can only contains letters, numbers and underscore.");
                tbxInstanceName.SelectAll();
                tbxInstanceName.Focus();
                return false;
            }

            // Make sure that the instance folder is available to use
            bool instanceFolderAvailable;
            try
            {
                instanceFolderAvailable = ValidateInstanceFolderAvailability();
            }
            catch (Exception ex)
            {
                ShowValidationError("Destination folder is not valid." + Environment.NewLine + ex.Message);
                tbxInstallDirectory.Focus();
                return false;
            }
            if (!instanceFolderAvailable)
            {
                ShowValidationError("A folder for specified instance name already exists and it is not empty. Specify different instance name.");
                tbxInstanceName.SelectAll();
                tbxInstanceName.Focus();
                return false;
            }

            // Make sure that the instance name is available to use as a app. pool name and a website name
            IisManagement iisManager = IisManagement.CreateManager();
            // The instance name becomes both the app pool name and the site name, so it must be
            // free as each.
            if (!iisManager.IsAvailableAppPool(tbxInstanceName.Text))
            {
                ShowValidationError("Specified instance name is not available.");
                tbxInstanceName.SelectAll();
                tbxInstanceName.Focus();
                return false;
            }
            if (!iisManager.IsAvailableSite(tbxInstanceName.Text))
            {
                ShowValidationError("Specified instance name is not available.");
                return false;
            }

            // Make sure that the public site port user entered is valid number
            int port;
            // The format and the range 1 to 65535 are checked here. The parsed value is discarded,
            // and later comparisons use the trimmed text.
            if (!Int32.TryParse(tbxSitePort.Text, out port) || port < 1 || port > 65535)
            {
                ShowValidationError("Specified public site port is not valid.");
                tbxSitePort.SelectAll();
                tbxSitePort.Focus();
                return false;
            }

            // Make sure that the core site port user entered is valid number
            if (!Int32.TryParse(tbxCorePort.Text, out port) || port < 1 || port > 65535)
            {
                ShowValidationError("Specified core site port is not valid.");
                tbxCorePort.SelectAll();
                tbxCorePort.Focus();
                return false;
            }

            // Make sure that core site and public site are not conflict with each other
            if (string.Equals(tbxSiteHost.Text.Trim(), tbxCoreHost.Text.Trim(), StringComparison.OrdinalIgnoreCase) &&
                    tbxSitePort.Text.Trim() == tbxCorePort.Text.Trim() &&
                    cmbSiteIPAddresses.SelectedIndex == cmbCoreIPAddresses.SelectedIndex)
            {
                ShowValidationError("Public site and core site cannot have the same settings. You need to change hostname, port ot IP address.");
                tbxSiteHost.SelectAll();
                tbxSiteHost.Focus();
                return false;
            }

            // Make sure that the public site host name user entered is valid
            string userMessage = "";
            if (!ValidateHostName(tbxSiteHost.Text, out userMessage))
            {
                ShowValidationError("Public site hostname is not valid." + Environment.NewLine + userMessage);
                tbxSiteHost.SelectAll();
                tbxSiteHost.Focus();
                return false;
            }

            // Make sure that the core site host name user entered is valid
            if (!ValidateHostName(tbxCoreHost.Text, out userMessage))
            {
                ShowValidationError("Core site hostname is not valid." + Environment.NewLine + userMessage);
                tbxCoreHost.SelectAll();
                tbxCoreHost.Focus();
                return false;
            }

            // Get all web sites and their bindings
            string allSitesBindings = Installer.Current.IisManager.GetAllSitesBindings();

            // Make sure that the public site binding is not used by another web site
            if (!IsSiteBindingValid(
                    tbxSiteHost.Text.Trim(),
                    tbxSitePort.Text.Trim(),
                    this.SiteIPAddress,
                    allSitesBindings))
            {
                ShowValidationError("There is already an existing web site with same settings as public site. You need to change hostname, port ot IP address for the public site.");
                tbxSiteHost.SelectAll();
                tbxSiteHost.Focus();
                return false;
            }

            // This checks only against sites that already exist. A clash between the two new sites
            // was caught earlier by the host, port and index comparison.
            if (!IsSiteBindingValid(
                     tbxCoreHost.Text.Trim(),
                     tbxCorePort.Text.Trim(),
                     this.CoreIPAddress,
                     allSitesBindings))
            {
                ShowValidationError("There is already an existing web site with same settings as core site. You need to change hostname, port ot IP address for the core site.");
                tbxCoreHost.SelectAll();
                tbxCoreHost.Focus();
                return false;
            }

            #endregion

            // Hide progress panel.
            SetValidationState(false);

            // The validating state is cleared here only on success. Failures clear it through
            // ShowValidationError.
            return true;
        }

        /// <summary>
        /// Adjusts specified host name in order to make it valid for typical usage.
        /// </summary>
        /// <param name="hostname">Host name to process</param>
        /// <returns>Processed host name</returns>
        private static string ProcessHostName(string hostname)
        {
            // Convert to lower case
            string tmpHostname = hostname.ToLowerInvariant();

            // If the hostname has schema like 'http://' at the beginning, strip the scheme part
            if (tmpHostname.StartsWith("http://"))
            {
                return hostname.Substring("http://".Length);
            }
            else if (tmpHostname.StartsWith("https://"))
            {
                return hostname.Substring("https://".Length);
            }
            else if (tmpHostname.StartsWith("ftp://"))
            {
                return hostname.Substring("ftp://".Length);
            }
            else if (tmpHostname.StartsWith("smb://"))
            {
                return hostname.Substring("smb://".Length);
            }

            // Text without one of these four schemes comes back unchanged, including any path or
            // port after the host.
            return hostname;
        }

        /// <summary>
        /// Validates user entered hostname whether it is valid or not?
        /// </summary>
        /// <param name="hostname">Host name to validate</param>
        /// <param name="errorMessage">Error message that is going to be displayed to user</param>
        /// <returns>Return if host name is valid or not.</returns>
        private static bool ValidateHostName(string hostname, out string errorMessage)
        {
            // The trimmed value is used only for checking. The caller still holds the untrimmed
            // text.
            hostname = hostname.Trim();
            // An empty host passes, since the loop below has nothing to reject. This matches the
            // host name being optional.
            errorMessage = String.Empty;

            #region Hostname Validation

            // Exactly 255 characters is still accepted.
            if (hostname.Length > 255)
            {
                // The caller adds its own line break as well, so a blank line separates the two
                // parts of the message.
                errorMessage = Environment.NewLine + "The hostname cannot be longer than 255 characters.";
                return false;
            }

            // Hostnames may contain only letters, digits, dots and the hyphen ('-').
            foreach (char character in hostname)
            {
                if (!(character < 128 && char.IsLetterOrDigit(character)) && character != '-' && character != '.')
                {
                    errorMessage = Environment.NewLine + "The hostname may contain only the ASCII letters 'a' through 'z' (in a case-insensitive manner),the digits '0' through '9', dot (.) and the hyphen (‐)";
                    return false;
                }
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Validates if instance folder is available to install
        /// </summary>
        /// <returns>Returns if instance folder is available or not.</returns>
        private bool ValidateInstanceFolderAvailability()
        {
            // The character check on the instance name runs before this method is called. This
            // means the name is always a plain folder segment under the destination folder.
            string instanceFolderPath = Path.Combine(tbxInstallDirectory.Text, tbxInstanceName.Text);
            if (Directory.Exists(instanceFolderPath))
            {
                FileInfo[] instanceFolderFiles =
                    new DirectoryInfo(instanceFolderPath).GetFiles();
                DirectoryInfo[] instanceFolderDirectories =
                    new DirectoryInfo(instanceFolderPath).GetDirectories();

                // A missing folder and an empty existing folder both count as available. Any file
                // or subfolder makes it unavailable.
                if (instanceFolderFiles.Length > 0 ||
                    instanceFolderDirectories.Length > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates of the content of the string is digit or letter
        /// </summary>
        /// <param name="text">Text</param>
        /// <returns></returns>
        private bool ValidateLetterDigitAndUnderscore(string text)
        {
            #region Single Instance Name Validation

            // An empty string returns true. The caller rejects empty names before this is reached.
            foreach (char character in text)
            {
                if (!char.IsLetterOrDigit(character) &&
                    character != '_')
                {
                    return false;
                }
            }

            #endregion

            // All conditions are satisfied
            return true;
        }

        /// <summary>
        /// Checks if hostname and port bindings of a site is used by any other web site on current host
        /// </summary>
        /// <param name="host">Host name used in binding</param>
        /// <param name="port">Port used in binding</param>
        /// <param name="ipAddress">IP address used in binding</param>
        /// <param name="allSitesBindings">Bindings of all web sites onn current host</param>
        /// <returns>Return if host name and port bindings are used by any other web site</returns>
        private static bool IsSiteBindingValid(string host, string port, string ipAddress, string allSitesBindings)
        {
            // Find IP address used in site binding
            string ipAddressForSiteBinding;
            if ((ipAddress == "*") || (ipAddress == "0.0.0.0"))
            {
                // If any web site uses all assigned or unassigned ip address the ip address for site
                // binding should be empty string
                ipAddressForSiteBinding = String.Empty;
            }
            else
            {
                // If specific IP address is selected or specified use it for site binding
                // since this IP address from combo box is for web site bindings.
                ipAddressForSiteBinding = ipAddress;
            }

            // Takes all web sites configuration lines one by one.
            // Each line contains information about one specific web site
            string[] sitesConfigurations = allSitesBindings.Split(new string[] { Environment.NewLine },
                                                                                        StringSplitOptions.RemoveEmptyEntries);

            // Parses each web site settings one by one
            foreach (string siteSetting in sitesConfigurations)
            {
                try
                {
                    // Extract all settings separated by ':' character
                    string[] siteBindings = siteSetting.Split(':');
                    // Each line is read as "ip:port:host", e.g. "*:80:" gives IP "", port "80" and
                    // host "". Any parts after the third are ignored.
                    string siteIPAddress = siteBindings[0];
                    string sitePort = siteBindings[1];
                    string hostName = siteBindings[2];

                    // Find IP address that specific web site uses
                    if ((siteIPAddress == "*") || siteIPAddress == "0.0.0.0")
                    {
                        // If any web site uses all assigned or unassigned ip address the ip address 
                        // should be empty string
                        siteIPAddress = String.Empty;
                    }

                    // Check if specified site IP address, port and hostname are used by 
                    // any other web site on current host
                    if ((sitePort == port) &&
                        string.Equals(hostName, host, StringComparison.OrdinalIgnoreCase) &&
                        (siteIPAddress == ipAddressForSiteBinding))
                    {
                        // All three parts must match as strings, the host name in any case, for
                        // the binding to count as taken.
                        return false;
                    }
                }
                catch
                {
                    // A line with fewer than three parts throws on indexing. It is then reported
                    // as a clash rather than skipped.
                    return false;
                }
            }

            // Specified IP address, port and hostname are free to use
            return true;
        }

        /// <summary>
        /// Saves install settings related to this step.
        /// </summary>
        /// <param name="workflowAction">Type of the workflow step</param>
        public override void SaveInstallData(InstallWorkflowAction workflowAction)
        {
            // Save install directory path
            Form.Installer.Settings.DirectorySettings.InstallFolder = tbxInstallDirectory.Text;

            // Save instance name
            Form.Installer.Settings.IisSettings.InstanceName = tbxInstanceName.Text;

            // Save public site settings
            Form.Installer.Settings.IisSettings.SiteHost = tbxSiteHost.Text.Trim();
            Form.Installer.Settings.IisSettings.SitePort = tbxSitePort.Text.Trim();
            Form.Installer.Settings.IisSettings.SiteIPAddress = this.SiteIPAddress;

            // Save core site settings
            Form.Installer.Settings.IisSettings.CoreHost = tbxCoreHost.Text.Trim();
            Form.Installer.Settings.IisSettings.CorePort = tbxCorePort.Text.Trim();
            Form.Installer.Settings.IisSettings.CoreIPAddress = this.CoreIPAddress;
        }

        /// <summary>
        /// Display validation error to user.
        /// </summary>
        /// <param name="errorMessage">Error message to display to the user.</param>
        public override void ShowValidationError(string errorMessage)
        {
            // The validation is brought to an end since there is an error
            SetValidationState(false);

            // The state is reset before the base call shows the message, so the inputs are already
            // enabled when the user reads it.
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
            // The validation checks block the UI thread. This method only switches the visible
            // state around them.
            if (validating)
            {
                Form.UseWaitCursor = true;

                lblValidating.Visible = true;
                picBoxValidating.Visible = true;

                tbxInstallDirectory.Enabled = false;
                btnBrowse.Enabled = false;

                tbxInstanceName.Enabled = false;

                tbxSitePort.Enabled = false;
                cmbSiteIPAddresses.Enabled = false;
                tbxSiteHost.Enabled = false;

                // Called with no buttons during validation. The other branch restores the same set
                // that Initialize enables.
                Form.EnableButtons();
            }
            else
            {
                Form.UseWaitCursor = false;

                lblValidating.Visible = false;
                picBoxValidating.Visible = false;

                tbxInstallDirectory.Enabled = true;
                tbxInstanceName.Enabled = true;
                tbxSitePort.Enabled = true;
                cmbSiteIPAddresses.Enabled = true;
                tbxSiteHost.Enabled = true;
                btnBrowse.Enabled = true;

                Form.EnableButtons(InstallerButtonType.None,
                                                InstallerButtonType.Back,
                                                InstallerButtonType.Finish);
            }
        }

        /// <summary>
        /// Gets reference to IP addresses of current host (server)
        /// </summary>
        /// <returns>Reference to IP addresses of current host</returns>
        private static List<string> GetIPAddressList()
        {
            List<string> ipAddressList = new List<string>();

            // First add this item to point binding to all unassigned IP addresses
            ipAddressList.Add("(All Unassigned)");

            // Get IP addresses of current host (server) one by one and add them to collection
            foreach (IPAddress ipAddress in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                // Only IPv4 addresses, whose AddressFamily is InterNetwork, are offered.
                if (ipAddress.AddressFamily.ToString() == "InterNetwork")
                {
                    ipAddressList.Add(ipAddress.ToString());
                }
            }

            return ipAddressList;
        }

        #endregion

        #region Events

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (fbdInstallDirectory.ShowDialog() == DialogResult.OK)
            {
                // The path is taken only when the dialog is confirmed. On cancel the previous text
                // stays.
                tbxInstallDirectory.Text = fbdInstallDirectory.SelectedPath;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebSitesInfoStep));
            this.tbxInstallDirectory = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.fbdInstallDirectory = new System.Windows.Forms.FolderBrowserDialog();
            this.cmbSiteIPAddresses = new System.Windows.Forms.ComboBox();
            this.tbxSitePort = new System.Windows.Forms.TextBox();
            this.tbxSiteHost = new System.Windows.Forms.TextBox();
            this.tbxInstanceName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.picBoxValidating = new System.Windows.Forms.PictureBox();
            this.lblValidating = new System.Windows.Forms.Label();
            this.grpPublicSite = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cmbCoreIPAddresses = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbxCorePort = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbxCoreHost = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxValidating)).BeginInit();
            this.grpPublicSite.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbxInstallDirectory
            // 
            this.tbxInstallDirectory.Location = new System.Drawing.Point(214, 21);
            this.tbxInstallDirectory.Name = "tbxInstallDirectory";
            this.tbxInstallDirectory.Size = new System.Drawing.Size(359, 20);
            this.tbxInstallDirectory.TabIndex = 0;
            this.tbxInstallDirectory.Text = "c:\\wordframe";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(211, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(91, 14);
            this.label2.TabIndex = 4;
            this.label2.Text = "Destination folder";
            // 
            // btnBrowse
            // 
            this.btnBrowse.BackColor = System.Drawing.Color.Gainsboro;
            this.btnBrowse.Location = new System.Drawing.Point(579, 19);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(24, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = false;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // cmbSiteIPAddresses
            // 
            this.cmbSiteIPAddresses.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSiteIPAddresses.FormattingEnabled = true;
            this.cmbSiteIPAddresses.Location = new System.Drawing.Point(6, 71);
            this.cmbSiteIPAddresses.Name = "cmbSiteIPAddresses";
            this.cmbSiteIPAddresses.Size = new System.Drawing.Size(244, 23);
            this.cmbSiteIPAddresses.TabIndex = 1;
            // 
            // tbxSitePort
            // 
            this.tbxSitePort.Location = new System.Drawing.Point(281, 71);
            this.tbxSitePort.Name = "tbxSitePort";
            this.tbxSitePort.Size = new System.Drawing.Size(39, 21);
            this.tbxSitePort.TabIndex = 2;
            this.tbxSitePort.Text = "2010";
            // 
            // tbxSiteHost
            // 
            this.tbxSiteHost.Location = new System.Drawing.Point(6, 31);
            this.tbxSiteHost.Name = "tbxSiteHost";
            this.tbxSiteHost.Size = new System.Drawing.Size(353, 21);
            this.tbxSiteHost.TabIndex = 0;
            // 
            // tbxInstanceName
            // 
            this.tbxInstanceName.Location = new System.Drawing.Point(214, 66);
            this.tbxInstanceName.Name = "tbxInstanceName";
            this.tbxInstanceName.Size = new System.Drawing.Size(389, 20);
            this.tbxInstanceName.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(211, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(347, 28);
            this.label3.TabIndex = 38;
            this.label3.Text = "Instance name (used for instance folder, websites and app. pool name\r" +
    ")";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(127, 14);
            this.label1.TabIndex = 39;
            this.label1.Text = "Host name (not required)";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(3, 54);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(59, 14);
            this.label5.TabIndex = 40;
            this.label5.Text = "IP Address";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(278, 54);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 14);
            this.label4.TabIndex = 41;
            this.label4.Text = "Port";
            // 
            // picBoxValidating
            // 
            this.picBoxValidating.Image = global::LanteDex.WordFrame.Install.Properties.Resources.loadingAnimation;
            this.picBoxValidating.Location = new System.Drawing.Point(51, 196);
            this.picBoxValidating.Name = "picBoxValidating";
            this.picBoxValidating.Size = new System.Drawing.Size(54, 50);
            this.picBoxValidating.TabIndex = 28;
            this.picBoxValidating.TabStop = false;
            this.picBoxValidating.Visible = false;
            // 
            // lblValidating
            // 
            this.lblValidating.BackColor = System.Drawing.Color.Transparent;
            this.lblValidating.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblValidating.Location = new System.Drawing.Point(17, 249);
            this.lblValidating.Name = "lblValidating";
            this.lblValidating.Size = new System.Drawing.Size(130, 23);
            this.lblValidating.TabIndex = 29;
            this.lblValidating.Text = "Validating. Please wait...";
            this.lblValidating.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblValidating.Visible = false;
            // 
            // grpPublicSite
            // 
            this.grpPublicSite.BackColor = System.Drawing.Color.Transparent;
            this.grpPublicSite.Controls.Add(this.cmbSiteIPAddresses);
            this.grpPublicSite.Controls.Add(this.label1);
            this.grpPublicSite.Controls.Add(this.tbxSitePort);
            this.grpPublicSite.Controls.Add(this.label5);
            this.grpPublicSite.Controls.Add(this.tbxSiteHost);
            this.grpPublicSite.Controls.Add(this.label4);
            this.grpPublicSite.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpPublicSite.Location = new System.Drawing.Point(214, 93);
            this.grpPublicSite.Name = "grpPublicSite";
            this.grpPublicSite.Size = new System.Drawing.Size(389, 108);
            this.grpPublicSite.TabIndex = 3;
            this.grpPublicSite.TabStop = false;
            this.grpPublicSite.Text = "Public site settings";
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.Color.Transparent;
            this.groupBox2.Controls.Add(this.cmbCoreIPAddresses);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.tbxCorePort);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.tbxCoreHost);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(214, 207);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(389, 108);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Core site settings";
            // 
            // cmbCoreIPAddresses
            // 
            this.cmbCoreIPAddresses.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCoreIPAddresses.FormattingEnabled = true;
            this.cmbCoreIPAddresses.Location = new System.Drawing.Point(6, 73);
            this.cmbCoreIPAddresses.Name = "cmbCoreIPAddresses";
            this.cmbCoreIPAddresses.Size = new System.Drawing.Size(244, 23);
            this.cmbCoreIPAddresses.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(3, 17);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(127, 14);
            this.label6.TabIndex = 39;
            this.label6.Text = "Host name (not required)";
            // 
            // tbxCorePort
            // 
            this.tbxCorePort.Location = new System.Drawing.Point(281, 74);
            this.tbxCorePort.Name = "tbxCorePort";
            this.tbxCorePort.Size = new System.Drawing.Size(39, 21);
            this.tbxCorePort.TabIndex = 2;
            this.tbxCorePort.Text = "2011";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(3, 56);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(59, 14);
            this.label7.TabIndex = 40;
            this.label7.Text = "IP Address";
            // 
            // tbxCoreHost
            // 
            this.tbxCoreHost.Location = new System.Drawing.Point(6, 33);
            this.tbxCoreHost.Name = "tbxCoreHost";
            this.tbxCoreHost.Size = new System.Drawing.Size(353, 21);
            this.tbxCoreHost.TabIndex = 0;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(278, 56);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(26, 14);
            this.label8.TabIndex = 41;
            this.label8.Text = "Port";
            // 
            // WebSitesInfoStep
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.grpPublicSite);
            this.Controls.Add(this.tbxInstanceName);
            this.Controls.Add(this.lblValidating);
            this.Controls.Add(this.picBoxValidating);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.tbxInstallDirectory);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Name = "WebSitesInfoStep";
            this.Size = new System.Drawing.Size(658, 322);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxValidating)).EndInit();
            this.grpPublicSite.ResumeLayout(false);
            this.grpPublicSite.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
