// Part of the stand-in of the Unity engine: the immediate-mode GUI's state, its per-frame recording of the controls drawn, and the clicks and typing the frame driver queues.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleAndCrop = 1,
		ScaleToFit = 2
	}

	// One control drawn by an OnGUI call: what it is, what it shows and where, in screen pixels with the origin at the top left.
	public class GUIControl
	{
		public string kind;
		public string label;
		public Rect rect;
		public bool enabled;
		// The name given by GUI.SetNextControlName, or "".
		public string name = "";
		// A toggle's state ("True"/"False"), a slider's value, or a text control's text; "" for the others.
		public string value = "";

		internal int script;
		internal int ordinal;

		public override string ToString()
		{
			return kind + " \"" + label + "\" " + rect + (enabled ? "" : " disabled");
		}
	}

	public static partial class GUI
	{
		class ClickRequest
		{
			public string label;
			public bool atPoint;
			public Vector2 point;
		}

		static Color guiColor = Color.white;
		static Color guiBackgroundColor = Color.white;
		static Color guiContentColor = Color.white;
		static bool guiEnabled = true;
		static Matrix4x4 guiMatrix = Matrix4x4.identity;
		static GUISkin currentSkin;
		static GUISkin defaultSkin;

		// The controls of the last completed frame.
		public static List<GUIControl> drawn = new List<GUIControl>();
		// Whether a control took the click queued for the last completed frame.
		public static bool lastClickHit;

		public static int depth;
		public static bool changed;
		public static string tooltip = "";

		// ---- frame state ----
		static List<GUIControl> frame = new List<GUIControl>();
		static bool inFrame;
		static int scriptIndex = -1;
		static int ordinal;
		static readonly List<Vector2> groups = new List<Vector2>();
		static string nextControlName = "";

		// ---- queued answers: "queued" waits for the next frame, the other applies to the frame running now ----
		static ClickRequest queuedClick;
		static ClickRequest click;
		static string queuedTyping;
		static string typing;
		static bool clickTaken;
		static bool clickExactExpected;
		static int clickIndex;
		static int clickSeen;
		static bool typingDone;
		static bool typingWaitsForFocus;
		static bool typingWaitsForClick;

		// ---- keyboard focus: the focusable control numbered `focusOrdinal` in the OnGUI pass of script `focusScript` ----
		static int focusScript = -1;
		static int focusOrdinal = -1;
		static string focusName = "";
		static string pendingFocusName;
		static bool focusDrawn;
		static bool focusDrawnLastFrame;

		public static Color color
		{
			get { return guiColor; }
			set { guiColor = value; }
		}

		public static Color backgroundColor
		{
			get { return guiBackgroundColor; }
			set { guiBackgroundColor = value; }
		}

		public static Color contentColor
		{
			get { return guiContentColor; }
			set { guiContentColor = value; }
		}

		public static bool enabled
		{
			get { return guiEnabled; }
			set { guiEnabled = value; }
		}

		public static Matrix4x4 matrix
		{
			get { return guiMatrix; }
			set { guiMatrix = value; }
		}

		internal static GUISkin DefaultSkin
		{
			get
			{
				if ((object)defaultSkin == null)
				{
					defaultSkin = new GUISkin();
					defaultSkin.name = "GameSkin";
				}
				return defaultSkin;
			}
		}

		// Setting null puts the default skin back, as in Unity.
		public static GUISkin skin
		{
			get
			{
				if (currentSkin == null)
					currentSkin = DefaultSkin;
				return currentSkin;
			}
			set { currentSkin = value == null ? DefaultSkin : value; }
		}

		// ---- called by the engine's frame loop ----

		internal static void BeginFrame()
		{
			frame = new List<GUIControl>();
			inFrame = true;
			scriptIndex = -1;
			click = queuedClick;
			queuedClick = null;
			typing = queuedTyping;
			queuedTyping = null;
			clickTaken = false;
			clickSeen = 0;
			typingDone = false;
			focusDrawn = false;

			GUIControl predicted = null;
			clickExactExpected = false;
			clickIndex = 0;
			if (click != null)
			{
				if (click.atPoint)
				{
					foreach (GUIControl c in drawn)
						if (c.enabled && TakesPointClicks(c.kind) && c.rect.Contains(click.point))
						{
							predicted = c;
							clickIndex++;
						}
					clickIndex = Math.Max(0, clickIndex - 1);
				}
				else
				{
					foreach (GUIControl c in drawn)
						if (c.enabled && TakesLabelClicks(c.kind) && LabelEquals(c, click.label))
						{
							predicted = c;
							clickExactExpected = true;
							break;
						}
					if (predicted == null)
						foreach (GUIControl c in drawn)
							if (c.enabled && TakesLabelClicks(c.kind) && LabelContains(c, click.label))
							{
								predicted = c;
								break;
							}
				}
			}
			typingWaitsForClick = predicted != null && IsText(predicted.kind);
			typingWaitsForFocus = typingWaitsForClick || (focusOrdinal >= 0 && focusDrawnLastFrame);

			var e = new Event();
			e.type = EventType.Repaint;
			e.mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if (click != null && click.atPoint)
				e.mousePosition = click.point;
			if (typing != null && (typing.IndexOf('\n') >= 0 || typing.IndexOf('\r') >= 0))
			{
				e.type = EventType.KeyDown;
				e.keyCode = KeyCode.Return;
				e.character = '\n';
			}
			Event.current = e;
		}

		// Each script's OnGUI starts with the default skin, the identity matrix and no group or layout area open.
		internal static void BeginScript()
		{
			scriptIndex++;
			ordinal = 0;
			groups.Clear();
			GUILayout.ResetAreas();
			guiMatrix = Matrix4x4.identity;
			currentSkin = null;
			nextControlName = "";
			changed = false;
		}

		internal static void EndFrame()
		{
			drawn = frame;
			frame = new List<GUIControl>();
			inFrame = false;
			lastClickHit = click != null && clickTaken;
			focusDrawnLastFrame = focusDrawn;
			click = null;
			typing = null;
			scriptIndex = -1;
			groups.Clear();
			GUILayout.ResetAreas();
			nextControlName = "";
			Event.current = null;
		}

		// ---- for the frame driver ----

		// In the next frame, the first enabled button or toggle labelled exactly so (else the first whose label contains it,
		// ignoring case) is clicked; a text control with that text or control name gets the keyboard focus.
		public static void QueueClick(string label)
		{
			queuedClick = new ClickRequest { label = label ?? "" };
		}

		// In the next frame, the enabled control whose screen rectangle (origin top left) holds the point, the last drawn on top, is clicked.
		public static void QueueClickAt(Vector2 screenPointTopLeft)
		{
			queuedClick = new ClickRequest { atPoint = true, point = screenPointTopLeft };
		}

		// In the next frame, the focused text control (else the first drawn) gets the text appended; a newline makes Event.current a Return key press.
		public static void QueueTyping(string text)
		{
			queuedTyping = text ?? "";
		}

		public static void Reset()
		{
			drawn = new List<GUIControl>();
			frame = new List<GUIControl>();
			inFrame = false;
			scriptIndex = -1;
			ordinal = 0;
			groups.Clear();
			GUILayout.ResetAreas();
			nextControlName = "";
			queuedClick = null;
			click = null;
			queuedTyping = null;
			typing = null;
			clickTaken = false;
			typingDone = false;
			lastClickHit = false;
			focusScript = -1;
			focusOrdinal = -1;
			focusName = "";
			pendingFocusName = null;
			focusDrawn = false;
			focusDrawnLastFrame = false;
			guiColor = Color.white;
			guiBackgroundColor = Color.white;
			guiContentColor = Color.white;
			guiEnabled = true;
			guiMatrix = Matrix4x4.identity;
			defaultSkin = null;
			currentSkin = null;
			depth = 0;
			changed = false;
			tooltip = "";
			Event.current = null;
		}

		// ---- focus ----

		public static void SetNextControlName(string name)
		{
			nextControlName = name ?? "";
		}

		public static string GetNameOfFocusedControl()
		{
			return focusOrdinal >= 0 ? focusName : "";
		}

		public static void FocusControl(string name)
		{
			focusScript = -1;
			focusOrdinal = -1;
			focusName = "";
			pendingFocusName = null;
			if (string.IsNullOrEmpty(name))
				return;
			foreach (GUIControl c in frame)
				if (c.ordinal >= 0 && c.name == name)
				{
					SetFocus(c);
					return;
				}
			pendingFocusName = name;
		}

		static void SetFocus(GUIControl c)
		{
			focusScript = c.script;
			focusOrdinal = c.ordinal;
			focusName = c.name;
			pendingFocusName = null;
			focusDrawn = true;
		}

		static bool IsFocused(GUIControl c)
		{
			return c.ordinal >= 0 && c.script == focusScript && c.ordinal == focusOrdinal;
		}

		// ---- recording and answering ----

		static bool IsText(string kind)
		{
			return kind == "TextField" || kind == "TextArea" || kind == "Password";
		}

		static bool TakesLabelClicks(string kind)
		{
			return kind == "Button" || kind == "RepeatButton" || kind == "Toggle" || IsText(kind);
		}

		static bool TakesPointClicks(string kind)
		{
			return TakesLabelClicks(kind) || kind == "Slider";
		}

		static bool LabelEquals(GUIControl c, string label)
		{
			return string.Equals(c.label, label, StringComparison.Ordinal)
				|| (IsText(c.kind) && c.name.Length > 0 && string.Equals(c.name, label, StringComparison.Ordinal));
		}

		static bool LabelContains(GUIControl c, string label)
		{
			return c.label != null && c.label.IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		// The rectangle in screen pixels: the group offsets first, then GUI.matrix on the four corners.
		internal static Rect ToScreen(Rect r)
		{
			Vector2 off = groups.Count > 0 ? groups[groups.Count - 1] : Vector2.zero;
			float x0 = r.x + off.x, y0 = r.y + off.y;
			float x1 = x0 + r.width, y1 = y0 + r.height;
			Vector3 a = guiMatrix.MultiplyPoint(new Vector3(x0, y0, 0f));
			Vector3 b = guiMatrix.MultiplyPoint(new Vector3(x1, y0, 0f));
			Vector3 c = guiMatrix.MultiplyPoint(new Vector3(x0, y1, 0f));
			Vector3 d = guiMatrix.MultiplyPoint(new Vector3(x1, y1, 0f));
			float xMin = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x));
			float xMax = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
			float yMin = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y));
			float yMax = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
			return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}

		internal static void PushGroup(Rect position)
		{
			Vector2 off = groups.Count > 0 ? groups[groups.Count - 1] : Vector2.zero;
			groups.Add(new Vector2(off.x + position.x, off.y + position.y));
		}

		internal static void PopGroup()
		{
			if (groups.Count > 0)
				groups.RemoveAt(groups.Count - 1);
		}

		static GUIControl Record(string kind, string label, Rect position, bool focusable)
		{
			var c = new GUIControl();
			c.kind = kind;
			c.label = label ?? "";
			c.rect = ToScreen(position);
			c.enabled = guiEnabled;
			c.name = nextControlName;
			nextControlName = "";
			c.script = scriptIndex;
			c.ordinal = focusable ? ordinal++ : -1;
			frame.Add(c);
			if (focusable)
			{
				if (pendingFocusName != null && c.name == pendingFocusName)
					SetFocus(c);
				if (IsFocused(c))
					focusDrawn = true;
			}
			return c;
		}

		static bool Answering
		{
			get { return inFrame && scriptIndex >= 0; }
		}

		// Whether the queued click goes to this control (drawn just now).
		static bool TakeClick(GUIControl c, bool pointOnly)
		{
			if (click == null || clickTaken || !c.enabled || !Answering)
				return false;
			if (click.atPoint)
			{
				if (!c.rect.Contains(click.point))
					return false;
				bool take = clickSeen == clickIndex;
				clickSeen++;
				clickTaken = take;
				return take;
			}
			if (pointOnly)
				return false;
			if (LabelEquals(c, click.label) || (!clickExactExpected && LabelContains(c, click.label)))
			{
				clickTaken = true;
				return true;
			}
			return false;
		}

		static string ContentLabel(string text, Texture image)
		{
			if (!string.IsNullOrEmpty(text))
				return text;
			return image != null ? image.name : "";
		}

		static string ContentLabel(GUIContent content)
		{
			return content == null ? "" : ContentLabel(content.text, content.image);
		}

		static void DoPlain(string kind, Rect position, string label)
		{
			Record(kind, label, position, false);
		}

		static bool DoButton(string kind, Rect position, string label)
		{
			GUIControl c = Record(kind, label, position, true);
			return TakeClick(c, false);
		}

		static bool DoToggle(Rect position, bool value, string label)
		{
			GUIControl c = Record("Toggle", label, position, true);
			if (TakeClick(c, false))
			{
				value = !value;
				changed = true;
			}
			c.value = value ? "True" : "False";
			return value;
		}

		static string DoText(string kind, Rect position, string text, int maxLength, char mask)
		{
			if (text == null)
				text = "";
			GUIControl c = Record(kind, Shown(text, mask), position, true);
			bool clicked = TakeClick(c, false);
			if (clicked)
				SetFocus(c);
			bool target = typingWaitsForClick ? clicked : IsFocused(c) || !typingWaitsForFocus;
			if (typing != null && !typingDone && c.enabled && Answering && target)
			{
				typingDone = true;
				SetFocus(c);
				string add = typing.Replace("\r", "").Replace("\n", "");
				if (maxLength >= 0)
					add = add.Substring(0, Math.Max(0, Math.Min(add.Length, maxLength - text.Length)));
				if (add.Length > 0)
				{
					text += add;
					changed = true;
				}
			}
			// A Backspace or Delete key press takes the last character off the focused text control, as on the device.
			if (IsFocused(c) && c.enabled && Answering && text.Length > 0 && (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete)))
			{
				text = text.Substring(0, text.Length - 1);
				changed = true;
			}
			c.label = Shown(text, mask);
			c.value = c.label;
			return text;
		}

		static string Shown(string text, char mask)
		{
			return mask == '\0' ? text : new string(mask, text.Length);
		}

		static float DoSlider(Rect position, float value, float start, float end, bool horizontal)
		{
			float lo = Math.Min(start, end), hi = Math.Max(start, end);
			GUIControl c = Record("Slider", "", position, true);
			if (TakeClick(c, true))
			{
				Rect r = c.rect;
				float f = horizontal
					? (r.width > 0f ? (click.point.x - r.x) / r.width : 0f)
					: (r.height > 0f ? (click.point.y - r.y) / r.height : 0f);
				f = Math.Max(0f, Math.Min(1f, f));
				float v = start + (end - start) * f;
				if (v != value)
					changed = true;
				value = v;
			}
			value = Math.Max(lo, Math.Min(hi, value));
			c.label = value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
			c.value = c.label;
			return value;
		}
	}
}
