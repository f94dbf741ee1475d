/*
 * Tests the checks of the template choice, local template file, install type and database steps.
 * Each recorder subclass overrides ShowValidationError to keep the message in Error instead of
 * showing a box that waits for a click. NewWizard wires a form and an Installer together so a step
 * can be initialized against it. Tests fill the step's private controls through
 * InstallerTests.Field, then call ValidateInstallData and SaveInstallData and check Error or the
 * installer's settings. Steps whose checks don't reach the form are used without Initialize.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI;
using LanteDex.WordFrame.Install.UI.Steps;
using Xunit;

namespace LanteDex.WordFrame.Install.Tests
{
    /// <summary>
    /// The checks of the preset choice and database steps. The steps are kept from showing their
    /// message box, which would wait for a click, by recording the message instead.
    /// </summary>
    [Collection("windir")]
    public class StepsTests
    {
        /// <summary>
        /// Error holds the last message shown and stays null until a check fails.
        /// </summary>
        private class DatabaseInfoStepRecorder : DatabaseInfoStep
        {
            public string Error;
            public override void ShowValidationError(string errorMessage) { Error = errorMessage; }
        }

        private class PresetSelectionStepRecorder : PresetSelectionStep
        {
            public string Error;
            public override void ShowValidationError(string errorMessage) { Error = errorMessage; }
        }

        private class LocalPresetFileSelectionStepRecorder : LocalPresetFileSelectionStep
        {
            public string Error;
            public override void ShowValidationError(string errorMessage) { Error = errorMessage; }
        }

        /// <summary>
        /// The same wiring as InstallerTests' constructor; WebSitesInfoStepTests uses it as well.
        /// </summary>
        internal static InstallerForm NewWizard()
        {
            var form = new InstallerForm();
            form.Installer = new Installer();
            form.Installer.Initialize(form);
            return form;
        }

        [Fact]
        public void InstallTypeStepHidesWhatCantApplyWithItsInfoLine()
        {
            // Not connected to the repository, and no agent in the setup folder beside the installer.
            InstallerForm form = NewWizard();
            var step = new InstallTypeSelectionStep();
            // Without a repository connection the web choice is hidden, and without an agent setup
            // the agent choice is hidden; each is replaced by its info line.
            step.Initialize(form, InstallWorkflowAction.MoveForward);

            Assert.False(InstallerTests.Field<RadioButton>(step, "rbtnWebInstall").Visible);
            Assert.True(InstallerTests.Field<Label>(step, "lblInfo1").Visible);
            Assert.False(InstallerTests.Field<RadioButton>(step, "rbtnAgent").Visible);
            Assert.True(InstallerTests.Field<Label>(step, "lblInfo2").Visible);
            // Local is the only choice left, and it is checked already.
            Assert.True(InstallerTests.Field<RadioButton>(step, "rbtnLocalInstall").Checked);
            step.SaveInstallData(InstallWorkflowAction.MoveForward);
            Assert.Equal(InstallType.Local, form.Installer.Settings.InstallType);
        }

        [Fact]
        public void LocalTemplateStepRefusesAnEmptyPathAndAFileThatIsNoTemplate()
        {
            InstallerForm form = NewWizard();
            var step = new LocalPresetFileSelectionStepRecorder();
            step.Initialize(form, InstallWorkflowAction.MoveForward);
            TextBox file = InstallerTests.Field<TextBox>(step, "tbxPresetFile");
            // GetTempFileName creates an empty file; text is written so it exists but isn't a
            // template.
            string notTemplate = Path.GetTempFileName();
            File.WriteAllText(notTemplate, "not a template");

            // The path box is still empty after Initialize.
            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Equal("The template file is not specified.", step.Error);
            file.Text = notTemplate;
            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Equal("The specified template file is not a valid WordFrame integra template.", step.Error);

            // A template of the repository stand-in that test.sh starts.
            file.Text = Path.Combine(Environment.GetEnvironmentVariable("WF_REPOSITORY") ?? Path.Combine(Environment.GetEnvironmentVariable("WF_SCRATCH"), "repository"), "blog.wfibackup");
            // Validation passes for a real template, and saving reads its name into the settings.
            Assert.True(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            step.SaveInstallData(InstallWorkflowAction.MoveForward);
            Assert.Equal("Sample blog", form.Installer.Settings.LocalSelectedPreset.Name);
            File.Delete(notTemplate);
        }

        [Fact]
        public void DatabaseStepRefusesEmptyPasswordBeforeTryingTheServer()
        {
            // A new step holds a server and a login but no password. The server is tried only
            // through the form's settings, which this step doesn't have.
            var step = new DatabaseInfoStepRecorder();

            // Validation fails on the missing password before any attempt to reach a server.
            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Equal("SQL server login password is not specified.", step.Error);
            // Going back isn't blocked by the same missing password.
            Assert.True(step.ValidateInstallData(InstallWorkflowAction.MoveBackward));
        }

        [Fact]
        public void DatabaseStepFillsTheSettingsOnlyForALoginTheServerAccepts()
        {
            // Against the SQL Server stand-in that test.sh starts (stubs/env.sh).
            InstallerForm form = NewWizard();
            var step = new DatabaseInfoStepRecorder();
            step.Initialize(form, InstallWorkflowAction.MoveForward);
            // SQL Server takes a port after a comma in the server name.
            InstallerTests.Field<TextBox>(step, "tbxSqlServer").Text = "127.0.0.1," + (Environment.GetEnvironmentVariable("WF_SQL_PORT") ?? "14330");
            InstallerTests.Field<TextBox>(step, "tbxDatabasePrefix").Text = "Demo_";

            InstallerTests.Field<TextBox>(step, "tbxPassword").Text = "wrong-password";
            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            // The server's own login error is passed on in the message.
            Assert.Contains("Login failed for user 'sa'.", step.Error);

            InstallerTests.Field<TextBox>(step, "tbxPassword").Text = Environment.GetEnvironmentVariable("WF_SA_PASSWORD") ?? "StandIn-sa-1";
            Assert.True(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            DatabaseSettings settings = form.Installer.Settings.DatabaseSettings;
            // sa is the login the new step starts with; only the server, prefix and password were
            // set.
            Assert.Equal("sa", settings.Username);
            Assert.Equal("Demo_", settings.DatabaseNamesPrefix);
            Assert.False(settings.CreateNewDatabaseUser);
        }

        [Fact]
        public void PresetStepRefusesNextWithNoTemplateChosen()
        {
            // Without Initialize nothing is selected, so Next is refused with the selection
            // message.
            var step = new PresetSelectionStepRecorder();

            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Equal("Select the WordFrame template you want to install.", step.Error);
        }
    }
}
