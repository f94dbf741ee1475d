/*
 * Keeps a Windows agent service installed at the newest available major version. UpdateAgentSetup
 * reads an XML description from a configured URL. When that description names a higher version
 * than the local setup folder holds, it downloads a zip archive and replaces the setup folder with
 * the archive's contents. CheckInstallStartAgentService compares the major file versions of the
 * setup and installed executables. It then installs and starts the service, or stops it, copies
 * the files and restarts it. Both paths share the folder properties set in the constructor, so
 * running the update first lets the check see newly downloaded files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using LanteDex.WordFrame.Install.Compression;
using LanteDex.WordFrame.Install.Properties;

namespace LanteDex.WordFrame.Install.Service
{
    /// <summary>
    /// The doer of the installs and upgrades.
    /// </summary>
    internal class AgentServiceManager
    {
        #region Constants

        /// <summary>
        /// Serves as both the service name and the display name when installing, and is used to
        /// query, stop and start the service.
        /// </summary>
        public const string SERVICE_NAME = "WordFrame-Agent";
        /// <summary>
        /// The same folder name is used under Program Files for the installed copy and beside this
        /// assembly for the setup copy.
        /// </summary>
        public const string INSTALLATION_FOLDER = "WordFrameAgent";
        public const string EXE_FILENAME = "LanteDex.WordFrame.Agent.exe";
        public const string CONFIG_FILENAME = "LanteDex.WordFrame.Agent.exe.config";

        #endregion

        #region Properties

        public string ProgramFileLocation { get; set; }
        public string AgentSetupLocation { get; set; }
        public string AgentInstalledLocation { get; set; }
        public string AgentXmlUrl { get; set; }
        /// <summary>
        /// Set by UpdateAgentSetup: true when the version check and any download finished, false
        /// when any step threw.
        /// </summary>
        public bool IsAgentUpdated { get; set; }

        #endregion

        #region Constructors

        public AgentServiceManager()
        {
            ProgramFileLocation = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            AgentInstalledLocation = Path.Combine(ProgramFileLocation, INSTALLATION_FOLDER);

            // Setup files are read from a folder next to the installer's own assembly, and this is
            // also where UpdateAgentSetup extracts downloads.
            var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            AgentSetupLocation = Path.Combine(currentDirectory, INSTALLATION_FOLDER);

            AgentXmlUrl = Settings.Default.AgentXmlUrl;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the installed executable's major file version. Returns -1 when the service is
        /// not registered or when its folder or executable is missing. Only the major part counts,
        /// so 2.0 and 2.9 compare as equal.
        /// </summary>
        public int GetInstalledAgentVersion()
        {
            if (!ServiceInstaller.ServiceIsInstalled(SERVICE_NAME))
                return -1;

            if (!Directory.Exists(AgentInstalledLocation))
                return -1;

            var fileName = Path.Combine(AgentInstalledLocation, EXE_FILENAME);

            if (!File.Exists(fileName))
                return -1;

            var info = FileVersionInfo.GetVersionInfo(fileName);

            return info.FileMajorPart;
        }

        /// <summary>
        /// Same as the method above for the setup copy, but without the service check. A missing
        /// setup executable gives -1, so any downloaded version of 0 or higher replaces the setup
        /// folder.
        /// </summary>
        public int GetSetupAgentVersion()
        {
            var fileName = Path.Combine(AgentSetupLocation, EXE_FILENAME);

            if (!File.Exists(fileName))
                return -1;

            var info = FileVersionInfo.GetVersionInfo(fileName);

            return info.FileMajorPart;
        }

        public void CheckInstallStartAgentService()
        {
            var installedVersion = GetInstalledAgentVersion();
            var setupVersion = GetSetupAgentVersion();
            var fileName = Path.Combine(AgentInstalledLocation, EXE_FILENAME);

            // With nothing to install from, the existing installation is left as it is, whatever
            // its state.
            if (setupVersion == -1)
                return;

            // Example: installed -1 with setup 3 installs; installed 2 with setup 3 upgrades;
            // installed 3 or 4 with setup 3 only logs.
            if (installedVersion == -1)
            {
                Tracer.WriteLine("The agent service was not found and will be installed.");
                
                Tracer.WriteLine("Starting copy of the WordFrame Integra agent files.");
                CopyAgentFiles();
                Tracer.WriteLine("The files of the WordFrame Integra agent has been copied successfully.");

                Tracer.WriteLine("Setup and starting the windows service");
                ServiceInstaller.InstallAndStart(SERVICE_NAME, SERVICE_NAME, fileName);
                Tracer.WriteLine("Windows service has been installed and started successfully.");
            }
            else if (installedVersion < setupVersion)
            {
                Tracer.WriteLine(string.Format("An older version of the agent service v.'{0}' was found installed and will be updated to v.{1}.", 
                    installedVersion, setupVersion));

                Tracer.WriteLine("The windows service has been installed and started successfully.");

                // The service is stopped only when it is running, so its files can be replaced. It
                // is started afterwards in either case.
                var serviceState = ServiceInstaller.GetServiceStatus(SERVICE_NAME);
                if (serviceState == ServiceState.Running)
                {
                    Tracer.WriteLine("Stoping the windows service");
                    ServiceInstaller.StopService(SERVICE_NAME);
                    Tracer.WriteLine("The windows service has been stopped successfully.");
                }
                
                Tracer.WriteLine("Starting copy of the WordFrame Integra agent files.");
                CopyAgentFiles();
                Tracer.WriteLine("The files of the WordFrame Integra agent has been copied successfully.");

                Tracer.WriteLine("Starting agent windows service.");
                ServiceInstaller.StartService(SERVICE_NAME);
                Tracer.WriteLine("The agent service has been started successfully.");
            }
            else
            {
                Tracer.WriteLine(string.Format("The agent service v.'{0}' was found installed and no update is needed", installedVersion));
            }
        }

        /// <summary>
        /// Copies every top-level file of the setup folder into the install folder and skips
        /// subfolders. An existing target file first has its read-only flag cleared and is then
        /// deleted. Any exception waits one second and retries all the files. After 30 attempts a
        /// generic exception replaces the last error.
        /// </summary>
        private void CopyAgentFiles()
        {
            var attemptsLeft = 30;

            while (true)
            {

                try
                {
                    // Decrementing before the work means the thirtieth failed attempt sees zero
                    // and throws.
                    attemptsLeft = attemptsLeft - 1;

                    if (!Directory.Exists(AgentInstalledLocation))
                        Directory.CreateDirectory(AgentInstalledLocation);

                    var setupDirectory = new DirectoryInfo(AgentSetupLocation);
                    var filesArray = setupDirectory.GetFiles();

                    string newFilePath;
                    foreach (var file in filesArray)
                    {
                        newFilePath = Path.Combine(AgentInstalledLocation, file.Name);
                        if (File.Exists(newFilePath))
                        {
                            var fileInfo = new FileInfo(newFilePath);
                            fileInfo.IsReadOnly = false;
                            fileInfo.Delete();
                        }

                        File.Copy(file.FullName, newFilePath);
                    }

                    break;
                }
                catch
                {
                    if (attemptsLeft == 0)
                        throw new Exception("Unable to copy the files for new version of wordframe agent service.");

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// gets the zip file of the agent setup and expands it.
        /// </summary>
        public void UpdateAgentSetup()
        {
            //get latest configuration

            try
            {
                Tracer.WriteLine("Start download of the latest WordFrame agent service information.");

                // The description request is limited to 30 seconds, unlike the archive download
                // below.
                var request = (HttpWebRequest)WebRequest.Create(new Uri(AgentXmlUrl));
                request.Timeout = 30000;

                string agentXml;
                using (var contentStream = request.GetResponse().GetResponseStream())
                {
                    agentXml = new StreamReader(contentStream).ReadToEnd();
                }
                var document = XDocument.Parse(agentXml);

                Tracer.WriteLine("The latest WordFrame agent service information has been downloaded successfully.");

                // The root element must carry an integer version attribute. If it is missing or
                // not a number, the code throws, and the catch below sets IsAgentUpdated to false.
                var version = int.Parse(document.Root.Attribute("version").Value);

                if (version > GetSetupAgentVersion())
                {
                    Tracer.WriteLine("The latest WordFrame agent service setup files are being updated.");

                    // The location child element holds the archive URL that is passed to the
                    // download.
                    var url = document.Root.Element("location").Value;

                    //download the file
                    var tmpFile = Path.GetTempFileName();
                    // The temporary file is written and then read back through the same stream, so
                    // it is rewound before the zip reader uses it.
                    var outStream = File.Create(tmpFile);
                    try
                    {
                        DownloadLatestAgentArchive(url, outStream);

                        outStream.Seek(0, SeekOrigin.Begin);
                        var zipFile = ZipFile.Read(outStream);

                        //delete the versioned directory if exists
                        if (Directory.Exists(AgentSetupLocation))
                            Directory.Delete(AgentSetupLocation, true);

                        // Deleting and recreating the folder first means it ends up holding only
                        // the archive's contents, with no files left from the previous setup.
                        Directory.CreateDirectory(AgentSetupLocation);

                        zipFile.ExtractAll(AgentSetupLocation, true);
                    }
                    finally
                    {
                        //clear out the file
                        outStream.Close();
                        // Runs whether or not extraction succeeded, so the temporary file is
                        // removed. Any exception still reaches the outer catch.
                        if (File.Exists(tmpFile))
                            File.Delete(tmpFile);
                    }

                    Tracer.WriteLine("The latest WordFrame agent service setup files have been updated.");
                }
                else
                {
                    Tracer.WriteLine("The WordFrame agent service setup file are latest version and no update is needed.");
                }

                // Also set when no download was needed because the setup copy was already current.
                IsAgentUpdated = true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers learn of a failure only through
                // IsAgentUpdated.
                Tracer.WriteLine("The WordFrame agent service setup files could not be updated: " + ex.Message);
                IsAgentUpdated = false;
            }
        }

        /// <summary>
        /// Downloads the archive that contains the latest agent service.
        /// </summary>
        /// <param name="downloadLocation">
        /// The download location of the archive containing the service files.
        /// </param>
        /// <param name="outputStream">
        /// The output stream that the archive will be written to. 
        /// </param>
        private static void DownloadLatestAgentArchive(string downloadLocation, Stream outputStream)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(downloadLocation));
            // Waits without a time limit for the archive, unlike the 30-second limit on the XML
            // request.
            request.Timeout = Timeout.Infinite;
            using (var response = request.GetResponse())
            {
                var contentStream = response.GetResponseStream();

                var buffer = new byte[10000];
                int bytes;
                // Copies in blocks of up to 10000 bytes until Read returns 0. The output stream is
                // left open and positioned at its end for the caller.
                while ((bytes = contentStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    outputStream.Write(buffer, 0, bytes);
                }
            }
        }

        #endregion

    }
}
