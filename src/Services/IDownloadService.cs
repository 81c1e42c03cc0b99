/*
 * Downloads a file or a string from a URL and probes whether a URL can be downloaded.
 */
namespace ObtaTro.Services
{
  public interface IDownloadService
  {
    Task DownloadFile(string url, string filePath);
    Task<string> GetStringAsync(string url);
    Task<bool> CanDownload(string url);
  }
}
