using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Text;
using ActiveDs;
using LanteDex.WordFrame.Presets;
using LanteDex.WordFrame.Install.IO;

namespace LanteDex.WordFrame.Install.IIS.V6
{
    /// <summary>
    /// Implements IisManagement for IIS 6. Each method opens the node it needs by building an ADSI
    /// path from the site id.
    /// </summary>
    public class Iis6Management : IisManagement
    {
        /// <summary>
        /// Creates the app pool.
        /// </summary>
        public override void CreateAppPool(string appPoolId)
        {
            // Availability means IisApplicationPool.Find returned null, so an existing pool makes
            // this throw rather than be overwritten.
            if(!IsAvailableAppPool(appPoolId))
            {
                throw new Exception("Application pool already exists.");
            }

            // IisApplicationPool does the creation; no pool properties are set here.
            IisApplicationPool appPool = new IisApplicationPool(appPoolId);
            appPool.Create();
        }

        /// <summary>
        /// Deletes the app pool.
        /// </summary>
        /// <param name="appPoolId">The app pool id.</param>
        public void DeleteAppPool(string appPoolId)
        {
            // A pool that Find cannot locate is treated as already gone, and the call returns
            // without error.
            if(IsAvailableAppPool(appPoolId))
            {
                return;
            }

            IisApplicationPool appPool = new IisApplicationPool(appPoolId);
            appPool.Delete();
        }

        /// <summary>
        /// Creates the site.
        /// </summary>
        public override void CreateSite(string siteName, string host, string port, string ipAddress, string appPoolId, string folderPath)
        {
            // Name uniqueness is checked against existing sites' names through IisSite.Find before
            // an id is allocated.
            if (!IsAvailableSite(siteName))
            {
                throw new Exception("Site with that name already exists.");
            }

            // The id becomes the key name of the new IIsWebServer node, and every child path and
            // AppRoot below is built from it.
            string id = IisSite.GetNextAvailableWebSiteId();
            DirectoryEntry dirEntry = new DirectoryEntry("IIS://LocalHost/W3SVC");
            // NativeObject exposes the ADSI COM object, whose IADsContainer.Create makes a child
            // node of a given metabase class.
            IADsContainer container = (IADsContainer)dirEntry.NativeObject;
            IADs newSite = (IADs)container.Create("IIsWebServer", id);

            // ServerBindings is "ip:port:host". With an empty IP, port "8080" and an empty host,
            // the value is ":8080:".
            newSite.Put("ServerBindings", ipAddress + ":" + port + ":" + host);
            newSite.Put("ServerComment", siteName);
            newSite.Put("ServerCommand", "1");
            newSite.Put("ServerState", "2");
            newSite.Put("ServerAutoStart", "1"); // start it now
            newSite.Put("Win32Error", "0");
            newSite.Put("AuthFlags", "0");
            // SetInfo commits the server node. The DirectoryEntry opened next binds to its path,
            // so this commit has to happen first.
            newSite.SetInfo();
            
            // Rebinds to the new site node by id so that its root virtual directory can be created
            // as a child named "root".
            dirEntry = new DirectoryEntry("IIS://LocalHost/W3SVC/" + id);
            container = (IADsContainer)dirEntry.NativeObject;
            newSite = (IADs)container.Create("IIsWebVirtualDir", "root");
            newSite.Put("Path", folderPath);
            newSite.Put("AppPoolId", appPoolId);
            newSite.Put("AppFriendlyName", siteName);
            // For site id 3 this is "/LM/W3SVC/3/root/".
            newSite.Put("AppRoot", String.Format("/LM/W3SVC/{0}/root/", id));
            newSite.Put("AppIsolated", "2");
            newSite.Put("AuthFlags", "21");
            newSite.Put("DirBrowseFlags", "1073741886");
            newSite.Put("AccessFlags", "513");
            newSite.Put("DefaultDoc", "Default.aspx");
            newSite.SetInfo();
            // Runs after SetInfo, so the root node already exists when its ScriptMaps value is
            // read and written back.
            SetScriptMaps(newSite);

            // The registration path omits the /LM prefix that AppRoot uses, e.g. W3SVC/3/root.
            RegisterAspNet4ForSite("W3SVC/" + id + "/root");
        }
        
