// Stand-in for the Unity engine: vector, quaternion, colour and geometry value types.
using System.Globalization;

namespace UnityEngine {
  public struct Vector2 : System.IEquatable<Vector2> {
    public float x;
    public float y;

    public Vector2(float x, float y) {
      this.x = x;
      this.y = y;
    }

    public static Vector2 zero => new Vector2(0f, 0f);
    public static Vector2 one => new Vector2(1f, 1f);
    public static Vector2 up => new Vector2(0f, 1f);
    public static Vector2 right => new Vector2(1f, 0f);

    public float this[int index] {
      get {
        switch (index) {
          case 0: return x;
          case 1: return y;
          default: throw new System.IndexOutOfRangeException("Invalid Vector2 index!");
        }
      }
      set {
        switch (index) {
          case 0: x = value; break;
          case 1: y = value; break;
          default: throw new System.IndexOutOfRangeException("Invalid Vector2 index!");
        }
      }
    }

    public float magnitude => (float)System.Math.Sqrt((double)x * x + (double)y * y);

    public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

    public static bool operator ==(Vector2 a, Vector2 b) {
      float dx = a.x - b.x;
      float dy = a.y - b.y;
      return dx * dx + dy * dy < 1e-10f;
    }

    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

    public bool Equals(Vector2 other) => x.Equals(other.x) && y.Equals(other.y);
    public override bool Equals(object other) => other is Vector2 v && Equals(v);
    public override int GetHashCode() => System.HashCode.Combine(x, y);

    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
  }

  public struct Vector3 : System.IEquatable<Vector3> {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public Vector3(float x, float y) {
      this.x = x;
      this.y = y;
      z = 0f;
    }

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public static Vector3 back => new Vector3(0f, 0f, -1f);
    public static Vector3 right => new Vector3(1f, 0f, 0f);

    public float this[int index] {
      get {
        switch (index) {
          case 0: return x;
          case 1: return y;
          case 2: return z;
          default: throw new System.IndexOutOfRangeException("Invalid Vector3 index!");
        }
      }
      set {
        switch (index) {
          case 0: x = value; break;
          case 1: y = value; break;
          case 2: z = value; break;
          default: throw new System.IndexOutOfRangeException("Invalid Vector3 index!");
        }
      }
    }

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float)System.Math.Sqrt((double)x * x + (double)y * y + (double)z * z);

