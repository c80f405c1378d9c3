// Stands in for the Android native web view behind MelriLor.Core.WebView: it prints what it loads and shows, and its
// answers come back as messages to the listener object: OnWebViewLoaded (or OnWebViewError with a text) and
// OnWebViewClosed, e.g. the host's `send WebViewListener_1 OnWebViewClosed`.
using System;

namespace MelriLor.Core.Platform
{
    internal class WebViewPlatform_Android
    {
        private string m_listenerName;
        private string m_closeButton;

        public WebViewPlatform_Android(string listenerName, string closeButton)
        {
            m_listenerName = listenerName;
            m_closeButton = closeButton;
        }

        public void Load(string url)
        {
            Console.WriteLine("WebView " + m_listenerName + ": loading " + url);
        }

        public void Show()
        {
            Console.WriteLine("WebView " + m_listenerName + ": shown, close button " + m_closeButton);
        }

        public void Hide()
        {
            Console.WriteLine("WebView " + m_listenerName + ": hidden");
        }
    }
}
