/*
 * Picks an IIS management implementation from the installed IIS major version and declares the
 * operations the installer needs on application pools, sites, applications, virtual directories,
 * bindings and the ASP.NET extension. GetIISMajorVersion reads the file version of an IIS
 * executable under the system directory, and CreateManager maps that number to a concrete
 * subclass, so callers reach the abstract members through the object it returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LanteDex.WordFrame.Install.IIS.V6;
using LanteDex.WordFrame.Install.IIS.V7;

namespace LanteDex.WordFrame.Install.IIS {
    public abstract class IisManagement {

        /// <summary>
        /// Returns null for any version below 6, including the -1 that means no IIS executable was
        /// found, so callers must check the result; a version of 10, for example, yields
        /// Iis7Management.
        /// </summary>
        public static IisManagement CreateManager() {
            int version = GetIISMajorVersion();

            if (version == 6) {
                return new Iis6Management();
            } else if (version >= 7) {
                return new Iis7Management();
            } else {
                return null;
            }
        }


        public static int GetIISMajorVersion() {
            
            try {
                // Only a missing file is caught here and below; any other exception from
                // GetVersionInfo reaches the caller.
                var versionInfo = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + "\\inetsrv\\inetinfo.exe");
                return versionInfo.FileMajorPart;
            }
            catch (System.IO.FileNotFoundException) {
                
                // Falls back to the worker process executable when inetinfo.exe is absent.
                try {
                    var versionInfo = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + "\\inetsrv\\w3wp.exe");
                    return versionInfo.FileMajorPart;
                }
                catch (System.IO.FileNotFoundException) {}
            }

            // Failed
            return -1;
        }

        public abstract void CreateAppPool(String appPoolId);

        public abstract void CreateSite(String siteName, String host, String port, String ipAddress, String appPoolId, String folderPath);

        public abstract void CreateApplication(String siteName, String applicationPath, String applicationPool, String virtualDirectoryPath, String physicalPath);

        public abstract void CreateVirtualDirectory(String siteName, String application, String virtualDirectoryPath, String physicalPath);

        public abstract bool IsAvailableAppPool(String appPoolId);

        public abstract bool IsAvailableSite(String siteName);

        public abstract bool IsAvailableApplication(string siteName, string applicationPath);

        public abstract bool IsAvailableVirtualDirectory(string siteName, string applicationPath, string virtualDirectoryPath);

        public abstract List<string> GetAllSites();

        public abstract String GetWebSiteBinding(String siteName);

        public abstract String GetAllSitesBindings();

        public abstract void EnableAspNetExtension();
    }
}
