// Part of the stand-in of the Unity engine: the log, written one line at a time through a replaceable sink.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// Where every log line goes; the host and tests may replace it to capture the log.
		public static Action<string> sink = Console.WriteLine;

		static readonly object sinkLock = new object();

		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log(object message)
		{
			Write(Text(message));
		}

		public static void Log(object message, Object context)
		{
			Write(Text(message));
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			Write("Error: " + Text(message));
		}

		public static void LogException(Exception exception)
		{
			if (exception == null)
			{
				Write("Error: Null");
				return;
			}
			Write("Error: " + exception.GetType().FullName + ": " + OneLine(exception.Message));
		}

		// Writes one line, as is, to the sink (used by the other platform classes too).
		internal static void Write(string line)
		{
			Action<string> s = sink;
			if (s == null)
				return;
			lock (sinkLock)
				s(line);
		}

		static string Text(object message)
		{
			if (message == null)
				return "Null";
			string s = message.ToString();
			return s ?? "Null";
		}

		static string OneLine(string s)
		{
			if (s == null)
				return "";
			return s.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
		}
	}
}
