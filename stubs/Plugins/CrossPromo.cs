// Stands in for the cross-promotion plug-in: a scene component whose promotion runs unless paused.
using UnityEngine;

namespace CrossPromo
{
	public class CrossPromo : MonoBehaviour
	{
		public bool Paused { get; private set; }

		public void Pause()
		{
			Paused = true;
			Debug.Log("CrossPromo: paused");
		}

		public void Resume()
		{
			Paused = false;
			Debug.Log("CrossPromo: resumed");
		}
	}
}
