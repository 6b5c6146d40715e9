/*
 * Tests the Splash component through its static methods. Part finds a graphic either by its object
 * name or by the name of its RawImage texture. Each Frames step is 0.1 s, so the frame counts
 * below translate straight into fade times.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Packages.Utilities.Components;
using Assets.Packages.Utilities.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Viewer;
using Xunit;

namespace Tests {
  public class SplashTests : EngineTest {
    internal static T Part<T>(string name) where T : Graphic =>
      UnityEngine.Object.FindObjectsOfType<T>().First(g => g.name == name || (g as RawImage)?.texture.name == name);

    [Fact]
    public void ShowsAtAwakeFadesOutAfterStartAndFadesBackIn() {
      var splash = ViewerScenes.Splash();
      var image = Part<RawImage>("img");
      Assert.Equal(1, image.color.a);
      // After 0.4 s the default fade-out is partway done, and by 1 s it has reached zero.
      Frames(4);
      Assert.InRange(image.color.a, .1f, .9f);
      Frames(6);
      Assert.Equal(0, image.color.a);
      // A 0.5 s fade-in is complete after six frames, or 0.6 s.
      Splash.FadeIn(.5f);
      Frames(6);
      Assert.Equal(1, image.color.a);
      // Called with no argument, FadeOut returns 0.8, which is its duration. The nine frames
      // below, 0.9 s, outlast it.
      Assert.Equal(.8f, Splash.FadeOut());
      Frames(3);
      // Show in the middle of a fade brings the image back to fully opaque.
      Splash.Show();
      Frames(2);
      Assert.Equal(1, image.color.a);
      Splash.FadeOut();
      Frames(9);
      Assert.Equal(0, image.color.a);
      // Show and Hide take effect at once, with no frames in between.
      Splash.Show();
      Assert.Equal(1, image.color.a);
      Splash.Hide();
      Assert.Equal(0, image.color.a);

      var second = ViewerScenes.Splash();
      // The second splash compares equal to null while its game object remains.
      Assert.True(second == null && second.gameObject != null);
      Splash.Show();
      // The static calls still reach the first splash.
      Assert.Equal(1, image.color.a);

      EngineHost.Reset(EngineHost.DataFolder);
      // With _showOnAwake off, the splash starts fully transparent.
      ViewerScenes.Add<Splash>("hidden", true, ("_showOnAwake", false), ("_splashTexture", ViewerScenes.Blank("2048x1536")),
        ("_limitedLoadingTexture", ViewerScenes.Blank("a")), ("_indefiniteLoadingTexture", ViewerScenes.Blank("b")), ("_errorTexture", ViewerScenes.Blank("c")));
      Assert.Equal(0, Part<RawImage>("img").color.a);
    }

    [Fact]
    public void LoadingBarShowsProgressAnimationAndError() {
      ViewerScenes.Splash();
      Image background = Part<Image>("progress bg"), bar = Part<Image>("progress fg");
      // Limited loading shows the bar background and the "update" image and hides the "loading"
      // image.
      Splash.PrepareForLoading(Splash.ELoadingType.Limited);
      Assert.Equal(1, background.color.a);
      Assert.Equal(1, Part<RawImage>("update").color.a);
      Assert.Equal(0, Part<RawImage>("loading").color.a);
      Splash.UpdateLoadingProgress(.5f);
      // At progress 0.5 the bar spans 512 px from the left edge.
      Assert.Equal(new Rect(0, 0, 512, 20), bar.rectTransform.GetScreenRect());

      Splash.PrepareForLoading(Splash.ELoadingType.Indefinite);
      Assert.Equal(1, Part<RawImage>("loading").color.a);
      Splash.StartIndefiniteLoadingAnimation();
      // Starting the animation while it is already running throws, and stopping it twice throws
      // too.
      Assert.Throws<Exception>(Splash.StartIndefiniteLoadingAnimation);
      Frames(2);
      var x = bar.rectTransform.GetScreenRect().x;
      Frames(5);
      // Within 0.5 s the animated bar moves more than 100 px to the right.
      Assert.True(bar.rectTransform.GetScreenRect().x > x + 100);
      Splash.StopIndefiniteLoadingAnimation();
      Assert.Throws<Exception>(Splash.StopIndefiniteLoadingAnimation);

      Splash.ShowError();
      Assert.Equal(1, Part<RawImage>("error").color.a);
      // The error state tints the bar red, with RGB (200, 0, 0).
      Assert.Equal((Color)new Color32(200, 0, 0, 255), bar.color);

      Splash.StartIndefiniteLoadingAnimation();
      // FadeOut also fades the bar and ends the running animation, so the Stop call after it
      // throws.
      Splash.FadeOut(.4f);
      Frames(5);
      Assert.Equal(0, bar.color.a);
      Assert.Throws<Exception>(Splash.StopIndefiniteLoadingAnimation);
    }
  }
}
