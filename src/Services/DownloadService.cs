/*
 * Wraps a single HttpClient that sends a Basic authorization header on every request and resolves
 * relative URLs against a base address. Both values are taken from the application settings when
 * the service is constructed.
 */
using ObtaTro.Properties;
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ObtaTro.Services;

public sealed class DownloadService : IDownloadService
{
    private readonly HttpClient httpClient = new HttpClient();

    public DownloadService()
    {
        InitHttpClient();
    }

    /// <summary>
    /// Streams the response body straight into the file, which FileInfo.Create creates or
    /// truncates, so large downloads are not held in memory.
    /// </summary>
    public async Task DownloadFile(string url, string fileName)
    {
        var fileInfo = new FileInfo(fileName);
        using var response = await httpClient.GetStreamAsync(url);
        using var fileStream = fileInfo.Create();
        await response.CopyToAsync(fileStream);
    }

    public Task<string> GetStringAsync(string url)
    {
        // Throws HttpRequestException for a non-success status, unlike CanDownload.
        return httpClient.GetStringAsync(url);
    }

    /// <summary>
    /// Probes a URL with a full GET and reports only whether the status is 2xx. Network errors
    /// still throw.
    /// </summary>
    public async Task<bool> CanDownload(string url)
    {
        using var response = await httpClient.GetAsync(url);
        return response.IsSuccessStatusCode;
    }

    private void InitHttpClient()
    {
        var userName = Settings.Default.DownloadUsername;
        var password = Settings.Default.DownloadPassword;
        // Basic authentication encodes "user:password" as UTF-8 bytes and then as Base64, as the
        // header format requires.
        var authenticationBytes = Encoding.UTF8.GetBytes(userName + ":" + password);
        var authenticationText = Convert.ToBase64String(authenticationBytes);
        httpClient.DefaultRequestHeaders.Add("Authorization", "Basic " + authenticationText);
        httpClient.BaseAddress = new Uri(Settings.Default.DownloadUrl);
    }
}
