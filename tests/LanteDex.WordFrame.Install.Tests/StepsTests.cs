using LanteDex.WordFrame.Install.UI.Steps;
using Xunit;

namespace LanteDex.WordFrame.Install.Tests
{
    /// <summary>
    /// The checks of the preset choice and database steps. The steps are kept from showing their
    /// message box, which would wait for a click, by recording the message instead.
    /// </summary>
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
        public void PresetStepRefusesNextWithNoTemplateChosen()
        {
            var step = new PresetSelectionStepRecorder();

            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Equal("Select the WordFrame template you want to install.", step.Error);
        }
    }
}