        /// <summary>
        /// Deletes the site.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        public void DeleteSite(string siteName)
        {
            // The site is looked up by name. If nothing matches, no node is deleted and no error
            // is raised.
            IisSite site = IisSite.Find(siteName);

            if(site != null)
            {
                DirectoryEntry dirEntry = new DirectoryEntry("IIS://LocalHost/W3SVC");
                IADsContainer container = (IADsContainer)dirEntry.NativeObject;
                // Removes the IIsWebServer node whose key is the site's id from under W3SVC.
                container.Delete("IIsWebServer", site.Id);
            }
        }

        /// <summary>
        /// Adds the ASP.NET 4 wildcard script map for the Windows bitness and keeps existing
        /// entries in order. A map counts as present when any entry starts with the same "*,&lt;dll
        /// path&gt;" prefix, whatever verbs follow, and then nothing is written.
        /// </summary>
        private void SetScriptMaps(IADs virtualDir)
        {
            // The Windows folder is the base of the aspnet_isapi.dll path that is matched and
            // added below.
            string winFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            // ScriptMaps is read as an object array of strings. The ArrayList copy keeps the
            // existing order, so a new map is appended last.
            object[] scriptMaps = (object[]) virtualDir.Get("ScriptMaps");
            ArrayList scriptMapsList = new ArrayList(scriptMaps);

            // The two branches differ only in the Framework versus Framework64 folder name.
            if (Is32BitOS()) // 32bit system
            {
                bool found = false;
                foreach (string scriptMap in scriptMaps)
                {
                    // StartsWith here is case-sensitive, so an entry whose Windows folder differs
                    // only in letter case counts as absent.
                    if (scriptMap.StartsWith(String.Format(@"*,{0}\Microsoft.NET\Framework\v4.0.30319\aspnet_isapi.dll", winFolder)))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // With C:\Windows this appends
                    // "*,C:\Windows\Microsoft.NET\Framework\v4.0.30319\aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG".
                    scriptMapsList.Add(String.Format(@"*,{0}\Microsoft.NET\Framework\v4.0.30319\aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", winFolder));
                    // Put replaces the whole multi-valued property, and SetInfo commits it. When a
                    // match was found, the node is not touched.
                    virtualDir.Put("ScriptMaps", scriptMapsList.ToArray());
                    virtualDir.SetInfo();
                }
            }
            else // 64bit system
            {
                bool found = false;
                foreach (string scriptMap in scriptMaps)
                {
                    // Same prefix test as the 32-bit branch, against the Framework64 path.
                    if (scriptMap.StartsWith(String.Format(@"*,{0}\Microsoft.NET\Framework64\v4.0.30319\aspnet_isapi.dll", winFolder)))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    scriptMapsList.Add(String.Format(@"*,{0}\Microsoft.NET\Framework64\v4.0.30319\aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", winFolder));
                    virtualDir.Put("ScriptMaps", scriptMapsList.ToArray());
                    virtualDir.SetInfo();
                }
            }
        }

