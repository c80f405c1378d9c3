// Stands in for the engine's Object (identity, Instantiate, Destroy, FindObjectOfType) and HideFlags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public class Object
	{
		internal bool m_destroyed;
		string m_name;
		public HideFlags hideFlags;

		public virtual string name { get { return m_name; } set { m_name = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object && this == (Object)o || o == null && IsNull(this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static Object Instantiate(Object original)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			Component comp = original as Component;
			GameObject go = comp != null ? comp.gameObject : original as GameObject;
			if (go == null)
			{
				Object copy = original is ScriptableObject ? ScriptableObject.CreateInstance(original.GetType()) : (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>(), original.GetType());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>();
			GameObject clone = go.CloneTree(null, map);
			foreach (var pair in map.ToList())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map, pair.Key.GetType());
			}
			clone.name = go.name + "(Clone)";
			clone.m_asset = false;
			clone.Register();
			clone.RefreshActivation();
			return comp != null ? (Object)map[comp] : clone;
		}

		// Copies the serialized fields of 'from' into 'to': public and [SerializeField] ones (every field of engine types).
		internal static void CopyFields(object from, object to, Dictionary<object, object> map, Type type)
		{
			for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !(engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						continue;
					object v = f.GetValue(from), copy;
					if (TryCopyValue(v, f.FieldType, map, out copy))
						f.SetValue(to, copy);
				}
			}
		}

		static bool TryCopyValue(object v, Type type, Dictionary<object, object> map, out object copy)
		{
			copy = v;
			if (v == null || v is string || v.GetType().IsValueType)
				return true;
			if (v is Object)
			{
				object m;
				if (map.TryGetValue(v, out m))
					copy = m;
				return true;
			}
			Type vt = v.GetType();
			if (vt.IsArray)
			{
				Array a = (Array)v, b = Array.CreateInstance(vt.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (TryCopyValue(a.GetValue(i), vt.GetElementType(), map, out e))
						b.SetValue(e, i);
				}
				copy = b;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList a = (IList)v, b = (IList)Activator.CreateInstance(vt);
				foreach (object x in a)
				{
					object e;
					if (!TryCopyValue(x, null, map, out e))
						return false;
					b.Add(e);
				}
				copy = b;
				return true;
			}
			if (vt.IsDefined(typeof(SerializableAttribute), false) && vt.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(vt) && vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				copy = Activator.CreateInstance(vt, true);
				CopyFields(v, copy, map, vt);
				return true;
			}
			return false;
		}

		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
				EngineHost.s_destroys.Add(obj);
		}

		internal static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
				return;
			if (obj is GameObject)
				((GameObject)obj).DestroyNow();
			else if (obj is Component)
				((Component)obj).DestroyNow();
			else
				obj.m_destroyed = true;
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it keeps the object alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in GameObject.s_objects.ToList())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				found.AddRange(go.m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)));
			}
			return found.ToArray();
		}
	}
}
