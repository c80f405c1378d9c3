/*
 * Drives the server link for a scene. Awake resets the shared connection, registers and starts the
 * services, and hooks the time sync and network events. The scene must then call Connect, after
 * which Update pumps requests every frame. Readiness follows the time service: a successful sync
 * sets ready, and a failed one schedules another probe m_reconnectInterval seconds later. Losing
 * the network clears readiness. Failed requests come back through HandleErrors and go to handlers
 * keyed by game error code and by HTTP status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.FenbeLio.AppIntegration;
using MelriLor.FenbeLio.Services;

namespace MelriLor.FenbeLio
{
    // The scene's link to the server: makes and starts the services, pumps the requests each frame, is ready while
    // the server answers the time probe, and hands failed requests to the error handlers registered here.
    public class FenbeLioManager : MonoBehaviour, IRequestErrorHandler
    {
        /// <summary>
        /// Seconds of real time to wait after a failed probe before the next one while not ready.
        /// </summary>
        [SerializeField] private float m_reconnectInterval = 10.0f;

        private Dictionary<Error, HandleRequestError> m_errorHandlers = new Dictionary<Error, HandleRequestError>();
        private Dictionary<int, HandleRequestError> m_httpErrorHandlers = new Dictionary<int, HandleRequestError>();
        private TimeService m_timeService;
        private bool m_connected;
        /// <summary>
        /// True while a sync is in flight, so Update never starts a second probe on top of it.
        /// </summary>
        private bool m_probing;
        private float m_nextProbeTime;
        /// <summary>
        /// Set once the upgrade alert is shown. Later OldAppVersion errors are then ignored for
        /// this component's lifetime.
        /// </summary>
        private bool m_upgradeShown;

        public event Action<FenbeLioManager, bool> ReadyStateChanged;
        public event Action<FenbeLioManager> Initialised;

        /// <summary>
        /// Lives on the shared connection, and this is the value SetReady compares against and
        /// changes.
        /// </summary>
        public bool IsReady { get { return CoreObjectManager.ServerConnection.IsReady; } }

        public T GetService<T>() where T : OnlineService
        {
            return CoreObjectManager.ServiceManager.GetService<T>();
        }

        void Awake()
        {
            HttpRequestManager connection = CoreObjectManager.ServerConnection;
            OnlineServiceManager services = CoreObjectManager.ServiceManager;
            // The connection outlives scenes, so each new manager starts not ready until its own
            // probe succeeds.
            connection.IsReady = false;
            connection.ErrorHandler = this;
            AddErrorHandler(Error.OldAppVersion, OnOldAppVersion);

            m_timeService = new TimeService();
            OnlineService[] started = { new UserService(), m_timeService, new LeaderboardService(), new MessagingService(), new RewardService(), new RemoteConfigService() };
            // All services are added before any is started, so a service's Start can find another
            // through the registry whatever the order.
            foreach (OnlineService service in started)
                services.AddService(service);
            foreach (OnlineService service in started)
                service.Start(connection, services);

            m_timeService.Synchronised += OnTimeSynchronised;
            NetworkState.NetworkStateChanged += OnNetworkStateChanged;
        }

        void Start()
        {
            if (Initialised != null)
                Initialised(this);
        }

        void OnDestroy()
        {
            // Only the static network event needs removing. The time service belongs to this
            // instance.
            NetworkState.NetworkStateChanged -= OnNetworkStateChanged;
        }

        public void Connect(ConnectionConfig config)
        {
            Log.Debug("FenbeLio connecting to " + config.ServerURL);
            CoreObjectManager.ServerConnection.Connect(config);
            m_connected = true;
            SetReady(false);
            // Probes at once, whatever m_nextProbeTime holds.
            Probe();
        }

        void Update()
        {
            // Pumping comes before the probe check, and UpdateRequests may block this frame while
            // requests are in flight.
            CoreObjectManager.ServerConnection.UpdateRequests();

            // Probes only happen after Connect, while not ready, with none pending, and once the
            // retry time has passed. Once ready, Update makes no more probes.
            if (m_connected && !IsReady && !m_probing && Time.realtimeSinceStartup >= m_nextProbeTime)
                Probe();
        }

        private void Probe()
        {
            m_probing = true;
            // The outcome comes back through the Synchronised event handled in OnTimeSynchronised.
            m_timeService.Synchronise(true);
        }

        private void OnTimeSynchronised(bool success, long serverTime)
        {
            m_probing = false;
            // No retry time is set on success. If readiness is later lost, m_nextProbeTime is
            // already past, so the next Update probes at once.
            if (!success)
                m_nextProbeTime = Time.realtimeSinceStartup + m_reconnectInterval;
            SetReady(success);
        }

        private void OnNetworkStateChanged(NetworkState.Status state)
        {
            // Regaining the network does not set ready directly. A later probe does, once it
            // succeeds.
            if (state == NetworkState.Status.NotReachable)
                SetReady(false);
        }

        private void SetReady(bool ready)
        {
            // Calls with the current value are dropped, so ReadyStateChanged fires only on a real
            // change.
            if (ready == IsReady)
                return;

            Log.Debug("FenbeLio ready: " + ready);
            CoreObjectManager.ServerConnection.IsReady = ready;
            if (ReadyStateChanged != null)
                ReadyStateChanged(this, ready);
        }

        private void OnOldAppVersion(Request request)
        {
            if (m_upgradeShown)
                return;

            // Looks on this object first, then anywhere in the scene.
            ForceUpgradeHandler handler = GetComponent<ForceUpgradeHandler>();
            if (handler == null)
                handler = FindObjectOfType<ForceUpgradeHandler>();
            // m_upgradeShown stays false here, so a later OldAppVersion error tries again, for
            // example once a handler has been added.
            if (handler == null)
            {
                Log.Error("Server asks for an upgrade and no ForceUpgradeHandler is in the scene");
                return;
            }
            m_upgradeShown = true;
            handler.Show();
        }

        // IRequestErrorHandler
        public void HandleErrors(Request request)
        {
            HandleRequestError handler;
            // A request with no status is skipped.
            if (request.Status == null)
                return;
            // Both tables are checked. A request matching a game error handler and an HTTP status
            // handler runs both, the game one first.
            if (m_errorHandlers.TryGetValue(request.Status.FenbeLioError, out handler) && handler != null)
                handler(request);
            if (m_httpErrorHandlers.TryGetValue(request.Status.HttpStatusCode, out handler) && handler != null)
                handler(request);
        }

        public void AddErrorHandler(Error errorCode, HandleRequestError handler)
        {
            HandleRequestError current;
            m_errorHandlers.TryGetValue(errorCode, out current);
            // Delegates combine, so handlers for one code run in the order they were added. For a
            // new code current is null, and null + handler is just handler.
            m_errorHandlers[errorCode] = current + handler;
        }

        public void AddErrorHandler(int httpStatusCode, HandleRequestError handler)
        {
            HandleRequestError current;
            m_httpErrorHandlers.TryGetValue(httpStatusCode, out current);
            m_httpErrorHandlers[httpStatusCode] = current + handler;
        }

        public void RemoveErrorHandler(Error errorCode, HandleRequestError handler)
        {
            HandleRequestError current;
            if (m_errorHandlers.TryGetValue(errorCode, out current))
                m_errorHandlers[errorCode] = current - handler;
        }

        public void RemoveErrorHandler(int httpStatusCode, HandleRequestError handler)
        {
            HandleRequestError current;
            if (m_httpErrorHandlers.TryGetValue(httpStatusCode, out current))
                m_httpErrorHandlers[httpStatusCode] = current - handler;
        }
    }
}
