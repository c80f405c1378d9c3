/*
 * Follows the engine's internet reachability. A hidden listener object, made on first use, checks it
 * every frame and raises NetworkStateChanged when it changes.
 */
using System;
using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// Only a change is reported. A state that flips and flips back between two frames raises
    /// nothing.
    /// </summary>
    public static class NetworkState
    {
        public enum Status
        {
            NotReachable,
            Online
        }

        /// <summary>
        /// Seeded by Listen when the listener is made, so the first change is measured against the
        /// state at first use and not against the enum default NotReachable.
        /// </summary>
        private static Status s_lastState;
        private static Listener s_listener;
        private static Action<Status> s_networkStateChanged;

        public static event Action<Status> NetworkStateChanged
        {
            // Subscribing makes the listener, so the per-frame check runs once anyone subscribes
            // or reads CurrentState.
            add { Listen(); s_networkStateChanged += value; }
            remove { s_networkStateChanged -= value; }
        }

        public static Status CurrentState
        {
            get
            {
                Listen();
                return ReadState();
            }
        }

        private static Status ReadState()
        {
            // Any other reachability, whether carrier data or local network, counts as Online.
            return UnityEngine.Application.internetReachability == NetworkReachability.NotReachable ? Status.NotReachable : Status.Online;
        }

        private static void Listen()
        {
            if (s_listener == null)
            {
                s_lastState = ReadState();
                // Unity's null check treats a destroyed object as null, so if this object is lost
                // with its scene, the next Listen makes another one.
                s_listener = new GameObject("NetworkStateListener").AddComponent<Listener>();
            }
        }

        private class Listener : MonoBehaviour
        {
            private void Update()
            {
                Status state = ReadState();
                if (state != s_lastState)
                {
                    s_lastState = state;
                    if (s_networkStateChanged != null)
                        s_networkStateChanged(state);
                }
            }
        }
    }
}
