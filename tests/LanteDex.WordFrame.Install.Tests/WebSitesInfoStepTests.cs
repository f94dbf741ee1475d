/*
 * Tests WebSitesInfoStep's checks against a fresh copy of the IIS configuration for each test.
 * xUnit makes a new instance for each test, so the constructor gives every test its own scratch
 * windir and a step initialized in a new wizard. The step is then filled with valid values, and
 * each test changes some of them. Set writes a text box of the step through reflection. The
 * recorder keeps the last validation message in Error.
 */
using System.IO;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.IIS.V7;
using LanteDex.WordFrame.Install.UI;
using LanteDex.WordFrame.Install.UI.Steps;
using Xunit;

namespace LanteDex.WordFrame.Install.Tests
{
    /// <summary>
    /// WebSitesInfoStep's checks against the IIS stand-in, in a wizard set up as the program sets it
    /// up. The step records its message instead of showing a box that would wait for a click.
    /// </summary>
    [Collection("windir")]
    public class WebSitesInfoStepTests
    {
        private class WebSitesInfoStepRecorder : WebSitesInfoStep
        {
            public string Error;
            public override void ShowValidationError(string errorMessage) { Error = errorMessage; }
        }

        private readonly WebSitesInfoStepRecorder step = new WebSitesInfoStepRecorder();

        public WebSitesInfoStepTests()
        {
            // Each test gets a fresh copy, so a site made by one test isn't seen by another.
            IisTests.UseScratchWindir();
            step.Initialize(StepsTests.NewWizard(), InstallWorkflowAction.MoveForward);

            // The ports keep the values Initialize gave them.
            Set("tbxInstallDirectory", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            Set("tbxInstanceName", "Demo");
            Set("tbxSiteHost", "site.example");
            Set("tbxCoreHost", "core.example");
        }

        private void Set(string textBox, string text)
        {
            InstallerTests.Field<TextBox>(step, textBox).Text = text;
        }

        [Fact]
        public void AcceptsFreeSettings()
        {
            // The spaces test that the checks trim the port.
            Set("tbxSitePort", " 2020 ");
            Assert.True(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Null(step.Error);

            // The checks trim the port, and the binding is saved as checked.
            step.SaveInstallData(InstallWorkflowAction.MoveForward);
            Assert.Equal("2020", step.Form.Installer.Settings.IisSettings.SitePort);
        }

        [Theory]
        [InlineData("The instance name is not valid.", "tbxInstanceName", "my-site")]
        [InlineData("Specified public site port is not valid.", "tbxSitePort", "80a")]
        [InlineData("Specified public site port is not valid.", "tbxSitePort", "70000")]
        [InlineData("Specified core site port is not valid.", "tbxCorePort", "")]
        [InlineData("Public site and core site cannot have the same settings.", "tbxSiteHost", "http://core.example", "tbxSitePort", "2011")]
        [InlineData("Public site hostname is not valid.", "tbxSiteHost", "site_example")]
        public void RefusesInvalidSettings(string error, params string[] changes)
        {
            // Changes come as name and text pairs; a four-value row applies two changes.
            for (int i = 0; i < changes.Length; i += 2)
            {
                Set(changes[i], changes[i + 1]);
            }

            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            // StartsWith, as some messages go on after this text.
            Assert.StartsWith(error, step.Error);
        }

        [Fact]
        public void RefusesTheNameAndTheBindingOfAnExistingSite()
        {
            var iis = new Iis7Management();
            iis.CreateAppPool("Taken");
            // The clash below relies on the public port kept from Initialize being the 2010 this
            // site binds.
            iis.CreateSite("Taken", "taken.example", "2010", "", "Taken", Path.GetTempPath());

            Set("tbxInstanceName", "Taken");
            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.Equal("Specified instance name is not available.", step.Error);

            Set("tbxInstanceName", "Demo");
            Set("tbxSiteHost", "taken.example");
            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.StartsWith("There is already an existing web site with same settings as public site.", step.Error);

            // Host names match in any case.
            step.Error = null;
            Set("tbxSiteHost", "Taken.Example");
            Assert.False(step.ValidateInstallData(InstallWorkflowAction.MoveForward));
            Assert.StartsWith("There is already an existing web site with same settings as public site.", step.Error);
        }
    }
}
