// Stands in for the engine's UnityEngine.Events (UnityEvent, UnityAction) and the namespaces that are only imported.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }
		/// <summary>
		/// Runs only listeners added in code; Unity's UnityEvent also runs persistent listeners set
		/// up in the Inspector.
		/// </summary>
		public void Invoke()
		{
			foreach (UnityAction call in m_listeners.ToArray())
			{
				call();
			}
		}
	}

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_listeners.Remove(call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}

// Namespaces that the project's files only import.
namespace UnityEngine.SceneManagement { internal class Marker { } }
namespace UnityEngine.Sprites { internal class Marker { } }
