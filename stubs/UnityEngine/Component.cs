// Stands in for the engine's Component and Behaviour.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }

		internal virtual void RefreshActivation() { }

		internal virtual void DestroyNow()
		{
			m_destroyed = true;
			if (m_gameObject != null && !(this is Transform))
				m_gameObject.m_components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled != value)
				{
					m_enabled = value;
					RefreshActivation();
				}
			}
		}

		/// <summary>
		/// This is internal here, so project code cannot read it; in Unity it is public.
		/// </summary>
		internal bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}
}
