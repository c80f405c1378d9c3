/*
 * Holds one request manager and one service registry for the whole process, made when the class is
 * first touched. They are shared by every FenbeLioManager across scenes. GetService<T> returns
 * null when no service is filed under exactly typeof(T).
 */
using System;
using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
    // The connection and the services, alive before any scene object connects them.
    public static class CoreObjectManager
    {
        private static readonly HttpRequestManager s_serverConnection = new HttpRequestManager();
        private static readonly OnlineServiceManager s_serviceManager = new OnlineServiceManager();

        public static HttpRequestManager ServerConnection { get { return s_serverConnection; } }
        public static OnlineServiceManager ServiceManager { get { return s_serviceManager; } }
    }

    public class OnlineServiceManager : IOnlineServiceManager
    {
        private Dictionary<Type, OnlineService> m_services = new Dictionary<Type, OnlineService>();

        public T GetService<T>() where T : OnlineService
        {
            OnlineService service;
            m_services.TryGetValue(typeof(T), out service);
            return service as T;
        }

        public void AddService<T>(T service) where T : OnlineService
        {
            // Keyed by runtime type, not T. A UserService added as OnlineService is still filed
            // under UserService, and a later service of the same type replaces the earlier one.
            m_services[service.GetType()] = service;
        }
    }
}
