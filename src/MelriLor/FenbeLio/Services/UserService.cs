/*
 * Holds the signed-in user and their friends list, and wraps the user endpoints of the server.
 * Every public request method builds a Request, registers a completion handler, sends it and
 * returns an AsyncFenbeLioOperation; the handler parses the response, completes the operation,
 * invokes the optional callback and then raises an event. Successful login, upgrade and attach all
 * replace the current user through SetCurrentUser, which clears the friends list and immediately
 * requests a new one. Creating a user returns it but does not make it current, and Logout only
 * clears local state without contacting the server.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.FenbeLio.Services
{
    public class UserService : OnlineService
    {
        // consumers take a minimal amount of this. keep it lean.
        public delegate void UserServiceCallback(bool success, User user, RequestStatus error);

        // same, but a list of users instead
        public delegate void UserServiceListCallback(bool success, IList<User> users, RequestStatus error);

        /// <summary>
        /// Mirrors the callback arguments for consumers waiting on the async operation. A failed
        /// login, upgrade or attach leaves Success false and User null, while a failed create still
        /// carries an empty User.
        /// </summary>
        public class UserOpCompleted
        {
            public bool Success;
            public User User;
            public RequestStatus RequestStatus;
        }

        public class UserListOpCompleted
        {
            public bool Success;
            public IList<User> Users;
            public RequestStatus RequestStatus;
        }

        private User m_currentUser;
        /// <summary>
        /// Starts empty and is never null. It is cleared in place when the user changes or logs
        /// out, but replaced with a new list after a successful friends update, so a list obtained
        /// earlier from CurrentUserFriends stops reflecting later updates.
        /// </summary>
        private List<User> m_currentUserFriends = new List<User>();

        /// <summary>
        /// Raised with the new user after a successful Login, and with null on Logout.
        /// </summary>
        public event Action<User> LoginChanged;
        /// <summary>
        /// Raised after a successful upgrade, attach or alias change, once the callback has run.
        /// </summary>
        public event Action<User> UserModified;
        /// <summary>
        /// Raised only when every friend entry parsed, and it passes the stored list.
        /// </summary>
        public event Action<List<User>> FriendsUpdated;

        public User CurrentUser { get { return m_currentUser; } }
        public IList<User> CurrentUserFriends { get { return m_currentUserFriends; } }

        public UserService()
        {
        }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);
        }

        public bool IsCurrentUserAuthenticated
        {
            get { return m_currentUser != null && m_currentUser.IsAuthenticated; }
        }

        public AsyncFenbeLioOperation<UserOpCompleted> ChangeCurrentUserAlias(string alias, UserServiceCallback callback = null)
        {
            // The request is bound to the current user at send time, and the handler writes the
            // new alias onto that same user object.
            Request req = new Request("/user/alias", CurrentUser);
            var asyncOp = new AsyncFenbeLioOperation<UserOpCompleted>(req);

            req.SetCompleteCallback((Request r) => OnModifyUserComplete(r, asyncOp, callback));
            req.SetArgument("alias", alias);

            m_requestManager.SendRequest(req);

            return asyncOp;
        }
        public AsyncFenbeLioOperation<UserListOpCompleted> UpdateCurrentFriends(UserServiceListCallback callback = null)
        {
            // Needs a current user, since the request is bound to it.
            Request req = new Request("/user/login/friendslist", CurrentUser);
            var asyncOp = new AsyncFenbeLioOperation<UserListOpCompleted>(req);

            req.SetCompleteCallback((Request r) => OnUpdateFriends(r, asyncOp, callback));
            m_requestManager.SendRequest(req);

            return asyncOp;
        }

        public AsyncFenbeLioOperation<UserOpCompleted> CreateAnonymousUser(UserServiceCallback callback)
        {
            // No user is attached and no session is required, since the account does not exist
            // yet.
            Request req = new Request("/user/login/create");
            var asyncOp = new AsyncFenbeLioOperation<UserOpCompleted>(req);

            req.RequiresSession = false;
            req.SetCompleteCallback((Request r) => OnCreateComplete(r, asyncOp, callback));

            // An anonymous account is requested with only a type and no token.
            req.SetArgument("login", new Dictionary<string, object> {
                { "type", AuthType.Anonymous }
            });

            m_requestManager.SendRequest(req);

            return asyncOp;
        }

        public AsyncFenbeLioOperation<UserOpCompleted> CreateAuthenticatedUser(UserServiceCallback callback, string authType, string authToken)
        {
            Request req = new Request("/user/login/create");
            var asyncOp = new AsyncFenbeLioOperation<UserOpCompleted>(req);

            req.RequiresSession = false;
            req.SetCompleteCallback((Request r) => OnCreateComplete(r, asyncOp, callback));

            req.SetArgument("login", new Dictionary<string, object> {
                { "type", authType },
                { "token", authToken }
            });

            m_requestManager.SendRequest(req);

            return asyncOp;
        }

        public AsyncFenbeLioOperation<UserOpCompleted> UpgradeUser(UserServiceCallback callback, string authType, string authToken)
        {
            // Uses the current user's session; on success the server returns a replacement user
            // and session id, and these become current.
            Request req = new Request("/user/login/upgrade", m_currentUser);
            var asyncOp = new AsyncFenbeLioOperation<UserOpCompleted>(req);

            req.SetCompleteCallback((Request r) => OnUpgradeComplete(r, asyncOp, callback));

            req.SetArgument("login", new Dictionary<string, object> {
                { "type", authType },
                { "token", authToken }
            });

            m_requestManager.SendRequest(req);

            return asyncOp;
        }

        public AsyncFenbeLioOperation<UserOpCompleted> AttachService(UserServiceCallback callback, string authType, string authToken)
        {
            Request req = new Request("/user/login/attach", m_currentUser);
            var asyncOp = new AsyncFenbeLioOperation<UserOpCompleted>(req);
            req.SetCompleteCallback((Request r) => OnAttachComplete(r, asyncOp, callback));

            req.SetArgument("login", new Dictionary<string, object> {
                { "type", authType },
                { "token", authToken }
            });

            m_requestManager.SendRequest(req);

            return asyncOp;
        }

        public AsyncFenbeLioOperation<UserOpCompleted> Login(UserServiceCallback callback, string authType, string authToken)
        {
            // The current user is attached only when one exists, so a first login goes out without
            // a user. RequiresSession is off because a login is what produces the session.
            Request req = (m_currentUser==null) ? new Request("/user/login/login") : new Request("/user/login/login", m_currentUser);
            
            var asyncOp = new AsyncFenbeLioOperation<UserOpCompleted>(req);

            req.SetCompleteCallback((Request r) => OnLoginComplete(r, asyncOp, callback));
            req.RequiresSession = false;

            // Unlike the create calls, login also sends the platform constant alongside the auth
            // type and token.
            req.SetArgument("login", new Dictionary<string, object> {
                { "platform", Constants.FenbeLioPlatform },
                { "type", authType },
                { "token", authToken }
            });

            m_requestManager.SendRequest(req);

            return asyncOp;
        }

        public void Logout()
        {
            // Local only: no request is sent, and LoginChanged fires with null after the user and
            // friends are dropped.
            m_currentUser = null;
            m_currentUserFriends.Clear();

            if (LoginChanged != null)
                LoginChanged(m_currentUser);
        }

        /// <summary>
        /// Runs before the operation completes and before callbacks or events, so all of them
        /// already see the new CurrentUser. The friends request it sends carries no callback, so
        /// its result arrives only through FriendsUpdated.
        /// </summary>
        private void SetCurrentUser(User user)
        {
            m_currentUser = user;
            m_currentUserFriends.Clear();

            UpdateCurrentFriends();
        }

        // callbacks
        private void OnCreateComplete(Request request, AsyncFenbeLioOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            // A User object is always produced, even on failure. Load's return value does not
            // change Success here, unlike in the login handlers.
            User newUser = new User();
            IDictionary<string, object> userData = null;

            if (request.IsSuccessful && Helpers.TryGetTypedValue<IDictionary<string, object>>(request.ResponseData, "user", out userData))
                newUser.Load(userData);

            op.Complete(new UserOpCompleted { Success = request.IsSuccessful, User = newUser, RequestStatus = request.Status });

            if (callback != null)
                callback(request.IsSuccessful, newUser, request.Status);
        }

        private void OnLoginComplete(Request request, AsyncFenbeLioOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            IDictionary<string, object> loginData = null;
            IDictionary<string, object> userData = null;
            string sessionID = null;

            // Success needs all of the following: a successful request, a login dictionary, a user
            // dictionary inside it, a session_id string inside it, and then a Load that returns
            // true. Any miss falls through to the failure completion below.
            if (request!=null && request.IsSuccessful 
                && Helpers.TryGetTypedValue<IDictionary<string, object>>(request.ResponseData, "login", out loginData)
                && Helpers.TryGetTypedValue<IDictionary<string, object>>(loginData, "user", out userData)
                && Helpers.TryGetTypedValue<string>(loginData, "session_id", out sessionID))
            {
                User newUser = new User();
                if(newUser.Load(userData))
                {
                    // The session id comes from the login envelope, not from the user data, so it
                    // is set after Load.
                    newUser.SessionID = sessionID;

                    SetCurrentUser(newUser);

                    op.Complete(new UserOpCompleted { Success = true, User = newUser, RequestStatus = request.Status });

                    if (callback != null)
                        callback(true, newUser, request.Status);

                    // LoginChanged is raised last, after the operation and the callback have both
                    // seen the result.
                    if (LoginChanged != null)
                        LoginChanged(newUser);

                    return; // success!
                }
            }

            // On failure only the status is set, so Success is false and User is null.
            op.Complete(new UserOpCompleted { RequestStatus = request.Status });

            if(callback!=null)
                callback(false, null, request.Status);
        }

        private void OnUpgradeComplete(Request request, AsyncFenbeLioOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            IDictionary<string, object> loginData = null;
            IDictionary<string, object> userData = null;
            string sessionID = null;

            if (request != null && request.IsSuccessful
                 && Helpers.TryGetTypedValue<IDictionary<string, object>>(request.ResponseData, "login", out loginData)
                 && Helpers.TryGetTypedValue<IDictionary<string, object>>(loginData, "user", out userData)
                 && Helpers.TryGetTypedValue<string>(loginData, "session_id", out sessionID))
            {
                User newUser = new User();
                if (newUser.Load(userData))
                {
                    newUser.SessionID = sessionID;

                    SetCurrentUser(newUser);

                    op.Complete(new UserOpCompleted { Success = true, User = newUser, RequestStatus = request.Status });

                    if (callback != null)
                        callback(true, newUser, request.Status);

                    // Parsing matches login, but listeners are told through UserModified instead
                    // of LoginChanged.
                    if (UserModified != null)
                        UserModified(newUser);

                    return; // success!
                }
            }

            op.Complete(new UserOpCompleted {  RequestStatus = request.Status });

            if (callback != null)
                callback(false, null, request.Status);
        }

        private void OnAttachComplete(Request request, AsyncFenbeLioOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            IDictionary<string, object> bindData = null;
            IDictionary<string, object> userData = null;
            string sessionID = null;

            // Parsed like the login reply, except that the user and the session id sit under a
            // bind key.
            if (request != null && request.IsSuccessful
                 && Helpers.TryGetTypedValue<IDictionary<string, object>>(request.ResponseData, "bind", out bindData)
                 && Helpers.TryGetTypedValue<IDictionary<string, object>>(bindData, "user", out userData)
                 && Helpers.TryGetTypedValue<string>(bindData, "session_id", out sessionID))
            {
                User newUser = new User();
                if (newUser.Load(userData))
                {
                    newUser.SessionID = sessionID;

                    SetCurrentUser(newUser);

                    op.Complete(new UserOpCompleted { Success = true, User = newUser, RequestStatus = request.Status });

                    if (callback != null)
                        callback(true, newUser, request.Status);

                    if (UserModified != null)
                        UserModified(newUser);

                    return; // success!
                }
            }

            op.Complete(new UserOpCompleted { RequestStatus = request.Status });

            if (callback != null)
                callback(false, null, request.Status);
        }

        private void OnUpdateFriends(Request request, AsyncFenbeLioOperation<UserListOpCompleted> op, UserServiceListCallback callback)
        {
            bool success = false;
            IList<object> jsonFriends;
            List<User> friends = new List<User>();

            // Entries that are not dictionaries are skipped, but the loop stops at the first entry
            // whose Load fails. For [A, 5, B] the number is skipped and A and B are kept. For [A,
            // bad, C] only A is collected and success ends false, so the stored list is left
            // unchanged while the callback and the operation still receive [A].
            if (request.IsSuccessful && Helpers.TryGetTypedValue<IList<object>>(request.ResponseData, "friends", out jsonFriends))
            {
                success = true;
                for (int i = 0; i < jsonFriends.Count && success; ++i)
                {
                    var jsonUser = jsonFriends[i] as IDictionary<string, object>;
                    if (jsonUser != null)
                    {
                        User user = new User();
                        success = user.Load(jsonUser);

                        if (success)
                        {
                            friends.Add(user);
                        }
                    }
                }
            }

            if (success)
            {
                m_currentUserFriends = friends;
            }

            op.Complete(new UserListOpCompleted
            {
                Success = success,
                Users = friends,
                RequestStatus = request.Status
            });

            // this is a bit dangerous. whomever is requesting this probably wants the actual currentuserfriends list
            if (callback != null)
                callback(success, friends, request.Status);

            if (success && FriendsUpdated != null)
                FriendsUpdated(m_currentUserFriends);
        }

        private void OnModifyUserComplete(Request request, AsyncFenbeLioOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            // With no request, nothing is completed and no callback runs.
            if (request == null)
                return;

            bool success = false;
            string alias = null;
            
            if (request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "alias", out alias))
            {
                success = true;
                request.User.Alias = alias;
            }

            op.Complete(new UserOpCompleted
            {
                Success = success,
                User = request.User,
                RequestStatus = request.Status
            });

            if (callback != null)
                callback(success, request.User, request.Status);

            if (success && UserModified != null)
                UserModified(request.User);
        }
    }
}
