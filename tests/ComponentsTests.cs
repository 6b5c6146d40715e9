/*
 * Runs the utility components on the stub engine and checks what they leave behind. Each test
 * builds objects with Add<T>, given a name, whether the object starts active, and field name and
 * value pairs. It steps frames with Frames, optionally with a frame time in seconds. It then
 * asserts on transforms, materials, render settings, audio, the stub's Android decor view, drawn
 * text or written files.
 */
using System.IO;
using static System.IO.Directory;
using System.Linq;
using Assets.Packages.Utilities.Components;
using UnityEngine;
using Xunit;
using static UnityEngine.EngineHost;
using static UnityEngine.RenderSettings;
using static Viewer.ViewerScenes;

namespace Tests;

public class ComponentsTests : EngineTest {
  public class Probe : MonoBehaviour {
    public object[] S;
    void OnPreRender() => S = Snap();
  }

  static void Near(Vector3 a, Vector3 b) => Assert.True((a - b).magnitude < 1e-3f);
  static void Editor() => SetPlatform(RuntimePlatform.LinuxEditor, true);
  static Material Mat() => new Material(Shader.Find("Standard"));
  static Vector2 Off(Component c) => c.GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex");

  [Fact]
  public void AnimationOffsetUVScrolls() {
    var m = Mat();
    m.SetTextureOffset("_MainTex", new Vector2(.1f, .2f));
    var u = Add<AnimationOffsetUV>("u", false, ("V", false), ("ScrollSpeed", .5f));
    var v = Add<AnimationOffsetUV>("v", false, ("U", false));
    var o = new GameObject("o").AddComponent<MeshRenderer>();
    foreach (var r in new[] { u.GetComponent<MeshRenderer>(), v.GetComponent<MeshRenderer>(), o }) r.sharedMaterial = m;
    u.gameObject.SetActive(true);
    v.gameObject.SetActive(true);
    Frames(10);
    // u scrolls only x, by .5 over the ten frames (.1 to .6); v scrolls only y (.2 to .25).
    Near(new Vector2(.6f, .2f), Off(u));
    Near(new Vector2(.1f, .25f), Off(v));
    // o shares m but has no component, so its unchanged (.1, .2) shows the scrolling never wrote
    // into m.
    Near(new Vector2(.1f, .2f), o.sharedMaterial.GetTextureOffset("_MainTex"));
  }

  static Camera Cam(string n, Vector3 p) {
    // The tag is the name, so a camera named MainCamera is the one Camera.main finds.
    var c = new GameObject(n) { tag = n }.AddComponent<Camera>();
    c.transform.position = p;
    return c;
  }

  [Fact]
  public void BillboardFacesCamera() {
    var main = Cam("MainCamera", new Vector3(5, 3, 0));
    var p = new GameObject("p").transform;
    var b = Add<Billboard>("b", false);
    b.transform.parent = p;
    b.gameObject.SetActive(true);
    var f = Add<Billboard>("f", true, ("FixedCam", true), ("Camera", Cam("x", new Vector3(0, 0, -5))));
    Frames(1);
    // Billboard puts a new object between b and p, and the asserts read the facing of that
    // inserted parent.
    Assert.Same(p, b.transform.parent.parent);
    // With the main camera at (5, 3, 0) the facing comes out as right, so the camera's height does
    // not tilt it.
    Near(Vector3.right, b.transform.parent.forward);
    Near(Vector3.back, f.transform.parent.forward);
    // Once the first main camera is disabled, Camera.main is the new one at (0, 9, 5), while f
    // keeps facing its own camera.
    main.enabled = false;
    Cam("MainCamera", new Vector3(0, 9, 5));
    Frames(1);
    Near(Vector3.forward, b.transform.parent.forward);
    Near(Vector3.back, f.transform.parent.forward);
    var n = 0;
    Application.LogCallback l = (m, s, t) => n += t == LogType.Error ? 1 : 0;
    Application.logMessageReceived += l;
    // FixedCam with no Camera set must log exactly one error.
    try { Add<Billboard>("e", true, ("FixedCam", true)); Frames(1); } finally { Application.logMessageReceived -= l; }
    Assert.Equal(1, n);
  }

  static object[] Snap() => new object[] { fog, fogColor, fogDensity, fogStartDistance, fogEndDistance, fogMode,
    flareFadeSpeed, flareStrength, ambientLight, haloStrength, skybox };

  static void Globals(int k) {
    fog = k > 1; fogColor = new Color(k, 0, 0); fogDensity = k + .1f; fogStartDistance = k + .2f; fogEndDistance = k + .3f;
    fogMode = (FogMode)k; flareFadeSpeed = k + .4f; flareStrength = k + .5f; ambientLight = new Color(0, k, 0);
    haloStrength = k + .6f; skybox = Mat();
  }

