using System;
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

        [Fact]
        public void DatabaseStepRefusesEmptyPasswordBeforeTryingTheServer()
        {
            // A new step holds a server and a login but no password. The server is tried only
            // through the form's settings, which this step doesn't have.
            var step = new DatabaseInfoStepRecorder();

            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Equal("SQL server login password is not specified.", step.Error);
            Assert.True(step.ValidateInstallData(InstallWorkflowAction.MoveBackward));
        }

        [Fact]
        public void DatabaseStepFillsTheSettingsOnlyForALoginTheServerAccepts()
        {
            // Against the SQL Server stand-in that test.sh starts (stubs/env.sh).
            var form = new InstallerForm();
            form.Installer = new Installer();
            form.Installer.Initialize(form);
            var step = new DatabaseInfoStepRecorder();
            step.Initialize(form, InstallWorkflowAction.MoveForward);
            InstallerTests.Field<TextBox>(step, "tbxSqlServer").Text = "127.0.0.1," + (Environment.GetEnvironmentVariable("WF_SQL_PORT") ?? "14330");
            InstallerTests.Field<TextBox>(step, "tbxDatabasePrefix").Text = "Demo_";

            InstallerTests.Field<TextBox>(step, "tbxPassword").Text = "wrong-password";
            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Contains("Login failed for user 'sa'.", step.Error);

            InstallerTests.Field<TextBox>(step, "tbxPassword").Text = Environment.GetEnvironmentVariable("WF_SA_PASSWORD") ?? "StandIn-sa-1";
            Assert.True(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            DatabaseSettings settings = form.Installer.Settings.DatabaseSettings;
            Assert.Equal("sa", settings.Username);
            Assert.Equal("Demo_", settings.DatabaseNamesPrefix);
            Assert.False(settings.CreateNewDatabaseUser);
        }

        [Fact]
        public void PresetStepRefusesNextWithNoTemplateChosen()
        {
            var step = new PresetSelectionStepRecorder();

            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Equal("Select the WordFrame template you want to install.", step.Error);
        }
    }
}
