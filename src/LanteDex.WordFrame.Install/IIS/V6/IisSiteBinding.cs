/*
 * Reads the HTTP bindings of each IIS 6 web site from the metabase through ADSI and offers a
 * lookup over them. GetAllIisSitesBindings walks the w3svc node and reads each site's
 * ServerBindings list, turning each "ip:port:host" string into an IisSiteBinding. Find rescans all
 * sites on every call and filters that list. ToString writes the same three-part form back.
 */
using System.Linq;
using System.DirectoryServices;
using ActiveDs;

namespace LanteDex.WordFrame.Install.IIS.V6
{
    public class IisSiteBinding
    {
        public string SiteId { get; set; }
        public string Port { get; set; }
        public string HostAddress { get; set; }
        public string IPAddress { get; set; }

        public IisSiteBinding(string siteId, string port, string hostAddress, string ipAddress)
        {
            SiteId = siteId;
            Port = port;
            HostAddress = hostAddress;
            IPAddress = ipAddress;
        }

        /// <summary>
        /// Leaves SiteId null, so a binding built here describes an address only and is not tied to
        /// a site.
        /// </summary>
        public IisSiteBinding(string port, string hostAddress, string ipAddress)
        {
            Port = port;
            HostAddress = hostAddress;
            IPAddress = ipAddress;
        }

        /// <summary>
        /// All three parts are compared as exact, case-sensitive strings, so callers must pass them
        /// in the form the metabase stores; null comes back when no site has that binding.
        /// </summary>
        public static IisSiteBinding Find(string port, string hostAddress, string ipAddress)
        {
            IisSiteBindingCollection allBindings = GetAllIisSitesBindings();
            return allBindings.Where(b => b.Port == port && b.HostAddress == hostAddress && b.IPAddress == ipAddress).FirstOrDefault();
        }

        public static IisSiteBindingCollection GetAllIisSitesBindings()
        {
            var result = new IisSiteBindingCollection();
            var w3svcEntry = new DirectoryEntry("IIS://localhost/w3svc");
            foreach (DirectoryEntry d in w3svcEntry.Children)
            {
                // Children of w3svc include nodes that are not sites, so only IIsWebServer entries
                // are read.
                if (d.SchemaClassName == "IIsWebServer")
                {
                    var siteEntry = new DirectoryEntry("IIS://localhost/w3svc/" + d.Name);
                    var siteAds = (IADs)siteEntry.NativeObject;
                    var bindings = (object[])siteAds.Get("ServerBindings");

                    foreach (var bindProp in bindings)
                    {
                        // Retrieve the binding info into an array
                        var parts = bindProp.ToString().Split(':');
                        // Entries that do not split into exactly three parts are skipped rather
                        // than failing; "ip:8080:host" gives ip, "8080" and host.
                        if (parts.Length == 3)
                        {
                            // Set the properties
                            var ip = parts[0];
                            var port = parts[1];
                            var host = parts[2];

                            result.Add(new IisSiteBinding(siteEntry.Name, port, host, ip));
                        }
                    }                    
                }
            }

            return result;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", IPAddress, Port, HostAddress);
        }
    }
}
