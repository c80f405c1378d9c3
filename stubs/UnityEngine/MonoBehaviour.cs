// Stands in for the engine's MonoBehaviour: lifecycle messages found by reflection, coroutines and InvokeRepeating.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		const BindingFlags c_flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		internal bool m_awoken, m_onEnabled, m_started;

		// The most derived method of that name with no parameters, or with one when 'value' is given and fits.
		internal static MethodInfo FindMethod(Type type, string name, object value = null)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo[] ms = t.GetMethods(c_flags).Where(m => m.Name == name && m.GetParameters().Length <= 1).ToArray();
				MethodInfo one = ms.FirstOrDefault(m => m.GetParameters().Length == 1 && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
				MethodInfo none = ms.FirstOrDefault(m => m.GetParameters().Length == 0);
				if (one != null || none != null)
					return value != null ? one ?? none : none ?? one;
			}
			return null;
		}

		// Runs a method; an exception in it is logged and the caller goes on.
		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal void Message(string name, params object[] args)
		{
			MethodInfo m;
			var key = (GetType(), name + args.Length);
			if (!s_methods.TryGetValue(key, out m))
			{
				for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(c_flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
				s_methods[key] = m;
			}
			if (m != null)
				Call(this, m, args.Length == 0 ? null : args);
		}

		internal override void RefreshActivation()
		{
			if (m_destroyed || m_gameObject == null)
				return;
			if (m_gameObject.activeInHierarchy && !m_awoken)
			{
				m_awoken = true;
				Message("Awake");
			}
			if (m_destroyed)
				return;
			bool on = isActiveAndEnabled;
			if (on && !m_onEnabled)
			{
				m_onEnabled = true;
				Message("OnEnable");
			}
			else if (!on && m_onEnabled)
			{
				m_onEnabled = false;
				Message("OnDisable");
				if (!m_gameObject.activeInHierarchy)
					StopAllCoroutines();
			}
		}

		internal override void DestroyNow()
		{
			if (m_destroyed)
				return;
			if (m_onEnabled)
			{
				m_onEnabled = false;
				Message("OnDisable");
			}
			if (m_awoken)
				Message("OnDestroy");
			StopAllCoroutines();
			CancelInvoke();
			base.DestroyNow();
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			Coroutine.s_running.Add(co);
			co.Step();
			return co;
		}

		/// <summary>
		/// Unity makes StopAllCoroutines public; it is internal in this stub, so game scripts can't
		/// call it.
		/// </summary>
		internal void StopAllCoroutines()
		{
			foreach (Coroutine co in Coroutine.s_running.Where(c => c.m_owner == this).ToList())
				co.Stop();
		}

		/// <summary>
		/// A name with no parameterless method here makes each due pass do nothing, silently,
		/// whereas Unity logs an error that the invoke couldn't be called; a repeatRate of zero or
		/// less is also accepted here, unlike Unity, which rejects it, and such an entry then stays
		/// due and runs once on every pass.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invocation.s_pending.Add(new Invocation { m_owner = this, m_method = methodName, m_time = Time.time + time, m_repeat = repeatRate });
		}

		internal void CancelInvoke() { Invocation.s_pending.RemoveAll(i => i.m_owner == this); }

		public static void print(object message) { Debug.Log(message); }
	}

	// A pending InvokeRepeating call.
	class Invocation
	{
		internal static readonly List<Invocation> s_pending = new List<Invocation>();
		internal MonoBehaviour m_owner;
		internal string m_method;
		internal float m_time, m_repeat;

		internal static void RunDue()
		{
			foreach (Invocation i in s_pending.ToList())
			{
				if (i.m_time > Time.time || !s_pending.Contains(i))
					continue;
				i.m_time += i.m_repeat;
				if (i.m_owner)
					i.m_owner.Message(i.m_method);
			}
		}
	}
}
