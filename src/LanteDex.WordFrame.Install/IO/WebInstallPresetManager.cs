/*
 * Fetches a remote XML list of installation presets and downloads a chosen preset file into a
 * local cache, doing both on background workers and reporting progress through events. Connect
 * reads the list, rejects it when its minRequiredInstallerVersion is above InstallerVersion,
 * builds Presets and records the outcome in IsConnected. DownloadPresetFile then takes one of
 * those preset entries and skips the download when the cache check already found it. Otherwise it
 * streams the file to its cache path, raising DownloadingPreset with DownloadEventArgs along the
 * way. Failures are caught, logged through Tracer and reported only as a false flag in the final
 * event, and the events fire on the worker thread rather than the caller's.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;

namespace LanteDex.WordFrame.Install.IO
{
    internal class WebInstallPresetManager
    {
        #region Events and delegates

        public delegate void ConnectingToRepositoryDelegate();
        /// <summary>
        /// Raised on the worker thread before the presets list is requested.
        /// </summary>
        public event ConnectingToRepositoryDelegate ConnectingToService;

        public delegate void ConnectedToRepositoryDelegate(bool success);
        /// <summary>
        /// Raised once per Connect call with the final IsConnected value, whether the list loaded
        /// or an exception was caught.
        /// </summary>
        public event ConnectedToRepositoryDelegate ConnectedToService;

        public delegate void DownloadingDelegate(DownloadEventArgs args);
        /// <summary>
        /// Raised after each buffer read during a download, with cumulative bytes and average
        /// speed.
        /// </summary>
        public event DownloadingDelegate DownloadingPreset;

        public delegate void DownloadedDelegate(bool success);
        /// <summary>
        /// Raised once per download attempt, with true also when the file was already cached.
        /// </summary>
        public event DownloadedDelegate DownloadedPreset;

        #endregion Events and delegates

        #region Properties

        public string PresetsXmlUrl { get; set; }
        public int InstallerVersion { get; set; }
        /// <summary>
        /// Set as soon as the presets list is parsed, even if the version check then fails.
        /// </summary>
        public XDocument PresetsXmlDocument { get; set; }

        /// <summary>
        /// Replaced with a new collection on each Connect that passes the version check.
        /// </summary>
        public WebInstallPresetInfoCollection Presets { get; set; }
        public bool IsConnected { get; set; }

        #endregion Properties

        #region Constructors

        public static WebInstallPresetManager CreateManager(string presetsXmlUrl, int installerVersion, string localCacheFolder)
        {
            return new WebInstallPresetManager(presetsXmlUrl, installerVersion, localCacheFolder);
        }

        private WebInstallPresetManager(string presetsXmlUrl, int installerVersion, string localCacheFolder)
        {
            this.PresetsXmlUrl = presetsXmlUrl;
            this.InstallerVersion = installerVersion;
            // LocalCacheFolder is set on the LocalCache type itself, so the folder of the most
            // recently created manager applies to every cache check.
            LocalCache.LocalCacheFolder = localCacheFolder;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns at once, and the outcome arrives only through ConnectedToService.
        /// </summary>
        public void Connect()
        {
            //Do work on a background worker (not blocking)
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += DoWorkConnectingToService;

            backgroundWorker.RunWorkerAsync();
        }

        private void DoWorkConnectingToService(object sender, DoWorkEventArgs e)
        {
            //Access remote xml document for the list of all available presets
            try
            {
                //Notify listeners that we're trying to connect to the repository 
                if (ConnectingToService != null)
                { ConnectingToService.Invoke(); }

                // Runs before the request, so if it throws, the fetch is skipped and the
                // connection is reported as failed.
                Installer.Current.AgentServiceManager.UpdateAgentSetup();

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(this.PresetsXmlUrl));
                // Timeout is in milliseconds, so the list request is given 30 seconds.
                request.Timeout = 30 * 1000;

                using (Stream stream = request.GetResponse().GetResponseStream())
                {
                    this.PresetsXmlDocument = XDocument.Parse(new StreamReader(stream).ReadToEnd());
                }

                Tracer.WriteLine("Execute check for minRequiredInstallerVersion.");
                // A missing attribute or a non-numeric value throws here and ends as a failed
                // connection. For example, a value of 5 with InstallerVersion 4 throws below, so
                // no presets are built.
                string minRequiredInstallerVersion = this.PresetsXmlDocument.Root.Attribute("minRequiredInstallerVersion").Value;
                int minRequiredVersion = Int32.Parse(minRequiredInstallerVersion);
                if (minRequiredVersion > InstallerVersion)
                {
                    throw new Exception("Download new version of WordFrame Integra installer.");
                }

                //Build the presets collection
                this.Presets = new WebInstallPresetInfoCollection();

                IEnumerable<XElement> xPresets = this.PresetsXmlDocument.Root.Elements("preset");

                foreach (XElement xPreset in xPresets)
                {
                    // Each preset element must carry id, name, description, size and location
                    // children. A missing one or a non-numeric size aborts the loop and leaves
                    // Presets holding only the entries added so far.
                    string id = xPreset.Element("id").Value;
                    string name = xPreset.Element("name").Value;
                    string description = xPreset.Element("description").Value;
                    long size = Int64.Parse(xPreset.Element("size").Value);
                    string location = xPreset.Element("location").Value;

                    WebInstallPresetInfo presetInfo = new WebInstallPresetInfo(id, name, description, size, location);

                    //Check if each preset has been already cached
                    LocalCache.CheckLocalCache(presetInfo);

                    this.Presets.Add(presetInfo);
                }

                IsConnected = true;
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.Message);
                IsConnected = false;
            }

            //Notify listeners
            if (ConnectedToService != null)
            { ConnectedToService.Invoke(IsConnected); }
        }

        /// <summary>
        /// The preset is wrapped in a one-element array as the worker argument and unpacked in
        /// DoWorkDownloadPresetFile, and completion is reported only through DownloadedPreset.
        /// </summary>
        public void DownloadPresetFile(WebInstallPresetInfo presetInfo)
        {
            //Do work on a background worker (not blocking)
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += DoWorkDownloadPresetFile;

            backgroundWorker.RunWorkerAsync(new object[] { presetInfo });
        }

        private void DoWorkDownloadPresetFile(object sender, DoWorkEventArgs e)
        {
            bool success;

            try
            {
                //Get the preset info object that has been passed to the background worker
                WebInstallPresetInfo presetInfo = (WebInstallPresetInfo)((object[])e.Argument)[0];

                //Get the directory of the installation preset file
                string presetDirectory = Path.GetDirectoryName(presetInfo.LocalCacheFilePath);

                Tracer.WriteLine("Looking for selected template into local cache folder.");

                //If the specified installation preset file has not been already downloaded and found in the local cache folder
                if (!presetInfo.FoundInLocalCache)
                {
                    Tracer.WriteLine("Selected template hasn't been found into the local cache folder.");

                    //Create the preset directory (if needed) and return the local preset directory info
                    if (!Directory.Exists(presetDirectory)) { Directory.CreateDirectory(presetDirectory); }

                    //Delete previous preset file on the local system is available (preset file may be corrupt or uncomplete)
                    if (File.Exists(presetInfo.LocalCacheFilePath)) { File.Delete(presetInfo.LocalCacheFilePath); }

                    Tracer.WriteLine("Start download of the selected template.");
                    // File.Create opens the cache path for writing. If the transfer throws, the
                    // partial file stays on disk and the method reports failure.
                    using (Stream localStream = File.Create(presetInfo.LocalCacheFilePath))
                    {
                        WebResponse webResponse = null;
                        try
                        {
                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(presetInfo.Location));

                            request.Timeout = System.Threading.Timeout.Infinite; //The time-out value in milliseconds or System.Threading.Timeout.Infinite to indicate that the request does not time out.

                            webResponse = request.GetResponse();
                            Stream remoteStream = webResponse.GetResponseStream();

                            DateTime startTime = DateTime.Now;
                            long downloadedBytes = 0;

                            // Reads in 10000-byte chunks. A read may return fewer bytes, and only
                            // bytesReceived are counted and written.
                            long bytesPerBuffer = 10000;

                            byte[] buffer = new byte[bytesPerBuffer];
                            int bytesReceived;

                            while ((bytesReceived = remoteStream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                downloadedBytes = downloadedBytes + bytesReceived;

                                //Notify listeners
                                if (DownloadingPreset != null)
                                {
                                    // Speed is the average since the download began: 50000 bytes
                                    // after 2 seconds gives 25000 bytes per second, and a zero
                                    // elapsed time leaves it at 0.
                                    TimeSpan downloadTimeSpan = DateTime.Now.Subtract(startTime);

                                    int bytesPerSecond = 0;
                                    if (downloadTimeSpan.TotalSeconds > 0)
                                    { bytesPerSecond = (int)(downloadedBytes / downloadTimeSpan.TotalSeconds); }

                                    // Listeners are told before the chunk is written to disk.
                                    DownloadingPreset.Invoke(new DownloadEventArgs(presetInfo, bytesPerSecond, downloadedBytes));
                                }

                                localStream.Write(buffer, 0, bytesReceived);
                            }
                        }
                        finally
                        {
                            if (webResponse != null) { webResponse.Close(); }
                            localStream.Close();
                        }
                    }

                    Tracer.WriteLine("Selected template has been downloaded successfully.");

                    //Check again the newly downloaded file in the local cache folder
                    LocalCache.CheckLocalCache(presetInfo);

                    success = true;
                }
                else
                {
                    Tracer.WriteLine("Selected template has been found into the local cache folder.");
                    //Preset file has been already found in the local cache folder: no action required.
                    success = true;
                }
            }
            catch
            {
                Tracer.WriteLine("An error occur during the template file download.");
                success = false;
            }

            //Notify listeners
            if (DownloadedPreset != null) { DownloadedPreset.Invoke(success); }
        }

        #endregion Methods
    }

    /// <summary>
    /// BindingList raises change notifications as presets are added.
    /// </summary>
    internal class WebInstallPresetInfoCollection : BindingList<WebInstallPresetInfo>
    {

    }

    /// <summary>
    /// Progress data for one download step, with the percentage derived from the preset's Size.
    /// </summary>
    internal class DownloadEventArgs
    {
        #region Properties

        public WebInstallPresetInfo Preset { get; set; }
        public int Percentage { get; set; }
        public int BytesPerSecond { get; set; }
        public long DownloadedBytes { get; set; }

        #endregion Properties

        #region Constructors

        public DownloadEventArgs(WebInstallPresetInfo preset, int bytesPerSecond, long downloadedBytes)
        {
            this.Preset = preset;
            // For example, 25000 of 100000 bytes gives 25. The clamps keep the value between 0 and
            // 100 when the received total exceeds Size or Size is negative.
            this.Percentage = (int)((downloadedBytes * 100) / preset.Size);
            if (this.Percentage > 100) { this.Percentage = 100; }
            if (this.Percentage < 0) { this.Percentage = 0; }
            this.DownloadedBytes = downloadedBytes;
            this.BytesPerSecond = bytesPerSecond;
        }

        #endregion Constructors
    }
}
