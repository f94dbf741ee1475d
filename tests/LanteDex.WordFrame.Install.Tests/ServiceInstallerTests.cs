using System;
using System.IO;
using LanteDex.WordFrame.Install.Service;
using Xunit;

namespace LanteDex.WordFrame.Install.Tests
{
    /// <summary>
    /// ServiceInstaller against the sc.exe stand-in (stubs/sc), which keeps its services in
    /// $WF_SCRATCH; each test points WF_SCRATCH at a folder of its own.
    /// </summary>
    [Collection("windir")]
    public class ServiceInstallerTests
    {
        private readonly string scratch = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ServiceInstallerTests()
        {
            Environment.SetEnvironmentVariable("PATH", IisTests.Stub("sc") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("WF_SCRATCH", scratch);
            Directory.CreateDirectory(scratch);
        }

        [Fact]
        public void ServiceIsInstalledStartedAndStopped()
        {
            string exe = Path.Combine(scratch, "LanteDex.WordFrame.Agent.exe");
            File.WriteAllText(exe, "");

            Assert.False(ServiceInstaller.ServiceIsInstalled("WordFrame-Agent"));
            Assert.Equal(ServiceState.NotFound, ServiceInstaller.GetServiceStatus("WordFrame-Agent"));

            ServiceInstaller.InstallAndStart("WordFrame-Agent", "WordFrame-Agent", exe);
            Assert.True(ServiceInstaller.ServiceIsInstalled("WordFrame-Agent"));
            Assert.Equal(ServiceState.Running, ServiceInstaller.GetServiceStatus("WordFrame-Agent"));

            ServiceInstaller.StopService("WordFrame-Agent");
            Assert.Equal(ServiceState.Stopped, ServiceInstaller.GetServiceStatus("WordFrame-Agent"));
        }

        [Fact]
        public void ServiceWhoseProgramIsMissingFailsToStart()
        {
            var error = Assert.Throws<Exception>(() =>
                ServiceInstaller.InstallAndStart("WordFrame-Agent", "WordFrame-Agent", Path.Combine(scratch, "missing.exe")));

            Assert.Equal("The windows service 'WordFrame-Agent' is Stopped instead of Running.", error.Message);
        }
    }
}
