/*
 * Shows a one-button alert made once and reused. Its button opens URL and then calls Show again,
 * so the alert comes straight back. Subclasses give the URL and may override the title, body and
 * button strings.
 */
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.FenbeLio.AppIntegration
{
    // Shown by FenbeLioManager when the server answers OldAppVersion: an alert that stays up and opens the store page.
    public abstract class ForceUpgradeHandler : MonoBehaviour
    {
        private AlertView m_alertView;

        public abstract string URL { get; }
        public virtual string Title { get { return "ID_FORCE_UPGRADE_TITLE"; } }
        public virtual string Body { get { return "ID_FORCE_UPGRADE_BODY"; } }
        public virtual string Button { get { return "ID_FORCE_UPGRADE_BUTTON"; } }

        public void Show()
        {
            // Made and subscribed only once, so repeated Show calls reuse one alert and never add
            // a second ButtonPressed handler.
            if (m_alertView == null)
            {
                m_alertView = new AlertView(gameObject);
                m_alertView.ButtonPressed += OnButtonPressed;
            }
            m_alertView.ShowAlways(Title, Body, Button);
        }

        private void OnButtonPressed(int button)
        {
            UnityEngine.Application.OpenURL(URL);
            Show();
        }
    }
}
