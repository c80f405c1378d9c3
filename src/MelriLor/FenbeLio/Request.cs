/*
 * Describes one server call and its outcome, along with the status type that reports it. A caller
 * builds a Request from a path and an optional user, then adds arguments and one complete
 * callback. SetResponse and InvokeCompleteCallback are internal, so only code inside the library
 * records the result and fires the callback. After that, Status, ResponseData and IsSuccessful
 * describe the result.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
    public class RequestStatus
    {
        /// <summary>
        /// Leaves HttpStatusCode at 0 when no HTTP status is known.
        /// </summary>
        public RequestStatus(Error error, string message) : this(error, message, 0)
        {
        }

        public RequestStatus(Error error, string message, int httpStatusCode)
        {
            FenbeLioError = error;
            Message = message;
            HttpStatusCode = httpStatusCode;
        }

        public Error FenbeLioError { get; private set; }
        public string Message { get; private set; }
        public int HttpStatusCode { get; private set; }

        public override string ToString()
        {
            return string.Format("[RequestStatus: {0} ({1}) {2}]", FenbeLioError, HttpStatusCode, Message);
        }
    }

    // One call to the server: a path, its arguments and the user whose session it runs in.
    public class Request
    {
        private Dictionary<string, object> m_arguments = new Dictionary<string, object>();
        private Action<Request> m_completeCallback;

        public Request(string path) : this(path, null)
        {
        }

        public Request(string path, User user)
        {
            Path = path;
            User = user;
            RequiresSession = true;
        }

        public string Path { get; private set; }
        public User User { get; private set; }
        public bool RequiresSession { get; set; }
        public RequestStatus Status { get; private set; }
        public IDictionary<string, object> ResponseData { get; private set; }
        /// <summary>
        /// False before any response is set, because Status is still null, and false for any error
        /// other than Error.None.
        /// </summary>
        public bool IsSuccessful { get { return Status != null && Status.FenbeLioError == Error.None; } }

        internal IDictionary<string, object> Arguments { get { return m_arguments; } }

        public void SetArgument(string name, object value)
        {
            // Setting the same name again overwrites the earlier value.
            m_arguments[name] = value;
        }

        public void SetCompleteCallback(Action<Request> callback)
        {
            // Replaces any earlier callback, because only one is kept.
            m_completeCallback = callback;
        }

        internal void SetResponse(RequestStatus status, IDictionary<string, object> responseData)
        {
            Status = status;
            // A null response becomes an empty dictionary, so once a response is set, readers of
            // ResponseData need no null check.
            ResponseData = responseData ?? new Dictionary<string, object>();
        }

        internal void InvokeCompleteCallback()
        {
            if (m_completeCallback != null)
                m_completeCallback(this);
        }
    }
}
