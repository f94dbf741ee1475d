using System.DirectoryServices;
using System.Linq;
using ActiveDs;

namespace LanteDex.WordFrame.Install.IIS.V6
{
    /// <summary>
    /// One IIS 6 web site under the local W3SVC node: its metabase id (the key's name), its name
    /// (ServerComment) and its bindings.
    /// </summary>
    public class IisSite
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public IisSiteBindingCollection Bindings { get; set; }

        /// <summary>
        /// Returns null when no site matches. The name comparison is ordinal and case-sensitive.
        /// </summary>
        public static IisSite Find(string name)
        {
            return GetAllSites().Where(s => s.Name == name).FirstOrDefault();
        }

        public static IisSiteCollection GetAllSites()
        {
            var sites = new IisSiteCollection();
            IisSiteBindingCollection allBindings = IisSiteBinding.GetAllIisSitesBindings();

            var w3svcEntry = new DirectoryEntry("IIS://localhost/w3svc");
            foreach (DirectoryEntry child in w3svcEntry.Children)
            {
                // Only web sites; AppPools, Filters and Info are other schema classes.
                if (child.SchemaClassName == "IIsWebServer")
                {
                    var site = new IisSite();
                    site.Id = child.Name;
                    site.Name = (string)((IADs)child.NativeObject).Get("ServerComment");
                    site.Bindings = new IisSiteBindingCollection();
                    site.Bindings.AddRange(allBindings.Where(b => b.SiteId == child.Name));
                    sites.Add(site);
                }
            }

            return sites;
        }

        /// <summary>
        /// Returns the lowest positive id that no site uses, e.g. "3" when sites 1, 2 and 4 exist.
        /// </summary>
        public static string GetNextAvailableWebSiteId()
        {
            var usedIds = GetAllSites().Select(s => s.Id).ToList();

            int id = 1;
            while (usedIds.Contains(id.ToString()))
            {
                id++;
            }

            return id.ToString();
        }
    }
}
