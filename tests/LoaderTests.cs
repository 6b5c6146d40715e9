/*
 * Drives BundledSceneLoader against a local bundle server that serves two versions of the "viewer"
 * bundle, one of 10 bytes and one of 4 MiB. Load first builds the splash and then an inactive
 * target, and the loader activates that target once its scene is ready; each test waits on that
 * with EngineHost.Run. Restart keeps the data folder, so the cache and PlayerPrefs survive the way
 * they would between two launches. The tests cover a first download followed by cache use, running
 * offline, captive-portal pages, forced timeouts in the editor, and focus loss.
 */
using System.IO;
using System.Linq;
using Assets.Packages.Utilities.Components;
using UnityEngine;
using UnityEngine.UI;
using Viewer;
using Xunit;
using Server = BundleServer.BundleServer;

namespace Tests {
  public class LoaderTests : EngineTest {
    private readonly string _repository;
    private GameObject _target;

    public LoaderTests() {
      _repository = Directory.CreateDirectory(Path.Combine(EngineHost.DataFolder, "repository")).FullName;
      File.WriteAllBytes(Path.Combine(_repository, "viewer_1_Linux.bundle"), new byte[10]);
      // 4 << 20 is 4,194,304 bytes, and version 2 is the newest in the repository.
      File.WriteAllBytes(Path.Combine(_repository, "viewer_2_Linux.bundle"), new byte[4 << 20]);
    }

    private void Load(string url, params (string, object)[] fields) {
      // The splash comes first because the assertions read its images.
      ViewerScenes.Splash();
      _target = new GameObject("target");
      _target.SetActive(false);
      ViewerScenes.Add<BundledSceneLoader>("loader", true, fields.Concat(new (string, object)[] {
        ("BundleIdentifier", "viewer"), ("_bundlesRepositoryURL", url), ("_target", _target) }).ToArray());
    }

    private static void Restart() => EngineHost.Reset(EngineHost.DataFolder);

    /// <summary>
    /// The "update" image is fully opaque only while a download is being shown.
    /// </summary>
    private static bool Downloaded => SplashTests.Part<RawImage>("update").color.a == 1;

    [Fact]
    public void DownloadsTheNewestVersionThenLoadsItFromTheCache() {
      using (var server = Server.Start(_repository, 0)) {
        Load(server.Url);
        // Run returns whether the condition became true within the given number of seconds.
        Assert.True(EngineHost.Run(() => _target.activeSelf, 10));
        Assert.True(Downloaded);
        Assert.True(Caching.IsVersionCached("viewer_2_Linux.bundle", 0));
        // The loader records the version it cached, 2 here, under LastCachedVersion.
        Assert.Equal(2, PlayerPrefs.GetInt("LastCachedVersion"));
        // After loading, the screen sleep timeout is back to the system setting.
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);

        Restart();
        Load(server.Url);
        Assert.True(EngineHost.Run(() => _target.activeSelf, 10));
        Assert.False(Downloaded);
      }
    }

    [Fact]
    public void OfflineFallsBackToTheCacheOrRetriesWithAnError() {
      int port;
      // Starting and then disposing a server yields a port that nothing listens on.
      using (var server = Server.Start(_repository, 0)) port = server.Port;
      var url = $"http://127.0.0.1:{port}/";
      Load(url);
      // With no server and nothing cached yet, the target stays inactive and the error image
      // shows.
      Assert.False(EngineHost.Run(() => _target.activeSelf, 1));
      Assert.Equal(1, SplashTests.Part<RawImage>("error").color.a);
      // A server on the same port lets the loader's retry succeed with no new Load call.
      using (Server.Start(_repository, port)) Assert.True(EngineHost.Run(() => _target.activeSelf, 10));

      Restart();
      Load(url);
      // After the restart there is still no server, but version 2 from the cache loads without a
      // download.
      Assert.True(EngineHost.Run(() => _target.activeSelf, 5));
      Assert.False(Downloaded);

      // A portal's page in place of the version number counts as offline too.
      Restart();
      File.WriteAllText(Path.Combine(_repository, "portal.bundle"), "<html>Login</html>");
      using (var server = Server.Start(_repository, 0)) {
        Load(server.Url + "portal.bundle?");
        Assert.True(EngineHost.Run(() => _target.activeSelf, 5));
      }
    }

    [Fact]
    public void ForcedTimeoutInTheEditorFallsBackToTheCachedVersion() {
      PlayerPrefs.SetInt("LastCachedVersion", 1);
      EngineHost.SetPlatform(RuntimePlatform.LinuxEditor, true);
      using (var server = Server.Start(_repository, 0)) {
        var cached = WWW.LoadFromCacheOrDownload(server.Url + "viewer_1_Linux.bundle", 0);
        EngineHost.Run(() => cached.isDone, 5);
        // Forced download and forced timeout with a 0.5 s version check.
        Load(server.Url, ("_forceDownload", true), ("_forceTimeout", true), ("_versionCheckTimeout", .5f));
        // Before the 0.5 s timeout the target is still inactive; after it, the cached version 1
        // loads and version 2 is never cached.
        Assert.False(EngineHost.Run(() => _target.activeSelf, .3f));
        Assert.True(EngineHost.Run(() => _target.activeSelf, 2));
        Assert.False(Caching.IsVersionCached("viewer_2_Linux.bundle", 0));
      }
    }

    [Fact]
    public void LosingFocusWhileDownloadingQuitsAndTheEditorSkipsTheDownload() {
      using (var server = Server.Start(_repository, 0)) {
        Load(server.Url);
        Assert.True(EngineHost.Run(() => Downloaded, 10));
        // Losing focus after the download has started requests a quit.
        EngineHost.Focus(false);
        Assert.True(EngineHost.QuitRequested);
      }
      Restart();
      EngineHost.SetPlatform(RuntimePlatform.LinuxEditor, true);
      // Port 1 has no server, yet in the editor the target becomes active after a single frame.
      Load("http://127.0.0.1:1/");
      Frames(1);
      Assert.True(_target.activeSelf);
    }
  }
}
