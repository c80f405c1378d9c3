/*
 * Gives the component of type T as Instance: the scene's one if there is one, otherwise a new object
 * named after T that carries it.
 */
using UnityEngine;

namespace MelriLor.Core
{
    public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<T>();
                    if (s_instance == null)
                        s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_instance;
            }
        }
    }
}