        /// <summary>
        /// Creates the application.
        /// </summary>
        /// <param name="applicationPool">The application pool.</param>
        /// <param name="virtualDirectoryPath">The virtual directory path.</param>
        public override void CreateApplication(string siteName, string applicationPath, string applicationPool, string virtualDirectoryPath, string physicalPath)
        {
            IisSite site = IisSite.Find(siteName);

            // The leading slash is removed first so that the split below does not produce an empty
            // first segment.
            if (applicationPath.StartsWith("/"))
            {
                applicationPath = applicationPath.Substring(1);
            }

            // A path containing a slash overrides the virtualDirectoryPath argument. "/blog/app"
            // becomes virtual directory "blog" and application "app", and "a/b/c" becomes "a/b"
            // and "c".
            if (applicationPath.Contains("/"))
            {
                virtualDirectoryPath = applicationPath.Substring(0, applicationPath.LastIndexOf("/"));

                applicationPath = applicationPath.Substring(applicationPath.LastIndexOf("/") + 1);
            }

            // virtualDirectoryPath is dereferenced here, so a path without a slash needs a
            // non-null virtualDirectoryPath from the caller.
            if (virtualDirectoryPath.StartsWith("/"))
            {
                virtualDirectoryPath = virtualDirectoryPath.Substring(1);
            }

            string virtualDirFullPath = "IIS://LocalHost/W3SVC/" + site.Id + "/Root";

            if (!String.IsNullOrEmpty(virtualDirectoryPath))
            {
                virtualDirFullPath = virtualDirFullPath + "/" + virtualDirectoryPath;
            }

            DirectoryEntry dirEntry = new DirectoryEntry(virtualDirFullPath);
            IADsContainer container = (IADsContainer)dirEntry.NativeObject;
            // The application is a child IIsWebVirtualDir named by the last path segment.
            IADs newApplication = (IADs)container.Create("IIsWebVirtualDir", applicationPath);

            newApplication.Put("Path", physicalPath);
            newApplication.Put("AppPoolId", applicationPool);
            // The friendly name is the site name, not the application name.
            newApplication.Put("AppFriendlyName", siteName);

            // fullAppPath goes to aspnet_regiis without the /LM prefix, while AppRoot keeps it.
            // For id 3, "blog" and "app" these are "/W3SVC/3/Root/blog/app" and
            // "/LM/W3SVC/3/Root/blog/app".
            string fullAppPath;
            if (!String.IsNullOrEmpty(virtualDirectoryPath))
            {
                fullAppPath = String.Format("/W3SVC/{0}/Root/{1}/{2}", site.Id, virtualDirectoryPath, applicationPath);

                newApplication.Put("AppRoot", String.Format("/LM/W3SVC/{0}/Root/{1}/{2}", site.Id, virtualDirectoryPath,
                                                     applicationPath));
            }
            else
            {
                fullAppPath = String.Format("/W3SVC/{0}/Root/{1}", site.Id, applicationPath);

                newApplication.Put("AppRoot", String.Format("/LM/W3SVC/{0}/Root/{1}", site.Id, applicationPath));
            }

            newApplication.Put("AppIsolated", "2");
            newApplication.Put("AuthFlags", "21");
            newApplication.Put("DirBrowseFlags", "1073741886");
            newApplication.Put("AccessFlags", "513");
            newApplication.Put("DefaultDoc", "Default.aspx");
            // The node is committed before SetScriptMaps reads its ScriptMaps.
            newApplication.SetInfo();

            SetScriptMaps(newApplication);
            // Registration runs last. If it throws, the metabase node and script map are already
            // committed.
            RegisterAspNet4ForSite(fullAppPath);
        }

        /// <summary>
        /// Deletes the application.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        public void DeleteApplication(string siteName, string applicationPath, string applicationPool, string virtualDirectoryPath, string physicalPath)
        {
            // The path parsing matches CreateApplication, so the same arguments reach the same
            // parent container and child name.
            IisSite site = IisSite.Find(siteName);

            if (applicationPath.StartsWith("/"))
            {
                applicationPath = applicationPath.Substring(1);
            }

            if (applicationPath.Contains("/"))
            {
                virtualDirectoryPath = applicationPath.Substring(0, applicationPath.LastIndexOf("/"));

                applicationPath = applicationPath.Substring(applicationPath.LastIndexOf("/") + 1);
            }

            if (virtualDirectoryPath.StartsWith("/"))
            {
                virtualDirectoryPath = virtualDirectoryPath.Substring(1);
            }

            // The parent is Root/<vdir>, and the application node is removed by its last path
            // segment.
            DirectoryEntry dirEntry = new DirectoryEntry("IIS://LocalHost/W3SVC/" + site.Id + "/Root/" + virtualDirectoryPath);
            IADsContainer container = (IADsContainer)dirEntry.NativeObject;
            container.Delete("IIsWebVirtualDir", applicationPath);
        }

