// Stand-in of the engine's math types (plain, written from the game's calls).
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace UnityEngine;

// Left-handed, Y up: +x right, +y up, +z forward. Angles in degrees unless a name says otherwise.
static class Fmt
{
	public static string S(string f, params object[] a) => string.Format(CultureInfo.InvariantCulture, f, a);
	// element i of n consecutive float fields starting at 'first' (fields stay in order)
	public static ref float At(ref float first, int i, int n) => ref Unsafe.Add(ref first, (uint)i < (uint)n ? i : throw new IndexOutOfRangeException());
}

public struct Vector2
{
	public float x, y;
	public Vector2(float x, float y) { this.x = x; this.y = y; }
	public static Vector2 zero => new(0, 0); public static Vector2 one => new(1, 1);
	public float sqrMagnitude => x * x + y * y; public float magnitude => MathF.Sqrt(sqrMagnitude);
	public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
	public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
	public static Vector2 operator -(Vector2 a) => new(-a.x, -a.y);
	public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
	public static Vector2 operator *(float d, Vector2 a) => new(a.x * d, a.y * d);
	public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
	public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
	public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
	public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
	public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
	public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
	public override int GetHashCode() => HashCode.Combine(x, y);
	public override string ToString() => Fmt.S("({0:F1}, {1:F1})", x, y);
}

