// Stand-in for the Unity engine: the frame loop, coroutines, time, input, scenes, and the host's
// entry (EngineHost) that steps frames the way the Unity player does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  /// <summary>
  /// The host's part: what the Unity player does around the scripts. Tests and the example reset it,
  /// set the screen, platform and devices, feed input, and step frames.
  /// </summary>
  public static class EngineHost {
    internal static readonly List<GameObject> GameObjects = new List<GameObject>();
    internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
    private static readonly ConcurrentQueue<Action> PendingInput = new ConcurrentQueue<Action>();
    internal static readonly List<Event> FrameEvents = new List<Event>();

    /// <summary>Where Caching and PlayerPrefs keep their files.</summary>
    public static string DataFolder { get; private set; }

    /// <summary>The scenes of the build, by build index.</summary>
    public static string[] BuildScenes = new string[0];

    /// <summary>What GUI and GUILayout drew in the last frame.</summary>
    public static readonly List<string> Drawn = new List<string>();

    /// <summary>The screen buffer that ReadPixels reads, bottom row first.</summary>
    public static Color[] ScreenPixels;

    public static bool QuitRequested { get; internal set; }

    /// <summary>Destroys everything and puts the engine back as it starts.</summary>
    public static void Reset(string dataFolder = null) {
      foreach (var go in GameObjects.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
      GameObjects.Clear();
      Coroutines.Clear();
      WWW.AbortAll();
      while (PendingInput.TryDequeue(out _)) {}
      FrameEvents.Clear();
      Drawn.Clear();
      Time.time = Time.deltaTime = 0;
      Time.frameCount = 0;
      Input.Reset();
      SetScreen(1024, 768, 96);
      SetPlatform(RuntimePlatform.LinuxPlayer, false);
      SetGyro(false, Quaternion.identity);
      QuitRequested = false;
      Screen.sleepTimeout = SleepTimeout.SystemSetting;
      Cursor.visible = true;
      BuildScenes = new string[0];
      SceneManager.Reset();
      AndroidJavaObject.Reset();
      DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("unity-host-").FullName;
      Directory.CreateDirectory(DataFolder);
      PlayerPrefs.Reset();
    }

    public static void SetScreen(int width, int height, float dpi) {
      Screen.width = width;
      Screen.height = height;
      Screen.dpi = dpi;
      ScreenPixels = new Color[width * height];
    }

    public static void SetPlatform(RuntimePlatform platform, bool isEditor) {
      Application.platform = platform;
      Application.isEditor = isEditor;
    }

    public static void SetGyro(bool supported, Quaternion attitude) {
      SystemInfo.supportsGyroscope = supported;
      Input.gyro.attitude = attitude;
    }

    #region Input, applied one action a frame

    public static void PressKey(KeyCode key) =>
      PendingInput.Enqueue(() => FrameEvents.Add(new Event { type = EventType.KeyDown, keyCode = key }));

    /// <summary>Puts the mouse (or a touch) down at a screen point, y up.</summary>
    public static void Press(Vector2 point) => PendingInput.Enqueue(() => {
      Input.mousePosition = point;
      Input.held = Input.down = true;
      FrameEvents.Add(new Event { type = EventType.MouseDown, mousePosition = Event.ToGUI(point) });
    });

    public static void MoveMouse(Vector2 point) => PendingInput.Enqueue(() => {
      Input.mousePosition = point;
      if (Input.held) FrameEvents.Add(new Event { type = EventType.MouseDrag, mousePosition = Event.ToGUI(point) });
    });

    public static void Release() => PendingInput.Enqueue(() => {
      Input.held = false;
      FrameEvents.Add(new Event { type = EventType.MouseUp, mousePosition = Event.ToGUI(Input.mousePosition) });
    });

    public static void Click(Vector2 point) {
      Press(point);
      Release();
    }

    public static void Focus(bool focus) => Send(GameObjects, "OnApplicationFocus", focus);

    #endregion

    #region Frames

    private static List<MonoBehaviour> Behaviours(IEnumerable<GameObject> objects) =>
      objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

    /// <summary>Sends a message to the live behaviours of these objects, as they are when it reaches each.</summary>
    private static void Send(IEnumerable<GameObject> objects, string message, params object[] args) {
      foreach (var b in Behaviours(objects).Where(b => b.live)) b.SendMessage(message, args);
    }

    /// <summary>Runs one frame of the given length in seconds, as the player does.</summary>
    public static void Step(float deltaTime = 1 / 60f) {
      Time.frameCount++;
      Time.deltaTime = deltaTime;
      Time.time += Time.deltaTime;
      if (PendingInput.TryDequeue(out var input)) input();
      if (Input.down) EventSystem.Deliver(Input.mousePosition);

      foreach (var b in Behaviours(GameObjects).Where(b => b.live && !b.started)) {
        b.started = true;
        b.SendMessage("Start");
      }
      Send(GameObjects, "Update");
      RunCoroutines(false);
      Send(GameObjects, "LateUpdate");

      foreach (var cam in Object.FindObjectsOfType<Camera>().Where(c => c.live)) {
        Camera.current = cam;
        Send(new[] { cam.gameObject }, "OnPreRender");
        Send(new[] { cam.gameObject }, "OnPostRender");
        Camera.current = null;
      }

      Drawn.Clear();
      FrameEvents.Add(new Event { type = EventType.Layout });
      FrameEvents.Add(new Event { type = EventType.Repaint });
      foreach (var e in FrameEvents.ToList()) {
        Event.current = e;
        GUI.color = Color.white;
        Send(GameObjects, "OnGUI");
      }
      Event.current = null;
      FrameEvents.Clear();

      RunCoroutines(true);
      Input.down = false;
    }

    /// <summary>
    /// Runs frames paced by the wall clock until Application.Quit, the condition, or the time limit
    /// in seconds; answers whether the condition was met.
    /// </summary>
    public static bool Run(Func<bool> until = null, float seconds = float.PositiveInfinity) {
      var clock = Stopwatch.StartNew();
      var last = 0.0;
      while (!QuitRequested && clock.Elapsed.TotalSeconds < seconds) {
        if (until != null && until()) return true;
        Thread.Sleep(10);
        var now = clock.Elapsed.TotalSeconds;
        Step((float)(now - last));
        last = now;
      }
      return until != null && until();
    }

    internal static void Start(Coroutine c) {
      c.Advance();
      if (!c.done) Coroutines.Add(c);
    }

    private static void RunCoroutines(bool endOfFrame) {
      foreach (var c in Coroutines.ToList()) {
        if (c.owner == null || !c.owner.gameObject.activeInHierarchy) c.done = true;
        else if (!c.done && c.IsReady(endOfFrame)) c.Advance();
      }
      Coroutines.RemoveAll(c => c.done);
    }

    #endregion
  }

  #region Coroutines

  public class YieldInstruction {}

  public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public sealed class WaitForEndOfFrame : YieldInstruction {}

  public abstract class CustomYieldInstruction : IEnumerator {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() {}
  }

  public sealed class Coroutine : YieldInstruction {
    internal readonly IEnumerator routine;
    internal readonly MonoBehaviour owner;
    internal bool done;
    private object _wait;
    private float _resumeAt;
    private int _frame;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
      this.owner = owner;
      this.routine = routine;
    }

    internal bool IsReady(bool endOfFrame) {
      switch (_wait) {
        case WaitForEndOfFrame _: return endOfFrame;
        case WaitForSeconds _: return !endOfFrame && Time.time >= _resumeAt;
        case Coroutine c: return !endOfFrame && c.done;
        case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
        default: return !endOfFrame && _frame < Time.frameCount;
      }
    }

    internal void Advance() {
      _frame = Time.frameCount;
      try {
        if (!routine.MoveNext()) {
          done = true;
          return;
        }
      } catch (Exception e) {
        done = true;
        Debug.LogException(e);
        return;
      }
      _wait = routine.Current;
      if (_wait is WaitForSeconds w) _resumeAt = Time.time + w.seconds;
      else if (_wait is IEnumerator nested && !(_wait is CustomYieldInstruction)) _wait = owner.StartCoroutine(nested);
    }
  }

  public class MonoBehaviour : Behaviour {
    internal bool started;

    public Coroutine StartCoroutine(IEnumerator routine) {
      var c = new Coroutine(this, routine);
      EngineHost.Start(c);
      return c;
    }

    public void StopCoroutine(Coroutine routine) {
      if (routine != null) routine.done = true;
    }

    public void StopAllCoroutines() {
      foreach (var c in EngineHost.Coroutines.Where(c => c.owner == this)) c.done = true;
    }
  }

  #endregion

  #region Time, application, screen, input, log

  public static class Time {
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static int frameCount { get; internal set; }
  }

  public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

  public enum LogType { Error, Assert, Warning, Log, Exception }

  public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static event LogCallback logMessageReceived;

    public static bool isEditor { get; internal set; }
    public static RuntimePlatform platform { get; internal set; }
    public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;

    /// <summary>Ends the host's run.</summary>
    public static void Quit() => EngineHost.QuitRequested = true;

    internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
  }

  public static class Debug {
    public static void Log(object message) => Write(message, LogType.Log);
    public static void LogWarning(object message) => Write(message, LogType.Warning);
    public static void LogError(object message) => Write(message, LogType.Error);
    public static void LogException(Exception exception) => Write(exception, LogType.Exception);

    private static void Write(object message, LogType type) {
      Console.WriteLine(type == LogType.Log ? $"{message}" : $"{type}: {message}");
      // Listeners get the stack where the log call ran, even for LogException; Unity gives them
      // the exception's own trace there.
      Application.Log($"{message}", Environment.StackTrace, type);
    }
  }

  public static class SleepTimeout {
    public const int NeverSleep = -1;
    public const int SystemSetting = -2;
  }

  public static class Screen {
    public static int width { get; internal set; }
    public static int height { get; internal set; }
    public static float dpi { get; internal set; }
    public static int sleepTimeout { get; set; }
  }

  public static class SystemInfo {
    public static bool supportsGyroscope { get; internal set; }
  }

  public static class Cursor {
    public static bool visible { get; set; }
  }

  public class Gyroscope {
    public Quaternion attitude { get; internal set; }
    public bool enabled { get; set; }
  }

  public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32 }

  public static class Input {
    internal static bool held, down;

    public static Vector3 mousePosition { get; internal set; }
    public static Gyroscope gyro { get; } = new Gyroscope();

    /// <summary>
    /// Only button 0 is ever reported here; Unity also reports buttons 1 and 2.
    /// </summary>
    public static bool GetMouseButton(int button) => button == 0 && held;
    public static bool GetMouseButtonDown(int button) => button == 0 && down;

    internal static void Reset() {
      held = down = false;
      mousePosition = Vector3.zero;
      gyro.enabled = false;
    }
  }

  public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, Repaint = 7, Layout = 8 }

  /// <summary>An input event for OnGUI; its mousePosition is in GUI coordinates, y down.</summary>
  public class Event {
    public static Event current { get; internal set; }
    public EventType type;
    public Vector2 mousePosition;
    public KeyCode keyCode;

    internal static Vector2 ToGUI(Vector2 screen) => new Vector2(screen.x, Screen.height - screen.y);
  }

  public static class GUI {
    public static Color color { get; set; }
  }

  public static class GUILayout {
    /// <summary>
    /// This does nothing here; in Unity it inserts that much space into the layout.
    /// </summary>
    public static void Space(float pixels) {}

    public static void Label(string text) {
      if (Event.current?.type == EventType.Repaint) EngineHost.Drawn.Add(text);
    }
  }

  public static class Resources {
    /// <summary>
    /// This runs a full collection at once and returns nothing; Unity's call returns an
    /// AsyncOperation that completes later.
    /// </summary>
    public static void UnloadUnusedAssets() => GC.Collect();
  }

  #endregion
}

