using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LanteDex.WordFrame.Install.IO;
using LanteDex.WordFrame.Install.Service;
using Xunit;

namespace LanteDex.WordFrame.Install.Tests
{
    /// <summary>
    /// The repository jobs against the template repository stand-in that test.sh starts (stubs/env.sh),
    /// with the sc.exe stand-in keeping its services in a scratch folder of each test's own.
    /// </summary>
    [Collection("windir")]
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// WF_REPOSITORY names the repository's folder; without it the folder under WF_SCRATCH is
        /// used.
        /// </summary>
        private static readonly string Repository = Environment.GetEnvironmentVariable("WF_REPOSITORY") ?? Path.Combine(Environment.GetEnvironmentVariable("WF_SCRATCH"), "repository");
        private readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly AgentServiceManager agent = new AgentServiceManager();

        public RepositoryTests()
        {
            Environment.SetEnvironmentVariable("WF_SCRATCH", work);
            agent.AgentSetupLocation = Path.Combine(work, "setup");
            agent.AgentInstalledLocation = Path.Combine(work, "installed");
            // The first test expects Connect to update this agent's setup, and the agent manager
            // is handed over only here.
            Installer.Current = new Installer { AgentServiceManager = agent };
        }

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        private static string Url(string file)
        {
            // The port defaults to 8087 when WF_REPO_PORT is unset.
            return "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WF_REPO_PORT") ?? "8087") + "/" + file;
        }

        private WebInstallPresetManager Connect(string presetsXml)
        {
            // The local cache sits in this test's scratch folder.
            var manager = WebInstallPresetManager.CreateManager(Url(presetsXml), Installer.INSTALLER_MAJOR_VERSION, Path.Combine(work, "LocalCache"));
            var connected = new ManualResetEvent(false);
            manager.ConnectedToService += success => connected.Set();
            manager.Connect();
            // The event comes with or without success, so callers check IsConnected themselves.
            Assert.True(connected.WaitOne(60000));
            return manager;
        }

        [Fact]
        public void ConnectListsPresetsMarksCachedOnesAndRefreshesAgentSetup()
        {
            // Putting blog's file into the cache beforehand makes blog, and not portal, be
            // reported as found there.
            Directory.CreateDirectory(Path.Combine(work, "LocalCache", "blog"));
            File.Copy(Path.Combine(Repository, "blog.wfibackup"), Path.Combine(work, "LocalCache", "blog", "blog.wfibackup"));

            WebInstallPresetManager manager = Connect("presets.xml");

            Assert.True(manager.IsConnected);
            Assert.Equal("blog portal", string.Join(" ", manager.Presets.Select(p => p.Id)));
            Assert.Equal("True False", string.Join(" ", manager.Presets.Select(p => p.FoundInLocalCache)));
            Assert.True(agent.IsAgentUpdated);
            // The agent setup version has to match the version attribute of the repository's
            // agent.xml.
            Assert.Equal((int)XDocument.Load(Path.Combine(Repository, "agent.xml")).Root.Attribute("version"), agent.GetSetupAgentVersion());
        }

        [Theory]
        [InlineData("newer-installer.xml")]
        [InlineData("missing.xml")]
        public void ConnectFailsForNewerInstallerOrMissingRepository(string presetsXml)
        {
            // Demands an installer one major version newer; it is written on every run, including
            // the missing.xml case that never reads it.
            File.WriteAllText(Path.Combine(Repository, "newer-installer.xml"), "<presets minRequiredInstallerVersion=\"" + (Installer.INSTALLER_MAJOR_VERSION + 1) + "\" />");

            Assert.False(Connect(presetsXml).IsConnected);
        }

        [Fact]
        public void DownloadedPresetIsFoundInLocalCacheAndLoads()
        {
            WebInstallPresetManager manager = Connect("presets.xml");
            WebInstallPresetInfo portal = manager.Presets.Single(p => p.Id == "portal");
            int percentage = -1;
            bool? downloaded = null;
            var done = new ManualResetEvent(false);
            // Keeps only the last reported percentage, which must reach 100.
            manager.DownloadingPreset += args => percentage = args.Percentage;
            manager.DownloadedPreset += success => { downloaded = success; done.Set(); };

            manager.DownloadPresetFile(portal);

            Assert.True(done.WaitOne(60000));
            Assert.True(downloaded);
            Assert.Equal(100, percentage);
            Assert.True(portal.FoundInLocalCache);
            portal.LoadPresetInfo();
            Assert.Equal("Sample portal", portal.PresetInfo.Name);
        }

        [Fact]
        public void AgentIsInstalledThenUpdatedWhenTheRepositoryAnnouncesANewerOne()
        {
            agent.AgentXmlUrl = Url("agent.xml");
            agent.UpdateAgentSetup();
            int version = agent.GetSetupAgentVersion();

            // Installs the agent from the refreshed setup and starts its service.
            agent.CheckInstallStartAgentService();
            Assert.Equal(version, agent.GetInstalledAgentVersion());
            Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus(AgentServiceManager.SERVICE_NAME));

            // Announces the next version with a zip named after it; for version 3 that is
            // agent-4.zip.
            File.WriteAllText(Path.Combine(Repository, "agent-next.xml"), new XElement("agent", new XAttribute("version", version + 1),
                new XElement("location", Url("agent-" + (version + 1) + ".zip"))).ToString());
            agent.AgentXmlUrl = Url("agent-next.xml");
            agent.UpdateAgentSetup();
            // A second check must replace the installed agent with the newer setup and leave the
            // service running.
            agent.CheckInstallStartAgentService();

            Assert.Equal(version + 1, agent.GetInstalledAgentVersion());
            Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus(AgentServiceManager.SERVICE_NAME));
        }
    }
}
