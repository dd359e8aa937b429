/*
 * Contract for checking a server for a newer client version, reporting it through VersionUpdated,
 * and downloading and installing it as BackgroundWorker work that can be cancelled.
 */
using System;
using System.ComponentModel;

namespace TradePlugin.Client.Communication
{
    public interface IUpdateService
    {
        event Action<Version> VersionUpdated;
        Version UpdateVersion { get; }
        Version CurrentVersion { get; }
        string UpdateDescription { get; }
        bool UpdateAvailable { get; }
        bool UpdateRequested { get; set; }

        void CancelDownloading();
        void DownloadAndInstallUpdateBackgroundWork(object sender, DoWorkEventArgs e);
        bool CheckForUpdate();
    }
}
