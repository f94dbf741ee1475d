// Stands in for IIS's Microsoft.Web.Administration: sites, their bindings, applications and virtual directories.
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XElement element) : base(element, "site", e => new Site(e))
        {
        }

        public Site this[string name]
        {
            get { return Find("name", name); }
        }
    }

    public sealed class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element)
        {
        }

        public long Id
        {
            get { return long.Parse(GetValue("id") ?? "0"); }
            set { SetAttributeValue("id", value); }
        }

        /// <summary>
        /// This stub only reads the name, unlike IIS's Site.Name, which can also be set.
        /// </summary>
        public string Name
        {
            get { return GetValue("name"); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(Child(Element, "bindings")); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }
    }

    public sealed class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        internal BindingCollection(XElement element) : base(element, "binding", e => new Binding(e))
        {
        }
    }

    /// <summary>
    /// A binding; for http and https its BindingInformation is "ip:port:host", where the ip "*"
    /// (or none) stands for every address.
    /// </summary>
    public sealed class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element)
        {
        }

        public string Protocol
        {
            get { return GetValue("protocol"); }
            set { SetAttributeValue("protocol", value); }
        }

        public string BindingInformation
        {
            get { return GetValue("bindingInformation"); }
            set { SetAttributeValue("bindingInformation", value); }
        }

        private bool IsHttp
        {
            get { return (Protocol == "http" || Protocol == "https") && BindingInformation != null; }
        }

        public string Host
        {
            get { return IsHttp ? BindingInformation.Substring(BindingInformation.LastIndexOf(':') + 1) : null; }
        }

        /// <summary>
        /// Null for other protocols and for a binding whose ip or port does not parse.
        /// </summary>
        public IPEndPoint EndPoint
        {
            get
            {
                if (!IsHttp)
                {
                    return null;
                }

                string info = BindingInformation;
                int hostColon = info.LastIndexOf(':');
                int portColon = hostColon > 0 ? info.LastIndexOf(':', hostColon - 1) : -1;
                int port;
                if (portColon < 0 || !int.TryParse(info.Substring(portColon + 1, hostColon - portColon - 1), out port))
                {
                    return null;
                }

                // IPv6 addresses are written in brackets, e.g. "[::1]:80:".
                string ip = info.Substring(0, portColon).Trim('[', ']');
                IPAddress address = IPAddress.Any;
                if (ip != "*" && ip != string.Empty && !IPAddress.TryParse(ip, out address))
                {
                    return null;
                }

                return new IPEndPoint(address, port);
            }
        }
    }

    /// <summary>
    /// The applications of a site, the site's "application" child elements, keyed by path.
    /// </summary>
    public sealed class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement element) : base(element, "application", e => new Application(e))
        {
        }

        public Application this[string path]
        {
            get { return Find("path", path); }
        }
    }

    public sealed class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element)
        {
        }

        public string Path
        {
            get { return GetValue("path"); }
            set { SetAttributeValue("path", value); }
        }

        public string ApplicationPoolName
        {
            get { return GetValue("applicationPool"); }
            set { SetAttributeValue("applicationPool", value); }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Element); }
        }
    }

    public sealed class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement element) : base(element, "virtualDirectory", e => new VirtualDirectory(e))
        {
        }

        public VirtualDirectory this[string path]
        {
            get { return Find("path", path); }
        }
    }

    public sealed class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element) : base(element)
        {
        }

        public string Path
        {
            get { return GetValue("path"); }
            set { SetAttributeValue("path", value); }
        }

        public string PhysicalPath
        {
            get { return GetValue("physicalPath"); }
            set { SetAttributeValue("physicalPath", value); }
        }
    }
}
