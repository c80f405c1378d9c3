// Stands in for the Android native alert dialog behind MelriLor.Core.AlertView: it prints the alert to standard output,
// and the answer comes back as a message to the listener object, e.g. the host's `send AlertViewListener_1 OnAlertResponse 0`
// (or a test's SendMessage("OnAlertResponse", "0")) for the first button.
using System;

namespace MelriLor.Core.Platform
{
    internal class AlertViewPlatform_Android : IAlertViewPlatform
    {
        private string m_listenerName;
        private bool m_visible;

        public void Initialise(string listenerName)
        {
            m_listenerName = listenerName;
        }

        public void Show(string title, string message, string button0, string button1, string button2, bool always)
        {
            m_visible = true;
            string buttons = " [0] " + button0 + (button1 != null ? " [1] " + button1 : "") + (button2 != null ? " [2] " + button2 : "");
            Console.WriteLine("Alert " + m_listenerName + (always ? " (always)" : "") + ": " + title + ": " + message + buttons);
        }

        public bool IsVisible()
        {
            return m_visible;
        }

        public void Hide()
        {
            m_visible = false;
        }
    }
}
