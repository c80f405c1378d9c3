/*
 * Wraps a native web view. Like AlertView, each instance creates a uniquely named listener GameObject
 * carrying a WebViewEventsComponent that points back here, and gives that name to the Android platform
 * layer; its load and close callbacks come back through the component. Dispose hides the view and
 * destroys the listener.
 */
using System;
using UnityEngine;
using MelriLor.Core.Component;
using MelriLor.Core.Platform;

namespace MelriLor.Core
{
    public class WebView : IDisposable
    {
        private WebViewPlatform_Android m_webView;
        private GameObject m_gameObject;

        private static int s_webViewCount = 0;

        public WebView(string closeButton)
        {
            s_webViewCount++;
            string webViewName = "WebViewListener_" + s_webViewCount;

            m_gameObject = new GameObject(webViewName);
            m_gameObject.AddComponent<WebViewEventsComponent>().WebView = this;

            m_webView = new WebViewPlatform_Android(webViewName, closeButton);
        }

        public event Action WebViewClosed;

        public void Load(Uri url)
        {
            m_webView.Load(url.AbsoluteUri);
        }

        public void Show()
        {
            m_webView.Show();
        }

        public void Dispose()
        {
            m_webView.Hide();
            GameObject.Destroy(m_gameObject);
        }

        internal void OnWebViewLoaded(bool success)
        {
            if (!success)
                Log.Warning("WebView failed to load");
        }

        internal void OnWebViewClosed()
        {
            if (WebViewClosed != null)
                WebViewClosed();
        }
    }
}
