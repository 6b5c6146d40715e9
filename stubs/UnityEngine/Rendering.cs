// Stand-in for the Unity engine: cameras, textures, materials, render settings, audio, curves. No
// renderer: what these hold is kept, and cameras only project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine {
  public sealed class Camera : Behaviour {
    public float fieldOfView { get; set; } = 60;
    public float nearClipPlane { get; set; } = .3f;
    public float farClipPlane { get; set; } = 1000;
    /// <summary>
    /// Read-only here and always the screen's width over its height, unlike Unity, where aspect can
    /// also be set.
    /// </summary>
    public float aspect => (float)Screen.width / Screen.height;

    /// <summary>The camera rendering now, set only during OnPreRender and OnPostRender.</summary>
    public static Camera current { get; internal set; }

    public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.live && c.tag == "MainCamera");

    internal float HalfHeight(float distance) => Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2) * distance;

    /// <summary>Viewport x and y in 0..1, z the distance in front of the camera.</summary>
    public Vector3 ViewportToWorldPoint(Vector3 position) {
      var halfHeight = HalfHeight(position.z);
      var local = new Vector3((position.x * 2 - 1) * halfHeight * aspect, (position.y * 2 - 1) * halfHeight, position.z);
      return transform.position + transform.rotation * local;
    }
  }

  public static class GeometryUtility {
    /// <summary>Left, right, bottom, top, near, far; normals point inward.</summary>
    public static Plane[] CalculateFrustumPlanes(Camera camera) {
      float h = camera.HalfHeight(1), w = h * camera.aspect;
      var t = camera.transform;
      Plane Make(Vector3 localNormal, float along) =>
        new Plane(t.rotation * localNormal, t.position + t.forward * along);
      return new[] {
        Make(new Vector3(1, 0, w), 0), Make(new Vector3(-1, 0, w), 0),
        Make(new Vector3(0, 1, h), 0), Make(new Vector3(0, -1, h), 0),
        Make(Vector3.forward, camera.nearClipPlane), Make(Vector3.back, camera.farClipPlane)
      };
    }
  }

  public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

  public class Texture : Object {
    public virtual int width { get; protected set; }
    public virtual int height { get; protected set; }
  }

  /// <summary>Holds its pixels, bottom row first.</summary>
  public class Texture2D : Texture {
    private readonly Color[] _pixels;

    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) {}

    /// <summary>
    /// The format and mip chain arguments are ignored in this stub: pixels are always kept as Color
    /// values, starting white.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
      this.width = width;
      this.height = height;
      _pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
    }

    public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
    public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
    public void SetPixels(Color[] colors) => colors.CopyTo(_pixels, 0);
    /// <summary>
    /// Does nothing in this stub, since there is no GPU copy; Unity's Apply uploads the pixel
    /// changes to the GPU.
    /// </summary>
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) {}

    /// <summary>Reads the host's screen buffer.</summary>
    public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) {
      // Always copies from EngineHost.ScreenPixels and ignores recalculateMipMaps, unlike Unity,
      // which reads from the active render target.
      for (var y = 0; y < (int)source.height; y++)
        for (var x = 0; x < (int)source.width; x++)
          SetPixel(destX + x, destY + y, EngineHost.ScreenPixels[((int)source.y + y) * Screen.width + (int)source.x + x]);
    }

    public byte[] EncodeToJPG(int quality) {
      var rgb = new byte[width * height * 3];
      for (var y = 0; y < height; y++)
        for (var x = 0; x < width; x++) {
          Color32 c = GetPixel(x, height - 1 - y);
          var i = (y * width + x) * 3;
          rgb[i] = c.r;
          rgb[i + 1] = c.g;
          rgb[i + 2] = c.b;
        }
      using (var stream = new MemoryStream()) {
        new ImageWriter().WriteJpg(rgb, width, height, ColorComponents.RedGreenBlue, stream, quality);
        return stream.ToArray();
      }
    }
  }

  public sealed class Shader : Object {
    /// <summary>
    /// Always gives a new shader with that name, unlike Unity's Shader.Find, which gives null for a
    /// name it cannot find.
    /// </summary>
    public static Shader Find(string name) => new Shader { name = name };
  }

  public class Material : Object {
    private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
    private readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();

    public Material(Shader shader) {
      this.shader = shader;
      name = shader.name;
    }

    public Material(Material source) {
      shader = source.shader;
      name = source.name;
      _colors = new Dictionary<string, Color>(source._colors);
      _offsets = new Dictionary<string, Vector2>(source._offsets);
    }

    public Shader shader { get; }
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : Color.white;
    public void SetColor(string name, Color value) => _colors[name] = value;
    public Vector2 GetTextureOffset(string name) => _offsets.TryGetValue(name, out var o) ? o : Vector2.zero;
    public void SetTextureOffset(string name, Vector2 value) => _offsets[name] = value;
  }

  public class Renderer : Component {
    private Material[] _materials = new Material[0];
    private bool _instanced;

    public Material sharedMaterial { get => _materials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }

    public Material[] sharedMaterials {
      get => (Material[])_materials.Clone();
      set {
        _materials = (Material[])value.Clone();
        _instanced = false;
      }
    }

    public Material material => materials.FirstOrDefault();

    /// <summary>Gives this renderer its own copies of its materials, the first time it is read.</summary>
    public Material[] materials {
      get {
        if (!_instanced) _materials = _materials.Select(m => new Material(m) { name = m.name + " (Instance)" }).ToArray();
        _instanced = true;
        return (Material[])_materials.Clone();
      }
    }
  }

  public sealed class MeshRenderer : Renderer {}

  public sealed class MeshFilter : Component {}

  public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

  public static class RenderSettings {
    public static bool fog { get; set; }
    public static Color fogColor { get; set; }
    public static float fogDensity { get; set; }
    public static float fogStartDistance { get; set; }
    public static float fogEndDistance { get; set; }
    public static FogMode fogMode { get; set; }
    public static float flareFadeSpeed { get; set; }
    public static float flareStrength { get; set; }
    public static Color ambientLight { get; set; }
    public static float haloStrength { get; set; }
    public static Material skybox { get; set; }
  }

  public sealed class AudioClip : Object {
    /// <summary>
    /// Only the name is kept: the length, channels, frequency and stream arguments are ignored,
    /// while Unity's clip reports them.
    /// </summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
      new AudioClip { name = name };
  }

  public sealed class AudioSource : Behaviour {
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1;
    public bool loop { get; set; }
    public bool playOnAwake { get; set; } = true;
    public bool isPlaying { get; private set; }
    /// <summary>
    /// Only sets isPlaying, to true when a clip is set; no sound is made, unlike Unity.
    /// </summary>
    public void Play() => isPlaying = clip != null;
  }

  public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

  public struct Keyframe {
    public Keyframe(float time, float value) : this() {
      this.time = time;
      this.value = value;
    }

    public float time { get; set; }
    public float value { get; set; }
  }

  public class AnimationCurve {
    private Keyframe[] _keys;

    public AnimationCurve(params Keyframe[] keys) {
      _keys = (Keyframe[])keys.Clone();
    }

    /// <summary>A copy each way, as in Unity.</summary>
    public Keyframe[] keys { get => (Keyframe[])_keys.Clone(); set => _keys = (Keyframe[])value.Clone(); }

    public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
    public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;
  }

  #region Android

  public delegate void AndroidJavaRunnable();

  /// <summary>
  /// Stands in for a Java object on the Android device: the Unity player's current activity, its
  /// window and its decor view, which keeps the system UI visibility flags. Calls go by name to the
  /// device's objects below.
  /// </summary>
  public class AndroidJavaObject : IDisposable {
    private static readonly Dictionary<string, object> Classes = new Dictionary<string, object>();
    private readonly object _target;
    private bool _disposed;

    internal AndroidJavaObject(object target) {
      _target = target;
    }

    internal static void Reset() => Classes["com.unity3d.player.UnityPlayer"] = new UnityPlayer();

    protected static object ClassFor(string className) => Classes[className];

    public void Call(string methodName, params object[] args) => Invoke(methodName, args);

    public T Call<T>(string methodName, params object[] args) => Wrap<T>(Invoke(methodName, args));

    public T GetStatic<T>(string fieldName) {
      CheckDisposed();
      return Wrap<T>(_target.GetType().GetField(fieldName).GetValue(_target));
    }

    public void Dispose() => _disposed = true;

    private object Invoke(string methodName, object[] args) {
      CheckDisposed();
      return _target.GetType().GetMethod(methodName).Invoke(_target, args);
    }

    private void CheckDisposed() {
      if (_disposed) throw new ObjectDisposedException(nameof(AndroidJavaObject));
    }

    private static T Wrap<T>(object value) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(value) : (T)value;

    private class UnityPlayer {
      public readonly Activity currentActivity = new Activity();
    }

    private class Activity {
      private readonly Window _window = new Window();
      public Window getWindow() => _window;
      /// <summary>
      /// Runs the runnable at once on the calling thread, unlike Android, which posts it to the UI
      /// thread unless it is called from that thread.
      /// </summary>
      public void runOnUiThread(AndroidJavaRunnable runnable) => runnable();
    }

    private class Window {
      private readonly View _decorView = new View();
      public View getDecorView() => _decorView;
    }

    private class View {
      private int _systemUiVisibility;
      public int getSystemUiVisibility() => _systemUiVisibility;
      public void setSystemUiVisibility(int visibility) => _systemUiVisibility = visibility;
    }
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(ClassFor(className)) {}
  }

  #endregion
}
