/*
 * Creates and inspects IIS 7 application pools, sites, applications and virtual directories
 * through Microsoft.Web.Administration, and turns on the ASP.NET 4 ISAPI extension. Each public
 * method opens its own ServerManager and commits its own changes, so calls share nothing but the
 * server configuration itself. Each Create method first calls the matching IsAvailable check and
 * throws when the item already exists. CreateSite picks a site ID, adds the site with one http
 * binding, commits, and then calls CreateApplication to give it a root application. A registry
 * setting chooses whether site IDs come from the lowest free number or from a hash of the name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Web.Administration;
using Microsoft.Win32;

namespace LanteDex.WordFrame.Install.IIS.V7
{
    public class Iis7Management : IisManagement
    {        
        public override void CreateAppPool(string appPoolId)
        {
            // IsAvailableAppPool is true when no pool has this name, so its negation means the
            // name is taken.
            if (!IsAvailableAppPool(appPoolId))
            {
                throw new Exception("ApplicationPool already exists");
            }

            using (ServerManager manager = new ServerManager())
            {
                var applicationPool = manager.ApplicationPools.Add(appPoolId);
                // The pool runs as NetworkService, starts automatically and hosts .NET 4 in
                // Classic pipeline mode; CommitChanges writes all of these to the server
                // configuration.
                applicationPool.ProcessModel.IdentityType = ProcessModelIdentityType.NetworkService;
                applicationPool.AutoStart = true;
                applicationPool.ManagedPipelineMode = ManagedPipelineMode.Classic;
                applicationPool.ManagedRuntimeVersion = "v4.0";
                manager.CommitChanges();
            }
        }

        public override void CreateSite(string siteName, string host, string port, string ipAddress, string appPoolId, string folderPath)
        {
            if (!IsAvailableSite(siteName))
            {
                throw new Exception("Site with that name already exists");
            }

            using (ServerManager manager = new ServerManager())
            {
                // The ID is set before the site is added, and GenerateNewSiteID reads the sites
                // already in this manager so it avoids an ID in use.
                var newSite = manager.Sites.CreateElement();
                newSite.Id = GenerateNewSiteID(manager, siteName); 
                newSite.SetAttributeValue("name", siteName);
                manager.Sites.Add(newSite);                
                var binding = newSite.Bindings.CreateElement();
                binding.Protocol = "http";
                // Binding information follows the IIS "ip:port:host" form; for example
                // "*:8080:intranet" means all addresses on port 8080 with host header intranet.
                binding.BindingInformation = ipAddress + ":" + port + ":" + host;
                newSite.Bindings.Add(binding);
                // The site must be committed here because CreateApplication opens a separate
                // ServerManager, which would not find an uncommitted site and would add nothing.
                manager.CommitChanges();

                // Adds the root application "/" in the given pool, with its root virtual directory
                // mapped to folderPath.
                CreateApplication(siteName, "/", appPoolId, "/", folderPath);
            }
        }

        public override void CreateApplication(string siteName, string applicationPath, string applicationPool, string virtualDirectoryPath, string physicalPath)
        {
            // The check also passes when the site does not exist, and in that case the null test
            // below makes the call do nothing without an error.
            if (!IsAvailableApplication(siteName, applicationPath))
            {
                throw new Exception("Application already exists");
            }

            using (ServerManager manager = new ServerManager())
            {
                var site = manager.Sites[siteName];
                if (site != null)
                {
                    var application = site.Applications.CreateElement();
                    application.Path = applicationPath;
                    application.ApplicationPoolName = applicationPool;

                    // The application and its virtual directory are added as one unit and saved
                    // with a single commit.
                    var virtualDirectory = application.VirtualDirectories.CreateElement();
                    virtualDirectory.Path = virtualDirectoryPath;
                    virtualDirectory.PhysicalPath = physicalPath;
                    application.VirtualDirectories.Add(virtualDirectory);
                    site.Applications.Add(application);
                    manager.CommitChanges();
                }
            }
        }

        public override void CreateVirtualDirectory(string siteName, string applicationPath, string virtualDirectoryPath, string physicalPath)
        {
            // As with applications, a missing site or application passes this check and then
            // leaves the configuration unchanged.
            if (!IsAvailableVirtualDirectory(siteName, applicationPath, virtualDirectoryPath))
            {
                throw new Exception("Virtual directory already exists");
            }

            using (ServerManager manager = new ServerManager())
            {
                var site = manager.Sites[siteName];
                if (site != null)
                {
                    var application = site.Applications[applicationPath];
                    if (application != null)
                    {
                        var virtualDirectory = application.VirtualDirectories.CreateElement();
                        virtualDirectory.Path = virtualDirectoryPath;
                        virtualDirectory.PhysicalPath = physicalPath;
                        application.VirtualDirectories.Add(virtualDirectory);
                        manager.CommitChanges();
                    }
                }
            }
        }

        public override bool IsAvailableAppPool(string appPoolId)
        {
            using (ServerManager manager = new ServerManager())
            {
                return manager.ApplicationPools[appPoolId] == null;
            }
        }

        public override bool IsAvailableSite(string siteName)
        {
            using (ServerManager manager = new ServerManager())
            {
                return manager.Sites[siteName] == null;
            }
        }

        public override bool IsAvailableApplication(string siteName, string applicationPath)
        {
            using (ServerManager manager = new ServerManager())
            {
                var site = manager.Sites[siteName];
                // A missing site counts as available, in the same way as a missing application.
                if (site == null)
                {
                    return true;
                }

                var application = site.Applications[applicationPath];

                return application == null;
            }
        }

        public override bool IsAvailableVirtualDirectory(string siteName, string applicationPath, string virtualDirectoryPath)
        {
            using (ServerManager manager = new ServerManager())
            {
                var site = manager.Sites[siteName];
                if (site == null)
                {
                    return true;
                }

                var application = site.Applications[applicationPath];
                if (application == null)
                {
                    return true;
                }

                var virtualDirectory = application.VirtualDirectories[virtualDirectoryPath];

                return virtualDirectory == null;
            }
        }

        public override List<string> GetAllSites()
        {
            var result = new List<string>();
            using (ServerManager manager = new ServerManager())
            {
                foreach (var site in manager.Sites)
                {
                    result.Add(site.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns only the first binding, as "address:port:host". An empty string comes back when
        /// the site has no bindings, when the endpoint, address or host is null, or when reading
        /// fails. Read failures are logged, not thrown, but a site that does not exist throws
        /// before any of this.
        /// </summary>
        public override string GetWebSiteBinding(string siteName)
        {
            if (IsAvailableSite(siteName))
            {
                throw new Exception("Site with that name does not exist");
            }

            try
            {
                using (ServerManager manager = new ServerManager())
                {
                    var site = manager.Sites[siteName];
                    if (site.Bindings.Count == 0)
                    {
                        return string.Empty;
                    }

                    if (site.Bindings[0].EndPoint != null && site.Bindings[0].Host != null && site.Bindings[0].EndPoint.Address != null)
                    {
                        return site.Bindings[0].EndPoint.Address + ":" + site.Bindings[0].EndPoint.Port + ":" + site.Bindings[0].Host;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("IISManagement.GetWebSiteBinding Handled Exception: " + ex.Message);
            }
           

            return string.Empty;
        }

        /// <summary>
        /// Returns one line per binding across all sites in the "address:port:host" form, skipping
        /// bindings with a null endpoint, address or host; on an exception it logs and returns the
        /// lines gathered so far.
        /// </summary>
        public override string GetAllSitesBindings()
        {
            var sb = new System.Text.StringBuilder();
            try
            {
                using (ServerManager manager = new ServerManager())
                {
                    foreach (var site in manager.Sites)
                    {
                        foreach (var binding in site.Bindings)
                        {
                            if (binding.EndPoint != null && binding.Host != null && binding.EndPoint.Address != null)
                            {
                                sb.AppendLine(binding.EndPoint.Address.ToString() + ":" + binding.EndPoint.Port + ":" + binding.Host);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("IISManagement.GetAllSitesBindings Handled Exception: " + ex.Message);
            }

            return sb.ToString();
        }

        public override void EnableAspNetExtension()
        {
            var winDir = Environment.GetEnvironmentVariable("windir");

            if (winDir == null)
            {
                throw new Exception("Unable to resolve 'Windows' folder.");
            }

            // Both these expanded paths and the %windir% forms below are compared, because a
            // config entry may store the path either way.
            var aspnetIsapi32 = winDir + "\\Microsoft.NET\\Framework\\v4.0.30319\\aspnet_isapi.dll";
            var aspnetIsapi64 = winDir + "\\Microsoft.NET\\Framework64\\v4.0.30319\\aspnet_isapi.dll";

            using (ServerManager iisManager = new ServerManager())
            {
                // Stays false unless an entry for the Framework folder that matches the OS bitness
                // is found; without one nothing is committed and the method throws.
                bool successfullyEnableExtension = false;

                var config = iisManager.GetApplicationHostConfiguration();
                var section = config.GetSection("system.webServer/security/isapiCgiRestriction");
                var collection = section.GetCollection();

                // A path matches in either its "%windir%" form or its expanded form, ignoring
                // case. The Framework or Framework64 entry is chosen by Windows bitness.
                foreach (ConfigurationElement item in collection)
                {
                    if (Is32BitOS())
                    {
                        if (item.Attributes["path"] != null && item.Attributes["path"].Value != null && item.Attributes["path"].Value is String &&
                             (item.Attributes["path"].Value.ToString().ToLowerInvariant() == "%windir%\\Microsoft.NET\\Framework\\v4.0.30319\\aspnet_isapi.dll".ToLowerInvariant() ||
                              item.Attributes["path"].Value.ToString().ToLowerInvariant() == aspnetIsapi32.ToLowerInvariant()))
                        {
                            // Setting allowed to true lifts the ISAPI and CGI restriction for that
                            // DLL; every matching entry is set, not just the first.
                            item.Attributes["allowed"].Value = true;
                            successfullyEnableExtension = true;
                        }
                    }
                    else
                    {
                        if (item.Attributes["path"] != null && item.Attributes["path"].Value != null && item.Attributes["path"].Value is String)
                        {
                            if (item.Attributes["path"].Value.ToString().ToLowerInvariant() ==
                                "%windir%\\Microsoft.NET\\Framework64\\v4.0.30319\\aspnet_isapi.dll".ToLowerInvariant() ||
                                item.Attributes["path"].Value.ToString().ToLowerInvariant() == aspnetIsapi64.ToLowerInvariant())
                            {
                                item.Attributes["allowed"].Value = true;
                                successfullyEnableExtension = true;
                            }
                        }
                    }
                }

                if (successfullyEnableExtension)
                {
                    iisManager.CommitChanges();
                }
                else
                {
                    throw new Exception("ASP.NET v4.0.30319 is not installed.");
                }
            }
        }

        private static bool Is32BitOS()
        {
            return !Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Uses the incremental scheme when the IncrementalSiteIDCreation registry value is 1, and
        /// otherwise derives the ID from the name.
        /// </summary>
        private static int GenerateNewSiteID(ServerManager manager, string siteName)
        {
            if (IsIncrementalSiteIDCreationSet())
            {
                return GenerateNewSiteIDIncremental(manager);
            }
            
            return GenerateNewSiteIDFromName(manager, siteName);
        }

        private static int GenerateNewSiteIDFromName(ServerManager manager, string siteName)
        {
            // Starts from the absolute value of the name's hash and counts up past every ID
            // already in use, so the result is free among the current sites.
            int siteID = Math.Abs(siteName.GetHashCode());

            while (ExistsSiteId(manager, siteID))
            {
                siteID++;
            }

            return siteID;
        }

        private static bool ExistsSiteId(ServerManager manager, int siteID)
        {
            // A linear scan over all sites, which GenerateNewSiteIDFromName repeats once for each
            // candidate ID.
            foreach (Site site in manager.Sites)
            {
                if (siteID == site.Id) // Is Used
                {
                    return true;
                }
            }

            return false;
        }

        private static int GenerateNewSiteIDIncremental(ServerManager manager)
        {
            // Returns the smallest positive ID not in use. Slot 0 of siteIDs stays zero and sites
            // with ID 0 are skipped, so after sorting, slots 1 onward hold the used IDs in order.
            // With IDs 1, 2 and 4, siteCount is 4 and the sorted array is 0, 1, 2, 4; slot 3 holds
            // 4, so 3 is returned. With IDs 1, 2 and 3, every slot matches and siteCount 4 is
            // returned.
            int siteCount = manager.Sites.Count + 1;
            var siteIDs = new long[siteCount];

            int usedSites = 1;

            for (int i = 1; i < siteCount; i++)
            {
                long currentSiteID = manager.Sites[i - 1].Id;

                if (currentSiteID == 0)
                {
                    continue;
                }

                siteIDs[usedSites++] = currentSiteID;
            }

            Array.Sort(siteIDs, 0, usedSites);

            for (int i = 1; i < siteCount; i++)
            {
                if (siteIDs[i] != i)
                {
                    return i;
                }
            }

            return siteCount;
        }

        #region Incremental Site ID Registry Utility
        public static bool IsIncrementalSiteIDCreationSet()
        {
            RegistryKey inetMgrParametersKey = null;

            try
            {
                inetMgrParametersKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\InetMgr\\Parameters", false);
                if (inetMgrParametersKey == null)
                {
                    return false;
                }

                // The value defaults to 0 when it is missing, and only 1 turns the mode on; a
                // value that is not an int makes the cast throw, and the catch returns false.
                var incrementalSiteIDCreation = (int) inetMgrParametersKey.GetValue("IncrementalSiteIDCreation", 0);

                if (incrementalSiteIDCreation == 1)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // The key is closed on every path, including the early returns.
                if (inetMgrParametersKey != null)
                {
                    inetMgrParametersKey.Close();
                }
            }

            return false;
        }

        #endregion

    }
}