namespace UnityEngine.Events {
  public delegate void UnityAction();

  public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

  public class UnityEvent {
    private UnityAction _listeners;
    public void AddListener(UnityAction call) => _listeners += call;
    public void Invoke() => _listeners?.Invoke();
  }
}

namespace UnityEngine.SceneManagement {
  public struct Scene {
    public string name { get; internal set; }
    public int buildIndex { get; internal set; }
  }

  public enum LoadSceneMode { Single, Additive }

  public static class SceneManager {
    /// <summary>Where the host builds what a scene holds, as the scene file does in Unity.</summary>
    public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

    internal static void Reset() => sceneLoaded = null;

    public static void LoadScene(int sceneBuildIndex) => LoadScene(EngineHost.BuildScenes[sceneBuildIndex]);

    /// <summary>Removes every root object not kept by DontDestroyOnLoad, then loads the scene.</summary>
    public static void LoadScene(string sceneName) {
      // The scene is swapped within this call, and sceneLoaded fires before it returns; Unity
      // finishes a LoadScene in the next frame.
      foreach (var go in EngineHost.GameObjects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList())
        Object.Destroy(go);
      var scene = new Scene { name = sceneName, buildIndex = Array.IndexOf(EngineHost.BuildScenes, sceneName) };
      sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
  }
}
