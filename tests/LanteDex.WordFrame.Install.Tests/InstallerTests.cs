/*
 * Builds an InstallerForm and its Installer the way the program wires them, then drives the wizard
 * by reading and writing the Installer's private current step through reflection. The tests walk
 * Next and Back through the step lists of each install type and run the start-up checks on a
 * thread of their own. They also jump to the failed step, and run a real install from
 * InstallingStep while pumping the message loop until it fails. The last test checks that the
 * agreement box gates the Next button. xUnit makes a new instance for each test, so each one
 * starts with a fresh form and installer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using LanteDex.WordFrame.Install.UI;
using LanteDex.WordFrame.Install.UI.Controls;
using LanteDex.WordFrame.Install.UI.Steps;
using Xunit;

namespace LanteDex.WordFrame.Install.Tests
{
    /// <summary>
    /// The wizard as the program builds it: an InstallerForm and the Installer that its OnShown
    /// sets up. Installer.Current is process-wide, so these run in one collection.
    /// </summary>
    [Collection("windir")]
    public class InstallerTests
    {
        /// <summary>
        /// The steps that come before those of every install type; the theory puts them in front of
        /// each type's own list.
        /// </summary>
        private const string SharedSteps = "TermsStep PresetsServiceConnectStep InstallTypeSelectionStep";

        private readonly InstallerForm form = new InstallerForm();
        private readonly Installer installer = new Installer();

        /// <summary>
        /// After this the current step is TermsStep, which NextIsEnabledOnlyWhileTheTermsAreAgreed
        /// expects without moving first.
        /// </summary>
        public InstallerTests()
        {
            form.Installer = installer;
            installer.Initialize(form);
        }

        /// <summary>
        /// Reads a private field of the owner's class or of one of its base classes.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            // Type.GetField with NonPublic doesn't return private fields declared on a base class,
            // so the loop climbs BaseType; this is what lets the recorder subclasses in other
            // tests reach their base step's text boxes. A name no class declares ends in a
            // NullReferenceException once the climb passes object.
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
        }

        /// <summary>
        /// The setter places the wizard on any step without going through the UI; Walk stores each
        /// returned step here so the next move starts from it.
        /// </summary>
        private StepControl Current
        {
            get { return Field<StepControl>(installer, "currentStepControl"); }
            set { typeof(Installer).GetField("currentStepControl", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(installer, value); }
        }

        /// <summary>
        /// Makes the given number of moves and names the steps they reach.
        /// </summary>
        private string Walk(Func<StepControl> move, int moves)
        {
            // With Local and three moves from a null current, this yields "TermsStep
            // PresetsServiceConnectStep InstallTypeSelectionStep".
            var names = new List<string>();
            for (int i = 0; i < moves; i++)
            {
                Current = move();
                names.Add(Current.GetType().Name);
            }

            return string.Join(" ", names);
        }

        [Theory]
        [InlineData(InstallType.Web, "PresetSelectionStep DownloadPresetStep DatabaseInfoStep WebSitesInfoStep WebApplicationsInfoStep InstallingStep InstalledStep InstallFailedStep")]
        [InlineData(InstallType.Local, "LocalPresetFileSelectionStep LocalPresetSelectionStep DatabaseInfoStep WebSitesInfoStep WebApplicationsInfoStep InstallingStep InstalledStep InstallFailedStep")]
        [InlineData(InstallType.Agent, "AgentInstallingStep AgentInstalledStep InstallFailedStep")]
        public void NextGoesThroughTheSharedStepsThenTheTypeStepsAndBackComesBack(InstallType type, string typeSteps)
        {
            installer.Settings.InstallType = type;
            // With no current step, the first Next is expected to give TermsStep.
            Current = null;
            string[] steps = (SharedSteps + " " + typeSteps).Split(' ');

            Assert.Equal(string.Join(" ", steps), Walk(installer.GetNextStepControl, steps.Length));
            // Back starts from the last step reached, so it takes one move fewer; for Agent the
            // six names walk back as AgentInstalledStep, AgentInstallingStep,
            // InstallTypeSelectionStep, PresetsServiceConnectStep, TermsStep.
            Assert.Equal(string.Join(" ", steps.Reverse().Skip(1)), Walk(installer.GetPreviousStepControl, steps.Length - 1));
        }

        [Fact]
        public void StartChecksPassWhereIisAndAspNetAreFound()
        {
            // Against the Windows folder and IIS stand-ins (stubs/setup.sh places /inetsrv/inetinfo.exe).
            // A failing check shows a message box, so the checks run on a thread of their own.
            IisTests.UseScratchWindir();
            bool passed = false;
            // ValidateAllRequirements is private static on Program, so it is found by reflection.
            var checks = new Thread(() => passed = (bool)typeof(Program).GetMethod("ValidateAllRequirements", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
            // A background thread stuck in a message box doesn't keep the test process alive.
            checks.IsBackground = true;
            checks.Start();

            // If Join times out after 30 seconds, && skips reading passed and the test fails.
            Assert.True(checks.Join(30000) && passed);
        }

        [Fact]
        public void FailureShowsTheLastStepOfTheChosenType()
        {
            installer.Settings.InstallType = InstallType.Local;

            installer.SetToInstallationFailedStep();

            Assert.IsType<InstallFailedStep>(Current);
            // The failed step used is the last entry of the chosen type's list, and the form's
            // step panel shows it as its first control.
            Assert.Same(Field<List<StepControl>>(installer, "localInstallStepControls").Last(), Current);
            Assert.Same(Current, Field<Panel>(form, "pnlStepControls").Controls[0]);
        }

        [Fact]
        public void InstallStopsAtTheWindowsAccountsLookupAndShowsTheFailedStepWithTheLog()
        {
            // DoInstall enables ASP.NET and sets up the folders, where FileSystemManager looks up the
            // Windows accounts through ADSI (WinNT://), which Mono can't serve. The failure goes from
            // InstallingStep to Program's handler, which shows the failed step.
            string applicationHostConfig = IisTests.UseScratchWindir();
            installer.Settings.DirectorySettings.InstallFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            installer.Settings.IisSettings.InstanceName = "Demo";
            // Program's own handler is hooked to Application.ThreadException so the install's
            // failure goes through it as it would in the program.
            var handler = (ThreadExceptionEventHandler)Delegate.CreateDelegate(typeof(ThreadExceptionEventHandler),
                typeof(Program).GetMethod("UnhandledThreadException", BindingFlags.Static | BindingFlags.NonPublic));
            Application.ThreadException += handler;
            try
            {
                Current = Field<List<StepControl>>(installer, "webInstallStepControls").OfType<InstallingStep>().Single();
                form.SetActiveStepControl(Current, InstallWorkflowAction.MoveForward);
                // DoEvents pumps the message loop so the install's work can reach the UI; the loop
                // stops when the failed step is shown or after 60 seconds.
                for (DateTime end = DateTime.Now.AddSeconds(60); !(Current is InstallFailedStep) && DateTime.Now < end; )
                {
                    Application.DoEvents();
                }
            }
            finally
            {
                // Removed in finally so later tests in this process don't get the handler.
                Application.ThreadException -= handler;
            }

            Assert.IsType<InstallFailedStep>(Current);
            Assert.Contains("Starting setup of the destination folders.", Field<TextBox>(Current, "tbxLog").Text);
            string isapi = Environment.Is64BitOperatingSystem ? "Framework64" : "Framework\\";
            // Descendants("add") spans the whole config, and some add elements have no path
            // attribute, hence the empty-string fallback; the allowed entry shows ASP.NET was
            // enabled before the folders step failed.
            Assert.Equal("true", XDocument.Load(applicationHostConfig).Descendants("add")
                .Single(e => ((string)e.Attribute("path") ?? "").Contains(isapi)).Attribute("allowed").Value);
        }

        [Fact]
        public void NextIsEnabledOnlyWhileTheTermsAreAgreed()
        {
            var terms = Assert.IsType<TermsStep>(Current);
            var agree = Field<CheckBox>(terms, "cbxAgree");
            var next = Field<InstallerButton>(form, "btnNext");

            Assert.False(next.Enabled);
            // Next is refused while the terms aren't agreed, so the wizard stays on the same step
            // object.
            installer.MoveToNextStep();
            Assert.Same(terms, Current);

            agree.Checked = true;
            Assert.True(next.Enabled);

            agree.Checked = false;
            Assert.False(next.Enabled);
        }
    }
}
