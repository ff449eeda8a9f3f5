// Part of the stand-in of the Unity engine: the GUI controls OnGUI calls; nothing is drawn, each call is recorded and answered (GUI.cs).
using System;

namespace UnityEngine
{
	public static partial class GUI
	{
		// ---- Label ----

		public static void Label(Rect position, string text)
		{
			DoPlain("Label", position, text);
		}

		public static void Label(Rect position, Texture image)
		{
			DoPlain("Label", position, ContentLabel(null, image));
		}

		public static void Label(Rect position, GUIContent content)
		{
			DoPlain("Label", position, ContentLabel(content));
		}

		/// <summary>
		/// Here and in every overload below that takes a GUIStyle, the style is ignored, unlike
		/// Unity, which draws the control with it.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style)
		{
			DoPlain("Label", position, text);
		}

		public static void Label(Rect position, Texture image, GUIStyle style)
		{
			DoPlain("Label", position, ContentLabel(null, image));
		}

		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
			DoPlain("Label", position, ContentLabel(content));
		}

		// ---- Box ----

		public static void Box(Rect position, string text)
		{
			DoPlain("Box", position, text);
		}

		public static void Box(Rect position, Texture image)
		{
			DoPlain("Box", position, ContentLabel(null, image));
		}

		public static void Box(Rect position, GUIContent content)
		{
			DoPlain("Box", position, ContentLabel(content));
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
			DoPlain("Box", position, text);
		}

		public static void Box(Rect position, Texture image, GUIStyle style)
		{
			DoPlain("Box", position, ContentLabel(null, image));
		}

		public static void Box(Rect position, GUIContent content, GUIStyle style)
		{
			DoPlain("Box", position, ContentLabel(content));
		}

		// ---- DrawTexture ----

		public static void DrawTexture(Rect position, Texture image)
		{
			DoPlain("Texture", position, ContentLabel(null, image));
		}

		/// <summary>
		/// The scaleMode, alphaBlend and imageAspect arguments of these overloads are ignored in
		/// this stub, unlike Unity, which uses them to fit the image into position and blend it.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			DoPlain("Texture", position, ContentLabel(null, image));
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
			DoPlain("Texture", position, ContentLabel(null, image));
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
		{
			DoPlain("Texture", position, ContentLabel(null, image));
		}

		// ---- Button ----

		public static bool Button(Rect position, string text)
		{
			return DoButton("Button", position, text);
		}

		public static bool Button(Rect position, Texture image)
		{
			return DoButton("Button", position, ContentLabel(null, image));
		}

		public static bool Button(Rect position, GUIContent content)
		{
			return DoButton("Button", position, ContentLabel(content));
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return DoButton("Button", position, text);
		}

		public static bool Button(Rect position, Texture image, GUIStyle style)
		{
			return DoButton("Button", position, ContentLabel(null, image));
		}

		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			return DoButton("Button", position, ContentLabel(content));
		}

		// ---- RepeatButton: true in each frame the button is held; a queued click holds it for one frame ----

		public static bool RepeatButton(Rect position, string text)
		{
			return DoButton("RepeatButton", position, text);
		}

		public static bool RepeatButton(Rect position, Texture image)
		{
			return DoButton("RepeatButton", position, ContentLabel(null, image));
		}

		public static bool RepeatButton(Rect position, GUIContent content)
		{
			return DoButton("RepeatButton", position, ContentLabel(content));
		}

		public static bool RepeatButton(Rect position, string text, GUIStyle style)
		{
			return DoButton("RepeatButton", position, text);
		}

		public static bool RepeatButton(Rect position, Texture image, GUIStyle style)
		{
			return DoButton("RepeatButton", position, ContentLabel(null, image));
		}

		public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style)
		{
			return DoButton("RepeatButton", position, ContentLabel(content));
		}

		// ---- Toggle ----

		public static bool Toggle(Rect position, bool value, string text)
		{
			return DoToggle(position, value, text);
		}

		public static bool Toggle(Rect position, bool value, Texture image)
		{
			return DoToggle(position, value, ContentLabel(null, image));
		}

		public static bool Toggle(Rect position, bool value, GUIContent content)
		{
			return DoToggle(position, value, ContentLabel(content));
		}

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			return DoToggle(position, value, text);
		}

		public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style)
		{
			return DoToggle(position, value, ContentLabel(null, image));
		}

		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
		{
			return DoToggle(position, value, ContentLabel(content));
		}

		// ---- text controls ----

		public static string TextField(Rect position, string text)
		{
			return DoText("TextField", position, text, -1, '\0');
		}

		public static string TextField(Rect position, string text, int maxLength)
		{
			return DoText("TextField", position, text, maxLength, '\0');
		}

		public static string TextField(Rect position, string text, GUIStyle style)
		{
			return DoText("TextField", position, text, -1, '\0');
		}

		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			return DoText("TextField", position, text, maxLength, '\0');
		}

		public static string TextArea(Rect position, string text)
		{
			return DoText("TextArea", position, text, -1, '\0');
		}

		public static string TextArea(Rect position, string text, int maxLength)
		{
			return DoText("TextArea", position, text, maxLength, '\0');
		}

		public static string TextArea(Rect position, string text, GUIStyle style)
		{
			return DoText("TextArea", position, text, -1, '\0');
		}

		public static string TextArea(Rect position, string text, int maxLength, GUIStyle style)
		{
			return DoText("TextArea", position, text, maxLength, '\0');
		}

		// Recorded with its text masked, as it shows.
		public static string PasswordField(Rect position, string password, char maskChar)
		{
			return DoText("Password", position, password, -1, maskChar);
		}

		public static string PasswordField(Rect position, string password, char maskChar, int maxLength)
		{
			return DoText("Password", position, password, maxLength, maskChar);
		}

		public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
		{
			return DoText("Password", position, password, -1, maskChar);
		}

		public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style)
		{
			return DoText("Password", position, password, maxLength, maskChar);
		}

		// ---- sliders: a click at a point sets the value under it ----

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return DoSlider(position, value, leftValue, rightValue, true);
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
		{
			return DoSlider(position, value, leftValue, rightValue, true);
		}

		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
		{
			return DoSlider(position, value, topValue, bottomValue, false);
		}

		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb)
		{
			return DoSlider(position, value, topValue, bottomValue, false);
		}

		// ---- groups: the controls inside are placed relative to the group's corner ----

		public static void BeginGroup(Rect position)
		{
			PushGroup(position);
		}

		/// <summary>
		/// The text, image, content and style of these overloads are dropped and only the position
		/// takes effect, unlike Unity, which draws them as the group's background.
		/// </summary>
		public static void BeginGroup(Rect position, string text)
		{
			PushGroup(position);
		}

		public static void BeginGroup(Rect position, Texture image)
		{
			PushGroup(position);
		}

		public static void BeginGroup(Rect position, GUIContent content)
		{
			PushGroup(position);
		}

		public static void BeginGroup(Rect position, GUIStyle style)
		{
			PushGroup(position);
		}

		public static void BeginGroup(Rect position, string text, GUIStyle style)
		{
			PushGroup(position);
		}

		public static void BeginGroup(Rect position, GUIContent content, GUIStyle style)
		{
			PushGroup(position);
		}

		public static void EndGroup()
		{
			PopGroup();
		}
	}
}