  [Fact]
  public void CameraRenderSettingsApply() {
    Editor();
    // Values set before the component is added become its own; Globals(1) then differs from them
    // in every field, skybox included.
    Globals(2);
    var own = Snap();
    var go = new GameObject("c");
    go.AddComponent<CameraRenderSettings>();
    var probe = go.AddComponent<Probe>();
    Globals(1);
    var global = Snap();
    Frames(1);
    // The probe sees the component's values in OnPreRender, and after the frame the globals are
    // the k = 1 ones again.
    Assert.Equal(own, probe.S);
    Assert.Equal(global, Snap());
  }

  [Fact]
  public void DestroyOnPlayDestroys() {
    Assert.True(Add<DestroyOnPlay>("a").gameObject == null);
    var t = new GameObject("t");
    var d = Add<DestroyOnPlay>("b", true, ("Target", t));
    // With a Target, t and the component are destroyed, but the object that held the component
    // stays.
    Assert.True(t == null && d == null && d.gameObject != null);
  }

  [Fact]
  public void FadeAlongDistanceFades() {
    var t = new GameObject("t");
    var f = Add<FadeAlongDistance>("f", false, ("Target", t));
    var r = new GameObject("r").AddComponent<MeshRenderer>();
    r.sharedMaterials = new[] { Mat(), Mat() };
    r.transform.parent = f.transform;
    f.gameObject.SetActive(true);
    // Alpha rises by .2 from z = 40 to z = 60 and is 0 at 10; at -1 the target is inactive and the
    // alpha is still .4.
    foreach (var (z, a) in new[] { (40f, .2f), (10f, 0f), (60f, .4f), (-1f, .4f) }) {
      t.transform.position = new Vector3(0, 0, z);
      t.SetActive(z > 0);
      Frames(1);
      foreach (var m in r.materials) Assert.Equal(a, m.color.a, 3);
    }
  }

  [Fact]
  public void FPSCounterDraws() {
    // Outside the editor a counter with default fields is gone at once; d shows that a second
    // counter is refused while c is live.
    Assert.True(Add<FPSCounter>("b") == null);
    var c = Add<FPSCounter>("c", true, ("DisableForBuild", false), ("HistorySize", 3));
    Assert.True(Add<FPSCounter>("d", true, ("DisableForBuild", false)) == null);
    Frames(3, .25f);
    Assert.Equal("Avg : 0 - 4.0 FPS (0.250s)", Drawn.Single());
    Frames(1, .5f);
    // 2.0 is 1 / .5 s; the average of 3 matches the last three frame times, (.25 + .25 + .5) / 3 =
    // 1/3 s, for HistorySize 3.
    Assert.Equal("Avg : 3 - 2.0 FPS (0.500s)", Drawn.Single());
    Object.Destroy(c);
    Editor();
    Add<FPSCounter>("e");
    Frames(1);
    Assert.Single(Drawn);
  }

  [Fact]
  public void FullscreenAsksAgain() {
    var t = new GameObject("t");
    t.SetActive(false);
    Add<Fullscreen>("f", true, ("_target", t));
    var v = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity")
      .Call<AndroidJavaObject>("getWindow").Call<AndroidJavaObject>("getDecorView");
    int Flags() => v.Call<int>("getSystemUiVisibility");
    void Put(int f) => v.Call("setSystemUiVisibility", f);
    // 4098 is flags 2 and 4096 together; with only one of them set the target stays inactive, and
    // with both it is switched on.
    Assert.Equal(4098, Flags());
    foreach (var f in new[] { 2, 4096 }) {
      Put(f);
      Frames(3);
      Assert.False(t.activeSelf);
    }
    Put(4098);
    Frames(3);
    Assert.True(t.activeSelf);
    Put(0);
    Focus(true);
    // Regaining focus sets 4098 again after the flags were cleared.
    Assert.Equal(4098, Flags());
  }

  [Fact]
  public void HideCursorInBuild() {
    Assert.True(Add<HideCursor>("b") == null);
    Assert.False(Cursor.visible);
    Cursor.visible = true;
    Editor();
    Assert.True(Add<HideCursor>("e") == null);
    // In the editor HideCursor is also gone at once, but it leaves the cursor visible.
    Assert.True(Cursor.visible);
  }

