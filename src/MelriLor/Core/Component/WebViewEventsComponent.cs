/*
 * Receives web-view callbacks by method name on a GameObject and relays them to its WebView. A
 * successful load and a load error both end in OnWebViewLoaded, with true or false, and a close
 * ends in OnWebViewClosed. With no WebView attached, each callback is only logged.
 */
using UnityEngine;

namespace MelriLor.Core.Component
{
    public class WebViewEventsComponent : MonoBehaviour
    {
        #region Constants
        /// <summary>
        /// These strings match the names of the callback methods below.
        /// </summary>
        internal const string WebViewLoadedMessage = "OnWebViewLoaded";
        internal const string WebViewErrorMessage = "OnWebViewError";
        internal const string WebViewClosedMessage = "OnWebViewClosed";
        #endregion

        #region Private data
        private WebView m_webView;
        #endregion

        #region Construction
        public WebViewEventsComponent()
        {
        }
        #endregion

        public WebView WebView
        {
            get { return m_webView; }
            set { m_webView = value; }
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
            Log.Debug(WebViewLoadedMessage);
            if (m_webView != null)
            {
                m_webView.OnWebViewLoaded(true);
            }
        }

        /// <summary>
        /// The error text is only logged; the WebView receives just a false flag, so it cannot tell
        /// one error from another.
        /// </summary>
        private void OnWebViewError(string errorMessage)
        {
            Log.Debug("OnWebViewError:" + errorMessage);
            if (m_webView != null)
            {
                m_webView.OnWebViewLoaded(false);
            }
        }

        private void OnWebViewClosed()
        {
            Log.Debug(WebViewClosedMessage);
            if (m_webView != null)
            {
                m_webView.OnWebViewClosed();
            }
        }
        #endregion
        #region Public methods

        #endregion

        #region Private methods

        #endregion
    }
}
