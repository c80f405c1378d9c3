/*
 * Models a user and the sign-in service behind it. A user can start from a stored sign-in alone,
 * or be filled in from server data by Load. IsAuthenticated depends only on a session id set from
 * outside, and IsAnonymous only on the primary sign-in's type.
 */
using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
    // One way a user signs in: the service type (AuthType), the user's id in that service and its token.
    public class UserAuthService
    {
        public UserAuthService(string type, string id, string token)
        {
            Type = type;
            ID = id;
            Token = token;
        }

        public string Type { get; private set; }
        public string ID { get; private set; }
        public string Token { get; private set; }
    }

    public class User
    {
        public User()
        {
            // Alias and Name start empty, never null, matching the defaults that Load uses.
            Alias = string.Empty;
            Name = string.Empty;
        }

        // A user known only by its stored sign-in, before the server has loaded it.
        public User(string authType, string authID, string authToken) : this()
        {
            PrimaryAuthService = new UserAuthService(authType, authID, authToken);
        }

        /// <summary>
        /// Stays 0 until Load reads an id.
        /// </summary>
        public long FenbeLioID { get; private set; }
        public string Alias { get; set; }
        public string Name { get; private set; }
        public string SessionID { get; set; }
        public UserAuthService PrimaryAuthService { get; private set; }

        /// <summary>
        /// An empty or null session id counts as not authenticated.
        /// </summary>
        public bool IsAuthenticated { get { return !string.IsNullOrEmpty(SessionID); } }
        /// <summary>
        /// False when there is no primary sign-in at all.
        /// </summary>
        public bool IsAnonymous { get { return PrimaryAuthService != null && PrimaryAuthService.Type == AuthType.Anonymous; } }

        // Reads {"id", "alias", "name", "auth": {"type", "id", "token"}}; only "id" is required.
        public bool Load(IDictionary<string, object> userData)
        {
            long id;
            // Without an id nothing is changed, and Load returns false.
            if (!Helpers.TryGetTypedValue(userData, "id", out id))
                return false;

            string alias;
            string name;
            Helpers.TryGetTypedValue(userData, "alias", string.Empty, out alias);
            Helpers.TryGetTypedValue(userData, "name", string.Empty, out name);
            // A missing alias or name overwrites the earlier value with an empty string.
            FenbeLioID = id;
            Alias = alias;
            Name = name;

            IDictionary<string, object> authData;
            // Without an "auth" entry the existing PrimaryAuthService is kept; with one, any
            // missing field becomes an empty string.
            if (Helpers.TryGetTypedValue(userData, "auth", out authData))
            {
                string type;
                string authID;
                string token;
                Helpers.TryGetTypedValue(authData, "type", string.Empty, out type);
                Helpers.TryGetTypedValue(authData, "id", string.Empty, out authID);
                Helpers.TryGetTypedValue(authData, "token", string.Empty, out token);
                PrimaryAuthService = new UserAuthService(type, authID, token);
            }
            return true;
        }
    }
}
