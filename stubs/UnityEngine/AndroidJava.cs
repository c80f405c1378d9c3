// Stands in for the engine's AndroidJavaObject and AndroidJavaClass: no Java runs, each call is recorded in Calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public static readonly List<string> Calls = new List<string>();

		protected string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
			Record("new " + className, args);
		}

		protected AndroidJavaObject(string className) { m_className = className; }

		public void Call(string methodName, params object[] args) { Record(m_className + "." + methodName, args); }
		/// <summary>
		/// Any result type other than AndroidJavaObject comes back as its default (null, 0 or
		/// false) here, while Unity returns the value of the Java call.
		/// </summary>
		public T Call<T>(string methodName, params object[] args) { return Result<T>(Record(m_className + "." + methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { Record(m_className + "." + methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(Record(m_className + "." + methodName, args)); }
		public T GetStatic<T>(string fieldName) { return Result<T>(Record(m_className + "." + fieldName, null)); }

		public override string ToString() { return "<" + m_className + ">"; }

		/// <summary>
		/// Releases nothing here; Unity's Dispose frees the Java reference.
		/// </summary>
		public void Dispose() { }

		static string Record(string name, object[] args)
		{
			string call = args == null ? name : name + "(" + string.Join(",", Array.ConvertAll(args, a => a == null ? "null" : a.ToString())) + ")";
			lock (Calls)
			{
				Calls.Add(call);
			}
			return name;
		}

		// An object-typed result is a new object named after the member that gave it.
		static T Result<T>(string name)
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
