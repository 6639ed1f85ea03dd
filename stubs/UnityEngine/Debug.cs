// Stand-in for the Unity engine (UnityEngine.CoreModule): the console log, one line per message on standard output.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(Text(message)); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }

		// What the engine logs for an exception thrown by a script it called: the error and where it came from.
		internal static void LogException(Exception e)
		{
			string at = "";
			int n = 0;
			foreach (StackFrame frame in new StackTrace(e).GetFrames())
			{
				System.Reflection.MethodBase m = frame.GetMethod();
				Type t = m?.DeclaringType;
				if (t == null || t == typeof(MonoBehaviour) || t == typeof(Coroutine) || (t.Namespace ?? "").StartsWith("System") || n++ == 3) continue;
				string method = m.Name;
				// A coroutine body: <Name>d__N.MoveNext of its class.
				if (t.Name.StartsWith("<") && t.DeclaringType != null)
				{
					method = t.Name.Substring(1, t.Name.IndexOf('>') - 1);
					t = t.DeclaringType;
				}
				at += (at.Length > 0 ? " < " : " (at ") + t.Name + "." + method;
			}
			LogError(e.GetType().Name + ": " + e.Message + (at.Length > 0 ? at + ")" : ""));
		}

		static string Text(object message) { return message == null ? "Null" : message.ToString().Replace("\r", "").Replace("\n", " "); }
	}
}
