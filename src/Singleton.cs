/*
 * Gives each subclass T one shared scene instance: the first Instance read searches the scene,
 * caches any match, and logs an error if none exists.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T instance;
	
	public static T Instance {
		get {
			if (instance == null) {
				instance = (T)FindObjectOfType (typeof(T));
				
				if (instance == null) {
					Debug.LogError ("An instance of " + typeof(T) +
						" is needed in the scene, but there is none.");
				}
			}
			return instance;
		}
	}
}
