// Stand-in for the Unity engine: WWW, Caching, PlayerPrefs and AssetBundle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
  /// <summary>An HTTP GET started at construction, read in the background; yield it to wait for it.</summary>
  public class WWW : CustomYieldInstruction, IDisposable {
    private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
    private static readonly Dictionary<WWW, Task> Live = new Dictionary<WWW, Task>();

    private readonly object _lock = new object();
    private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
    private readonly string _url;
    private volatile bool _isDone;
    private bool _disposed;
    private long _read;
    private long _length = -1;
    private byte[] _bytes;
    private string _error;
    private AssetBundle _assetBundle;

    public WWW(string url) : this(url, null) { }

    private WWW(string url, string cacheKey) {
      _url = url;
      lock (Live) Live[this] = Task.Run(() => DownloadAsync(cacheKey));
    }

    /// <summary>Ends the requests still running, so none of them writes into the next run's cache.</summary>
    internal static void AbortAll() {
      List<KeyValuePair<WWW, Task>> live;
      lock (Live) {
        live = new List<KeyValuePair<WWW, Task>>(Live);
        Live.Clear();
      }
      foreach (var request in live) {
        request.Key.Dispose();
        request.Value.Wait(TimeSpan.FromSeconds(5));
      }
    }

    // Completed at once from a cached file, with no network.
    private WWW(string url, byte[] cached, string error) {
      _url = url;
      Finish(cached, error);
    }

    public bool isDone => _isDone;

    public float progress {
      get {
        if (_isDone) return 1f;
        long length = Interlocked.Read(ref _length);
        return length > 0 ? Math.Min(1f, (float)Interlocked.Read(ref _read) / length) : 0f;
      }
    }

    public string error { get { lock (_lock) return _error; } }

    public byte[] bytes { get { lock (_lock) return _bytes ?? Array.Empty<byte>(); } }

    public string text => Encoding.UTF8.GetString(bytes);

    /// <summary>
    /// The bundle is named by the URL's file name and loads nothing from the downloaded bytes,
    /// unlike Unity, which builds the bundle from that data.
    /// </summary>
    public AssetBundle assetBundle {
      get {
        lock (_lock) {
          if (!_isDone || _error != null || _bytes == null) return null;
          return _assetBundle ??= new AssetBundle(Caching.KeyOf(_url));
        }
      }
    }

    public override bool keepWaiting => !isDone;

    /// <summary>
    /// The version is passed only to IsVersionCached, which ignores it. Any file already cached
    /// under the URL's file name is therefore returned, while Unity's cache also has to match the
    /// version.
    /// </summary>
    public static WWW LoadFromCacheOrDownload(string url, int version) {
      string key = Caching.KeyOf(url);
      if (Caching.IsVersionCached(url, version)) {
        try {
          return new WWW(url, File.ReadAllBytes(Caching.PathOf(key)), null);
        } catch (Exception e) {
          return new WWW(url, null, e.Message);
        }
      }
      return new WWW(url, key.Length > 0 ? key : null);
    }

    private async Task DownloadAsync(string cacheKey) {
      CancellationToken token = _cancel.Token;
      try {
        using HttpResponseMessage response = await Client.GetAsync(_url, HttpCompletionOption.ResponseHeadersRead, token);
        if (!response.IsSuccessStatusCode) {
          Finish(null, $"{(int)response.StatusCode} {response.ReasonPhrase}".TrimEnd());
          return;
        }
        Interlocked.Exchange(ref _length, response.Content.Headers.ContentLength ?? -1);
        using Stream stream = await response.Content.ReadAsStreamAsync(token);
        var body = new MemoryStream();
        var chunk = new byte[16 * 1024];
        int count;
        while ((count = await stream.ReadAsync(chunk, 0, chunk.Length, token)) > 0) {
          body.Write(chunk, 0, count);
          Interlocked.Add(ref _read, count);
        }
        byte[] result = body.ToArray();
        if (cacheKey != null) Caching.Store(cacheKey, result);
        Finish(result, null);
      } catch (Exception e) {
        Finish(null, token.IsCancellationRequested ? "Aborted" : e.Message);
      } finally {
        lock (Live) Live.Remove(this);
      }
    }

    // The first outcome wins (a Dispose that aborts the request, or the request itself).
    private void Finish(byte[] result, string failure) {
      lock (_lock) {
        if (_isDone) return;
        _bytes = result;
        _error = failure;
        _isDone = true;
      }
    }

    public void Dispose() {
      lock (_lock) {
        if (_disposed) return;
        _disposed = true;
      }
      Finish(null, "Aborted");
      _cancel.Cancel();
    }
  }

  /// <summary>Files kept in {DataFolder}/Cache, keyed by the URL's file name alone.</summary>
  public static class Caching {
    private static readonly object Lock = new object();

    public static bool IsVersionCached(string url, int version) {
      string key = KeyOf(url);
      return key.Length > 0 && EngineHost.DataFolder != null && File.Exists(PathOf(key));
    }

    // "http://h:1/a/b/x_1_Linux.bundle?q" and "x_1_Linux.bundle" both give "x_1_Linux.bundle".
    internal static string KeyOf(string url) {
      string s = url ?? string.Empty;
      int end = s.IndexOfAny(new[] { '?', '#' });
      if (end >= 0) s = s.Substring(0, end);
      s = Uri.UnescapeDataString(s);
      return s.Substring(s.LastIndexOfAny(new[] { '/', '\\' }) + 1);
    }

    internal static string PathOf(string key) {
      string folder = Path.Combine(EngineHost.DataFolder, "Cache");
      Directory.CreateDirectory(folder);
      return Path.Combine(folder, key);
    }

    internal static void Store(string key, byte[] data) {
      try {
        string path = PathOf(key);
        string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllBytes(temp, data);
        lock (Lock) File.Move(temp, path, true);
      } catch (Exception e) {
        Debug.LogWarning($"[Caching] Could not cache {key}: {e.Message}");
      }
    }
  }

  /// <summary>Integer preferences in memory, written to {DataFolder}/PlayerPrefs.txt by Save.</summary>
  public static class PlayerPrefs {
    private static readonly object Lock = new object();
    private static readonly Dictionary<string, int> Values = new Dictionary<string, int>();
    private static bool _loaded;

    private static string FilePath => Path.Combine(EngineHost.DataFolder, "PlayerPrefs.txt");

    public static void SetInt(string key, int value) {
      lock (Lock) { Load(); Values[key] = value; }
    }

    public static int GetInt(string key) => GetInt(key, 0);

    public static int GetInt(string key, int defaultValue) {
      lock (Lock) { Load(); return Values.TryGetValue(key, out int value) ? value : defaultValue; }
    }

    public static bool HasKey(string key) {
      lock (Lock) { Load(); return Values.ContainsKey(key); }
    }

    public static void DeleteKey(string key) {
      lock (Lock) { Load(); Values.Remove(key); }
    }

    // One "key=value" line per entry; keys are URL-escaped so any key survives.
    public static void Save() {
      lock (Lock) {
        Load();
        var lines = new StringBuilder();
        foreach (KeyValuePair<string, int> pair in Values) {
          lines.Append(Uri.EscapeDataString(pair.Key)).Append('=')
            .Append(pair.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
        }
        string path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string temp = path + ".tmp";
        File.WriteAllText(temp, lines.ToString());
        File.Move(temp, path, true);
      }
    }

    internal static void Reset() {
      lock (Lock) {
        Values.Clear();
        _loaded = false;
        Load();
      }
    }

    // Reads the saved file the first time prefs are used after start or Reset.
    private static void Load() {
      if (_loaded || EngineHost.DataFolder == null) return;
      _loaded = true;
      string path = FilePath;
      if (!File.Exists(path)) return;
      foreach (string line in File.ReadAllLines(path)) {
        int eq = line.LastIndexOf('=');
        if (eq <= 0) continue;
        if (int.TryParse(line.Substring(eq + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)) {
          Values[Uri.UnescapeDataString(line.Substring(0, eq))] = value;
        }
      }
    }
  }

  /// <summary>A loaded bundle; only its name is kept.</summary>
  public class AssetBundle : Object {
    public AssetBundle(string name) {
      this.name = name;
    }

    public override string ToString() => name;
  }
}
