/*
 * Declares downloads from bytes or a remote location, each with a filename and calling page, plus
 * deleting downloaded files.
 */
using System.Net.Http;

namespace CALDAZA.UI.Mobile.Utility
{
    public interface IDownloadManager
    {

        void Download(byte[] FileArray, string Filename, string callFromPage);
        void DownloadFile(string remoteFileLocation, string Filename, string callFromPage);
        void DeleteDownloadedFiles();
    }
}
