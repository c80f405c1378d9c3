/*
 * Receives alert results by method name on a listener GameObject and passes them to the AlertView
 * that created it.
 */
using UnityEngine;

namespace MelriLor.Core.Component
{
    public class AlertViewEventsComponent : MonoBehaviour
    {
        #region Constants
        /// <summary>
        /// Matches the name of the OnAlertResponse callback below.
        /// </summary>
        internal const string AlertResponseMessage = "OnAlertResponse";
        #endregion

        #region Private data
        private AlertView m_alertView;
        #endregion

        #region Construction
        public AlertViewEventsComponent()
        {
        }
        #endregion

        public AlertView AlertView
        {
            get { return m_alertView; }
            set { m_alertView = value; }
        }
        #region Overrides

        // Use this for initialization
        void Start()
        {
        }
        #endregion

        #region Callbacks

        private void OnWebViewLoaded()
        {
        }

        private void OnAlertResponse(string response)
        {
            Log.Debug(AlertResponseMessage);
            // The response arrives as text, and int.Parse throws on anything that is not an
            // integer, before the AlertView is reached.
            int responseCode = int.Parse(response);

            // With no AlertView attached, the parsed code is dropped.
            if (m_alertView != null)
            {
                m_alertView.OnResponseCode(responseCode);
            }
        }
        #endregion
        #region Public methods

        #endregion

        #region Private methods

        #endregion
    }
}
