// Stands in for the engine's GameObject (components, activation, messages, lookups with blank placeholders for missing scene content).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true, m_placeholder, m_asset, m_registered;
		RectTransform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool register)
		{
			this.name = name;
			m_transform = new RectTransform();
			Attach(m_transform);
			if (register)
				Register();
		}

		internal void Register()
		{
			if (!m_registered && !InAsset)
			{
				m_registered = true;
				s_objects.Add(this);
				foreach (Transform child in m_transform.m_children)
					child.gameObject.Register();
			}
		}

		internal bool InAsset { get { return m_asset || m_transform.m_parent != null && m_transform.m_parent.gameObject.InAsset; } }
		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted here; Unity throws when the tag is not defined in the project's
		/// tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return !m_destroyed && m_activeSelf && !m_asset && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (m_activeSelf != value)
			{
				m_activeSelf = value;
				RefreshActivation();
			}
		}

		// Runs Awake/OnEnable or OnDisable on this tree after a change of activation.
		internal void RefreshActivation()
		{
			foreach (Component c in m_components.ToList())
				c.RefreshActivation();
			foreach (Transform child in m_transform.m_children.ToList())
				child.gameObject.RefreshActivation();
		}

		void Attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
				return m_transform;
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
					if (t != null && GetComponent(t) == null)
						AddComponent(t);
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			c.RefreshActivation();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		internal Component GetComponent(Type type)
		{
			Component c = m_components.FirstOrDefault(x => !x.m_destroyed && type.IsInstanceOfType(x));
			// On a placeholder object, asking for a missing concrete component adds one and
			// returns it; Unity returns null when the component is absent.
			if (c == null && m_placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				c = AddComponent(type);
			return c;
		}

		public T[] GetComponents<T>() { return m_components.Where(x => !x.m_destroyed).OfType<T>().ToArray(); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			// Components of inactive objects still receive the message here; Unity does not send
			// messages to objects deactivated with SetActive.
			foreach (Component c in m_components.ToList())
			{
				if (c.m_destroyed || !(c is MonoBehaviour))
					continue;
				MethodInfo m = MonoBehaviour.FindMethod(c.GetType(), methodName, value);
				if (m == null)
					continue;
				received = true;
				ParameterInfo[] ps = m.GetParameters();
				MonoBehaviour.Call(c, m, ps.Length == 0 ? null : new[] { value });
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here; Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return s_objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray(); }

		public static GameObject Find(string name)
		{
			string[] parts = name.Split(new[] { '/' }, 2);
			if (name.StartsWith("/"))
				parts = name.Substring(1).Split(new[] { '/' }, 2);
			GameObject first = s_objects.FirstOrDefault(g => g.name == parts[0] && g.activeInHierarchy && (!name.StartsWith("/") || g.m_transform.m_parent == null));
			if (first == null || parts.Length == 1)
				return first;
			GameObject go = first.m_transform.FindChild(parts[1]).gameObject;
			return go.activeInHierarchy ? go : null;
		}

		// Copies this tree (without activating it); 'map' collects each original object and component with its copy.
		internal GameObject CloneTree(Transform parent, Dictionary<object, object> map)
		{
			var copy = new GameObject(name, false) { tag = tag, m_activeSelf = m_activeSelf, m_placeholder = m_placeholder, m_asset = m_asset };
			map[this] = copy;
			map[m_transform] = copy.m_transform;
			m_transform.CopyTo(copy.m_transform);
			copy.m_transform.m_parent = parent;
			foreach (Component c in m_components)
			{
				if (c is Transform || c.m_destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour)
					((Behaviour)cc).m_enabled = ((Behaviour)c).m_enabled;
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in m_transform.m_children)
				copy.m_transform.m_children.Add(child.gameObject.CloneTree(copy.m_transform, map).m_transform);
			return copy;
		}

		internal void DestroyNow()
		{
			if (m_destroyed)
				return;
			foreach (Transform child in m_transform.m_children.ToList())
				child.gameObject.DestroyNow();
			foreach (Component c in m_components.ToList())
				c.DestroyNow();
			m_destroyed = true;
			if (m_transform.m_parent != null)
				m_transform.m_parent.m_children.Remove(m_transform);
			s_objects.Remove(this);
		}
	}
}
