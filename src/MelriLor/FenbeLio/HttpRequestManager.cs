/*
 * Runs the game's server requests. SendRequest only queues a request, and each frame
 * FenbeLioManager calls UpdateRequests. That starts queued requests as HTTP posts, waits for those
 * in flight, and finishes the ones that answered or timed out. Finishing turns the answer into a
 * RequestStatus, stores it on the Request, passes a failure to ErrorHandler, then runs the
 * request's own callback, all on the pumping thread. Requests stay unsent while no server URL is
 * set, and unsent ones fail at once when the network is unreachable.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiniJSON;
using MelriLor.Core;

namespace MelriLor.FenbeLio
{
    // Sends each Request as a JSON POST to <server URL><path>; answers are handled in UpdateRequests, once a frame.
    public class HttpRequestManager : IRequestManager
    {
        private class PendingRequest
        {
            public Request Request;
            public DateTime SendTime;
            /// <summary>
            /// Null until the request is posted. Then it holds the HTTP status code and the body
            /// text.
            /// </summary>
            public Task<KeyValuePair<int, string>> Response;
            public CancellationTokenSource Cancellation;
        }

        /// <summary>
        /// The client's own timeout is off. RequestTimeout is enforced by UpdateRequests cancelling
        /// through each request's token.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        private List<PendingRequest> m_pendingRequests = new List<PendingRequest>();
        private string m_serverURL;
        /// <summary>
        /// English until SetLanguageAcceptHeader is called, the same value
        /// SystemLanguageHeaderMappings gives for an unmapped language.
        /// </summary>
        private string m_languageHeader = "en,*;q=0.5";

        public HttpRequestManager()
        {
            RequestTimeout = 30.0f;
        }

        public bool IsReady { get; internal set; }
        // Seconds of real time before a request fails with Error.FenbeLioTimeOut.
        public float RequestTimeout { get; set; }
        public IRequestErrorHandler ErrorHandler { get; set; }

        public void Connect(ConnectionConfig config)
        {
            m_serverURL = config.ServerURL.TrimEnd('/');
            IsReady = false;
        }

        public void SetLanguageAcceptHeader(string content)
        {
            m_languageHeader = content;
        }

        public void SendRequest(Request r)
        {
            // SendTime is set when the request is queued, not when it is posted. Time spent
            // waiting for a server URL therefore counts against RequestTimeout.
            m_pendingRequests.Add(new PendingRequest() { Request = r, SendTime = DateTime.UtcNow });
        }

        // Starts the requests sent since the last pump, then waits for every request on its way (up to its timeout), so
        // an answer is handled in the frame after its request was sent, whatever the frame rate.
        public void UpdateRequests()
        {
            List<Task> waiting = new List<Task>();
            double longestWait = 0.0;
            // Iterates a copy because Finish removes entries from the list.
            foreach (PendingRequest pending in m_pendingRequests.ToArray())
            {
                // Only requests not yet posted are checked. One already in flight is left to
                // answer or time out.
                if (pending.Response == null && NetworkState.CurrentState == NetworkState.Status.NotReachable)
                {
                    Finish(pending, new RequestStatus(Error.ServiceUnavailable, "No network"), null);
                    continue;
                }
                if (pending.Response == null && m_serverURL != null)
                {
                    pending.Cancellation = new CancellationTokenSource();
                    pending.Response = Post(pending.Request, pending.Cancellation.Token);
                }
                if (pending.Response != null && !pending.Response.IsCompleted)
                {
                    waiting.Add(pending.Response);
                    // The wait is bounded by the request with the most time left. With a 30 s
                    // timeout and requests sent 5 s and 25 s ago, the remaining times are 25 and
                    // 5, so the frame waits up to 25 s.
                    longestWait = Math.Max(longestWait, RequestTimeout - (DateTime.UtcNow - pending.SendTime).TotalSeconds);
                }
            }
            if (waiting.Count > 0 && longestWait > 0.0)
                Task.WaitAny(Task.WhenAll(waiting), Task.Delay(TimeSpan.FromSeconds(longestWait)));

            foreach (PendingRequest pending in m_pendingRequests.ToArray())
            {
                // Completed includes failed and cancelled posts, which ReadResponse turns into
                // ServiceUnavailable.
                if (pending.Response != null && pending.Response.IsCompleted)
                {
                    IDictionary<string, object> data;
                    RequestStatus status = ReadResponse(pending.Response, out data);
                    Finish(pending, status, data);
                }
                else if ((DateTime.UtcNow - pending.SendTime).TotalSeconds >= RequestTimeout)
                {
                    // The task may still finish after cancelling, but the request has already left
                    // the list and is never finished twice.
                    if (pending.Cancellation != null)
                        pending.Cancellation.Cancel();
                    Finish(pending, new RequestStatus(Error.FenbeLioTimeOut, "No answer within " + RequestTimeout + "s"), null);
                }
            }
        }

        private void Finish(PendingRequest pending, RequestStatus status, IDictionary<string, object> data)
        {
            // Removed first, so a callback that sends a new request or throws still leaves the
            // list consistent.
            m_pendingRequests.Remove(pending);
            Request request = pending.Request;
            request.SetResponse(status, data);
            // An exception from an error handler or callback is logged and does not stop the other
            // requests finished in this pump.
            try
            {
                if (!request.IsSuccessful)
                {
                    Log.Warning(string.Format("FenbeLio {0} failed: {1}", request.Path, status));
                    if (ErrorHandler != null)
                        ErrorHandler.HandleErrors(request);
                }
                else
                {
                    Log.Debug("FenbeLio " + request.Path + " answered");
                }
                request.InvokeCompleteCallback();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("FenbeLio {0} callback: {1}", request.Path, e));
            }
        }

        private static RequestStatus ReadResponse(Task<KeyValuePair<int, string>> response, out IDictionary<string, object> data)
        {
            data = null;
            // A failed or cancelled task has no result to read, e.g. when the connection is
            // refused.
            if (!response.IsCompletedSuccessfully)
                return new RequestStatus(Error.ServiceUnavailable, "No connection to the server");

            int httpStatus = response.Result.Key;
            // A body that is not a JSON object gives null data.
            data = Json.Deserialize(response.Result.Value) as IDictionary<string, object>;
            long error;
            // Success needs both status 200 and a JSON object body. A 200 with any other body
            // falls through below.
            if (httpStatus == 200 && data != null)
                return new RequestStatus(Error.None, string.Empty, httpStatus);
            // An "error" number in the body is cast straight to Error whatever the HTTP status, so
            // a 400 carrying one becomes that game error.
            if (data != null && data.TryGetTypedValue("error", out error))
            {
                string message;
                data.TryGetTypedValue("message", string.Empty, out message);
                return new RequestStatus((Error)error, message, httpStatus);
            }
            // Without a readable error, 503 maps to ServiceUnavailable and anything else to
            // HTTPUnhandled, with the raw body kept as the message.
            return new RequestStatus(httpStatus == 503 ? Error.ServiceUnavailable : Error.HTTPUnhandled, response.Result.Value, httpStatus);
        }

        // Everything read from the request and the settings is read here, before the first await, on the calling thread.
        private async Task<KeyValuePair<int, string>> Post(Request request, CancellationToken cancellation)
        {
            // A copy of the arguments, so adding session_id never changes the Request itself.
            Dictionary<string, object> body = new Dictionary<string, object>(request.Arguments);
            // session_id is added only when the request needs a session and the user has a
            // non-empty one. Otherwise the post is sent without it.
            if (request.RequiresSession && request.User != null && !string.IsNullOrEmpty(request.User.SessionID))
                body["session_id"] = request.User.SessionID;

            using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, m_serverURL + request.Path))
            {
                message.Content = new StringContent(Json.Serialize(body), Encoding.UTF8, "application/json");
                message.Headers.TryAddWithoutValidation("Accept-Language", m_languageHeader);
                message.Headers.TryAddWithoutValidation("X-App-Version", UnityEngine.Application.version);
                message.Headers.TryAddWithoutValidation("X-Platform", Constants.FenbeLioPlatform);

                // Any HTTP status comes back as a result, not an exception. Only network failures
                // and cancellation fail the task.
                using (HttpResponseMessage response = await s_httpClient.SendAsync(message, cancellation))
                {
                    return new KeyValuePair<int, string>((int)response.StatusCode, await response.Content.ReadAsStringAsync(cancellation));
                }
            }
        }
    }
}
