/*
 * Holds the installer's database, folder and IIS choices, grouped under InstallSettings, whose
 * constructor creates all three groups and defaults to a web install. DatabaseSettings turns its
 * server and credential fields into SQL Server connection strings. IisSettings derives the site
 * and core names and builds their URLs by asking Installer.Current.IisManager for a site's
 * binding. The URL properties are computed on every read, so they reflect IIS at that moment and
 * need the manager and the relevant names set first.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.SqlClient;

namespace LanteDex.WordFrame.Install
{
    class InstallSettings
    {
        public DatabaseSettings DatabaseSettings { get; set; }
        public DirectorySettings DirectorySettings { get; set; }
        public IisSettings IisSettings { get; set; }
        public Install.IO.WebInstallPresetInfo WebSelectedPreset { get; set; }
        public Install.IO.LocalInstallPresetInfo LocalSelectedPreset { get; set; }
        public InstallType InstallType { get; set; }

        public InstallSettings()
        {
            DatabaseSettings = new DatabaseSettings();
            DirectorySettings = new DirectorySettings();
            IisSettings = new IisSettings();

            InstallType = InstallType.Web;
        }
    }

    class DirectorySettings
    {
        public string StartupPath { get; set; }
        public string PresetLocalCachePath { get; set; }
        public string InstallFolder { get; set; }
        public string WFIRootFolder { get; set; }
        public string WFISiteRootFolder { get; set; }
        public string WFICoreRootFolder { get; set; }


        /// <summary>
        /// StartupPath is the folder of the running installer assembly, so the local preset cache
        /// is a LocalCache folder beside the executable, whatever the current working directory is.
        /// </summary>
        public DirectorySettings()
        {
            StartupPath = Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );
            PresetLocalCachePath = Path.Combine(StartupPath, "LocalCache");
        }

        /// <summary>
        /// Chains to the parameterless constructor so StartupPath and PresetLocalCachePath are
        /// still derived. The four folders are stored as given, with no check for null or
        /// existence.
        /// </summary>
        public DirectorySettings(string installFolder, string wfiRootFolder, string wfiSiteRootFolder, string wfiCoreRootFolder)
            :this()
        {
            InstallFolder = installFolder;
            WFIRootFolder = wfiRootFolder;
            WFISiteRootFolder = wfiSiteRootFolder;
            WFICoreRootFolder = wfiCoreRootFolder;
        }
    }

    class DatabaseSettings
    {
        public string SqlServer { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string DatabaseNamesPrefix { get; set; }
        public bool CreateNewDatabaseUser { get; set; }

        public string NewUserUsername { get; set; }
        public string NewUserPassword { get; set; }

        /// <summary>
        /// Built fresh on each read, with SQL Server authentication from Username and Password, a
        /// 120-second connect timeout and a pool of 0 to 100 connections. PersistSecurityInfo keeps
        /// the password in the connection's ConnectionString after it opens.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

                builder.DataSource = SqlServer;
                builder.UserID = Username;
                builder.Password = Password;
                builder.PersistSecurityInfo = true;
                builder.ConnectTimeout = 120;
                builder.Pooling = true;
                builder.MinPoolSize = 0;
                builder.MaxPoolSize = 100;

                return builder.ToString();
            }
        }

        /// <summary>
        /// Same options as ConnectionString, but it authenticates with NewUserUsername and
        /// NewUserPassword instead of the main credentials.
        /// </summary>
        public string NewUserConnectionString
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

                builder.DataSource = SqlServer;
                builder.UserID = NewUserUsername;
                builder.Password = NewUserPassword;
                builder.PersistSecurityInfo = true;
                builder.ConnectTimeout = 120;
                builder.Pooling = true;
                builder.MinPoolSize = 0;
                builder.MaxPoolSize = 100;

                return builder.ToString();
            }
        }
    }

    class IisSettings
    {
        /// <summary>
        /// The suffixes are appended to InstanceName to name separate web sites; the application
        /// names become the last path segment in application mode.
        /// </summary>
        public const string CORE_NAME_SUFFIX = "WFICore";
        public const string SITE_NAME_SUFFIX = "WFISite";

        public const string CORE_APPLICATION_NAME = "core";
        public const string SITE_APPLICATION_NAME = "site";


        /// <summary>
        /// The constructor leaves this false, so URLs default to the application layout under the
        /// site named by WebAppSiteName.
        /// </summary>
        public bool CreateWebSitesInsteadOfApplications { get; set; }
        public string InstanceName { get; set; }


        //if CreateWebSitesInsteadOfApplications==true then the settings apply
        public string SiteHost { get; set; }
        public string SitePort { get; set; }
        public string SiteIPAddress { get; set; }
        public string CoreHost { get; set; }
        public string CorePort { get; set; }
        public string CoreIPAddress { get; set; }

        //if CreateWebSitesInsteadOfApplications==false then the setting below is usefull
        public string WebAppSiteName { get; set; }

        /// <summary>
        /// For InstanceName demo this gives demoWFISite; a null InstanceName concatenates as empty,
        /// leaving just the suffix.
        /// </summary>
        public string FullSiteName
        {
            get
            {
                return InstanceName + SITE_NAME_SUFFIX;
            }
        }
        public string FullCoreName
        {
            get
            {
                return InstanceName + CORE_NAME_SUFFIX;
            }
        }

        /// <summary>
        /// In web-site mode the host part comes from the binding of the site named FullSiteName. In
        /// application mode it comes from WebAppSiteName's binding, followed by the instance and
        /// site segments. For example, InstanceName demo on a host site bound to *:80: gives
        /// localhost with no port, then /demo/site/ with a trailing slash.
        /// </summary>
        public string SiteUrl
        {
            get
            {
                if (CreateWebSitesInsteadOfApplications)
                {
                    //this will return url like http://host.example:8080     (without /instanceName)
                    
                    if (string.IsNullOrEmpty(FullSiteName)) return string.Empty;

                    string bindString = Installer.Current.IisManager.GetWebSiteBinding(FullSiteName);

                    return GetSiteUrlFromSiteBinding(bindString);
                }
                else
                {
                    //this will return url like http://host.example/instanceName/site/
                    if (string.IsNullOrEmpty(WebAppSiteName)) return string.Empty;

                    string appBindStr = Installer.Current.IisManager.GetWebSiteBinding(WebAppSiteName);

                    string appSiteUrl = GetSiteUrlFromSiteBinding(appBindStr);

                    return string.Format("{0}/{1}/{2}/", appSiteUrl, InstanceName, SITE_APPLICATION_NAME);
                }
            }
        }

        /// <summary>
        /// Mirrors SiteUrl, but web-site mode reads the binding of FullCoreName, and application
        /// mode appends the core application name as the last segment.
        /// </summary>
        public string CoreUrl
        {
            get
            {
                if (CreateWebSitesInsteadOfApplications)
                {
                    //this will return url like http://host.example:8080     (without /instanceName)

                    if (string.IsNullOrEmpty(FullSiteName)) return string.Empty;

                    string bindString = Installer.Current.IisManager.GetWebSiteBinding(FullCoreName);

                    return GetSiteUrlFromSiteBinding(bindString);
                }
                else
                {
                    //this will return url like http://host.example/instanceName/core/
                    if (string.IsNullOrEmpty(WebAppSiteName)) return string.Empty;

                    string appBindStr = Installer.Current.IisManager.GetWebSiteBinding(WebAppSiteName);
                    string appSiteUrl = GetSiteUrlFromSiteBinding(appBindStr);

                    return string.Format("{0}/{1}/{2}/", appSiteUrl, InstanceName, CORE_APPLICATION_NAME);
                }
            }
        }

        public IisSettings()
        {
            CreateWebSitesInsteadOfApplications = false;
        }

        private static string GetSiteUrlFromSiteBinding(string bindingString)
        {
            //bindingString is like   " *:80:host.example "   or only  " *:80: "   or  ":80: "   or "0.0.0.0:80" )

            string[] elements = bindingString.Split(':');
            string ipAddress = elements[0];
            string port = elements[1];
            string bindHostName = elements.Length > 2 ? elements[2] : string.Empty;

            StringBuilder sb = new StringBuilder();

            sb.Append("http://");

            if (!string.IsNullOrEmpty(bindHostName))
            {
                //if we have the bindHostName then we'll use that in an URL. 
                sb.Append(bindHostName);
            }
            else if (ipAddress == string.Empty || ipAddress == "*" || ipAddress == "0.0.0.0")
            {
                //if we don't have bindHostName then check the ipaddress. If that is binded to any IP address then the hostname is localhost
                sb.Append("localhost");
            }
            else
            {
                //if we don't have a bindHostName and the ip address is binded to a specific IP then we'll use that IP in the URL
                sb.Append(ipAddress);
            }

            // Port 80 is the HTTP default and is left implicit; any other port, such as 8080, is
            // appended after a colon.
            if (port != "80")
            {
                sb.Append(":" + port);
            }

            return sb.ToString();
        }
    }


}