        /// <summary>
        /// Creates the virtual directory.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <param name="virtualDirectoryPath">The virtual directory path.</param>
        public override void CreateVirtualDirectory(string siteName, string applicationPath, string virtualDirectoryPath, string physicalPath)
        {
            // The virtual directory is always created directly under the site's Root, keyed by the
            // trimmed virtualDirectoryPath.
            IisSite site = IisSite.Find(siteName);
            
            if(virtualDirectoryPath.StartsWith("/"))
            {
                virtualDirectoryPath = virtualDirectoryPath.Substring(1);
            }

            DirectoryEntry dirEntry = new DirectoryEntry("IIS://LocalHost/W3SVC/" + site.Id + "/Root" );
            IADsContainer container = (IADsContainer)dirEntry.NativeObject;
            IADs newVirtualDir = (IADs)container.Create("IIsWebVirtualDir", virtualDirectoryPath);

            newVirtualDir.Put("Path", physicalPath);
            // The friendly name is the trimmed path itself.
            newVirtualDir.Put("AppFriendlyName", virtualDirectoryPath);
            newVirtualDir.Put("AuthFlags", "21");
            newVirtualDir.Put("DirBrowseFlags", "1073741886");
            newVirtualDir.Put("AccessFlags", "513");
            // Unlike CreateApplication, this sets no AppPoolId or AppRoot, adds no script map and
            // does not run aspnet_regiis.
            newVirtualDir.SetInfo();
        }

        /// <summary>
        /// Deletes the virtual directory.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <param name="virtualDirectoryPath">The virtual directory path.</param>
        public void DeleteVirtualDirectory(string siteName, string virtualDirectoryPath)
        {
            IisSite site = IisSite.Find(siteName);

            // A missing site makes this a no-op.
            if (site != null)
            {
                DirectoryEntry dirEntry = new DirectoryEntry("IIS://LocalHost/W3SVC/" + site.Id + "/Root");
                IADsContainer container = (IADsContainer)dirEntry.NativeObject;
                // Removes the IIsWebVirtualDir child of Root with the given name.
                container.Delete("IIsWebVirtualDir", virtualDirectoryPath);
            }
        }

        /// <summary>
        /// Determines whether [is available app pool] [the specified app pool id].
        /// </summary>
        /// <param name="appPoolId">The app pool id.</param>
        /// <returns>
        ///   <c>true</c> if [is available app pool] [the specified app pool id]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsAvailableAppPool(string appPoolId)
        {
            // True means no pool with that id was found, so "available" here means free to create.
            return IisApplicationPool.Find(appPoolId) == null;
        }

        /// <summary>
        /// Determines whether [is available site] [the specified name].
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <returns>
        ///   <c>true</c> if [is available site] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsAvailableSite(string siteName)
        {
            return IisSite.Find(siteName) == null;
        }

        /// <summary>
        /// Determines whether the specified application path is available.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <param name="applicationPath">The application path.</param>
        /// <returns>
        ///   <c>true</c> if the specified application path is available; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsAvailableApplication(string siteName, string applicationPath)
        {
            // As in Iis7Management, a missing site counts as available.
            if (IisSite.Find(siteName) == null)
            {
                return true;
            }

            // Under IIS 6 an application is the virtual directory (IIsWebVirtualDir) at its path.
            return IsAvailableVirtualDirectory(siteName, null, applicationPath);
        }