  [Fact]
  public void MusicFadesIn() {
    var clip = AudioClip.Create("c", 100, 1, 100, false);
    var g = Add<Music>("m", false, ("AudioClip", clip), ("FadeDuration", 1f)).gameObject;
    var s = g.AddComponent<AudioSource>();
    g.SetActive(true);
    Assert.Equal(0, s.volume);
    Frames(2, .25f);
    Assert.Same(s, g.GetComponents<AudioSource>().Single());
    Assert.True(s.isPlaying && s.loop && s.clip == clip);
    // After .5 s of a 1 s fade the volume is .1, half of the .2 it holds at 1.25 s.
    Assert.Equal(.1f, s.volume, 4);
    Frames(3, .25f);
    Assert.Equal(.2f, s.volume);
    SetPlatform(RuntimePlatform.Android, false);
    s = Add<Music>("n", true, ("AudioClip", clip), ("FadeDuration", 0f)).GetComponent<AudioSource>();
    Frames(1);
    // On Android with no fade, the AudioSource that Music added itself is at .7 after one frame.
    Assert.Equal(.7f, s.volume);
  }

  [Fact]
  public void RotateTurns() {
    var q = Quaternion.Euler(0, 90, 0);
    var turn = Quaternion.AngleAxis(90, Vector3.right);
    foreach (var w in new[] { Space.Self, Space.World }) {
      var r = Add<Rotate>("r", true, ("RotationAxis", Vector3.right), ("RotationSpeed", 45f), ("Space", w)).transform;
      r.rotation = q;
      Frames(8, .25f);
      // 8 frames of .25 s at 45 degrees a second make 90 degrees about x; Self composes that turn
      // on the right of q, World on the left.
      Assert.True(r.rotation == (w == Space.Self ? q * turn : turn * q), $"{w}");
    }
  }

  [Fact]
  public void ScreenshotWritesJpeg() {
    var cwd = GetCurrentDirectory();
    var dir = CreateTempSubdirectory().FullName;
    try {
      // The shot goes to the current directory, so the test works in a temporary one and restores
      // the old one in finally.
      SetCurrentDirectory(dir);
      SetScreen(16, 8, 96);
      for (var i = 0; i < 128; i++) ScreenPixels[i] = new Color(i / 128f, 0, 1);
      Add<Screenshot>("s");
      PressKey(KeyCode.Return);
      Frames(2);
      Assert.Empty(GetFiles(dir));
      PressKey(KeyCode.Space);
      Frames(2);
      var file = GetFiles(dir, "*.jpg").Single();
      Assert.Matches(@"^\d\d\.\d\d\.\d\d\.jpg$", Path.GetFileName(file));
      var screen = new Texture2D(16, 8);
      screen.SetPixels(ScreenPixels);
      var b = File.ReadAllBytes(file);
      Assert.True(b[0] == 0xFF && b[1] == 0xD8);
      // The file must equal the whole 16 by 8 screen encoded at quality 100, after the JPEG
      // start-of-image bytes.
      Assert.Equal(screen.EncodeToJPG(100), b);
    } finally {
      SetCurrentDirectory(cwd);
      Delete(dir, true);
    }
  }

  static Transform Quad(Transform parent, params (string, object)[] fields) {
    var go = new GameObject("q");
    go.SetActive(false);
    go.transform.parent = parent;
    // ViewportQuad is found by name in Rotate's namespace, and the object stays inactive until its
    // fields are set.
    var c = go.AddComponent(typeof(Rotate).Assembly.GetType(typeof(Rotate).Namespace + ".ViewportQuad"));
    foreach (var (k, v) in fields) c.Set(k, v);
    go.SetActive(true);
    return go.transform;
  }

  [Fact]
  public void ViewportQuadFillsView() {
    var c = Cam("c", new Vector3(1, 2, 3)).transform;
    c.localScale = Vector3.one * 2;
    var p = new GameObject("p").transform;
    p.localScale = Vector3.one * 3;
    // A near plane of .3 plus Z .7 puts the first quad 1 in front of c, at (1, 2, 4). A far plane
    // of 1000 minus Z 990 puts the second 10 in front of o, at (0, 0, 10).
    foreach (var (t, q, z, pos) in new[] {
      (c, Quad(c, ("Z", .7f), ("FromNearClipPlane", true)), 1f, new Vector3(1, 2, 4)),
      (p, Quad(p, ("Z", 990f), ("ReferenceCamera", Cam("o", Vector3.zero))), 10f, new Vector3(0, 0, 10)) }) {
      // This is the view height at z for the 60 degree field of view, 2·tan 30°·z, about 1.155 at
      // z = 1. The width is 4/3 of it, whatever the parent's scale.
      var h = 2 * Mathf.Tan(30 * Mathf.Deg2Rad) * z;
      Assert.Same(t, q.parent);
      Near(pos, q.position);
      Near(new Vector3(h * 4 / 3, h, 1), q.lossyScale);
    }
  }
}
