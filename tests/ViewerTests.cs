/*
 * Tests the viewer's floor menu, its touch and gyro controls, camera dragging and the room map.
 * The constructor records the name of each scene load in order and creates the splash that floor
 * changes fade behind. The helpers find UI elements by their path in the hierarchy and click at
 * the centre of their screen rectangle. A floor change loads an "empty" scene before the new
 * floor, so the expected load lists read f1, empty, f2.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Packages.Utilities.Extensions;
using Assets.Packages.VRayScenes.Scripts.Control;
using Assets.Packages.VRayScenes.Scripts.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Viewer;
using Xunit;

namespace Tests {
  public class ViewerTests : EngineTest {
    private readonly List<string> _loaded = new List<string>();

    public ViewerTests() {
      ViewerScenes.Register("unused");
      SceneManager.sceneLoaded += (scene, mode) => _loaded.Add(scene.name);
      ViewerScenes.Splash();
    }

    private static RectTransform Rect(Component root, string path) => (RectTransform)root.transform.Find(path);

    private static void Click(Component root, string path) => EngineHost.Click(Rect(root, path).GetScreenRect().center);

    private static Button Button(Component root, string name) => root.transform.Find("UI/Background/" + name).GetComponent<Button>();

    /// <summary>
    /// The image of a selected button uses the pressed sprite and an unselected one the disabled
    /// sprite, so the sprite shows which choice is active.
    /// </summary>
    private static bool Shows(Button button, bool pressed) =>
      button.image.sprite == (pressed ? button.spriteState.pressedSprite : button.spriteState.disabledSprite);

    private FloorsGUI Floors(params (string, object)[] fields) {
      var floors = ViewerScenes.Floors(new[] { 1, 2 }, fields);
      floors.gameObject.SetActive(true);
      // Twenty frames, or 2 s, give the first floor time to load and the splash time to fade.
      Frames(20);
      return floors;
    }

    [Fact]
    public void FloorButtonsSwitchFloorsBehindTheSplash() {
      var floors = Floors();
      var background = Rect(floors, "UI/Background").GetComponent<Image>();
      Assert.Equal(new[] { "f1" }, _loaded);
      Assert.Equal(1, background.color.a);
      Assert.True(Shows(Button(floors, "f1"), true) && Shows(Button(floors, "f2"), false));

      var kept = new GameObject("kept") { tag = "f1" };
      Object.DontDestroyOnLoad(kept);
      Click(floors, "UI/Background/f2");
      Frames(3);
      // While the floor changes, the menu background fades below 0.9.
      Assert.InRange(background.color.a, 0, .9f);
      Frames(20);
      Assert.Equal(new[] { "f1", "empty", "f2" }, _loaded);
      // Objects tagged with the old floor are destroyed, even when they are marked to survive
      // scene loads.
      Assert.True(kept == null);
      Assert.Equal(1, background.color.a);
      Assert.True(Shows(Button(floors, "f1"), false) && Shows(Button(floors, "f2"), true));
      // Clicking the floor that is already shown loads nothing, so the count stays at 3.
      Click(floors, "UI/Background/f2");
      Frames(20);
      Assert.Equal(3, _loaded.Count);

      EngineHost.Reset(EngineHost.DataFolder);
      _loaded.Clear();
      SceneManager.sceneLoaded += (scene, mode) => _loaded.Add(scene.name);
      ViewerScenes.Splash();
      var lone = ViewerScenes.Floors(new[] { 3 }, ("_showLogoIfLoneFloor", false));
      lone.gameObject.SetActive(true);
      Frames(20);
      Assert.Equal(new[] { "f3" }, _loaded);
      // A lone floor with the logo option off builds no UI at all.
      Assert.Null(lone.transform.Find("UI"));
    }

    [Fact]
    public void LogoClicksQuitOnlyWhenQuickAndOnDesktop() {
      var floors = Floors(("_exitOnLogoClick", true));
      Click(floors, "UI/Background/Logo");
      // Ten frames (1 s) between the first two clicks is too slow to quit, but the third click,
      // 0.2 s after the second, quits.
      Frames(10);
      Click(floors, "UI/Background/Logo");
      Frames(2);
      Assert.False(EngineHost.QuitRequested);
      Click(floors, "UI/Background/Logo");
      Frames(2);
      Assert.True(EngineHost.QuitRequested);

      EngineHost.Reset(EngineHost.DataFolder);
      // On Android, three quick logo clicks never quit.
      EngineHost.SetPlatform(RuntimePlatform.Android, false);
      ViewerScenes.Splash();
      floors = Floors(("_exitOnLogoClick", true));
      for (var i = 0; i < 3; i++) Click(floors, "UI/Background/Logo");
      Frames(6);
      Assert.False(EngineHost.QuitRequested);
    }

    [Fact]
    public void ControlsSwitchBetweenTouchAndGyro() {
      EngineHost.SetGyro(true, Quaternion.identity);
      var floors = Floors();
      var controls = Object.FindObjectOfType<ControlGUI>();
      ControlMouse mouse = Object.FindObjectOfType<ControlMouse>();
      ControlGyro gyro = Object.FindObjectOfType<ControlGyro>();
      // Touch is the default mode, so the mouse control is on and the gyro control is off.
      Assert.True(mouse.enabled && !gyro.enabled);
      Assert.True(Shows(Button(controls, "Touch Button"), true) && Shows(Button(controls, "Gyro Button"), false));
      Click(controls, "UI/Background/Gyro Button");
      Frames(2);
      Assert.True(!mouse.enabled && gyro.enabled);
      Assert.True(Shows(Button(controls, "Touch Button"), false) && Shows(Button(controls, "Gyro Button"), true));
      Click(controls, "UI/Background/Touch Button");
      Frames(2);
      Assert.True(mouse.enabled && !gyro.enabled);

      Rect panel = Rect(controls, "UI/Background").GetScreenRect(), above = Rect(floors, "UI/Background").GetScreenRect();
      // The controls panel's top edge is 10 px below the floors panel's bottom edge in screen
      // coordinates.
      Assert.Equal(above.yMin - 10, panel.yMax, 3);
      EngineHost.MoveMouse(panel.center);
      Frames(1);
      Assert.True(controls.IsMouseOnGUI());
      EngineHost.MoveMouse(panel.center - new Vector2(0, 100));
      Frames(1);
      Assert.False(controls.IsMouseOnGUI());
      // The two UIs share a single EventSystem.
      Assert.Single(Object.FindObjectsOfType<EventSystem>());

      EngineHost.Reset(EngineHost.DataFolder);
      EngineHost.SetGyro(true, Quaternion.identity);
      controls = ViewerScenes.Floor(false);
      // Built by Floor(false) with a gyro present, the controls' UI has its own EventSystem.
      Assert.NotNull(controls.transform.Find("UI").GetComponent<EventSystem>());

      EngineHost.Reset(EngineHost.DataFolder);
      // With no SetGyro call after the reset, no UI is built and IsMouseOnGUI is false.
      controls = ViewerScenes.Floor();
      Frames(1);
      Assert.Null(controls.transform.Find("UI"));
      Assert.False(controls.IsMouseOnGUI());
    }

    private static Texture2D Room(string name, int from, int to) {
      var room = new Texture2D(100, 100) { name = name };
      // SetPixels takes rows in order, so i % 100 is the column: f1 covers columns 0–39 and f2
      // columns 60–99.
      room.SetPixels(Enumerable.Range(0, 10000).Select(i => i % 100 >= from && i % 100 < to ? Color.white : Color.clear).ToArray());
      return room;
    }

    [Fact]
    public void MapRoomsLoadTheirFloors() {
      EngineHost.BuildScenes = ViewerScenes.BuildScenes;
      var map = ViewerScenes.Add<Map>("map", true, ("FirstSceneName", "f1"), ("MapBackground", ViewerScenes.Blank("100x100")),
        ("Rooms", new[] { Room("f1", 0, 40), Room("f2", 60, 100) }));
      Frames(15);
      var textures = Object.FindObjectsOfType<GUITexture>();
      GUITexture plan = textures[0], f1 = textures[1], f2 = textures[2];
      Assert.Equal(new[] { "f1" }, _loaded);
      // The plan and the current room are drawn at half alpha, and the other room is hidden.
      Assert.Equal(new[] { .5f, .5f, 0 }, new[] { plan.color.a, f1.color.a, f2.color.a });
      // The plan's inset ends 20 px from the right and top edges of a 1024 × 768 screen.
      Assert.Equal(1024 - 20, plan.pixelInset.xMax, 3);
      Assert.Equal(768 - 20, plan.pixelInset.yMax, 3);

      // At(x) is a point at fraction x of the plan's width along its middle row.
      Vector2 At(float x) => plan.pixelInset.position + new Vector2(x, .5f) * plan.pixelInset.width;
      EngineHost.Click(At(.8f));
      EngineHost.Click(At(.2f));
      Frames(20);
      Assert.Equal(new[] { "f1", "empty", "f2" }, _loaded);
      Assert.Equal(new[] { .5f, 0, .5f }, new[] { plan.color.a, f1.color.a, f2.color.a });
      EngineHost.Click(At(.8f));
      // At(0.5) is column 50, in the gap between the rooms, and At(0.8) is the floor already
      // loaded, so neither click loads a scene.
      EngineHost.Click(At(.5f));
      Frames(15);
      Assert.Equal(3, _loaded.Count);
    }

    [Fact]
    public void DraggingTurnsTheCameraUnlessItStartsOnAnOverlay() {
      EngineHost.SetGyro(true, Quaternion.identity);
      var controls = ViewerScenes.Floor();
      var camera = Object.FindObjectOfType<ControlMouse>().transform;
      Frames(1);
      void Drag(Vector2 from) {
        EngineHost.Press(from);
        EngineHost.MoveMouse(from + new Vector2(50, 25));
        EngineHost.Release();
        Frames(3);
      }
      Drag(Rect(controls, "UI/Background").GetScreenRect().center);
      // A drag that starts on the controls panel leaves the camera as it was.
      Assert.Equal(Quaternion.identity, camera.rotation);
      Drag(new Vector2(500, 300));
      // The camera turns 0.2° per pixel: 50 px right gives 10° of yaw, and 25 px up gives −5° of
      // pitch.
      Assert.Equal(Quaternion.Euler(-5, 10, 0), camera.rotation);
    }

    [Fact]
    public void GyroControlFollowsTheAttitude() {
      var camera = new GameObject("camera").AddComponent<ControlGyro>().transform;
      EngineHost.SetGyro(false, Quaternion.Euler(30, 0, 0));
      Frames(1);
      // With no gyro available, the 30° attitude is ignored.
      Assert.Equal(Quaternion.identity, camera.rotation);
      EngineHost.SetGyro(true, Quaternion.identity);
      Frames(1);
      var start = camera.rotation;
      EngineHost.SetGyro(true, Quaternion.Euler(0, 0, 40));
      Frames(1);
      // A 40° roll of the attitude turns the camera by 40°, to two decimal places.
      Assert.Equal(40, Quaternion.Angle(start, camera.rotation), 2);
    }
  }
}
