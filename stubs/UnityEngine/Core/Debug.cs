// Stand-in for the Unity engine: Debug, writing the log to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		enum LogType
		{
			Log,
			Warning,
			Error,
			Exception
		}

		static void Write(LogType type, string text)
		{
			string line = type == LogType.Log ? text : type.ToString().ToUpperInvariant() + ": " + text;
			if (type == LogType.Log || type == LogType.Warning)
			{
				Console.Out.WriteLine(line);
			}
			else
			{
				Console.Error.WriteLine(line);
			}
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Write(LogType.Log, Text(message));
		}

		public static void Log(object message, Object context)
		{
			Write(LogType.Log, Text(message));
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(LogType.Log, string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, Text(message));
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, Text(message));
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(LogType.Warning, string.Format(format, args));
		}

		public static void LogWarningFormat(Object context, string format, params object[] args)
		{
			Write(LogType.Warning, string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, Text(message));
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, Text(message));
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write(LogType.Error, string.Format(format, args));
		}

		public static void LogErrorFormat(Object context, string format, params object[] args)
		{
			Write(LogType.Error, string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.ToString());
		}

		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.ToString());
		}
	}
}
