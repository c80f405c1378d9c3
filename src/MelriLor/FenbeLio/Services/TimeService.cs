using System;
using MelriLor.Core;

namespace MelriLor.FenbeLio.Services
{
    public class TimeService : OnlineService
    {
        public enum Reliability
        {
            NoTime = 0,                     // time has never been synced
            TimeUnreliableDisconnected = 1, // time was synced but the connection was since lost
            TimeUnreliableLostFocus = 2,    // time was synced but the app has lost focus since then
            TimeReliable = 3,               // time was synced and is still valid. usually force a resync if not at this level
        }

        public event Action<bool, long> Synchronised;

        public long LastServerTimeRaw { get; private set; }
        public DateTime LastServerTime { get { return Helpers.EpochTimeToUTCTime(LastServerTimeRaw); } }
        public Reliability ServerTimeReliability { get; private set; }
        public long ComputedCurrentServerTimeRaw { get { return (long)(LocalToServerOffsetRaw + (DateTime.UtcNow - Helpers.EpochTimeStamp).TotalSeconds); } }
        public DateTime ComputedCurrentServerTime { get { return Helpers.EpochTimeToUTCTime(ComputedCurrentServerTimeRaw); } }

        public long LocalToServerOffsetRaw { get; private set; }
        public TimeSpan LocalToServerOffset { get { return TimeSpan.FromSeconds(LocalToServerOffsetRaw); } }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            LastServerTimeRaw = 0;
            LocalToServerOffsetRaw = 0;

            Core.Application.ApplicationPaused += OnApplicationPaused;
            Core.NetworkState.NetworkStateChanged += OnNetworkStateChanged;
        }

        public void Synchronise(bool force = false)
        {
            if (!force && ServerTimeReliability == Reliability.TimeReliable)
                return;

            // create request
            Request req = new Request("/time");
            req.RequiresSession = false; // this one is always available

            // don't need anything from this. as soon as it's returned we know server time.
            req.SetCompleteCallback(OnSyncCompleted);

            // send
            m_requestManager.SendRequest(req);
        }

        private void OnSyncCompleted(Request request)
        {
            if(!request.IsSuccessful)
            {
                if (ServerTimeReliability >= Reliability.TimeUnreliableDisconnected)
                    ServerTimeReliability = Reliability.TimeUnreliableDisconnected;

                if (Synchronised != null)
                    Synchronised(false, 0);

                return;
            }

            long utcTime;
            if (Helpers.TryGetTypedValue(request.ResponseData, "utc", out utcTime) == false)
            {
                if (ServerTimeReliability >= Reliability.TimeUnreliableDisconnected)
                    ServerTimeReliability = Reliability.TimeUnreliableDisconnected;

                if (Synchronised != null)
                    Synchronised(false, 0);

                return;
            }

            // all is well, store details
            LastServerTimeRaw = utcTime;
            LocalToServerOffsetRaw = (long)(LastServerTime - DateTime.UtcNow).TotalSeconds;
            ServerTimeReliability = Reliability.TimeReliable;

            if (Synchronised != null)
                Synchronised(true, LastServerTimeRaw);
        }

        private void OnApplicationPaused(bool paused)
        {
            if (ServerTimeReliability >= Reliability.TimeUnreliableLostFocus)
                ServerTimeReliability = Reliability.TimeUnreliableLostFocus;

            // if we've just returned to the game, we should resync
            if (!paused)
                Synchronise();
        }

        private void OnNetworkStateChanged(NetworkState.Status state)
        {
            if (state == NetworkState.Status.NotReachable && ServerTimeReliability >= Reliability.TimeUnreliableDisconnected)
                ServerTimeReliability = Reliability.TimeUnreliableDisconnected;

            // if there's a connection, should resync
            if (state != NetworkState.Status.NotReachable)
                Synchronise();
        }

    }
}