        /// <summary>
        /// Determines whether the specified applicationPath is available.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <param name="applicationPath">The applicationPath.</param>
        /// <param name="virtualDirectoryPath">The virtual directory path.</param>
        /// <returns>
        ///   <c>true</c> if the specified applicationPath is available; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsAvailableVirtualDirectory(string siteName, string applicationPath, string virtualDirectoryPath)
        {
            // A path counts as available when no metabase node exists there, and this is detected
            // by whether binding throws.
            IisSite site = IisSite.Find(siteName);

            if (virtualDirectoryPath.StartsWith("/"))
            {
                virtualDirectoryPath = virtualDirectoryPath.Substring(1);
            }

            string virtualDirFullPath = "IIS://LocalHost/W3SVC/" + site.Id + "/Root";

            if (!String.IsNullOrEmpty(virtualDirectoryPath))
            {
                virtualDirFullPath = virtualDirFullPath + "/" + virtualDirectoryPath;
            }

            DirectoryEntry dirEntry = new DirectoryEntry(virtualDirFullPath);

            try
            {
                // Constructing a DirectoryEntry does not bind. Reading NativeObject forces the
                // bind, and the catch below treats any exception as available, not just a missing
                // path.
                IADsContainer container = (IADsContainer) dirEntry.NativeObject;
                return false;
            }
            catch(Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Gets all sites.
        /// </summary>
        /// <returns></returns>
        public override List<string> GetAllSites()
        {
            // Names come out in the collection's enumeration order.
            IisSiteCollection sites = IisSite.GetAllSites();
            List<string> output = new List<string>();

            foreach (IisSite site in sites)
            {
                output.Add(site.Name);
            }

            return output;
        }

        /// <summary>
        /// Gets the web site binding.
        /// </summary>
        /// <returns></returns>
        public override string GetWebSiteBinding(string siteName)
        {
            IisSite site = IisSite.Find(siteName);

            // An unknown site throws here instead of returning an empty binding.
            if(site == null)
            {
                throw new Exception("Site with that name does not exist.");
            }

            // Only the first binding is returned, in IisSiteBinding.ToString format. A site
            // without bindings yields an empty string.
            if(site.Bindings.Count == 0)
            {
                return String.Empty;
            }
            else
            {
                return site.Bindings[0].ToString();
            }
        }

        /// <summary>
        /// Writes one line per binding for all sites, site by site and then binding by binding.
        /// With no bindings the result is an empty string.
        /// </summary>
        public override string GetAllSitesBindings()
        {
            StringBuilder sb = new StringBuilder();

            IisSiteCollection sites = IisSite.GetAllSites();
            foreach (IisSite site in sites)
            {
                foreach (IisSiteBinding binding in site.Bindings)
                {
                    sb.AppendLine(binding.ToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Enables the ASP.net extension.
        /// </summary>
        public override void EnableAspNetExtension()
        {
            string winFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // The folder is required to build the aspnet_isapi.dll path that the entries are
            // compared against.
            if (winFolder == null)
            {
                throw new Exception("Unable to resolve 'Windows' folder.");
            }

            DirectoryEntry iisDirEntry = new DirectoryEntry("IIS://localhost/w3svc");
            IADs iis = (IADs)iisDirEntry.NativeObject;
            // WebSvcExtRestrictionList is a server-wide, multi-valued property on the W3SVC node.
            object[] webServiceExtensions = (object[]) iis.Get("WebSvcExtRestrictionList");

            // The list is rebuilt in its original order, with each matching entry replaced in
            // place rather than moved.
            ArrayList newWebServiceExtensions = new ArrayList();

            bool found = false;
            for (int i = 0; i < webServiceExtensions.Length; i++)
            {
                string extension = (string) webServiceExtensions[i];

                // Format argument {2} is empty on 32-bit Windows and "64" otherwise, which selects
                // Framework or Framework64.
                if (Is32BitOS())
                {
                    if (extension.ToLowerInvariant() == String.Format(@"{0},{1}\Microsoft.NET\Framework{2}\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319", 1, winFolder, String.Empty).ToLowerInvariant()
                     || extension.ToLowerInvariant() == String.Format(@"{0},{1}\Microsoft.NET\Framework{2}\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319", 0, winFolder, String.Empty).ToLowerInvariant())
                    {
                        newWebServiceExtensions.Add(String.Format(@"{0},{1}\Microsoft.NET\Framework{2}\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319", 1, winFolder, String.Empty));
                        // Every matching entry is rewritten, so duplicates stay duplicated.
                        found = true;
                    }
                    else
                        newWebServiceExtensions.Add(extension);
                }
                else
                {
                    if (extension.ToLowerInvariant() == String.Format(@"{0},{1}\Microsoft.NET\Framework{2}\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319", 1, winFolder, @"64").ToLowerInvariant()
                     || extension.ToLowerInvariant() == String.Format(@"{0},{1}\Microsoft.NET\Framework{2}\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319", 0, winFolder, @"64").ToLowerInvariant())
                    {
                        // The integer 64 formats to the same "64" text as the string used in the
                        // comparison.
                        newWebServiceExtensions.Add(String.Format(@"{0},{1}\Microsoft.NET\Framework{2}\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319", 1, winFolder, 64));
                        found = true;
                    }
                    else
                        newWebServiceExtensions.Add(extension);
                }
            }

            // With no match, one entry for the Windows bitness is appended.
            if(!found)
            {
                if (Is32BitOS())
                {
                    newWebServiceExtensions.Add(String.Format(@"{0},{1}\Microsoft.NET\Framework{2}\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319", 1, winFolder, string.Empty));
                }
                else
                {
                    newWebServiceExtensions.Add(String.Format(@"{0},{1}\Microsoft.NET\Framework{2}\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319", 1, winFolder, 64));
                } 
            }

            // The rebuilt list is written back and committed even when no entry changed.
            iis.Put("WebSvcExtRestrictionList", newWebServiceExtensions.ToArray());
            iis.SetInfo();
        }

        /// <summary>
        /// webPath is a metabase path without the /LM prefix, such as W3SVC/3/root or
        /// /W3SVC/3/Root/blog/app.
        /// </summary>
        private static void RegisterAspNet4ForSite(string webPath)
        {
            string winFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            if (winFolder == null)
            {
                throw new Exception("Unable to resolve 'Windows' folder.");
            }

            const string aspnetRegIis = @"{0}\Microsoft.NET\Framework{1}\v4.0.30319\aspnet_regiis.exe";
            // With C:\Windows on 64-bit Windows this gives
            // C:\Windows\Microsoft.NET\Framework64\v4.0.30319\aspnet_regiis.exe.
            string aspnetRegIisExe = String.Format(aspnetRegIis, winFolder, Is32BitOS() ? String.Empty : @"64");
            // A missing executable throws before any process is started.
            if (!File.Exists(aspnetRegIisExe))
            {
                throw new Exception("Unable to find ASP.NET 4.");
            }

            // This gives e.g. -norestart -sn "W3SVC/3/root", with the path quoted as one argument.
            string args = @"-norestart -sn """ + webPath + @"""";

            string output = Cmd.Run(aspnetRegIisExe, args, 120, false);
            // Success is judged only by the tool's text output: the call throws unless the
            // lower-cased output contains "finished".
            if (!output.ToLowerInvariant().Contains("finished"))
            {
                throw new Exception("Unable to register ASP.NET 4 for the site or the application");
            }
        }

        /// <summary>
        /// Reports the bitness of Windows, not of this process. A 32-bit process on 64-bit Windows
        /// returns false and picks the Framework64 paths that IIS's 64-bit worker processes use.
        /// </summary>
        private static bool Is32BitOS()
        {
            return !Environment.Is64BitOperatingSystem;
        }
    }
}
