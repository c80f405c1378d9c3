/*
 * Tracks one Facebook SDK call from start to finish: the request records its type, marks itself
 * started in Begin, and in Complete stores the FBResult and hands itself to the optional callback.
 * Error state comes from the ErrorCode setter, which maps known codes to a FacebookRequestError
 * and flags the request as errored.
 */
using System;
using System.Collections.Generic;

// API:
// new FacebookRequest(type)

// Read-only properties:
// IsComplete: bool
// Result: FBResult
// HasStarted: bool
// ErrorCode: int
// RequestError: FacebookRequestError? (nullable enum of FB error types in FacebookRequestError enum)
// IsErrored: bool

// public void Complete([FBResult result])
// public virtual void Begin()
// public override string ToString()

namespace MelriLor.Social
{
    public class FacebookRequest
    {
        public enum RequestType
        {
            Init,
            Login,
            Graph,
            Feed,
            AppRequest,
            Permissions,
        }

        public FacebookRequest(RequestType type, System.Action<FacebookRequest> onCompleteCallback = null)
        {
            Type = type;
            IsComplete = false;
            m_onCompleteCallback = onCompleteCallback;
            ErrorCode = 0; // General success
        }
        
        /// <summary>
        /// Codes here get a specific error; other codes of 400 or more fall back to Unknown in the
        /// ErrorCode setter.
        /// </summary>
        public static readonly Dictionary<int, FacebookRequestError> RequestErrorTypes = new Dictionary<int, FacebookRequestError>()
		{
			{ 400, FacebookRequestError.BadRequest },
			{ 403, FacebookRequestError.Forbidden },
            { 1001, FacebookRequestError.LoginInvalidated }
		};
        
        public RequestType Type
        {
            get;
            protected set;
        }
        
        public bool IsComplete
        {
            get;
            protected set;
        }
        
        public FBResult Result
        {
            get;
            protected set;
        }
        
        public bool HasStarted
        {
            get;
            protected set;
        }
        
        public int ErrorCode
        {
            get
            {
                return m_errorCode;
            }
            // Setting 403 gives Forbidden and 500 gives Unknown, each with IsErrored true; a code
            // below 400 that is not in the table, such as 0 from the constructor, changes neither
            // RequestError nor IsErrored, so an earlier error is never cleared.
            protected set
            {
                m_errorCode = value;
                // Set RequestError
                FacebookRequestError foundError;
                if (RequestErrorTypes.TryGetValue(m_errorCode, out foundError))
                {
                    RequestError = foundError;
                    IsErrored = true;
                }
                else if (value >= 400) // For lack of a better enum option
                {
                    RequestError = FacebookRequestError.Unknown;
                    IsErrored = true;
                }
            }
        }
        
        public FacebookRequestError? RequestError
        {
            get;
            protected set;
        }
        
        public bool IsErrored
        {
            get;
            protected set;
        }

        public void Complete(FBResult result = null)
        {
            // Only the first call counts; later calls neither replace Result nor run the callback
            // again, and Complete does not require Begin first.
            if (!IsComplete)
            {
                IsComplete = true;
                Result = result;
                // If error string in result, show as error, hard-code this to 400
                if (Result != null && !string.IsNullOrEmpty(Result.Error))
                {
                    IsErrored = true;
                    // Assigning through the setter also sets RequestError to BadRequest, since 400
                    // is in the table.
                    ErrorCode = 400;
                }
                if (m_onCompleteCallback != null)
                {
                    m_onCompleteCallback(this);
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can add their own start behavior on top of flagging the request as
        /// started.
        /// </summary>
        public virtual void Begin()
        {
            HasStarted = true;
        }
        
        public override string ToString ()
        {
            return string.Format ("[FacebookRequest: Type={0}, IsComplete={1}, Result={2}, HasStarted={3}, ErrorCode={4}, RequestError={5}, IsErrored={6}]", Type, IsComplete, Result, HasStarted, ErrorCode, RequestError, IsErrored);
        }

        // Private members

        private System.Action<FacebookRequest> m_onCompleteCallback;
        private int m_errorCode;
    }
}
