// The engine's player loop, driven by the host program: frames, input, pause, reset and the scene's roots.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static string DataPath;
		public static string CachePath;
		public static string ResourcesPath;
		internal static bool s_inFrame;
		internal static readonly List<Object> s_destroys = new List<Object>();

		public static bool QuitRequested { get; internal set; }
		public static IEnumerable<GameObject> Roots { get { return GameObject.s_objects.Where(g => g.transform.parent == null).ToList(); } }
		public static bool IsPlaceholder(GameObject go) { return go.m_placeholder; }

		static IEnumerable<MonoBehaviour> Active()
		{
			return GameObject.s_objects.ToList().SelectMany(g => g.m_components.OfType<MonoBehaviour>().ToList()).Where(b => b.isActiveAndEnabled);
		}

		// One frame: Start before the first Update, Update, coroutines, Invoke, LateUpdate, end-of-frame coroutines, destroys.
		public static void RunFrame(float deltaTime)
		{
			// No FixedUpdate is sent; Unity calls FixedUpdate at fixed time steps before Update.
			Time.Advance(deltaTime);
			s_inFrame = true;
			foreach (MonoBehaviour b in Active())
			{
				if (!b.m_started && b.isActiveAndEnabled)
				{
					b.m_started = true;
					b.Message("Start");
				}
			}
			foreach (MonoBehaviour b in Active())
				if (b.m_started && b.isActiveAndEnabled)
					b.Message("Update");
			Coroutine.RunPass(false);
			Invocation.RunDue();
			foreach (MonoBehaviour b in Active())
				if (b.m_started && b.isActiveAndEnabled)
					b.Message("LateUpdate");
			s_inFrame = false;
			Coroutine.RunPass(true);
			foreach (Object d in s_destroys.ToList())
			{
				s_destroys.Remove(d);
				Object.DestroyImmediate(d);
			}
			Input.EndFrame();
		}

		public static void PressKey(KeyCode key) { Input.s_keys.Add(key); }

		public static void SetPointer(Vector3 position, bool down)
		{
			Input.s_mousePosition = position;
			Input.s_down = down;
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in Active())
				b.Message("OnApplicationPause", paused);
		}

		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_objects.ToList())
				go.DestroyNow();
			s_destroys.Clear();
			Coroutine.s_running.Clear();
			Invocation.s_pending.Clear();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.s_values = null;
			Resources.Reset();
			QuitRequested = false;
		}
	}
}
