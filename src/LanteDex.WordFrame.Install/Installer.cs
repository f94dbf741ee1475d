/*
 * Runs a step-by-step installer wizard and then performs the installation it configures.
 * Initialize creates the shared settings and managers, builds four ordered lists of step controls,
 * shows the first step and wires the form's buttons to navigation handlers. Navigation walks the
 * shared initial list first, then the list chosen by Settings.InstallType, and validates and saves
 * the current step before switching. DoInstall, or DoInstallAgent for agent installs, then uses
 * the collected settings to prepare IIS, folders, the agent service, an optional SQL login and the
 * restored preset.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using LanteDex.WordFrame.Install.IIS;
using LanteDex.WordFrame.Install.IO;
using LanteDex.WordFrame.Install.Service;
using LanteDex.WordFrame.Install.UI;
using LanteDex.WordFrame.Install.UI.Controls;

using LanteDex.WordFrame.Install.UI.Steps;
using LanteDex.WordFrame.Install.Properties;

using LanteDex.WordFrame.Presets;

namespace LanteDex.WordFrame.Install
{
    internal class Installer
    {
        #region Static Initialization

        /// <summary>
        /// Only the major version is used in the shown code, where it is passed when the web preset
        /// manager is created.
        /// </summary>
        internal const int INSTALLER_MAJOR_VERSION = 1;
        internal const int INSTALLER_MINOR_VERSION = 0;
        internal const int INSTALLER_RELEASE_VERSION = 9;

        /// <summary>
        /// Set by Initialize to the instance being initialized, so it stays null until Initialize
        /// has run.
        /// </summary>
        public static Installer Current { get; set; }

        #endregion

        #region Initialization Methods

        public IisManagement IisManager { get; set; }
        public AgentServiceManager AgentServiceManager { get; set; }

        public WebInstallPresetManager WebInstallPresetManager { get; set; }
        public InstallSettings Settings { get; set; }

        public InstallerForm InstallerForm { get; set; }

        /// <summary>
        /// Settings must exist before the preset manager is created, because its cache path is read
        /// from Settings.DirectorySettings. The step controls and form wiring come last, once every
        /// manager is in place.
        /// </summary>
        public void Initialize(InstallerForm form)
        {
            Current = this;
            Settings = new InstallSettings();
            IisManager = IisManagement.CreateManager();
            AgentServiceManager = new AgentServiceManager();

            // Built from the preset repository URL in the application settings, the installer
            // major version and the local preset cache folder.
            WebInstallPresetManager = WebInstallPresetManager.CreateManager(Properties.Settings.Default.PresetRepositoryUrl,
                INSTALLER_MAJOR_VERSION, Settings.DirectorySettings.PresetLocalCachePath);

            SetupFormControlsAndEvents(form);
        }

        /// <summary>
        /// Stores the form, builds the step lists, shows the first step and only then subscribes
        /// the button handlers.
        /// </summary>
        private void SetupFormControlsAndEvents(InstallerForm form)
        {
            InstallerForm = form;
            InitializeStepControls();

            // Forced to true on every run, overriding whatever InstallSettings holds at this
            // point.
            Settings.IisSettings.CreateWebSitesInsteadOfApplications = true;

            // At this point currentStepControl is the first initial step, chosen at the end of
            // InitializeStepControls.
            InstallerForm.SetActiveStepControl(currentStepControl, InstallWorkflowAction.MoveForward);

            // Register Form Events.
            InstallerForm.NextButtonClick += new InstallerForm.ButtonClickDelegate(NextButtonClick);
            InstallerForm.BackButtonClick += new InstallerForm.ButtonClickDelegate(BackButtonClick);
            InstallerForm.FinishButtonClick += new InstallerForm.ButtonClickDelegate(FinishButtonClick);
            InstallerForm.CancelButtonClick += new InstallerForm.ButtonClickDelegate(CancelButtonClick);
            InstallerForm.ExitButtonClick += new InstallerForm.ButtonClickDelegate(ExitButtonClick);

        }

        /// <summary>
        /// Each list holds the steps of one path in display order. Step types shared by several
        /// paths get a separate instance in each list, because navigation finds the current step by
        /// reference.
        /// </summary>
        List<StepControl> initialStepControls;
        List<StepControl> localInstallStepControls;
        List<StepControl> webInstallStepControls;
        List<StepControl> agentInstallStepControls;
        StepControl currentStepControl = null;

        /// <summary>
        /// Order within each list is the navigation order. Each type-specific list ends with an
        /// InstallFailedStep, and SetToInstallationFailedStep relies on that last position.
        /// </summary>
        private void InitializeStepControls()
        {
            initialStepControls = new List<StepControl>();
            localInstallStepControls = new List<StepControl>();
            webInstallStepControls = new List<StepControl>();
            agentInstallStepControls = new List<StepControl>();

            // InstallTypeSelectionStep is the last initial step; moving forward from it switches
            // navigation to the list for the chosen install type.
            initialStepControls.Add(CreateStepControl(typeof(TermsStep)));
            initialStepControls.Add(CreateStepControl(typeof(PresetsServiceConnectStep)));
            initialStepControls.Add(CreateStepControl(typeof(InstallTypeSelectionStep)));


            webInstallStepControls.Add(CreateStepControl(typeof(PresetSelectionStep)));
            webInstallStepControls.Add(CreateStepControl(typeof(DownloadPresetStep)));

            webInstallStepControls.Add(CreateStepControl(typeof(DatabaseInfoStep)));
            webInstallStepControls.Add(CreateStepControl(typeof(WebSitesInfoStep)));
            webInstallStepControls.Add(CreateStepControl(typeof(WebApplicationsInfoStep)));

            webInstallStepControls.Add(CreateStepControl(typeof(InstallingStep)));
            webInstallStepControls.Add(CreateStepControl(typeof(InstalledStep)));
            webInstallStepControls.Add(CreateStepControl(typeof(InstallFailedStep)));

            

            localInstallStepControls.Add(CreateStepControl(typeof(LocalPresetFileSelectionStep)));
            localInstallStepControls.Add(CreateStepControl(typeof(LocalPresetSelectionStep)));
            
            localInstallStepControls.Add(CreateStepControl(typeof(DatabaseInfoStep)));
            localInstallStepControls.Add(CreateStepControl(typeof(WebSitesInfoStep)));
            localInstallStepControls.Add(CreateStepControl(typeof(WebApplicationsInfoStep)));

            localInstallStepControls.Add(CreateStepControl(typeof(InstallingStep)));
            localInstallStepControls.Add(CreateStepControl(typeof(InstalledStep)));
            localInstallStepControls.Add(CreateStepControl(typeof(InstallFailedStep)));

            
            agentInstallStepControls.Add(CreateStepControl(typeof(AgentInstallingStep)));
            agentInstallStepControls.Add(CreateStepControl(typeof(AgentInstalledStep)));
            agentInstallStepControls.Add(CreateStepControl(typeof(InstallFailedStep)));

            // currentStepControl is still null here, so this returns the first initial step.
            currentStepControl = GetNextStepControl();
        }

        #endregion

        #region Step Management Methods

        /// <summary>
        /// Uses the public parameterless constructor found through reflection. If a type has none,
        /// GetConstructor returns null and the Invoke call throws; a type not derived from
        /// StepControl fails the cast.
        /// </summary>
        public StepControl CreateStepControl(Type controlType)
        {
            System.Reflection.ConstructorInfo constructor = controlType.GetConstructor(new Type[] { });
            StepControl stepControl = (StepControl)constructor.Invoke(new object[] { });

            // Set It Up
            stepControl.Dock = System.Windows.Forms.DockStyle.Fill;
            // Dock is set to Fill so the step fills the area the form places it in.
            return stepControl;

        }

        /// <summary>
        /// Looks for the current step in the initial list and returns the entry after it. If the
        /// current step is the last initial step, or is not in that list, the search moves to the
        /// list for Settings.InstallType. Example: at InstallTypeSelectionStep (index 2) indx
        /// becomes 3, which is past the end, so with Web chosen the web list is searched, the step
        /// is not found, and PresetSelectionStep is returned.
        /// </summary>
        public StepControl GetNextStepControl()
        {
            int indx = int.MaxValue;

            if (currentStepControl == null)
            {
                return initialStepControls[0];
            }
            else
            {
                for (int c = 0; c < initialStepControls.Count; c++)
                {
                    if (initialStepControls[c] == currentStepControl)
                    {
                        indx = c + 1;

                        break;
                    }
                }
            }

            // True both when the current step was the last initial entry and when it was not
            // found, since indx then keeps int.MaxValue.
            if (indx > initialStepControls.Count - 1)
            {
                // We've completed the Shared Initial Step Collection - now switch to Install Type Specific Collection

                switch (Settings.InstallType)
                {
                    case InstallType.Local:

                        indx = int.MaxValue;

                        for (int c = 0; c < localInstallStepControls.Count; c++)
                        {
                            if (localInstallStepControls[c] == currentStepControl)
                            {
                                indx = c + 1;

                                break;
                            }
                        }

                        // Covers the first entry into this list (step not found) and a move past
                        // the end. Example: from InstallFailedStep at index 7, indx 8 exceeds 7
                        // and wraps to 0.
                        if (indx > localInstallStepControls.Count - 1)
                        {
                            indx = 0;
                        }
                        return localInstallStepControls[indx];


                    case InstallType.Web:

                        indx = int.MaxValue;

                        for (int c = 0; c < webInstallStepControls.Count; c++)
                        {
                            if (webInstallStepControls[c] == currentStepControl)
                            {
                                indx = c + 1;

                                break;
                            }
                        }

                        if (indx > webInstallStepControls.Count - 1)
                        {
                            indx = 0;
                        }

                        return webInstallStepControls[indx];

                    case InstallType.Agent:

                        indx = int.MaxValue;

                        for (int c = 0; c < agentInstallStepControls.Count; c++)
                        {
                            if (agentInstallStepControls[c] == currentStepControl)
                            {
                                indx = c + 1;

                                break;
                            }
                        }

                        if (indx > agentInstallStepControls.Count - 1)
                        {
                            indx = 0;
                        }

                        return agentInstallStepControls[indx];

                    // For any other install type the wizard stays on the last initial step,
                    // InstallTypeSelectionStep.
                    default:
                        indx = initialStepControls.Count - 1;
                        break;
                }

            }

            return initialStepControls[indx];

        }

        /// <summary>
        /// Mirrors GetNextStepControl. A step found in the initial list at index 1 or more returns
        /// the one before it; otherwise the type-specific list is searched and its previous entry
        /// is returned.
        /// </summary>
        public StepControl GetPreviousStepControl()
        {
            int indx = -1;

            for (int c = 0; c < initialStepControls.Count; c++)
            {
                if (initialStepControls[c] == currentStepControl)
                {
                    indx = c - 1;

                    break;
                }
            }

            if (indx < 0)
            {
                switch (Settings.InstallType)
                {
                    case InstallType.Local:
                        indx = -1;

                        for (int c = 0; c < localInstallStepControls.Count; c++)
                        {
                            if (localInstallStepControls[c] == currentStepControl)
                            {
                                indx = c - 1;

                                break;
                            }
                        }


                        // The first step of a type list (index 0 gives -1) steps back to the last
                        // initial step, InstallTypeSelectionStep.
                        if (indx < 0)
                        {
                            indx = initialStepControls.Count - 1;
                            return initialStepControls[indx];
                        }
                        else
                        {
                            return localInstallStepControls[indx];
                        }
                    case InstallType.Web:
                        indx = -1;

                        for (int c = 0; c < webInstallStepControls.Count; c++)
                        {
                            if (webInstallStepControls[c] == currentStepControl)
                            {
                                indx = c - 1;

                                break;
                            }
                        }


                        if (indx < 0)
                        {
                            indx = initialStepControls.Count - 1;
                            return initialStepControls[indx];
                        }
                        else
                        {
                            return webInstallStepControls[indx];
                        }

                    case InstallType.Agent:
                        indx = -1;

                        for (int c = 0; c < agentInstallStepControls.Count; c++)
                        {
                            if (agentInstallStepControls[c] == currentStepControl)
                            {
                                indx = c - 1;

                                break;
                            }
                        }


                        if (indx < 0)
                        {
                            indx = initialStepControls.Count - 1;
                            return initialStepControls[indx];
                        }
                        else
                        {
                            return agentInstallStepControls[indx];
                        }


                    // For any other install type the result is the first initial step.
                    default:
                        indx = 0;
                        break;
                }
            }

            return initialStepControls[indx];

        }

        /// <summary>
        /// The step must accept its data before anything changes; if validation fails the current
        /// step stays shown. Saving comes before GetNextStepControl, which reads
        /// Settings.InstallType, so whatever the current step saves is applied when the next step
        /// is chosen.
        /// </summary>
        public void MoveToNextStep()
        {
            if (currentStepControl.ValidateInstallData(InstallWorkflowAction.MoveForward))
            {
                currentStepControl.SaveInstallData(InstallWorkflowAction.MoveForward);

                currentStepControl = GetNextStepControl();

                InstallerForm.SetActiveStepControl(currentStepControl, InstallWorkflowAction.MoveForward);
            }
        }

        /// <summary>
        /// Moving back also validates and saves, passing MoveBackward so each step can decide what
        /// it requires in that direction.
        /// </summary>
        public void MoveToPreviousStep()
        {
            if (currentStepControl.ValidateInstallData(InstallWorkflowAction.MoveBackward))
            {
                currentStepControl.SaveInstallData(InstallWorkflowAction.MoveBackward);

                currentStepControl = GetPreviousStepControl();

                InstallerForm.SetActiveStepControl(currentStepControl, InstallWorkflowAction.MoveBackward);
            }
        }

        /// <summary>
        /// Closes only the installer form, while the exit handler below ends the whole application.
        /// </summary>
        private void CancelButtonClick()
        {
            InstallerForm.Close();
        }

        private void ExitButtonClick()
        {
            // Just close the app.
            Tracer.WriteLine("Exiting platform installer.");
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Follows the same validate, save and advance sequence as the Next button.
        /// </summary>
        private void FinishButtonClick()
        {
            if (currentStepControl.ValidateInstallData(InstallWorkflowAction.MoveForward))
            {
                currentStepControl.SaveInstallData(InstallWorkflowAction.MoveForward);

                currentStepControl = GetNextStepControl();

                InstallerForm.SetActiveStepControl(currentStepControl, InstallWorkflowAction.MoveForward);
            }
        }

        /// <summary>
        /// Jumps straight to the failure step without validating or saving the current step. Each
        /// type list ends with InstallFailedStep, so the last entry is taken; an unknown type shows
        /// the last initial step.
        /// </summary>
        public void SetToInstallationFailedStep()
        {
            switch (Settings.InstallType)
            {
                case InstallType.Local:
                    currentStepControl = localInstallStepControls[localInstallStepControls.Count - 1];
                    break;
                case InstallType.Web:
                    currentStepControl = webInstallStepControls[webInstallStepControls.Count - 1];
                    break;
                case InstallType.Agent:
                    currentStepControl = agentInstallStepControls[agentInstallStepControls.Count - 1];
                    break;
                default:
                    currentStepControl = initialStepControls[initialStepControls.Count - 1];
                    break;
            }

            InstallerForm.SetActiveStepControl(currentStepControl, InstallWorkflowAction.MoveForward);
        }

        #endregion

        #region Event Handling Methods

        private void BackButtonClick()
        {
            MoveToPreviousStep();
        }

        private void NextButtonClick()
        {
            MoveToNextStep();
        }

        #endregion

        #region Actual Logic Methods

        /// <summary>
        /// Agent installs only ensure the agent service is installed and started; no IIS, database
        /// or preset work is done.
        /// </summary>
        internal void DoInstallAgent()
        {
            Tracer.WriteLine("Starting agent install process.");

            AgentServiceManager.CheckInstallStartAgentService();

            Tracer.WriteLine("Agent install process finished successfully.");
        }

        /// <summary>
        /// Runs the install steps in a fixed order with no exception handling here, so a failure
        /// propagates to the caller and any steps already done are not undone in this method.
        /// </summary>
        internal void DoInstall()
        {
            Tracer.WriteLine("Starting install process.");

            // IIS Naming Prefix.
            IisSettings iisSettings = Settings.IisSettings;
            string IisPrefix = iisSettings.InstanceName;

            // A separate manager instance from the same factory used in Initialize.
            IisManagement iisManager = IisManagement.CreateManager();

            //// We need ASP.NET 4.
            Tracer.WriteLine("Enable ASP.NET 4 if not enabled.");
            // ASP.NET is enabled before any site is created.
            iisManager.EnableAspNetExtension();

            //// Install WordFrame Agent.
            AgentServiceManager.CheckInstallStartAgentService();

            //// Setup folders..
            Tracer.WriteLine("Starting setup of the destination folders.");
            // Folders are prepared before the sites, which point at the site and core root
            // folders.
            FileSystemManager.SetupInstallDirectories(Settings);
            Tracer.WriteLine("The destination folders has been setup successfully.");

            //// Setup the site application pools..
            string PublicSiteAppPoolName = IisPrefix + IisSettings.SITE_NAME_SUFFIX;
            // With InstanceName "Demo" the pools are "DemoWFISite" and "DemoWFICore". The sites
            // below get the same names, FullSiteName and FullCoreName.
            string CoreSiteAppPool = IisPrefix + IisSettings.CORE_NAME_SUFFIX;

            Tracer.WriteLine(string.Format("Start creating IIS application pool '{0}'", PublicSiteAppPoolName));
            // Pools come before the sites because CreateSite takes the pool name.
            iisManager.CreateAppPool(PublicSiteAppPoolName);
            Tracer.WriteLine("The application pool has been created successfully");

            Tracer.WriteLine(string.Format("Start creating IIS application pool '{0}'", CoreSiteAppPool));
            iisManager.CreateAppPool(CoreSiteAppPool);
            Tracer.WriteLine("The application pool has been created successfully");


            //// Setup the sites
            Tracer.WriteLine("Starting creation of the web sites.");

            // Create the public web site.

            Tracer.WriteLine(string.Format("Start creating public web site '{0}'", iisSettings.FullSiteName));

            // The public site binds to its host, port and IP address and serves the site root
            // folder.
            iisManager.CreateSite(iisSettings.FullSiteName, iisSettings.SiteHost, iisSettings.SitePort,
                iisSettings.SiteIPAddress, PublicSiteAppPoolName, Settings.DirectorySettings.WFISiteRootFolder);
            
            Tracer.WriteLine(string.Format("The public web site '{0}' has been created successfully.", iisSettings.FullSiteName));

            // Create the core Web Site
            Tracer.WriteLine(string.Format("Start creating administrative web site '{0}'", iisSettings.FullCoreName));
            // The administrative site uses the core bindings, the core pool and the core root
            // folder.
            iisManager.CreateSite(iisSettings.FullCoreName, iisSettings.CoreHost, iisSettings.CorePort,
                iisSettings.CoreIPAddress, CoreSiteAppPool, Settings.DirectorySettings.WFICoreRootFolder);
            Tracer.WriteLine(string.Format("The administrative web site '{0}' has been created successfully.", iisSettings.FullCoreName));

            // Create a new DB Login if needed.
            if (Settings.DatabaseSettings.CreateNewDatabaseUser)
            {
                Tracer.WriteLine(string.Format("Start creating new database user login account '{0}'", Settings.DatabaseSettings.NewUserUsername));
                // Runs with the main connection string, whose login therefore needs rights to
                // create logins and grant server roles.
                CreateNewSysAdminDBUser(Settings.DatabaseSettings.ConnectionString,
                    Settings.DatabaseSettings.NewUserUsername, Settings.DatabaseSettings.NewUserPassword);
                Tracer.WriteLine(string.Format("The new database user login account '{0}' has been created successfully", Settings.DatabaseSettings.NewUserUsername));
            }

            // Install the template.
            Tracer.WriteLine("Initializing template file manager.");
            PresetManager presetManager = new PresetManager();

            // Restore the template.
            PresetInfo restoredPresetInfo = Settings.WebSelectedPreset != null ? Settings.WebSelectedPreset.PresetInfo : Settings.LocalSelectedPreset.PresetInfo;
            // These flags request a file-system restore and connection strings reset to the core.
            restoredPresetInfo.ShouldRestoreFileSystem = true;
            restoredPresetInfo.ResetConnectionStringsToCore = true;

            restoredPresetInfo.CoreRoot = Settings.DirectorySettings.WFICoreRootFolder;
            restoredPresetInfo.SiteRoot = Settings.DirectorySettings.WFISiteRootFolder;

            // The restored preset is told the public and administrative URLs taken from the IIS
            // settings.
            restoredPresetInfo.WWWSiteRoot = Settings.IisSettings.SiteUrl;
            restoredPresetInfo.WWWCoreRoot = Settings.IisSettings.CoreUrl;

            // A new key is added to the preset's connection-string table, and every database below
            // is pointed at it, so all restored databases share one connection string.
            Guid newConnStrID = Guid.NewGuid();

            string connectionString = Settings.DatabaseSettings.ConnectionString;
            if (Settings.DatabaseSettings.CreateNewDatabaseUser)
            {
                // When a new login was created above, the restored databases connect with that
                // login instead of the main one.
                connectionString = Settings.DatabaseSettings.NewUserConnectionString;
            }

            restoredPresetInfo.SqlConnectionStringsTable[newConnStrID] = connectionString;

            foreach (DatabaseInfo databaseInfo in restoredPresetInfo.DatabaseInfoCollection)
            {
                databaseInfo.SqlConnectionStringID = newConnStrID;
                // The configured prefix goes before each original name: prefix "Test_" with
                // database "Content" restores as "Test_Content".
                databaseInfo.RestoreAsDatabaseName = Settings.DatabaseSettings.DatabaseNamesPrefix + databaseInfo.DatabaseName;
            }

            Tracer.WriteLine(string.Format("Starting installation of the template '{0}'.", restoredPresetInfo.Name));
            presetManager.RestorePreset(restoredPresetInfo);

            Tracer.WriteLine(string.Format("The template '{0}' has been installed successfully.", restoredPresetInfo.Name));
        }

        /// <summary>
        /// Creates a SQL Server login with tempdb as its default database, then adds it to the
        /// sysadmin server role. Values travel as parameters, and null arguments are sent as
        /// DBNull.
        /// </summary>
        private static void CreateNewSysAdminDBUser(string connectionString, string username, string password)
        {
            SqlConnection connection = new SqlConnection(connectionString);

            try
            {

                connection.Open();

                //create login command
                string commandText = "exec sp_addlogin @loginame=@login, @passwd=@password, @defdb='tempdb'";
                SqlCommand command = new SqlCommand(commandText, connection);
                command.CommandType = System.Data.CommandType.Text;
                command.Parameters.AddWithValue("@login", (object)username ?? DBNull.Value);
                command.Parameters.AddWithValue("@password", (object)password ?? DBNull.Value);

                command.ExecuteNonQuery();

                // The second command reuses the same open connection, so the login created by the
                // first call already exists when the role is granted.
                commandText = "EXEC sp_addsrvrolemember @loginame = @login, @rolename = N'sysadmin'";
                command = new SqlCommand(commandText, connection);
                command.Parameters.AddWithValue("@login", (object)username ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
            finally
            {
                // Closes only when Open succeeded; if Open threw, the state is not Open and
                // nothing is closed.
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion
    }
}