public struct Vector3
{
	public float x, y, z;
	public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
	public static Vector3 zero => new(0, 0, 0); public static Vector3 one => new(1, 1, 1);
	public static Vector3 up => new(0, 1, 0); public static Vector3 down => new(0, -1, 0);
	public static Vector3 left => new(-1, 0, 0); public static Vector3 right => new(1, 0, 0);
	public static Vector3 forward => new(0, 0, 1); public static Vector3 back => new(0, 0, -1);
	public float sqrMagnitude => x * x + y * y + z * z; public float magnitude => MathF.Sqrt(sqrMagnitude);
	public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
	public void Normalize() => this = normalized;
	[UnscopedRef] ref float At(int i) => ref Fmt.At(ref x, i, 3);
	public float this[int i] { get => At(i); set => At(i) = value; }
	public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
	public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
	public static Vector3 Min(Vector3 a, Vector3 b) => new(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
	public static Vector3 Max(Vector3 a, Vector3 b) => new(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
	public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
	public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator *(float d, Vector3 a) => new(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
	public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
	public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
	public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
	public override int GetHashCode() => HashCode.Combine(x, y, z);
	public override string ToString() => Fmt.S("({0:F1}, {1:F1}, {2:F1})", x, y, z);
}

public struct Quaternion
{
	public float x, y, z, w;
	public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	public static Quaternion identity => new(0, 0, 0, 1);
	public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
	public Quaternion normalized { get { float m = MathF.Sqrt(Dot(this, this)); return m < 1e-15f ? identity : new(x / m, y / m, z / m, w / m); } }
	public static Quaternion AngleAxis(float angle, Vector3 axis)
	{
		Vector3 n = axis.normalized; if (n == Vector3.zero) return identity;
		float h = angle * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h);
		return new(n.x * s, n.y * s, n.z * s, MathF.Cos(h));
	}
	// rotation = Ry * Rx * Rz: z applied first, then x, then y
	public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
	public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
	public Vector3 eulerAngles
	{
		get
		{   // rotation matrix entries: R12 = -sin x, R02 / R22 = tan y, R10 / R11 = tan z
			float r10 = 2 * (x * y + w * z), r11 = 1 - 2 * (x * x + z * z), ex = MathF.Atan2(-2 * (y * z - w * x), MathF.Sqrt(r10 * r10 + r11 * r11)), ey, ez;
			if (MathF.Cos(ex) > 1e-4f) { ey = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)); ez = MathF.Atan2(r10, r11); }
			else { ez = 0; ey = MathF.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z)); } // gimbal lock: all in y
			return new(Wrap(ex), Wrap(ey), Wrap(ez));
		}
		set => this = Euler(value);
	}
	static float Wrap(float rad) { float a = Mathf.Repeat(rad * Mathf.Rad2Deg, 360); return a >= 360 ? 0 : a; }
	public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
	public static Quaternion LookRotation(Vector3 forward, Vector3 up)
	{
		// A zero forward gives identity here without any message, whereas Unity also logs that the
		// look rotation viewing vector is zero.
		Vector3 f = forward.normalized; if (f == Vector3.zero) return identity;
		Vector3 r = Vector3.Cross(up, f);
		if (r.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, f);
		r.Normalize(); Vector3 u = Vector3.Cross(f, r);
		// rotation matrix with columns r, u, f -> quaternion
		float tr = r.x + u.y + f.z, s; Quaternion q;
		if (tr > 0) { s = MathF.Sqrt(tr + 1) * 2; q = new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4); }
		else if (r.x > u.y && r.x > f.z) { s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2; q = new(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
		else if (u.y > f.z) { s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2; q = new((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s); }
		else { s = MathF.Sqrt(1 + f.z - r.x - u.y) * 2; q = new((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s); }
		return q.normalized;
	}
	public static Quaternion FromToRotation(Vector3 from, Vector3 to)
	{
		Vector3 a = from.normalized, b = to.normalized; float d = Vector3.Dot(a, b);
		if (d < -0.999999f) { Vector3 ax = Vector3.Cross(Vector3.right, a); return AngleAxis(180, ax.sqrMagnitude < 1e-6f ? Vector3.Cross(Vector3.up, a) : ax); }
		Vector3 c = Vector3.Cross(a, b); return new Quaternion(c.x, c.y, c.z, 1 + d).normalized;
	}
	public static Quaternion Inverse(Quaternion q) { float n = Dot(q, q); return n < 1e-15f ? identity : new(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
	static Quaternion Mix(Quaternion a, Quaternion b, float wa, float wb) => new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb).normalized;
	public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
	{
		t = Mathf.Clamp01(t); float d = Dot(a, b), sg = d < 0 ? -1 : 1; d = MathF.Abs(d);
		if (d > 0.9995f) return Mix(a, b, 1 - t, sg * t);
		float th = MathF.Acos(d), s = MathF.Sin(th);
		return Mix(a, b, MathF.Sin((1 - t) * th) / s, sg * MathF.Sin(t * th) / s);
	}
	public static Quaternion operator *(Quaternion a, Quaternion b) => new(
		a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
		a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	public static Vector3 operator *(Quaternion q, Vector3 v)
	{   // v' = v + w t + u x t, with u = (x, y, z), t = 2 u x v
		Vector3 u = new(q.x, q.y, q.z), t = 2 * Vector3.Cross(u, v);
		return v + q.w * t + Vector3.Cross(u, t);
	}
	public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 1 - 1e-6f;
	public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
	public override bool Equals(object o) => o is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;
	public override int GetHashCode() => HashCode.Combine(x, y, z, w);
	public override string ToString() => Fmt.S("({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
}

public struct Matrix4x4
{
	public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33; // m<row><column>
	[UnscopedRef] ref float At(int row, int col) => ref Fmt.At(ref m00, (uint)col < 4 ? row * 4 + col : -1, 16);
	public float this[int row, int col] { get => At(row, col); set => At(row, col) = value; }
	public static Matrix4x4 zero => new();
	public static Matrix4x4 identity => new() { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
	public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
	{
		var m = identity;
		for (int c = 0; c < 3; c++) { var e = Vector3.zero; e[c] = s[c]; e = q * e; m.At(0, c) = e.x; m.At(1, c) = e.y; m.At(2, c) = e.z; m.At(c, 3) = pos[c]; }
		return m;
	}
	public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
	{
		var m = new Matrix4x4();
		for (int i = 0; i < 16; i++) { int r = i / 4, c = i % 4; m.At(r, c) = a.At(r, 0) * b.At(0, c) + a.At(r, 1) * b.At(1, c) + a.At(r, 2) * b.At(2, c) + a.At(r, 3) * b.At(3, c); }
		return m;
	}
	public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(m03, m13, m23);
	public Vector3 MultiplyVector(Vector3 v) => new(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
	public Matrix4x4 inverse
	{
		get
		{   // Gauss-Jordan elimination with partial pivoting on [M | I]; a singular matrix gives zero
			var a = new double[4, 8];
			for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r, c] = At(r, c); a[r, r + 4] = 1; }
			for (int c = 0; c < 4; c++)
			{
				int p = c;
				for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
				if (Math.Abs(a[p, c]) < 1e-12) return zero;
				for (int k = 0; k < 8; k++) (a[c, k], a[p, k]) = (a[p, k], a[c, k]);
				double d = a[c, c]; for (int k = 0; k < 8; k++) a[c, k] /= d;
				for (int r = 0; r < 4; r++) { double f = a[r, c]; if (r != c && f != 0) for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k]; }
			}
			var m = new Matrix4x4();
			for (int i = 0; i < 16; i++) m.At(i / 4, i % 4) = (float)a[i / 4, i % 4 + 4];
			return m;
		}
	}
	/// <summary>
	/// This compares all sixteen entries exactly, while Unity's == compares the four columns within
	/// a small tolerance, so nearly equal matrices count as equal there but differ here.
	/// </summary>
	public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(b);
	public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(b);
	public override bool Equals(object o) { if (o is not Matrix4x4 m) return false; for (int i = 0; i < 16; i++) if (At(i / 4, i % 4) != m.At(i / 4, i % 4)) return false; return true; }
	public override int GetHashCode() => HashCode.Combine(HashCode.Combine(m00, m01, m02, m03, m10, m11, m12, m13), HashCode.Combine(m20, m21, m22, m23, m30, m31, m32, m33));
}

public static class Mathf
{
	public const float Deg2Rad = MathF.PI / 180f, Rad2Deg = 180f / MathF.PI;
	public static float Sin(float f) => MathF.Sin(f); public static float Cos(float f) => MathF.Cos(f); public static float Atan2(float y, float x) => MathF.Atan2(y, x);
	public static int RoundToInt(float f) => (int)MathF.Round(f);
	public static float Abs(float f) => MathF.Abs(f); public static int Abs(int i) => Math.Abs(i);
	public static float Min(float a, float b) => a < b ? a : b; public static int Min(int a, int b) => a < b ? a : b;
	public static float Max(float a, float b) => a > b ? a : b; public static int Max(int a, int b) => a > b ? a : b;
	public static float Sign(float f) => f >= 0 ? 1 : -1;
	public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
	public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
	public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;
	public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
	public static float Repeat(float t, float len) => Clamp(t - MathF.Floor(t / len) * len, 0, len);
	public static float DeltaAngle(float cur, float target) { float d = Repeat(target - cur, 360); return d > 180 ? d - 360 : d; }
	public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
}

public struct Color
{
	public float r, g, b, a;
	public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	public Color(float r, float g, float b) : this(r, g, b, 1) { }
	public static Color black => new(0, 0, 0); public static Color white => new(1, 1, 1); public static Color red => new(1, 0, 0);
	public static Color green => new(0, 1, 0); public static Color blue => new(0, 0, 1); public static Color yellow => new(1, 0.92156863f, 0.015686275f); public static Color clear => new(0, 0, 0, 0);
	[UnscopedRef] ref float At(int i) => ref Fmt.At(ref r, i, 4);
	public float this[int i] { get => At(i); set => At(i) = value; }
	public static Color operator +(Color x, Color y) => new(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
	public static Color operator -(Color x, Color y) => new(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
	public static Color operator *(Color x, Color y) => new(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
	public static Color operator *(Color x, float d) => new(x.r * d, x.g * d, x.b * d, x.a * d);
	public static Color operator *(float d, Color x) => x * d;
	public static Color operator /(Color x, float d) => new(x.r / d, x.g / d, x.b / d, x.a / d);
	public static bool operator ==(Color x, Color y) { Color d = x - y; return d.r * d.r + d.g * d.g + d.b * d.b + d.a * d.a < 1e-10f; }
	public static bool operator !=(Color x, Color y) => !(x == y);
	public override bool Equals(object o) => o is Color c && r == c.r && g == c.g && b == c.b && a == c.a;
	public override int GetHashCode() => HashCode.Combine(r, g, b, a);
	public override string ToString() => Fmt.S("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
}

public struct Color32
{
	public byte r, g, b, a;
	public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	static byte B(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);
	public static implicit operator Color32(Color c) => new(B(c.r), B(c.g), B(c.b), B(c.a));
	public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}

public struct Rect
{
	float mX, mY, mW, mH;
	public Rect(float x, float y, float width, float height) { mX = x; mY = y; mW = width; mH = height; }
	public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new(xmin, ymin, xmax - xmin, ymax - ymin);
	public float x { get => mX; set => mX = value; } public float y { get => mY; set => mY = value; }
	public float width { get => mW; set => mW = value; } public float height { get => mH; set => mH = value; }
	public float xMin { get => mX; set { mW += mX - value; mX = value; } } public float yMin { get => mY; set { mH += mY - value; mY = value; } }
	public float xMax { get => mX + mW; set => mW = value - mX; } public float yMax { get => mY + mH; set => mH = value - mY; }
	public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
	public bool Contains(Vector3 p) => Contains(new Vector2(p.x, p.y));
	public static bool operator ==(Rect a, Rect b) => a.Equals(b);
	public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
	public override bool Equals(object o) => o is Rect r && mX == r.mX && mY == r.mY && mW == r.mW && mH == r.mH;
	public override int GetHashCode() => HashCode.Combine(mX, mY, mW, mH);
	public override string ToString() => Fmt.S("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", mX, mY, mW, mH);
}
