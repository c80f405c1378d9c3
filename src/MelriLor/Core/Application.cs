/*
 * Re-raises Unity's pause and resume message as a static ApplicationPaused event. Subscribing and
 * unsubscribing forward to the private event of the singleton Instance, so the handlers live on
 * that object.
 */
using System;

namespace MelriLor.Core
{
    class Application : SingletonBehaviour<Application>
    {
        public static event Action<bool> ApplicationPaused
        {
            add { Instance.m_applicationPaused += value; }
            remove { Instance.m_applicationPaused -= value; }
        }

        private event Action<bool> m_applicationPaused;

        private void OnApplicationPause(bool paused)
        {
            if (m_applicationPaused != null)
                m_applicationPaused(paused);
        }
    }
}
