/*
 * Keeps sign-in handlers by service name in one process-wide instance, made on first use and never
 * replaced. Handlers registering in their Awake and callers looking them up therefore share one
 * table.
 */
using System.Collections.Generic;

namespace MelriLor.FenbeLio.AppIntegration
{
    public class AuthServiceManager
    {
        private static AuthServiceManager s_instance;

        private Dictionary<string, AuthServiceHandler> m_authServices = new Dictionary<string, AuthServiceHandler>();

        public static AuthServiceManager Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new AuthServiceManager();
                return s_instance;
            }
        }

        public void RegisterAuthService(AuthServiceHandler handler)
        {
            // Uses indexer assignment, not Add, so a second handler under the same name replaces
            // the first instead of throwing.
            m_authServices[handler.AuthServiceName] = handler;
        }

        // Null when no live handler of that name is registered.
        public AuthServiceHandler GetAuthService(string authServiceName)
        {
            AuthServiceHandler handler;
            if (authServiceName == null || !m_authServices.TryGetValue(authServiceName, out handler) || handler == null)
                return null;
            return handler;
        }
    }
}
