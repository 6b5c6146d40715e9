/*
 * Saves a JPEG of the rendered screen to the working directory when the trigger key is pressed,
 * reading pixels into one screen-sized texture created in Awake.
 */
using System;
using System.Collections;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Packages.Utilities.Components {
  public class Screenshot : MonoBehaviour {
    [UsedImplicitly, SerializeField]
    private KeyCode _triggerKey = KeyCode.Space;

    private Texture2D _texture;
    private Rect _rect;

    [UsedImplicitly]
    private void Awake() {
      _texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
      _rect = new Rect(0, 0, _texture.width, _texture.height);
    }

    [UsedImplicitly]
    private void OnGUI() {
      if (Event.current.type == EventType.KeyDown && Event.current.keyCode == _triggerKey) {
        StartCoroutine(TakeScreenshot());
      }
    }

    private IEnumerator TakeScreenshot() {
      // Waiting for the end of the frame lets rendering finish before ReadPixels copies the screen
      // into the texture.
      yield return new WaitForEndOfFrame();
      _texture.ReadPixels(_rect, 0, 0, false);
      _texture.Apply(false, false);
      yield return null;
      // The name holds only hours, minutes and seconds, so two shots in the same second write the
      // same file.
      File.WriteAllBytes(Path.Combine(Directory.GetCurrentDirectory(), $"{DateTime.Now:HH.mm.ss}.jpg"), _texture.EncodeToJPG(100));
    }
  }
}
