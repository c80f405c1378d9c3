/*
 * The game's link to the social SDK. Each call runs as a FacebookRequest that completes with the SDK's
 * result and then calls back. Login initialises the SDK when needed, then reads the player's id, picture
 * and granted permissions before completing. A graph call that fails while the SDK is no longer logged
 * in raises LoginInvalidated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Social
{
    /// <summary>
    /// One scene instance through SingletonBehaviour; its id, picture, friend and permission state
    /// hold the results of the latest successful reads.
    /// </summary>
    public class FacebookManager : SingletonBehaviour<FacebookManager>
    {
        /// <summary>
        /// The scope that Login asks for; RequestPermissions sends its own scope instead.
        /// </summary>
        private const string LoginPermissions = "public_profile,user_friends";

        /// <summary>
        /// Replaced as a whole by RequestFriends, so callers holding the old list keep its old
        /// contents.
        /// </summary>
        private List<FacebookFriend> m_friends = new List<FacebookFriend>();
        /// <summary>
        /// Filled by FacebookHelpers.ParsePermissions after each login and passed by ref, so these
        /// lists may be replaced.
        /// </summary>
        private List<string> m_grantedPermissions = new List<string>();
        private List<string> m_declinedPermissions = new List<string>();

        /// <summary>
        /// Raised after a graph call fails while the SDK reports that it is no longer logged in.
        /// </summary>
        public event Action LoginInvalidated;

        /// <summary>
        /// Read live from the SDK rather than cached.
        /// </summary>
        public bool IsLoggedIn { get { return FB.IsLoggedIn; } }
        public string UserFBID { get; private set; }
        public string UserPicture { get; private set; }
        public List<FacebookFriend> Friends { get { return m_friends; } }
        public List<string> UserGrantedPermissions { get { return m_grantedPermissions; } }

        public void Login(Action<FacebookRequest> onComplete)
        {
            if (!FB.IsInitialized)
            {
                // Calls Login again once initialisation is done, so the caller's callback waits
                // until then.
                FB.Init(() => Login(onComplete));
                return;
            }
            LoginWith(LoginPermissions, FacebookRequest.RequestType.Login, onComplete);
        }

        public void RequestPermissions(List<string> permissions, Action<FacebookRequest> onComplete)
        {
            // Uses the same login flow, so granting permissions also refreshes the id, picture and
            // permission lists.
            LoginWith(string.Join(",", permissions.ToArray()), FacebookRequest.RequestType.Permissions, onComplete);
        }

        public bool RequestFriends(Action<FacebookRequest> onComplete)
        {
            // Returns false without starting a request, so onComplete never runs.
            if (!IsLoggedIn)
            {
                return false;
            }
            Graph("me/friends?fields=id,name,picture", HttpMethod.GET, null, data =>
            {
                List<FacebookFriend> friends = new List<FacebookFriend>();
                // A missing or non-list "data" member gives an empty friend list, which still
                // replaces the old one.
                foreach (object friendObj in (FacebookHelpers.GetMemberFromSubTree(data, "data") as IList<object>) ?? new List<object>())
                {
                    FacebookFriend friend = FacebookFriend.CreateFromDictionary(friendObj as IDictionary<string, object>);
                    // Entries that FacebookFriend rejects are dropped.
                    if (friend != null)
                        friends.Add(friend);
                }
                m_friends = friends;
            }, onComplete);
            return true;
        }

        public void AppRequest(FacebookAppRequestConfig config, Action<FacebookRequest> onComplete)
        {
            FacebookRequest request = Begin(FacebookRequest.RequestType.AppRequest, onComplete);
            FB.AppRequest(config.Message, config.To, config.Filters, config.ExcludeIds, config.MaxRecipients, config.Data, config.Title, result => request.Complete(result));
        }

        public void TakeScreenShotAndSendToFacebook(string fileName, string message, Rect area, Action onScreenShotTaken, Action<FacebookRequest> onComplete)
        {
            StartCoroutine(SendScreenShot(fileName, message, area, onScreenShotTaken, onComplete));
        }

        private IEnumerator SendScreenShot(string fileName, string message, Rect area, Action onScreenShotTaken, Action<FacebookRequest> onComplete)
        {
            // ReadPixels reads the current screen, so it waits for the frame to finish rendering
            // first.
            yield return new WaitForEndOfFrame();

            // The area size is truncated to whole pixels, e.g. 100.7 by 50.2 gives 100 by 50.
            Texture2D tex = new Texture2D((int)area.width, (int)area.height, TextureFormat.RGB24, false);
            tex.ReadPixels(area, 0, 0);
            tex.Apply();
            byte[] png = tex.EncodeToPNG();
            Destroy(tex);

            // Runs before the upload is sent, not when it finishes.
            if (onScreenShotTaken != null)
                onScreenShotTaken();

            // The image goes as base64 text in the form field "source".
            Dictionary<string, string> form = new Dictionary<string, string>() { { "message", message }, { "filename", fileName }, { "source", Convert.ToBase64String(png) } };
            Graph("me/photos", HttpMethod.POST, form, null, onComplete);
        }

        private void LoginWith(string scope, FacebookRequest.RequestType type, Action<FacebookRequest> onComplete)
        {
            FacebookRequest request = Begin(type, onComplete);
            FB.Login(scope, result =>
            {
                // If the login leaves the SDK logged out or reports an error, the request
                // completes at once with that result and the profile reads are skipped.
                if (!FB.IsLoggedIn || !string.IsNullOrEmpty(result.Error))
                {
                    request.Complete(result);
                    return;
                }
                // On success, the login request stays open through two chained graph calls,
                // profile first and then permissions. Each call continues to the next whether or
                // not it succeeded, and the login request finally completes with the original
                // login result.
                Graph("me?fields=id,name,picture", HttpMethod.GET, null, data =>
                {
                    UserFBID = FacebookHelpers.GetMemberFromSubTree(data, "id") as string;
                    // The picture URL sits at picture.data.url; if that member is missing, the
                    // value is null.
                    UserPicture = FacebookHelpers.GetMemberFromSubTree(data, "picture", "data", "url") as string;
                }, me => Graph("me/permissions", HttpMethod.GET, null, data =>
                {
                    FacebookHelpers.ParsePermissions(data, ref m_grantedPermissions, ref m_declinedPermissions);
                }, permissions => request.Complete(result)));
            });
        }

        /// <summary>
        /// Each SDK call is wrapped in a request that is begun before the SDK is called.
        /// </summary>
        private FacebookRequest Begin(FacebookRequest.RequestType type, Action<FacebookRequest> onComplete)
        {
            FacebookRequest request = new FacebookRequest(type, onComplete);
            request.Begin();
            return request;
        }

        private void Graph(string query, HttpMethod method, Dictionary<string, string> form, Action<Dictionary<string, object>> onData, Action<FacebookRequest> onComplete)
        {
            FacebookRequest request = Begin(FacebookRequest.RequestType.Graph, onComplete);
            FB.API(query, method, result =>
            {
                // An error, or a body that is not a JSON object, gives null data, and then onData
                // is skipped.
                Dictionary<string, object> data = string.IsNullOrEmpty(result.Error) ? JSON.Deserialise(result.Text) as Dictionary<string, object> : null;
                if (data != null && onData != null)
                    onData(data);
                // Completes before the LoginInvalidated check, so the caller's callback runs
                // first.
                request.Complete(result);
                if (request.IsErrored && !FB.IsLoggedIn && LoginInvalidated != null)
                    LoginInvalidated();
            }, form);
        }
    }
}
