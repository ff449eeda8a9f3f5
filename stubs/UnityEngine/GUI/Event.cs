// Part of the stand-in of the Unity engine: GUI events; Event.current is set for each frame's OnGUI pass by the GUI (GUI.cs).
using System;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		DragUpdated = 9,
		DragPerform = 10,
		Ignore = 11,
		Used = 12,
		ValidateCommand = 13,
		ExecuteCommand = 14,
		DragExited = 15,
		ContextClick = 16
	}

	[Flags]
	public enum EventModifiers
	{
		None = 0,
		Shift = 1,
		Control = 2,
		Alt = 4,
		Command = 8,
		Numeric = 16,
		CapsLock = 32,
		FunctionKey = 64
	}

	public sealed class Event
	{
		const EventModifiers Compared = EventModifiers.Shift | EventModifiers.Control | EventModifiers.Alt | EventModifiers.Command;

		static Event currentEvent;

		public EventType type = EventType.Ignore;
		public Vector2 mousePosition;
		public Vector2 delta;
		public int button;
		public int clickCount;
		public EventModifiers modifiers;
		public char character;
		public KeyCode keyCode;
		public string commandName = "";

		// The event being handled; set during OnGUI, null outside it.
		public static Event current
		{
			get { return currentEvent; }
			set { currentEvent = value; }
		}

		public Event()
		{
		}

		public Event(Event other)
		{
			if (other == null)
				return;
			type = other.type;
			mousePosition = other.mousePosition;
			delta = other.delta;
			button = other.button;
			clickCount = other.clickCount;
			modifiers = other.modifiers;
			character = other.character;
			keyCode = other.keyCode;
			commandName = other.commandName;
		}

		public EventType rawType
		{
			// Unity's rawType keeps the type an event had before Use(); this stub returns type, so
			// after Use() it reads Used as well.
			get { return type; }
		}

		public bool shift
		{
			get { return Has(EventModifiers.Shift); }
			set { Set(EventModifiers.Shift, value); }
		}

		public bool control
		{
			get { return Has(EventModifiers.Control); }
			set { Set(EventModifiers.Control, value); }
		}

		public bool alt
		{
			get { return Has(EventModifiers.Alt); }
			set { Set(EventModifiers.Alt, value); }
		}

		public bool command
		{
			get { return Has(EventModifiers.Command); }
			set { Set(EventModifiers.Command, value); }
		}

		public bool capsLock
		{
			get { return Has(EventModifiers.CapsLock); }
			set { Set(EventModifiers.CapsLock, value); }
		}

		public bool numeric
		{
			get { return Has(EventModifiers.Numeric); }
			set { Set(EventModifiers.Numeric, value); }
		}

		public bool functionKey
		{
			get { return Has(EventModifiers.FunctionKey); }
		}

		public bool isKey
		{
			get { return type == EventType.KeyDown || type == EventType.KeyUp; }
		}

		public bool isMouse
		{
			get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; }
		}

		bool Has(EventModifiers m)
		{
			return (modifiers & m) != 0;
		}

		void Set(EventModifiers m, bool on)
		{
			modifiers = on ? modifiers | m : modifiers & ~m;
		}

		// Marks the event as handled: later controls and scripts see it as Used.
		public void Use()
		{
			// Unity reports an error when Use() is called on a Repaint or Layout event; this stub
			// has no such check and marks an event of any type Used.
			type = EventType.Used;
		}

		// A KeyDown event from a key description: optional modifier prefixes ("&" alt, "^" control, "%" command, "#" shift),
		// then a character ("a", "1") or a key name ("return", "escape", "space", "up", "f1", "[enter]", "[0]"...).
		public static Event KeyboardEvent(string key)
		{
			var e = new Event();
			e.type = EventType.KeyDown;
			if (string.IsNullOrEmpty(key))
				return e;
			int i = 0;
			for (; i < key.Length - 1; i++)
			{
				char c = key[i];
				if (c == '&')
					e.modifiers |= EventModifiers.Alt;
				else if (c == '^')
					e.modifiers |= EventModifiers.Control;
				else if (c == '%')
					e.modifiers |= EventModifiers.Command;
				else if (c == '#')
					e.modifiers |= EventModifiers.Shift;
				else
					break;
			}
			string name = key.Substring(i);
			if (name.Length == 1)
			{
				char c = name[0];
				e.character = c;
				char lower = char.ToLowerInvariant(c);
				if (lower >= 'a' && lower <= 'z')
					e.keyCode = (KeyCode)lower;
				else if (c >= '0' && c <= '9')
					e.keyCode = (KeyCode)((int)KeyCode.Alpha0 + (c - '0'));
				else if (Enum.IsDefined(typeof(KeyCode), (int)c))
					e.keyCode = (KeyCode)c;
				return e;
			}
			string lowerName = name.ToLowerInvariant();
			if (lowerName.Length == 3 && lowerName[0] == '[' && lowerName[2] == ']' && lowerName[1] >= '0' && lowerName[1] <= '9')
			{
				e.keyCode = (KeyCode)((int)KeyCode.Keypad0 + (lowerName[1] - '0'));
				e.modifiers |= EventModifiers.Numeric;
				return e;
			}
			switch (lowerName)
			{
				case "return": e.keyCode = KeyCode.Return; break;
				case "enter": e.keyCode = KeyCode.Return; break;
				case "[enter]": e.keyCode = KeyCode.KeypadEnter; e.modifiers |= EventModifiers.Numeric; break;
				case "[+]": e.keyCode = KeyCode.KeypadPlus; e.modifiers |= EventModifiers.Numeric; break;
				case "[-]": e.keyCode = KeyCode.KeypadMinus; e.modifiers |= EventModifiers.Numeric; break;
				case "[*]": e.keyCode = KeyCode.KeypadMultiply; e.modifiers |= EventModifiers.Numeric; break;
				case "[/]": e.keyCode = KeyCode.KeypadDivide; e.modifiers |= EventModifiers.Numeric; break;
				case "[.]": e.keyCode = KeyCode.KeypadPeriod; e.modifiers |= EventModifiers.Numeric; break;
				case "[=]": e.keyCode = KeyCode.KeypadEquals; e.modifiers |= EventModifiers.Numeric; break;
				case "escape": e.keyCode = KeyCode.Escape; break;
				case "space": e.keyCode = KeyCode.Space; e.character = ' '; break;
				case "tab": e.keyCode = KeyCode.Tab; break;
				case "backspace": e.keyCode = KeyCode.Backspace; break;
				case "delete": e.keyCode = KeyCode.Delete; e.modifiers |= EventModifiers.FunctionKey; break;
				case "insert": e.keyCode = KeyCode.Insert; e.modifiers |= EventModifiers.FunctionKey; break;
				case "home": e.keyCode = KeyCode.Home; e.modifiers |= EventModifiers.FunctionKey; break;
				case "end": e.keyCode = KeyCode.End; e.modifiers |= EventModifiers.FunctionKey; break;
				case "pageup": e.keyCode = KeyCode.PageUp; e.modifiers |= EventModifiers.FunctionKey; break;
				case "pagedown": e.keyCode = KeyCode.PageDown; e.modifiers |= EventModifiers.FunctionKey; break;
				case "up": e.keyCode = KeyCode.UpArrow; e.modifiers |= EventModifiers.FunctionKey; break;
				case "down": e.keyCode = KeyCode.DownArrow; e.modifiers |= EventModifiers.FunctionKey; break;
				case "left": e.keyCode = KeyCode.LeftArrow; e.modifiers |= EventModifiers.FunctionKey; break;
				case "right": e.keyCode = KeyCode.RightArrow; e.modifiers |= EventModifiers.FunctionKey; break;
				default:
					KeyCode parsed;
					if (lowerName.Length >= 2 && lowerName[0] == 'f' && char.IsDigit(lowerName[1]) && Enum.TryParse(name.ToUpperInvariant(), out parsed))
					{
						e.keyCode = parsed;
						e.modifiers |= EventModifiers.FunctionKey;
					}
					else if (Enum.TryParse(name, true, out parsed))
						e.keyCode = parsed;
					else
						Debug.LogError("Unable to find key name that matches '" + name + "'");
					break;
			}
			return e;
		}

		// Two events are equal when their type and shift/control/alt/command modifiers match, and then their key
		// (key events) or mouse position (mouse events).
		public override bool Equals(object obj)
		{
			var other = obj as Event;
			if ((object)other == null)
				return false;
			if ((object)other == this)
				return true;
			// Unity compares every modifier but Caps Lock, so Numeric and FunctionKey count there;
			// this stub ignores them, so KeyboardEvent("up"), which sets FunctionKey, equals an up
			// arrow KeyDown event without that flag.
			if (type != other.type || (modifiers & Compared) != (other.modifiers & Compared))
				return false;
			if (isKey)
				return keyCode == other.keyCode;
			if (isMouse)
				return mousePosition.x == other.mousePosition.x && mousePosition.y == other.mousePosition.y;
			return true;
		}

		public override int GetHashCode()
		{
			int hash = (int)type * 397 ^ (int)(modifiers & Compared);
			if (isKey)
				hash ^= (int)keyCode << 8;
			return hash;
		}

		public override string ToString()
		{
			if (isKey)
				return "Event:" + type + "   Character:" + (int)character + "   Modifiers:" + modifiers + "   KeyCode:" + keyCode;
			if (isMouse)
				return "Event: " + type + "   Position: " + mousePosition + " Modifiers: " + modifiers;
			return "Event: " + type;
		}
	}
}
