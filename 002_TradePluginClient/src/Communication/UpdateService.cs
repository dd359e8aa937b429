/*
 * Checks the account's server for a newer client build and installs it. The constructor queues a
 * first check on a shared BackgroundWorker. CheckForUpdate fetches JSON from the server's
 * /update/info path, records the offered version and description, and raises VersionUpdated.
 * DownloadAndInstallUpdateBackgroundWork runs as separate background work: it downloads the file
 * named by that info, starts it as a silent installer and shuts the application down. Addresses
 * that fail to answer are blacklisted with the URL factory.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using NLog;
using TradePlugin.Client.Properties;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Communication
{
    internal class UpdateService : IUpdateService
    {
        private static readonly Logger Logger = LogManager.GetLogger("UpdateService");
        /// <summary>
        /// Static, so all instances share one worker.
        /// </summary>
        private static readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        private readonly IUrlFactory _urlFactory;
        private readonly AccountInfo _accountInfo;
        private WebClient _webClient;
        private UpdateInfo _updateInfo;
        private FileInfo _updateFileInfo;
        private readonly Version _currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        public event Action<Version> VersionUpdated = b => { };

        public UpdateService(AccountInfo accountInfo, IUrlFactory urlFactory)
        {
            if(urlFactory == null)
                throw new ArgumentNullException("urlFactory");

            _accountInfo = accountInfo;
            _urlFactory = urlFactory;
            // An unavailable check is swallowed here; the values stay at the defaults Start set.
            backgroundWorker.DoWork += (sender, args) =>
                                       {
                                           try
                                           {
                                               CheckForUpdate();
                                           }
                                           catch(UpdateNotAvailableException)
                                           {
                                           }
                                       };

            Start();
        }

        public void Start()
        {
            UpdateVersion = _currentVersion;
            // RunWorkerAsync throws InvalidOperationException if the shared worker is still busy,
            // so Start must not overlap a running check.
            backgroundWorker.RunWorkerAsync();
        }

        public Version UpdateVersion { get; private set; }

        public Version CurrentVersion
        {
            get { return _currentVersion; }
        }

        public string UpdateDescription { get; private set; }
        public bool UpdateAvailable { get; private set; }

        public bool UpdateRequested { get; set; }

        public bool CheckForUpdate()
        {
            var baseUrl = _urlFactory.GetUrl(_accountInfo.Server);
            Version version;
            try
            {
                using(var client = new WebClient {Encoding = Encoding.UTF8})
                {
                    var clientJson = client.DownloadString(baseUrl + "/update/info");
                    var jsSerializer = new JavaScriptSerializer();
                    _updateInfo = jsSerializer.Deserialize<UpdateInfo>(clientJson);
                }
            }
            catch (WebException wexc)
            {
                var response = wexc.Response as HttpWebResponse;

                var err = new StringBuilder();
                err.AppendLine("Check for update is not available");
                err.AppendLine(wexc.Message);
                err.AppendLine(wexc.Status.ToString());

                // A 404 means the server answered without update info, so its address is kept; any
                // other web failure blacklists it.
                if(response != null && response.StatusCode == HttpStatusCode.NotFound)
                    err.AppendLine(response.StatusCode.ToString());
                else
                    _urlFactory.Blacklist(_accountInfo.Server, baseUrl);
                
                Logger.Error(err.ToString());
                throw new UpdateNotAvailableException(Translations.UpdateCheckNotAvailable, wexc);
            }
            catch(Exception exc)
            {
                // Other errors, such as JSON that cannot be deserialized, also blacklist the
                // address.
                _urlFactory.Blacklist(_accountInfo.Server, baseUrl);
                throw new UpdateNotAvailableException(Translations.UpdateCheckNotAvailable, exc);
            }

            // The info is rejected when missing, when its version is blank or not parseable by
            // Version.TryParse, or when it gives no download URL.
            if(_updateInfo == null ||
               string.IsNullOrWhiteSpace(_updateInfo.Version) ||
               !Version.TryParse(_updateInfo.Version, out version) ||
               string.IsNullOrWhiteSpace(_updateInfo.Url))
            {
                Logger.Error("AutoUpdate is unable {0}", _updateInfo == null ? "" : _updateInfo.Version);

                throw new UpdateNotAvailableException(Translations.UpdateCheckNotAvailable);
            }

            UpdateVersion = version;
            UpdateDescription = _updateInfo.Description;

            UpdateAvailable = version > _currentVersion;
            VersionUpdated(version);
            return UpdateAvailable;
        }

        
        public void CancelDownloading()
        {
            if(_webClient != null)
                _webClient.CancelAsync();
            UpdateRequested = false;
        }

        /// <summary>
        /// Signature matches BackgroundWorker.DoWork; e.Result reports success as true or failure
        /// as false to the completion handler.
        /// </summary>
        public void DownloadAndInstallUpdateBackgroundWork(object sender, DoWorkEventArgs e)
        {
            if(DownloadUpdate() && InstallUpdate())
            {
                // Shutdown runs on the dispatcher thread because this method runs on a worker
                // thread, and it happens only after the installer process has started.
                Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
                e.Result = true;
            }
            else
            {
                CancelDownloading();
                e.Result = false;
            }
        }

        private bool DownloadUpdate()
        {
            // Nothing can be downloaded until a check has stored update info.
            if(_updateInfo == null)
                return false;

            var result = true;
            try
            {
                // Blocks this worker thread until the completion handler signals, turning the
                // asynchronous download into a synchronous call.
                var notifier = new AutoResetEvent(false);
                // Only the name counts, so the file stays in the working folder.
                _updateFileInfo = new FileInfo(string.IsNullOrWhiteSpace(_updateInfo.FileName)
                                                   ? "update.exe"
                                                   : Path.GetFileName(_updateInfo.FileName));

                // A new client for each attempt, so the completion handler is added once.
                _webClient = new WebClient();

                _webClient.DownloadFileCompleted += (sender, e) =>
                                                    {
                                                        // Error and cancellation are checked separately, so
                                                        // both may mark the result false in one completion.
                                                        if(e.Error != null)
                                                        {
                                                            Logger.Error(e.Error);
                                                            result = false;
                                                        }
                                                        if(e.Cancelled)
                                                        {
                                                            Logger.Error("Downloading is cancelled");
                                                            UpdateRequested = false;
                                                            result = false;
                                                        }
                                                        notifier.Set();
                                                    };

                // If this throws, for example on a malformed URL, the wait is never reached and
                // the catch returns false.
                _webClient.DownloadFileAsync(new Uri(_updateInfo.Url), _updateFileInfo.FullName);
                notifier.WaitOne();
            }
            catch(Exception exc)
            {
                Logger.Error(exc);
                result = false;
            }
            finally
            {
                // The field still refers to the disposed client afterwards.
                if(_webClient != null)
                    _webClient.Dispose();
            }

            return result;
        }

        private bool InstallUpdate()
        {
            if(_updateFileInfo == null)
                return false;

            try
            {
                // The installer targets the parent of the entry assembly's folder, so an entry
                // assembly in App/bin installs into App. A folder with no parent makes the method
                // return false.
                var installationFolder = Directory.GetParent(Assembly.GetEntryAssembly().Location);
                if(installationFolder.Parent != null)
                {
                    var installPath = installationFolder.Parent.FullName;
                    var installerParams = "/silent /dir=\"" + installPath + "\"";
                    Logger.Info("Update installer started with arguments: {0}", installerParams);
                    // The installer is started without waiting, so true means it launched, not
                    // that it finished.
                    Process.Start(_updateFileInfo.FullName, installerParams);
                    return true;
                }
            }
            catch(Exception exc)
            {
                Logger.Error(exc);
            }

            return false;
        }
    }
}
