// Part of the stand-in of the Unity engine: the Android Java bridge, handed on to a pluggable handler (there is no Java here).
using System;
using System.Text;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	// Every call (and GetStatic, with the field name as the method and no arguments) goes to
	// handler(className, method, args) when one is set. With no handler, GetStatic("currentActivity")
	// gives an object of class "currentActivity" whose Call("runOnUiThread", runnable) runs the runnable
	// at once, and any other call prints "Android: <class>.<method>(args)" and returns the default value.
	public class AndroidJavaObject : IDisposable
	{
		public static Func<string, string, object[], object> handler;

		internal readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			Dispatch(methodName, args, false);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return ConvertTo<ReturnType>(Dispatch(methodName, args, false));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Dispatch(methodName, args, false);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return ConvertTo<ReturnType>(Dispatch(methodName, args, false));
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return ConvertTo<FieldType>(Dispatch(fieldName, new object[0], true));
		}

		public void Dispose()
		{
		}

		object Dispatch(string method, object[] args, bool field)
		{
			if (args == null)
				args = new object[0];
			Func<string, string, object[], object> h = handler;
			if (h != null)
				return h(className, method, args);
			if (field && method == "currentActivity")
				return new AndroidJavaObject("currentActivity");
			if (!field && className == "currentActivity" && method == "runOnUiThread" && args.Length == 1 && args[0] is AndroidJavaRunnable)
			{
				((AndroidJavaRunnable)args[0])();
				return null;
			}
			Debug.Write("Android: " + className + "." + method + "(" + Describe(args) + ")");
			return null;
		}

		static string Describe(object[] args)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < args.Length; i++)
			{
				if (i > 0)
					sb.Append(", ");
				object a = args[i];
				if (a == null)
					sb.Append("null");
				else if (a is string)
					sb.Append('"').Append((string)a).Append('"');
				else if (a is Delegate)
					sb.Append("runnable");
				else if (a is AndroidJavaObject)
					sb.Append(((AndroidJavaObject)a).className);
				else
					sb.Append(System.Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		static T ConvertTo<T>(object value)
		{
			if (value == null)
				return default(T);
			if (value is T)
				return (T)value;
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
			{
				try
				{
					return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
				}
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className)
		{
		}
	}
}
