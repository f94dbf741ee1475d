using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LanteDex.WordFrame.Install.IIS.V7;
using Xunit;

namespace LanteDex.WordFrame.Install.Tests
{
    /// <summary>
    /// Iis7Management against the IIS stand-in (stubs/Microsoft.Web.Administration). Tests that set
    /// the process-wide windir share this collection so they don't run side by side.
    /// </summary>
    [Collection("windir")]
    public class IisTests
    {
        /// <summary>
        /// The given folder of the repository's stubs/, found by walking up from the test assembly.
        /// </summary>
        internal static string Stub(string name)
        {
            string root = Path.GetDirectoryName(typeof(IisTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(root, "stubs", name)))
            {
                root = Path.GetDirectoryName(root);
            }

            return Path.Combine(root, "stubs", name);
        }

        /// <summary>
        /// Points windir at a fresh scratch copy of the Windows folder stand-in (stubs/windir) and
        /// returns the path of its applicationHost.config.
        /// </summary>
        public static string UseScratchWindir()
        {
            string source = Stub("windir");
            string windir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "windir");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = windir + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            Environment.SetEnvironmentVariable("windir", windir);
            return Path.Combine(windir, "System32", "inetsrv", "config", "applicationHost.config");
        }

        [Fact]
        public void RunWithATimeoutReturnsMoreOutputThanThePipeHolds()
        {
            // aspnet_regiis and sc.exe run through Cmd.Run; here a child writes 200000 bytes.
            Assert.Equal(200000, IIS.V6.Cmd.Run("head", "-c 200000 /dev/zero", 10, false).Length);
        }

        [Fact]
        public void CreatedPoolAndSiteAreFoundByNextManager()
        {
            UseScratchWindir();
            var iis = new Iis7Management();
            iis.CreateAppPool("DemoWFISite");
            iis.CreateSite("DemoWFISite", "site.example", "2010", "", "DemoWFISite", "/tmp/DemoWFISite");

            var next = new Iis7Management();
            Assert.False(next.IsAvailableAppPool("DemoWFISite"));
            Assert.Contains("DemoWFISite", next.GetAllSites());
            // The root application is made by CreateApplication, which finds the site only after
            // CreateSite has committed it.
            Assert.False(next.IsAvailableApplication("DemoWFISite", "/"));
            Assert.Equal("0.0.0.0:2010:site.example", next.GetWebSiteBinding("DemoWFISite"));
            Assert.Contains("0.0.0.0:2010:site.example" + Environment.NewLine, next.GetAllSitesBindings());
        }

        [Fact]
        public void EnableAspNetExtensionAllowsTheEntryOfThisBitness()
        {
            string config = UseScratchWindir();

            new Iis7Management().EnableAspNetExtension();

            var entries = XDocument.Load(config).Descendants("isapiCgiRestriction").Elements("add").ToList();
            string ours = Environment.Is64BitOperatingSystem ? "Framework64" : "Framework\\";
            Assert.Equal("true", entries.Single(e => e.Attribute("path").Value.Contains(ours)).Attribute("allowed").Value);
            Assert.Equal("false", entries.Single(e => !e.Attribute("path").Value.Contains(ours)).Attribute("allowed").Value);
        }

        [Fact]
        public void EnableAspNetExtensionWithoutTheEntryOfThisBitnessThrows()
        {
            string config = UseScratchWindir();
            XDocument document = XDocument.Load(config);
            string ours = Environment.Is64BitOperatingSystem ? "Framework64" : "Framework\\";
            document.Descendants("isapiCgiRestriction").Elements("add").Single(e => e.Attribute("path").Value.Contains(ours)).Remove();
            document.Save(config);
            string before = File.ReadAllText(config);

            var error = Assert.Throws<Exception>(() => new Iis7Management().EnableAspNetExtension());

            Assert.Equal("ASP.NET v4.0.30319 is not installed.", error.Message);
            Assert.Equal(before, File.ReadAllText(config));
        }
    }
}
