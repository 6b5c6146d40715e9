// Stand-in for the Unity engine: RectTransform layout, canvases, the UI components, the event
// system's clicks, and GUITexture.
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine {
  /// <summary>
  /// Lays out in its canvas's units, bottom-left origin; a root ScreenSpaceOverlay canvas covers the
  /// screen, so world corners are screen pixels (CanvasScaler.scaleFactor applied).
  /// </summary>
  public sealed class RectTransform : Transform {
    public enum Axis { Horizontal, Vertical }

    public enum Edge { Left, Right, Top, Bottom }

    public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
    public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
    public Vector2 pivot { get; set; } = new Vector2(.5f, .5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

    /// <summary>
    /// Read-only in this stub, unlike Unity, where offsetMin can also be set.
    /// </summary>
    public Vector2 offsetMin => anchoredPosition - Vector2.Scale(sizeDelta, pivot);

    public Rect rect {
      get {
        var size = CanvasRect().size;
        return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
      }
    }

    private bool IsCanvasRoot => GetComponent<Canvas>() != null && !(parent is RectTransform);

    private float ScaleFactor {
      get {
        var top = this;
        while (top.parent is RectTransform p) top = p;
        return top.GetComponent<CanvasScaler>()?.scaleFactor ?? 1;
      }
    }

    private Rect ParentArea() => parent is RectTransform p && !IsCanvasRoot
      ? p.CanvasRect()
      : new Rect(0, 0, Screen.width / ScaleFactor, Screen.height / ScaleFactor);

    internal Rect CanvasRect() {
      var area = ParentArea();
      if (IsCanvasRoot) return area;
      var aMin = area.min + Vector2.Scale(area.size, anchorMin);
      var aMax = area.min + Vector2.Scale(area.size, anchorMax);
      var size = aMax - aMin + sizeDelta;
      var pivotAt = aMin + Vector2.Scale(aMax - aMin, pivot) + anchoredPosition;
      return new Rect(pivotAt - Vector2.Scale(size, pivot), size);
    }

    internal Rect ScreenRect() {
      var r = CanvasRect();
      return new Rect(r.position * ScaleFactor, r.size * ScaleFactor);
    }

    /// <summary>Bottom-left, top-left, top-right, bottom-right, in screen pixels.</summary>
    public void GetWorldCorners(Vector3[] fourCornersArray) {
      var r = ScreenRect();
      fourCornersArray[0] = new Vector3(r.xMin, r.yMin);
      fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
      fourCornersArray[2] = new Vector3(r.xMax, r.yMax);
      fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size) {
      int i = (int)axis;
      var delta = sizeDelta;
      delta[i] = size - ParentArea().size[i] * (anchorMax[i] - anchorMin[i]);
      sizeDelta = delta;
    }

    /// <summary>Anchors to that edge of the parent, inset from it, with that size.</summary>
    public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size) {
      int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
      bool far = edge == Edge.Top || edge == Edge.Right;
      Vector2 min = anchorMin, max = anchorMax, delta = sizeDelta, position = anchoredPosition;
      min[i] = max[i] = far ? 1 : 0;
      delta[i] = size;
      position[i] = far ? -inset - size * (1 - pivot[i]) : inset + size * pivot[i];
      anchorMin = min;
      anchorMax = max;
      sizeDelta = delta;
      anchoredPosition = position;
    }
  }

  public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

  [RequireComponent(typeof(RectTransform))]
  public sealed class Canvas : Behaviour {
    /// <summary>
    /// Has no effect in this stub: RectTransform lays out every root canvas over the screen, while
    /// Unity places ScreenSpaceCamera and WorldSpace canvases by their camera or in the scene.
    /// </summary>
    public RenderMode renderMode { get; set; }
    public int sortingOrder { get; set; }
  }

  /// <summary>A UI texture placed by its pixelInset, in screen pixels, y up.</summary>
  public sealed class GUITexture : Behaviour {
    public Texture texture { get; set; }
    public Color color { get; set; } = new Color(.5f, .5f, .5f, .5f);
    public Rect pixelInset { get; set; }

    public bool HitTest(Vector3 screenPosition) {
      Vector3 p = transform.position, s = transform.lossyScale;
      var at = new Rect(p.x * Screen.width - s.x * Screen.width / 2 + pixelInset.x,
        p.y * Screen.height - s.y * Screen.height / 2 + pixelInset.y,
        s.x * Screen.width + pixelInset.width, s.y * Screen.height + pixelInset.height);
      return at.Contains(screenPosition);
    }
  }

  public class Sprite : Object {
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }

    /// <summary>
    /// The pivot argument is ignored, while Unity's sprite keeps it as its pivot.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
      new Sprite { texture = texture, rect = rect, name = texture.name };
  }
}

namespace UnityEngine.EventSystems {
  public class UIBehaviour : MonoBehaviour {}

  public class EventSystem : UIBehaviour {
    /// <summary>Sends a press at a screen point to the Button under it, when an event system is live.</summary>
    internal static void Deliver(Vector2 point) {
      if (!FindObjectsOfType<EventSystem>().Any(e => e.live)) return;
      var button = FindObjectsOfType<Button>()
        .Where(b => b.live && b.interactable && ((RectTransform)b.transform).ScreenRect().Contains(point))
        .OrderBy(b => b.GetComponentInParentCanvas()?.sortingOrder ?? 0).LastOrDefault();
      button?.onClick.Invoke();
    }
  }

  public class StandaloneInputModule : UIBehaviour {}
}

namespace UnityEngine.UI {
  using EventSystems;
  using Events;

  [RequireComponent(typeof(Canvas))]
  public class CanvasScaler : UIBehaviour {
    public float scaleFactor { get; set; } = 1;
  }

  [RequireComponent(typeof(RectTransform))]
  public abstract class Graphic : UIBehaviour {
    public Color color { get; set; } = Color.white;
    public RectTransform rectTransform => (RectTransform)transform;
  }

  public class Image : Graphic {
    public Sprite sprite { get; set; }
  }

  public class RawImage : Graphic {
    public Texture texture { get; set; }
  }

  public struct SpriteState {
    public Sprite pressedSprite { get; set; }
    public Sprite disabledSprite { get; set; }
  }

  public struct Navigation {
    /// <summary>
    /// Only None and Automatic are defined, while Unity's Navigation.Mode also has Horizontal,
    /// Vertical and Explicit.
    /// </summary>
    public enum Mode { None = 0, Automatic = 3 }
    public Mode mode { get; set; }
  }

  public class Selectable : UIBehaviour {
    public enum Transition { None, ColorTint, SpriteSwap, Animation }

    public Transition transition { get; set; } = Transition.ColorTint;
    public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
    public SpriteState spriteState { get; set; }
    public Graphic targetGraphic { get; set; }
    public bool interactable { get; set; } = true;
    public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

    private void Awake() {
      if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
    }

    internal Canvas GetComponentInParentCanvas() {
      for (var t = transform; t != null; t = t.parent)
        if (t.GetComponent<Canvas>() is Canvas c) return c;
      return null;
    }
  }

  public class Button : Selectable {
    public class ButtonClickedEvent : UnityEvent {}

    public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
  }
}