    public Vector3 normalized {
      get {
        float mag = magnitude;
        return mag > 1e-5f ? this / mag : zero;
      }
    }

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public static Vector3 Cross(Vector3 a, Vector3 b) =>
      new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    /// <summary>
    /// Vectors count as equal when the squared distance is under 1e-9. Unity uses 1e-10, so points
    /// between about 1e-5 and 3.2e-5 apart are equal here but not in Unity.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-9f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
    public override bool Equals(object other) => other is Vector3 v && Equals(v);
    public override int GetHashCode() => System.HashCode.Combine(x, y, z);

    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
  }

  public struct Quaternion : System.IEquatable<Quaternion> {
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w) {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    public static Quaternion operator *(Quaternion a, Quaternion b) =>
      new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    // v' = v + 2w (u x v) + 2 u x (u x v), with u the vector part (for a unit quaternion).
    public static Vector3 operator *(Quaternion q, Vector3 v) {
      Vector3 u = new Vector3(q.x, q.y, q.z);
      Vector3 t = 2f * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }

    /// <summary>
    /// The absolute dot is taken, so q and -q compare equal here. Unity tests the plain dot, so it
    /// counts them as different.
    /// </summary>
    public static bool operator ==(Quaternion a, Quaternion b) => System.Math.Abs(Dot(a, b)) > 1f - 1e-6f;
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    public static float Angle(Quaternion a, Quaternion b) {
      float dot = System.Math.Min(System.Math.Abs(Dot(a, b)), 1f);
      if (dot > 1f - 1e-6f) {
        return 0f;
      }
      return (float)(System.Math.Acos(dot) * 2.0 * 180.0 / System.Math.PI);
    }

    public static Quaternion Inverse(Quaternion q) {
      float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
      if (n <= 0f) {
        return identity;
      }
      return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    public static Quaternion AngleAxis(float angle, Vector3 axis) {
      double len = System.Math.Sqrt((double)axis.x * axis.x + (double)axis.y * axis.y + (double)axis.z * axis.z);
      if (len < 1e-12) {
        return identity;
      }
      double half = angle * System.Math.PI / 360.0;
      double s = System.Math.Sin(half) / len;
      return new Quaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)System.Math.Cos(half));
    }

    // Unity's order: about z first, then x, then y, all about world axes.
    public static Quaternion Euler(float x, float y, float z) =>
      AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    public Vector3 eulerAngles {
      get {
        double n = (double)x * x + (double)y * y + (double)z * z + (double)w * w;
        if (n <= 0.0) {
          return Vector3.zero;
        }
        double s = 2.0 / n;
        // Entries of the rotation matrix R = Ry * Rx * Rz that the angles are read from.
        double m00 = 1.0 - s * ((double)y * y + (double)z * z);
        double m02 = s * ((double)x * z + (double)w * y);
        double m10 = s * ((double)x * y + (double)w * z);
        double m11 = 1.0 - s * ((double)x * x + (double)z * z);
        double m12 = s * ((double)y * z - (double)w * x);
        double m20 = s * ((double)x * z - (double)w * y);
        double m22 = 1.0 - s * ((double)x * x + (double)y * y);
        double cosX = System.Math.Sqrt(m02 * m02 + m22 * m22);
        double ax = System.Math.Atan2(-m12, cosX);
        double ay;
        double az;
        if (cosX < 1e-6) {
          // Gimbal lock: only y -/+ z is defined, so put it all in y.
          ay = System.Math.Atan2(-m20, m00);
          az = 0.0;
        } else {
          ay = System.Math.Atan2(m02, m22);
          az = System.Math.Atan2(m10, m11);
        }
        return new Vector3(WrapDegrees(ax), WrapDegrees(ay), WrapDegrees(az));
      }
      set {
        this = Euler(value);
      }
    }

    private static float WrapDegrees(double radians) {
      double deg = radians * 180.0 / System.Math.PI % 360.0;
      if (deg < 0.0) {
        deg += 360.0;
      }
      float result = (float)deg + 0f;
      return result >= 360f ? 0f : result;
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
      Vector3 f = forward.normalized;
      // A zero forward gives identity silently; Unity also logs that the look rotation viewing
      // vector is zero.
      if (f == Vector3.zero) {
        return identity;
      }
      Vector3 r = Vector3.Cross(upwards, f);
      if (r.sqrMagnitude < 1e-12f) {
        // upwards is zero or parallel to forward: fall back to world up, then world right.
        r = Vector3.Cross(Vector3.up, f);
        if (r.sqrMagnitude < 1e-12f) {
          r = Vector3.right;
        }
      }
      r = r.normalized;
      Vector3 u = Vector3.Cross(f, r);
      // Rotation matrix with columns r, u, f (images of local x, y, z).
      double m00 = r.x, m01 = u.x, m02 = f.x;
      double m10 = r.y, m11 = u.y, m12 = f.y;
      double m20 = r.z, m21 = u.z, m22 = f.z;
      double trace = m00 + m11 + m22;
      double qx, qy, qz, qw;
      if (trace > 0.0) {
        double s = System.Math.Sqrt(trace + 1.0) * 2.0;
        qw = 0.25 * s;
        qx = (m21 - m12) / s;
        qy = (m02 - m20) / s;
        qz = (m10 - m01) / s;
      } else if (m00 > m11 && m00 > m22) {
        double s = System.Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
        qw = (m21 - m12) / s;
        qx = 0.25 * s;
        qy = (m01 + m10) / s;
        qz = (m02 + m20) / s;
      } else if (m11 > m22) {
        double s = System.Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
        qw = (m02 - m20) / s;
        qx = (m01 + m10) / s;
        qy = 0.25 * s;
        qz = (m12 + m21) / s;
      } else {
        double s = System.Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
        qw = (m10 - m01) / s;
        qx = (m02 + m20) / s;
        qy = (m12 + m21) / s;
        qz = 0.25 * s;
      }
      double len = System.Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
      return new Quaternion((float)(qx / len), (float)(qy / len), (float)(qz / len), (float)(qw / len));
    }

    public bool Equals(Quaternion other) =>
      x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
    public override bool Equals(object other) => other is Quaternion q && Equals(q);
    public override int GetHashCode() => System.HashCode.Combine(x, y, z, w);
  }

  public struct Color : System.IEquatable<Color> {
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public Color(float r, float g, float b) : this(r, g, b, 1f) {
    }

    public static Color white => new Color(1f, 1f, 1f, 1f);
    public static Color clear => new Color(0f, 0f, 0f, 0f);

    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

    public static implicit operator Color32(Color c) =>
      new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

    private static byte ToByte(float v) => (byte)System.Math.Round(Mathf.Clamp01(v) * 255f);

    /// <summary>
    /// Each channel may differ by up to 1e-5 here. Unity compares the squared RGBA distance with
    /// 1e-10, so four channels each 0.9e-5 apart are equal here but not in Unity.
    /// </summary>
    public static bool operator ==(Color lhs, Color rhs) =>
      System.Math.Abs(lhs.r - rhs.r) < 1e-5f && System.Math.Abs(lhs.g - rhs.g) < 1e-5f &&
      System.Math.Abs(lhs.b - rhs.b) < 1e-5f && System.Math.Abs(lhs.a - rhs.a) < 1e-5f;

    public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

    public bool Equals(Color other) =>
      r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
    public override bool Equals(object other) => other is Color c && Equals(c);
    public override int GetHashCode() => System.HashCode.Combine(r, g, b, a);

    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
  }

  public struct Color32 {
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color32(byte r, byte g, byte b, byte a) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }
  }

  public struct Rect : System.IEquatable<Rect> {
    private float xPos;
    private float yPos;
    private float w;
    private float h;

    public Rect(float x, float y, float width, float height) {
      xPos = x;
      yPos = y;
      w = width;
      h = height;
    }

    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) {
    }

    public float x { get => xPos; set => xPos = value; }
    public float y { get => yPos; set => yPos = value; }
    public float width { get => w; set => w = value; }
    public float height { get => h; set => h = value; }

    /// <summary>
    /// Negative widths and heights are put in order here, so min never exceeds max. In Unity, xMin
    /// is x and xMax is x + width even when width is negative, which also changes what Contains
    /// accepts.
    /// </summary>
    public float xMin => System.Math.Min(xPos, xPos + w);
    public float yMin => System.Math.Min(yPos, yPos + h);
    public float xMax => System.Math.Max(xPos, xPos + w);
    public float yMax => System.Math.Max(yPos, yPos + h);

    public Vector2 position => new Vector2(xPos, yPos);
    public Vector2 size => new Vector2(w, h);
    public Vector2 center => new Vector2(xPos + w / 2f, yPos + h / 2f);
    public Vector2 min => new Vector2(xMin, yMin);
    public Vector2 max => new Vector2(xMax, yMax);

    public bool Contains(Vector2 point) =>
      point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

    public bool Contains(Vector3 point) =>
      point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

    public static bool operator ==(Rect lhs, Rect rhs) => lhs.Equals(rhs);
    public static bool operator !=(Rect lhs, Rect rhs) => !lhs.Equals(rhs);

    public bool Equals(Rect other) =>
      xPos.Equals(other.xPos) && yPos.Equals(other.yPos) && w.Equals(other.w) && h.Equals(other.h);
    public override bool Equals(object other) => other is Rect r && Equals(r);
    public override int GetHashCode() => System.HashCode.Combine(xPos, yPos, w, h);

    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", xPos, yPos, w, h);
  }

  public struct Plane {
    public Vector3 normal { get; set; }
    public float distance { get; set; }

    public Plane(Vector3 inNormal, Vector3 inPoint) {
      normal = inNormal.normalized;
      distance = -Vector3.Dot(normal, inPoint);
    }

    public Plane(Vector3 inNormal, float d) {
      normal = inNormal.normalized;
      distance = d;
    }

    public bool GetSide(Vector3 point) => Vector3.Dot(normal, point) + distance > 0f;
  }

  public static class Mathf {
    public const float Deg2Rad = (float)(System.Math.PI / 180.0);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

    public static int RoundToInt(float f) => (int)System.Math.Round(f);
    public static int FloorToInt(float f) => (int)System.Math.Floor(f);

    public static float Tan(float f) => (float)System.Math.Tan(f);
  }

  public static class Random {
    private static System.Random Shared => System.Random.Shared;

    public static int Range(int minInclusive, int maxExclusive) =>
      maxExclusive <= minInclusive ? minInclusive : Shared.Next(minInclusive, maxExclusive);
  }
}
