/*
 * Gives the scene's component of type T as Instance: found once among the active objects and found
 * again after it is destroyed. There is none until the scene holds one.
 */
using UnityEngine;

namespace MelriLor.Core
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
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
                        Log.Error("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
                }
                return s_instance;
            }
        }
    }
}
