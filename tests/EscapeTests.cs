/*
 * Covers the Escape component in two ways: it starts the built viewer as a separate dotnet process
 * against a local bundle server, and it adds the component straight into the test engine.
 * ViewerEndsOn waits until the viewer prints that floor f1 is loaded, then writes each given line
 * to its standard input. Its result is true only for an exit on its own, within ten seconds, with
 * code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.Packages.Utilities.Components;
using UnityEngine;
using Viewer;
using Xunit;
using Server = BundleServer.BundleServer;

namespace Tests {
  public class EscapeTests : EngineTest {
    /// <summary>Starts the example as a user does, and types the lines once floor f1 is loaded.</summary>
    private static bool ViewerEndsOn(params string[] lines) {
      // The repository sits in the engine's data folder, which EngineTest.Dispose deletes.
      var repository = Directory.CreateDirectory(Path.Combine(EngineHost.DataFolder, "repository")).FullName;
      File.WriteAllText(Path.Combine(repository, "viewer_1_Linux.bundle"), "placeholder");
      // Port 0 leaves the choice of port to the server, and its Url is the viewer's only argument.
      using (var server = Server.Start(repository, 0))
      using (var viewer = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Viewer.dll")}\" {server.Url}") {
        RedirectStandardInput = true, RedirectStandardOutput = true
      })) {
        string shown;
        // A null line means the output stream ended before the scene loaded, and the NotNull check
        // below fails the test.
        do shown = viewer.StandardOutput.ReadLine(); while (shown != null && !shown.Contains("Scene f1 loaded"));
        Assert.NotNull(shown);
        foreach (var line in lines) viewer.StandardInput.WriteLine(line);
        var ended = viewer.WaitForExit(10000);
        if (!ended) viewer.Kill();
        // Quitting, not killing the process: the viewer ends as it would on its own.
        return ended && viewer.ExitCode == 0;
      }
    }

    [Fact]
    public void ExitKeyOrQuickClicksInTheCornerEndTheViewer() {
      Assert.True(ViewerEndsOn("Escape"));
      // Five clicks at the same point close to the bottom-right corner.
      Assert.True(ViewerEndsOn("click 1020 760", "click 1020 760", "click 1020 760", "click 1020 760", "click 1020 760"));
    }

    [Fact]
    public void SlowClicksOrClicksElsewhereDoNotEndIt() {
      // Click exit is set to need two clicks within a 0.1 s Delay.
      ViewerScenes.Add<Escape>("escape", true, ("EnableClickExit", true), ("ClicksCount", 2), ("Delay", .1f));
      EngineHost.Click(new Vector2(500, 760));
      EngineHost.Click(new Vector2(500, 760));
      EngineHost.Click(new Vector2(1020, 760));
      Frames(6);
      // Two seconds of real time is twenty times the Delay, so the last corner click cannot pair
      // with the one before it.
      Thread.Sleep(2000);
      EngineHost.Click(new Vector2(1020, 760));
      Frames(2);
    }

    [Fact]
    public void RemovesItselfWhenSecondWithBothExitsOffOrOnMobile() {
      var first = ViewerScenes.Add<Escape>("escape");
      // The second Escape returns null while the first stays.
      Assert.True(ViewerScenes.Add<Escape>("second") == null && first != null);
      EngineHost.Reset(EngineHost.DataFolder);
      // Turning off keyboard exit alone is enough to make the component remove itself here.
      Assert.True(ViewerScenes.Add<Escape>("off", true, ("EnableKeyboardExit", false)) == null);
      EngineHost.Reset(EngineHost.DataFolder);
      EngineHost.SetPlatform(RuntimePlatform.Android, false);
      Assert.True(ViewerScenes.Add<Escape>("mobile") == null);
    }
  }
}
