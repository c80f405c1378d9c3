// Stands in for the engine's coroutine types: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> s_running = new List<Coroutine>();
		internal readonly MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		object m_wait;
		int m_waitFrame, m_waitEnd;
		float m_waitUntil;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}

		internal void Stop()
		{
			m_done = true;
			s_running.Remove(this);
		}

		internal bool Ready(bool endOfFrame)
		{
			if (m_wait is WaitForEndOfFrame)
				return endOfFrame && Time.frameCount >= m_waitEnd;
			if (endOfFrame || Time.frameCount <= m_waitFrame)
				return false;
			if (m_wait is WaitForSeconds)
				return Time.time >= m_waitUntil;
			if (m_wait is Coroutine)
				return ((Coroutine)m_wait).m_done;
			if (m_wait is WWW)
				return ((WWW)m_wait).WaitDone();
			return true;
		}

		// Runs the routine to its next yield; a nested IEnumerator runs inside it.
		internal void Step()
		{
			while (!m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more)
				{
					m_stack.Pop();
					if (m_stack.Count > 0)
						continue;
					Stop();
					foreach (Coroutine waiting in s_running.Where(c => c.m_wait == this).ToList())
						waiting.Step();
					return;
				}
				m_wait = top.Current;
				m_waitFrame = Time.frameCount;
				m_waitEnd = Time.frameCount + (EngineHost.s_inFrame ? 0 : 1);
				if (m_wait is IEnumerator)
				{
					m_stack.Push((IEnumerator)m_wait);
					continue;
				}
				if (m_wait is WaitForSeconds)
					m_waitUntil = Time.time + ((WaitForSeconds)m_wait).m_seconds;
				return;
			}
		}

		internal static void RunPass(bool endOfFrame)
		{
			foreach (Coroutine co in s_running.ToList())
				if (!co.m_done && co.Ready(endOfFrame))
					co.Step();
		}
	}
}
