// Stands in for the Facebook SDK (FB, FBResult): signs in as a local test player (not without network) and answers the graph calls
// for "me", its friends (FB.FriendsOf, none unless given) and permissions, each user with a picture, photo posts and app requests.
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class FBResult
{
	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);
	public delegate void InitDelegate();

	public enum HttpMethod
	{
		GET,
		POST
	}

	public static class FB
	{
		const string c_testUserId = "100000000000001";
		const string c_testUserName = "Local Test Player";
		const string c_testToken = "local-test-player-token";

		// The friends (id to name) of the player with this access token; the host links it to the backend stand-in's.
		public static System.Func<string, Dictionary<string, string>> FriendsOf;

		// The name of the player with this access token, as the backend learns it; null for a token of no player.
		public static string NameOf(string accessToken)
		{
			return accessToken == c_testToken ? c_testUserName : null;
		}

		static List<string> m_permissions = new List<string>();
		static int m_lastId;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get; private set; }
		public static string AccessToken { get; private set; }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void Login(string scope = "", FacebookDelegate callback = null)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				IsLoggedIn = false;
				AccessToken = null;
				Answer(callback, null, "No network");
				return;
			}
			IsLoggedIn = true;
			AccessToken = c_testToken;
			foreach (string permission in ("public_profile," + scope).Split(','))
			{
				if (permission.Trim().Length > 0 && !m_permissions.Contains(permission.Trim()))
				{
					m_permissions.Add(permission.Trim());
				}
			}
			Answer(callback, new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", c_testUserId }, { "access_token", AccessToken }, { "granted_permissions", m_permissions } });
		}

		public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
		{
			string path = query.Split('?')[0].Trim('/');
			if (!IsLoggedIn)
			{
				Answer(callback, null, "An active access token must be used to query information about the current user.");
			}
			else if (path == "me" && method == HttpMethod.GET)
			{
				Answer(callback, User(c_testUserId, c_testUserName));
			}
			else if (path == "me/friends" && method == HttpMethod.GET)
			{
				List<object> data = new List<object>();
				foreach (KeyValuePair<string, string> friend in FriendsOf != null ? FriendsOf(AccessToken) : new Dictionary<string, string>())
				{
					data.Add(User(friend.Key, friend.Value));
				}
				Answer(callback, new Dictionary<string, object> { { "data", data } });
			}
			else if (path == "me/permissions" && method == HttpMethod.GET)
			{
				List<object> data = new List<object>();
				foreach (string permission in m_permissions)
				{
					data.Add(new Dictionary<string, object> { { "permission", permission }, { "status", "granted" } });
				}
				Answer(callback, new Dictionary<string, object> { { "data", data } });
			}
			else if (path == "me/photos" && method == HttpMethod.POST && m_permissions.Contains("publish_actions"))
			{
				Debug.Log("FB: photo posted: " + (formData != null && formData.ContainsKey("message") ? formData["message"] : string.Empty));
				Answer(callback, new Dictionary<string, object> { { "id", (++m_lastId).ToString() } });
			}
			else
			{
				Answer(callback, null, "Unsupported request: " + method + " " + query);
			}
		}

		public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
		{
			Debug.Log("FB: app request \"" + title + "\": " + message);
			List<object> recipients = new List<object>();
			if (to != null)
			{
				recipients.AddRange(to);
			}
			Answer(callback, new Dictionary<string, object> { { "request", (++m_lastId).ToString() }, { "to", recipients } });
		}

		static Dictionary<string, object> User(string id, string name)
		{
			return new Dictionary<string, object> { { "id", id }, { "name", name }, { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", Picture(id) } } } } } };
		}

		// The user's picture: a blank 50x50 PNG written once to the cache folder, given as a file URL.
		static string Picture(string id)
		{
			string path = System.IO.Path.Combine(Application.temporaryCachePath, "fb_" + id + ".png");
			if (!System.IO.File.Exists(path))
			{
				System.IO.File.WriteAllBytes(path, new Texture2D(50, 50).EncodeToPNG());
			}
			return new System.Uri(path).AbsoluteUri;
		}

		static void Answer(FacebookDelegate callback, Dictionary<string, object> result, string error = null)
		{
			if (callback != null)
			{
				callback(new FBResult(result == null ? null : Json.Serialize(result), error));
			}
		}
	}
}
