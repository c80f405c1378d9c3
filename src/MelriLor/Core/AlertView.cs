/*
 * Wraps a native alert dialog. Each instance creates a uniquely named listener GameObject carrying
 * an AlertViewEventsComponent that points back here, and gives that name to the Android platform
 * layer. Button taps come back as response codes through the component into OnResponseCode, which
 * raises ButtonPressed with the button index.
 */
using System;
using UnityEngine;
using MelriLor.Core.Platform;
using MelriLor.Core.Component;

namespace MelriLor.Core
{
    public class AlertView
    {
        #region Private data
        private IAlertViewPlatform m_alertView;

        private GameObject m_gameObject;
        private AlertViewEventsComponent m_component;

        private static int s_alertViewCount = 0;
        #endregion
        #region Construction
        public AlertView(GameObject parentObject)
        {
            // The static counter is incremented before use, so the first listener is named
            // AlertViewListener_1, the second AlertViewListener_2, and names never repeat while
            // the counter lives.
            s_alertViewCount++;
            string alertName = "AlertViewListener_" + s_alertViewCount;

            m_gameObject = new GameObject(alertName);
            m_component = m_gameObject.AddComponent<AlertViewEventsComponent>();
            m_component.AlertView = this;

            m_alertView = new AlertViewPlatform_Android();
            m_alertView.Initialise(alertName);
        }
        #endregion
        #region Events
        public event System.Action<int> ButtonPressed;
        #endregion
        #region Public Interface

        public void ShowAlways( string title, string message, string button0 )
        {
            // Passes true for the final flag where every Show overload passes false; unused
            // buttons are sent as null.
            m_alertView.Show( title, message, button0, null, null, true );
        }
        
        public void Show(string title, string message, string button0)
        {
            m_alertView.Show(title, message, button0, null, null, false);
        }

        public void Show(string title, string message, string button0, string button1)
        {
            m_alertView.Show(title, message, button0, button1, null, false);
        }

        public void Show(string title, string message, string button0, string button1, string button2)
        {
            m_alertView.Show(title, message, button0, button1, button2, false);
        }

        public bool IsVisible()
        {
            return m_alertView.IsVisible();
        }

        public void Hide()
        {
            m_alertView.Hide();
        }

        #endregion

        /// <summary>
        /// Only codes 0, 1 and 2, one for each possible button, reach ButtonPressed; anything else,
        /// such as -1 or 3, is only logged.
        /// </summary>
        public void OnResponseCode(int responseCode)
        {
            if (0 <= responseCode && responseCode < 3)
            {
                if (ButtonPressed != null)
                    ButtonPressed(responseCode);
            }
            else
            {
                Log.Debug("Unrecognised AlertView Response Code: " + responseCode);
            }
        }
    }
}
