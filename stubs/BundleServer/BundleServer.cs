// The replacement for the bundles repository that BundledSceneLoader talks to: it serves one
// folder of "{id}_{N}_{platform}.bundle" files over HTTP on 127.0.0.1.
//   GET /last/{id}/{platform}     -> the highest N as plain text (404 when none)
//   GET /{name}.bundle            -> that file's bytes (404 when missing)
//   any query holding forceTimeout -> the answer is held back for 10 seconds
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BundleServer {
  public class BundleServer : IDisposable {
    private readonly HttpListener _listener = new HttpListener();
    private readonly CancellationTokenSource _stop = new CancellationTokenSource();
    private readonly string _folder;

    public int Port { get; }
    public string Url => $"http://127.0.0.1:{Port}/";

    private BundleServer(string folder, int port) {
      _folder = folder;
      Port = port;
      _listener.Prefixes.Add(Url);
      _listener.Start();
      Task.Run(AcceptLoop);
    }

    public static BundleServer Start(string folder, int port) {
      string full = Path.GetFullPath(folder);
      if (!Directory.Exists(full)) throw new DirectoryNotFoundException(full);
      for (int attempt = 1; ; attempt++) {
        try {
          return new BundleServer(full, port != 0 ? port : FreePort());
        } catch (HttpListenerException) when (port == 0 && attempt < 5) {
          // The free port was taken in the meantime: pick another one.
        }
      }
    }

    private static int FreePort() {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    private async Task AcceptLoop() {
      while (!_stop.IsCancellationRequested) {
        HttpListenerContext context;
        try {
          context = await _listener.GetContextAsync();
        } catch (Exception) {
          return; // the listener was stopped
        }
        _ = Task.Run(() => Handle(context));
      }
    }

    private async Task Handle(HttpListenerContext context) {
      HttpListenerResponse response = context.Response;
      try {
        Uri url = context.Request.Url;
        if (url.Query.Contains("forceTimeout", StringComparison.Ordinal)) {
          await Task.Delay(TimeSpan.FromSeconds(10), _stop.Token);
        }
        // Paths are taken from the root as they are: "//x.bundle" is not "/x.bundle".
        string[] parts = Uri.UnescapeDataString(url.AbsolutePath).Substring(1).Split('/');
        byte[] body = null;
        if (parts.Length == 3 && parts[0] == "last") {
          int last = LastVersion(parts[1], parts[2]);
          if (last >= 0) body = Encoding.UTF8.GetBytes(last.ToString(CultureInfo.InvariantCulture));
          response.ContentType = "text/plain; charset=utf-8";
        } else if (parts.Length == 1 && parts[0].EndsWith(".bundle", StringComparison.Ordinal)) {
          string file = Path.Combine(_folder, Path.GetFileName(parts[0]));
          if (File.Exists(file)) body = await File.ReadAllBytesAsync(file);
          response.ContentType = "application/octet-stream";
        }
        if (body == null) {
          response.StatusCode = 404;
          body = Encoding.UTF8.GetBytes("Not Found");
          response.ContentType = "text/plain; charset=utf-8";
        }
        Console.WriteLine($"{url.PathAndQuery} -> {response.StatusCode}");
        response.ContentLength64 = body.Length;
        await response.OutputStream.WriteAsync(body, 0, body.Length);
        response.Close();
      } catch (Exception) {
        response.Abort(); // stopped, or the client gave up
      }
    }

    private int LastVersion(string id, string platform) {
      string prefix = id + "_", suffix = "_" + platform + ".bundle";
      int best = -1;
      foreach (string path in Directory.EnumerateFiles(_folder)) {
        string name = Path.GetFileName(path);
        if (name.Length <= prefix.Length + suffix.Length) continue;
        if (!name.StartsWith(prefix, StringComparison.Ordinal) || !name.EndsWith(suffix, StringComparison.Ordinal)) continue;
        string middle = name.Substring(prefix.Length, name.Length - prefix.Length - suffix.Length);
        if (int.TryParse(middle, NumberStyles.None, CultureInfo.InvariantCulture, out int version)) {
          best = Math.Max(best, version);
        }
      }
      return best;
    }

    public void Dispose() {
      if (_stop.IsCancellationRequested) return;
      _stop.Cancel();
      try { _listener.Close(); } catch (ObjectDisposedException) { }
    }

    public static void Main(string[] args) {
      if (args.Length < 2 || !int.TryParse(args[1], out int port)) {
        Console.Error.WriteLine("usage: BundleServer <folder> <port>");
        Environment.Exit(2);
        return;
      }
      BundleServer server = Start(args[0], port);
      Console.WriteLine($"Serving {server._folder} at {server.Url}");
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
