// Stands in for IIS's Microsoft.Web.Administration: ServerManager over %windir%\System32\inetsrv\config\applicationHost.config.
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Loads applicationHost.config when created; CommitChanges writes it back, so the next
    /// ServerManager sees the changes.
    /// </summary>
    public sealed class ServerManager : IDisposable
    {
        private readonly string configPath;
        private XDocument document;

        public ServerManager()
        {
            // The path comes from the process's windir variable, and the file is read at
            // construction, so a missing file throws here. The real ServerManager finds
            // applicationHost.config through the IIS configuration system instead.
            configPath = Path.Combine(Environment.GetEnvironmentVariable("windir"), "System32", "inetsrv", "config", "applicationHost.config");
            document = XDocument.Load(configPath);
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(ConfigurationElement.Child(document.Root, "system.applicationHost/sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(ConfigurationElement.Child(document.Root, "system.applicationHost/applicationPools")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(document.Root);
        }

        public void CommitChanges()
        {
            document.Save(configPath);
        }

        public void Dispose()
        {
            document = null;
        }
    }

    public sealed class Configuration
    {
        private readonly XElement root;

        internal Configuration(XElement root)
        {
            this.root = root;
        }

        /// <summary>
        /// The section at a path such as "system.webServer/security/isapiCgiRestriction"; a section
        /// the file lacks is empty.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(ConfigurationElement.Child(root, sectionPath));
        }
    }

    public sealed class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element)
        {
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }
    }
}
