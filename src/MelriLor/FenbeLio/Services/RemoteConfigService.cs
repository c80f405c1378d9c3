/*
 * Fetches named configuration resources from the server, keeps the latest set and downloads the
 * asset bundle payloads they describe. RequestLatestConfig sends a request that needs no session.
 * OnConfigReceived builds a fresh resource map from the response and carries over payloads whose
 * guid and version are unchanged. A coroutine then downloads any missing payloads before the
 * operation and callbacks complete. Non-forced requests made while one is pending share its
 * operation, and their callbacks are merged into it. DownloadConfigPayloads waits until a config
 * has arrived from the server once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.FenbeLio.Services
{
    // The asset bundle of a resource's payload, once downloaded.
    public class RemoteConfigPayload
    {
        public RemoteConfigPayload(PayloadDescription description, AssetBundle bundle)
        {
            Description = description;
            assetBundle = bundle;
        }

        public PayloadDescription Description { get; private set; }
        public AssetBundle assetBundle { get; private set; }
    }

    // A named set of string settings from the server, with a version and optionally a payload.
    public class RemoteConfigResource
    {
        public string Name { get; private set; }
        public string Version { get; private set; }
        public Dictionary<string, string> ResourceData { get; private set; }
        public PayloadDescription PayloadDescription { get; private set; }
        // Null until DownloadConfigPayloads has loaded the payload.
        public RemoteConfigPayload Payload { get; internal set; }

        // Reads {"version", "data": {key: value}, "payload"?}; a payload already loaded for the same guid and version is kept.
        public static RemoteConfigResource CreateFromDataTree(string name, IDictionary<string, object> dataTree, RemoteConfigResource previous)
        {
            object version;
            IDictionary<string, object> data;
            IDictionary<string, object> payloadData;
            // ResourceData starts empty, so a tree without "data" yields an empty map rather than
            // null.
            RemoteConfigResource resource = new RemoteConfigResource() { Name = name, ResourceData = new Dictionary<string, string>() };

            Helpers.TryGetTypedValue(dataTree, "version", out version);
            // A missing version leaves the object null, which Convert.ToString turns into an empty
            // string; numbers use the invariant culture, so 3 becomes "3".
            resource.Version = Convert.ToString(version, CultureInfo.InvariantCulture);
            if (Helpers.TryGetTypedValue(dataTree, "data", out data))
            {
                // Each value is flattened to a string whatever the device locale, e.g. true
                // becomes "True" and 1.5 becomes "1.5".
                foreach (KeyValuePair<string, object> entry in data)
                    resource.ResourceData[entry.Key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
            }
            if (Helpers.TryGetTypedValue(dataTree, "payload", out payloadData))
                resource.PayloadDescription = PayloadDescription.CreateFromDataTree(payloadData);

            // Reuses the loaded bundle instead of downloading it again. If the previous payload
            // has guid A and version 2 and the new description also has guid A and version 2, the
            // bundle carries over. A new version 3 leaves Payload null, so DownloadPayloads
            // fetches it.
            if (previous != null && previous.Payload != null && resource.PayloadDescription != null
                && previous.Payload.Description.GUID == resource.PayloadDescription.GUID
                && previous.Payload.Description.Version == resource.PayloadDescription.Version)
            {
                resource.Payload = previous.Payload;
            }
            return resource;
        }
    }

    public class RemoteConfigService : OnlineService
    {
        /// <summary>
        /// Replaced as a whole on each successful fetch, so a resource missing from the latest
        /// response disappears.
        /// </summary>
        private Dictionary<string, RemoteConfigResource> m_resources = new Dictionary<string, RemoteConfigResource>();
        /// <summary>
        /// The shared operation of the non-forced request still on its way; null when none is
        /// pending.
        /// </summary>
        private AsyncFenbeLioOperation<bool> m_pendingOp;
        /// <summary>
        /// Callbacks of later callers that joined m_pendingOp; the first caller's callback lives in
        /// its own closure.
        /// </summary>
        private Action<bool> m_pendingCallbacks;

        /// <summary>
        /// Set once a successful fetch and its payload downloads have finished, whether or not each
        /// payload loaded.
        /// </summary>
        public bool ConfigLoadedFromServer { get; private set; }

        public RemoteConfigResource GetResource(string name)
        {
            RemoteConfigResource resource;
            // Leaves resource null when no resource has that name.
            m_resources.TryGetValue(name, out resource);
            return resource;
        }

        // Unless forced, a call while a request is on its way joins that request.
        public AsyncFenbeLioOperation<bool> RequestLatestConfig(bool force, Action<bool> callback)
        {
            if (!force && m_pendingOp != null)
            {
                m_pendingCallbacks += callback;
                return m_pendingOp;
            }

            Request req = new Request("/remote_config/get");
            // Remote config can be fetched without a signed-in session.
            req.RequiresSession = false;
            var op = new AsyncFenbeLioOperation<bool>(req);
            // A forced request is never recorded as pending, so later calls never join it, and any
            // pending request stays the one they join.
            if (!force)
                m_pendingOp = op;

            // The closure binds op and this caller's callback, so OnConfigReceived can tell
            // whether this was the pending request.
            req.SetCompleteCallback((Request r) => OnConfigReceived(r, op, callback));
            m_requestManager.SendRequest(req);

            return op;
        }

        // Downloads the payload of every resource that has one not yet loaded.
        public AsyncFenbeLioOperation<bool> DownloadConfigPayloads()
        {
            var op = new AsyncFenbeLioOperation<bool>(null);
            // Needs a FenbeLioManager in the scene to run the coroutine on.
            UnityEngine.Object.FindObjectOfType<FenbeLioManager>().StartCoroutine(DownloadConfigPayloads(op));
            return op;
        }

        // Waits for the first config from the server, whose payloads load with it.
        private IEnumerator DownloadConfigPayloads(AsyncFenbeLioOperation<bool> op)
        {
            // Polls once per frame; if no fetch ever succeeds, the operation never completes.
            while (!ConfigLoadedFromServer)
                yield return null;
            yield return DownloadPayloads(op.Complete);
        }

        private IEnumerator DownloadPayloads(Action<bool> done)
        {
            bool success = true;
            // Walks a snapshot list, so the loop keeps its own set of resources across the frames
            // that each download yields.
            foreach (RemoteConfigResource resource in new List<RemoteConfigResource>(m_resources.Values))
            {
                // Skips resources without a payload, and those whose payload was already loaded or
                // carried over.
                if (resource.PayloadDescription == null || resource.Payload != null)
                    continue;

                WWW www = new WWW(resource.PayloadDescription.URL);
                // Yields until this download ends, so payloads load one after another rather than
                // in parallel.
                yield return www;

                // A non-empty error leaves bundle null, which counts as a failure.
                AssetBundle bundle = string.IsNullOrEmpty(www.error) ? www.assetBundle : null;
                if (bundle != null)
                {
                    resource.Payload = new RemoteConfigPayload(resource.PayloadDescription, bundle);
                }
                else
                {
                    Log.Warning("Payload of " + resource.Name + " not loaded: " + www.error);
                    // One failed payload makes the overall result false, but the loop still tries
                    // the rest.
                    success = false;
                }
            }
            done(success);
        }

        private void OnConfigReceived(Request request, AsyncFenbeLioOperation<bool> op, Action<bool> callback)
        {
            // Only the recorded pending request gathers the joined callbacks and clears the
            // pending state, so the next non-forced call sends a fresh request.
            if (op == m_pendingOp)
            {
                // Combining with a null first callback still yields the joined ones.
                callback += m_pendingCallbacks;
                m_pendingOp = null;
                m_pendingCallbacks = null;
            }

            bool success = false;
            IDictionary<string, object> resources;
            if (request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "resources", out resources))
            {
                success = true;
                var loaded = new Dictionary<string, RemoteConfigResource>();
                foreach (KeyValuePair<string, object> entry in resources)
                {
                    var resourceData = entry.Value as IDictionary<string, object>;
                    // Entries that are not objects are skipped.
                    if (resourceData == null)
                        continue;
                    // Passing the old resource of the same name lets an unchanged payload carry
                    // over.
                    loaded[entry.Key] = RemoteConfigResource.CreateFromDataTree(entry.Key, resourceData, GetResource(entry.Key));
                    Log.Debug("Remote config " + entry.Key + " version " + loaded[entry.Key].Version);
                }
                m_resources = loaded;
                // A new or changed payload loads before the config is handed on.
                UnityEngine.Object.FindObjectOfType<FenbeLioManager>().StartCoroutine(DownloadPayloads(payloadsLoaded =>
                {
                    // Marks the config as loaded, which releases any DownloadConfigPayloads
                    // coroutine waiting on it.
                    ConfigLoadedFromServer = true;
                    Complete(op, callback, true);
                }));
                return;
            }
            // A failed request, or a response without "resources", keeps the previous resources
            // and reports false.
            Complete(op, callback, false);
        }

        private static void Complete(AsyncFenbeLioOperation<bool> op, Action<bool> callback, bool success)
        {
            // The operation completes before the callbacks, which then run in the order they were
            // combined.
            op.Complete(success);

            if (callback != null)
                callback(success);
        }
    }
}
