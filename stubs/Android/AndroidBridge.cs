// Stands in for the Java side of the game's Android bridge: the plug-in class com.fennefen.androidnative.Bridge
// (native dialogs, notifications, toasts, the rotation lock, device facts) and com.unity3d.player.UnityPlayer's
// currentActivity with runOnUiThread. It answers the calls that UnityEngine's AndroidJavaClass/AndroidJavaObject
// hand to AndroidJavaObject.handler. A dialog is printed ("Dialog: <title> / <message> [OK]") and stays open until
// the host's `answer BUTTON` (FrameDriver.Answer), which, as UnitySendMessage does, calls the named method on the
// named GameObject. Notifications and toasts are printed. Install() puts it in place; it also runs by itself when
// the game's assembly is first used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class AndroidBridge
{
	const string bridgeClass = "com.fennefen.androidnative.Bridge";
	const string playerClass = "com.unity3d.player.UnityPlayer";
	const string activityClass = "android.app.Activity";

	class Dialog
	{
		public string title;
		public string message;
		public string[] buttons;
		public string target;
		public string[] methods;
	}

	// The device's rotation lock (the OS setting); tests and the start may change it.
	public static bool rotationLocked;

	static readonly List<Dialog> open = new List<Dialog>();

	[ModuleInitializer]
	internal static void InstallOnLoad()
	{
		Install();
	}

	public static void Install()
	{
		AndroidJavaObject.handler = Handle;
		FrameDriver.dialogAnswerer = Answer;
		FrameDriver.reset -= open.Clear;
		FrameDriver.reset += open.Clear;
	}

	// The dialog on top, as "<title> / <message> [button] [button]", or null when none is open.
	public static string OpenDialog
	{
		get { return open.Count == 0 ? null : Describe(open[open.Count - 1]); }
	}

	static object Handle(string className, string method, object[] args)
	{
		if (className == playerClass && method == "currentActivity")
			return new AndroidJavaObject(activityClass);
		if (className == activityClass && method == "runOnUiThread" && args.Length == 1 && args[0] is AndroidJavaRunnable)
		{
			((AndroidJavaRunnable)args[0])();
			return null;
		}
		if (className == bridgeClass)
		{
			switch (method)
			{
				case "ShowAlertView":
					Show(new Dialog { title = Arg(args, 0), message = Arg(args, 1), buttons = new[] { Arg(args, 2) }, target = Arg(args, 3), methods = new[] { Arg(args, 4) } });
					return null;
				case "ShowYesNoPopup":
					Show(new Dialog { title = Arg(args, 0), message = Arg(args, 1), buttons = new[] { Arg(args, 2), Arg(args, 3) }, target = Arg(args, 4), methods = new[] { Arg(args, 5), Arg(args, 6) } });
					return null;
				case "DismissLastPopup":
					if (open.Count > 0)
					{
						Debug.Log("Dialog dismissed: " + open[open.Count - 1].title);
						open.RemoveAt(open.Count - 1);
					}
					return null;
				case "SendNotification":
					long delay = args.Length > 2 ? Convert.ToInt64(args[2], CultureInfo.InvariantCulture) : 0;
					Debug.Log("Notification in " + (delay / 1000) + " s: " + Arg(args, 0) + " / " + Arg(args, 1) + " (" + Arg(args, 3) + ")");
					return null;
				case "ShowToast":
					Debug.Log("Toast: " + Arg(args, 0));
					return null;
				case "TestUnityMessage":
					SendMessage(Arg(args, 0), Arg(args, 1), Arg(args, 2));
					return null;
				case "IsRotationLocked":
					return rotationLocked;
				case "GetVersionName":
					return Application.version;
				case "GetCarrierName":
					return "";
				case "GetOSVersion":
					return Environment.OSVersion.Version.ToString();
				case "GetDeviceManufacturer":
					return SystemInfo.deviceModel.Split(' ')[0];
				case "GetCountry":
					return RegionInfo.CurrentRegion.EnglishName;
				case "GetCountryISO":
					return RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLowerInvariant();
			}
		}
		Debug.Log("Android: " + className + "." + method + "(" + string.Join(", ", args.Select(a => a is string ? "\"" + a + "\"" : Convert.ToString(a, CultureInfo.InvariantCulture))) + ")");
		return null;
	}

	static string Arg(object[] args, int i)
	{
		return i < args.Length && args[i] != null ? Convert.ToString(args[i], CultureInfo.InvariantCulture) : "";
	}

	static string Describe(Dialog d)
	{
		return d.title + " / " + d.message + " " + string.Join(" ", d.buttons.Select(b => "[" + b + "]"));
	}

	static void Show(Dialog d)
	{
		open.Add(d);
		Debug.Log("Dialog: " + Describe(d));
	}

	// Presses the named button of the dialog on top; false when no open dialog has that button.
	static bool Answer(string button)
	{
		if (open.Count == 0)
			return false;
		Dialog d = open[open.Count - 1];
		int i = Array.FindIndex(d.buttons, b => string.Equals(b.Trim(), (button ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
		if (i < 0)
			return false;
		open.RemoveAt(open.Count - 1);
		Debug.Log("Dialog answered: " + d.buttons[i]);
		if (d.target != "" && d.methods[i] != "")
			SendMessage(d.target, d.methods[i], "");
		return true;
	}

	// UnitySendMessage: the named method of the named object, with a string.
	static void SendMessage(string objectName, string method, string value)
	{
		GameObject go = GameObject.Find(objectName);
		if (go == null)
		{
			Debug.LogError("SendMessage: object " + objectName + " not found!");
			return;
		}
		go.SendMessage(method, value);
	}
}
