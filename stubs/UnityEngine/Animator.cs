// Stands in for the engine's Animator and AnimatorStateInfo: parameters, triggers and the last state asked for are recorded; there is no state machine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string m_name;
		public bool IsName(string name) { return m_name == name; }
	}

	public class Animator : Behaviour
	{
		public static event Action<Animator, string> TriggerSet;
		readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
		readonly List<string> m_triggers = new List<string>();

		public IReadOnlyDictionary<string, object> Parameters { get { return m_parameters; } }
		public IReadOnlyList<string> Triggers { get { return m_triggers; } }
		public string State { get; private set; }

		public void SetTrigger(string name)
		{
			m_parameters[name] = true;
			m_triggers.Add(name);
			if (TriggerSet != null)
				TriggerSet(this, name);
		}

		public void ResetTrigger(string name) { m_parameters[name] = false; }
		public void SetBool(string name, bool value) { m_parameters[name] = value; }
		public bool GetBool(string name) { object v; return m_parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
		public void SetInteger(string name, int value) { m_parameters[name] = value; }
		public void SetFloat(string name, float value) { m_parameters[name] = value; }
		/// <summary>
		/// The state changes at once here and transitionDuration is ignored; Unity blends into the
		/// new state over that time.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration) { State = stateName; }
		/// <summary>
		/// Does nothing here; Unity's Update advances the state machine by deltaTime.
		/// </summary>
		public void Update(float deltaTime) { }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { m_name = State }; }
	}
}
