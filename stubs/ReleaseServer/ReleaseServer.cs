// Stand-in for the GarsalixWin release server (Properties.Settings.DownloadUrl), which can't be had here.
// Serves the files of a folder under their URL paths (/gemowinng/update-manifest.json, /gemowinng/BO.zip, ...)
// over HTTP on 127.0.0.1 with a free port; answers 401 without the configured Basic credentials, 404 for a missing file.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ReleaseServerStub
{
  public sealed class ReleaseServer : IDisposable
  {
    private readonly HttpListener _listener = new();
    private readonly string _rootFolder;
    private readonly string _authorization;

    public ReleaseServer(string rootFolder, string userName, string password)
    {
      _rootFolder = rootFolder;
      _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
      Url = $"http://127.0.0.1:{GetFreePort()}/";
      _listener.Prefixes.Add(Url);
      _listener.Start();
      _ = Task.Run(ServeAsync);
    }

    public string Url { get; }

    public void Dispose()
    {
      _listener.Close();
    }

    private async Task ServeAsync()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = await _listener.GetContextAsync();
        }
        catch (Exception) // closed
        {
          return;
        }

        Answer(context);
      }
    }

    private void Answer(HttpListenerContext context)
    {
      using var response = context.Response;
      if (context.Request.Headers["Authorization"] != _authorization)
      {
        response.StatusCode = (int)HttpStatusCode.Unauthorized;
        response.AddHeader("WWW-Authenticate", "Basic");
        return;
      }

      var filePath = Path.Combine(_rootFolder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
      if (!File.Exists(filePath))
      {
        response.StatusCode = (int)HttpStatusCode.NotFound;
        return;
      }

      using var file = File.OpenRead(filePath);
      response.ContentLength64 = file.Length;
      file.CopyTo(response.OutputStream);
    }

    private static int GetFreePort()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }
  }
}
