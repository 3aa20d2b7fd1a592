/*
 * Declares a service that reports the latest available version, downloads a file in the background
 * with a completion callback, and cancels that download.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace JALNENIX.Services.RemoteUpdate
{
    public interface IRemoteUpdateService
    {
        string NoInternetConnection { get; }
        Task<string> GetLatestVersion();
        bool Download(string filename, Action downloadCompletedCallback);
        void CancelDownload();
    }
}
