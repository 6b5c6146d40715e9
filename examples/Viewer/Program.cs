// The start: does Unity's part for the viewer. It builds the main scene from the real classes, runs
// frames paced by the wall clock until Application.Quit, and reads typed lines as input:
//   a KeyCode name (Escape, Space, ...) presses that key
//   click X Y                          clicks at that screen point (pixels, y up)
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Viewer {
  public static class Program {
    public static void Main(string[] args) {
      var repositoryUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
      EngineHost.Reset(Path.Combine(Path.GetTempPath(), "viewer-data"));
      SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"[Viewer] Scene {scene.name} loaded");
      ViewerScenes.Register(repositoryUrl);
      new Thread(ReadInput) { IsBackground = true }.Start();
      Console.WriteLine($"[Viewer] Screen {Screen.width}x{Screen.height}, bundles from {repositoryUrl}");
      SceneManager.LoadScene(0);

      var shown = "";
      EngineHost.Run(until: () => {
        var now = Shown();
        if (now != shown) Console.WriteLine($"[Viewer] {shown = now}");
        return false;
      });
    }

    /// <summary>What the screen shows, in words: the images at least half opaque, by overlay.</summary>
    private static string Shown() => "Showing " + (string.Join(" | ", UnityEngine.Object.FindObjectsOfType<Graphic>()
      .Where(g => g.color.a >= .5f).GroupBy(g => g.transform.root.name)
      .Select(g => $"{g.Key}: {string.Join(", ", g.Select(x => x.name))}")) is var shown && shown != "" ? shown : "nothing");

    private static void ReadInput() {
      for (string line; (line = Console.ReadLine()) != null;) {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 3 && words[0] == "click" && float.TryParse(words[1], out var x) && float.TryParse(words[2], out var y))
          EngineHost.Click(new Vector2(x, y));
        else if (words.Length == 1 && Enum.TryParse(words[0], out KeyCode key))
          EngineHost.PressKey(key);
        else
          Console.WriteLine("[Viewer] Type a key name (Escape, Space) or: click X Y");
      }
    }
  }
}
