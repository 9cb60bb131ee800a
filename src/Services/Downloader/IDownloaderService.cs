/*
 * Declares starting a file download with a token. Completion is reported through OnFileDownloaded,
 * since DownloadFile returns nothing.
 */
using System;

namespace GarroVia.Core.Services.Downloader
{
    public interface IDownloaderService
    {
        void DownloadFile(string filename, string url, string token);

        event EventHandler<DownloadEventArgs> OnFileDownloaded;
    }
}
