// Stand-in of the engine's immediate-mode GUI. Plain, written from the game's calls: a control reacts
// to the host's click when the click lies in its rect taken through GUI.matrix and GUI.enabled
// holds; what each OnGUI draws is recorded as text lines, the screen that the host prints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class GUIStyleState { public Texture2D background; }
	public class GUIStyle
	{
		public string name = string.Empty;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { name = other.name; fontSize = other.fontSize; }
		public static implicit operator GUIStyle(string name) { return new GUIStyle { name = name }; }
	}
	public class GUISkin : Object { }
	public class GUIContent
	{
		public string text = string.Empty;
		public Texture image;
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static bool enabled = true;
		public static GUISkin skin;
		public static int depth;
		public static Color color = Color.white;
		internal static Vector2? click;
		internal static string typed;
		static int focus = -1, fieldCount;
		static readonly Stack<Vector2> offsets = new Stack<Vector2>();
		static StringBuilder record = new StringBuilder();

		internal static void Reset() { click = null; typed = null; focus = -1; }
		internal static void BeginFrame()
		{
			record = new StringBuilder();
			fieldCount = 0;
			offsets.Clear();
			offsets.Push(Vector2.zero);
		}
		/// <summary>Ends the frame's GUI and returns the screen: what was drawn, then the texts of active GUIText and TextMesh objects.</summary>
		internal static string EndFrame()
		{
			click = null;
			typed = null;
			foreach (GUIText t in Object.FindObjectsOfType(typeof(GUIText))) if (t.enabled && t.gameObject.activeInHierarchy && t.text != string.Empty) record.AppendLine("text   " + Flat(t.text));
			foreach (TextMesh t in Object.FindObjectsOfType(typeof(TextMesh))) if (t.gameObject.activeInHierarchy && t.text != string.Empty) record.AppendLine("text   " + Flat(t.text));
			matrix = Matrix4x4.identity;
			enabled = true;
			return record.ToString();
		}

		static string Flat(string s) { return s.Replace("\n", " / "); }

		static Rect ScreenRect(Rect r)
		{
			Vector2 o = offsets.Peek();
			Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.x + o.x, r.y + o.y, 0)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax + o.x, r.yMax + o.y, 0));
			return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
		}

		/// <summary>Records a control; true when it takes the pending click.</summary>
		static bool Draw(string kind, string text, Rect r)
		{
			Rect s = ScreenRect(r);
			record.AppendLine(string.Format("{0,-6} {1,-44} @{2},{3} {4}x{5}{6}", kind, Flat(text), (int)s.x, (int)s.y, (int)s.width, (int)s.height, enabled || kind == "label" ? string.Empty : " (off)"));
			// Labels, boxes, images and window backgrounds show, they do not take the click.
			if (click == null || !enabled || kind == "label" || kind == "box" || kind == "image" || kind == "window" || !s.Contains(click.Value)) return false;
			click = null;
			return true;
		}

		static string Name(Texture t) { return t ? "<" + t.name + ">" : "<none>"; }

		public static void Label(Rect r, string text) { Draw("label", text, r); }
		public static void Label(Rect r, string text, GUIStyle style) { Draw("label", text, r); }
		public static void Label(Rect r, Texture image) { Draw("label", Name(image), r); }
		public static void Label(Rect r, GUIContent content) { Draw("label", content.image ? Name(content.image) : content.text, r); }
		public static void Box(Rect r, string text) { if (text != string.Empty) Draw("box", text, r); }
		public static void Box(Rect r, string text, GUIStyle style) { Box(r, text); }
		public static void DrawTexture(Rect r, Texture image) { Draw("image", Name(image), r); }
		public static bool Button(Rect r, string text) { return Draw("button", "[" + text + "]", r); }
		public static bool Button(Rect r, string text, GUIStyle style) { return Button(r, text); }
		public static bool Toggle(Rect r, bool value, string text) { return Draw("toggle", (value ? "[x] " : "[ ] ") + text, r) ? !value : value; }

		public static int SelectionGrid(Rect r, int selected, string[] texts, int xCount) { return SelectionGrid(r, selected, texts, xCount, null); }
		/// <summary>Cells in rows of xCount; returns the clicked cell, else the selected one.</summary>
		public static int SelectionGrid(Rect r, int selected, string[] texts, int xCount, GUIStyle style)
		{
			int rows = Math.Max(1, (texts.Length + xCount - 1) / xCount), result = selected;
			float w = r.width / xCount, h = r.height / rows;
			for (int i = 0; i < texts.Length; i++)
				if (Draw("grid", (i == selected ? "(*) " : "( ) ") + texts[i], new Rect(r.x + i % xCount * w, r.y + i / xCount * h, w, h))) result = i;
			return result;
		}

		/// <summary>Clicking the field gives it the focus; text the host types goes to the focused field.</summary>
		public static string TextField(Rect r, string text)
		{
			int id = fieldCount++;
			if (Draw("field", "[" + text + "_]", r)) focus = id;
			if (focus == id && typed != null && enabled) { text += typed; typed = null; }
			return text;
		}

		public static Rect Window(int id, Rect r, WindowFunction func, string title)
		{
			Draw("window", "== " + title + " ==", r);
			offsets.Push(offsets.Peek() + new Vector2(r.x, r.y));
			func(id);
			offsets.Pop();
			return r;
		}
		public static void DragWindow() { }

		public static Vector2 BeginScrollView(Rect position, Vector2 scroll, Rect view)
		{
			offsets.Push(offsets.Peek() + new Vector2(position.x + view.x - scroll.x, position.y + view.y - scroll.y));
			return scroll;
		}
		public static void EndScrollView() { offsets.Pop(); }
	}

	public static class GUIUtility
	{
		/// <summary>Turns the GUI about a point given in screen pixels.</summary>
		public static void RotateAroundPivot(float angle, Vector2 pivot)
		{
			Vector3 p = new Vector3(pivot.x, pivot.y, 0);
			GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}
}
