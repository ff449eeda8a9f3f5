// Stands in for the Facebook Unity SDK: FB, its delegates and Facebook.HttpMethod. A local player whose id, name and
// friends come from a JSON file (FacebookPlayer.cs) signs in, the sign-in lasts across launches (FacebookSession),
// and the Graph calls the game makes (/me, /me/friends, me/picture), the feed post and the app request are answered
// from that file. As from the SDK, every answer comes back on a later frame (FacebookCallbacks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isGameShown);

	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public static class FB
	{
		static int posts;

		// The game fetches friends' pictures from the Graph host by URL: a blank picture answers here.
		static FB()
		{
			WWW.standInHosts["graph.facebook.com"] = url => new Texture2D(75, 75).EncodeToPNG();
		}

		// "" while signed out.
		public static string UserId
		{
			get { return FacebookSession.Read()[0]; }
		}

		public static string AccessToken
		{
			get { return FacebookSession.Read()[1]; }
		}

		public static bool IsLoggedIn
		{
			get { return UserId != ""; }
		}

		// The game is never hidden by a dialog here, so onHideUnity is not called.
		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			FacebookCallbacks.Later(() =>
			{
				Debug.Log("Facebook: ready" + (IsLoggedIn ? ", signed in as " + UserId : ""));
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		public static void Login(string scope, FacebookDelegate callback)
		{
			FacebookCallbacks.Later(() =>
			{
				string error;
				Dictionary<string, object> player = FacebookPlayer.Load(out error);
				if (player == null)
				{
					Answer(callback, new FBResult("", error));
					return;
				}
				string id = FacebookPlayer.Text(player, "id");
				if (id == "")
				{
					Answer(callback, new FBResult("", "the player file " + FacebookPlayer.FilePath() + " gives no id"));
					return;
				}
				string token = FacebookSession.SignIn(id);
				Debug.Log("Facebook: signed in as " + FacebookPlayer.Text(player, "name") + " (" + id + ") for " + scope);
				var reply = new Dictionary<string, object>();
				reply["is_logged_in"] = true;
				reply["user_id"] = id;
				reply["access_token"] = token;
				// Every requested scope is reported as granted in this stub, whereas on Facebook
				// the player can decline some permissions.
				reply["granted_scopes"] = (scope ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
				Answer(callback, new FBResult(Write(reply)));
			});
		}

		public static void Logout()
		{
			if (IsLoggedIn)
				Debug.Log("Facebook: signed out " + UserId);
			FacebookSession.SignOut();
		}

		public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
		{
			var args = formData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(formData);
			FacebookCallbacks.Later(() => Answer(callback, Graph(query ?? "", method, args)));
		}

		public static void Feed(string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
			string picture = "", string actionName = "", string actionLink = "", string reference = "",
			Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
		{
			// No share dialog opens in this stub: the post is made at once with a made-up id,
			// while the SDK first shows the player a feed dialog.
			FacebookCallbacks.Later(() =>
			{
				if (!IsLoggedIn)
				{
					Answer(callback, new FBResult("", "(#200) The user must be signed in to post"));
					return;
				}
				string id = UserId + "_" + (++posts);
				Debug.Log("Facebook: feed post " + id + ": " + linkName + " / " + linkCaption + " / " + linkDescription + " " + link);
				var reply = new Dictionary<string, object>();
				reply["id"] = id;
				Answer(callback, new FBResult(Write(reply)));
			});
		}

		// filters: "app_users" (friends with the game), "app_non_users" (the others) or "" (all friends).
		public static void AppRequest(string message, string filters = "", string[] excludeIds = null, int? maxRecipients = null,
			string data = "", string title = "", FacebookDelegate callback = null)
		{
			FacebookCallbacks.Later(() =>
			{
				if (!IsLoggedIn)
				{
					Answer(callback, new FBResult("", "(#200) The user must be signed in to send requests"));
					return;
				}
				string error;
				Dictionary<string, object> player = FacebookPlayer.Load(out error);
				if (player == null)
				{
					Answer(callback, new FBResult("", error));
					return;
				}
				IEnumerable<Dictionary<string, object>> friends = FacebookPlayer.Friends(player).Where(f => FacebookPlayer.Text(f, "id") != "");
				if (filters == "app_users")
					friends = friends.Where(FacebookPlayer.Installed);
				else if (filters == "app_non_users")
					friends = friends.Where(f => !FacebookPlayer.Installed(f));
				if (excludeIds != null)
					friends = friends.Where(f => !excludeIds.Contains(FacebookPlayer.Text(f, "id")));
				// No friend picker appears: the request goes straight to the first matching
				// friends, up to maxRecipients, unlike the SDK's dialog, where the player chooses.
				List<Dictionary<string, object>> to = friends.Take(maxRecipients ?? int.MaxValue).ToList();
				var reply = new Dictionary<string, object>();
				if (to.Count == 0)
				{
					// with nobody to pick, the request dialog can only be cancelled
					Debug.Log("Facebook: app request \"" + title + "\" has no friend to go to");
					reply["error_code"] = "4201";
					reply["error_message"] = "User canceled the Dialog flow";
					Answer(callback, new FBResult(Write(reply)));
					return;
				}
				string names = string.Join(", ", to.Select(f => FacebookPlayer.Text(f, "name") + " (" + FacebookPlayer.Text(f, "id") + ")"));
				Debug.Log("Facebook: app request \"" + title + "\": " + message + (string.IsNullOrEmpty(data) ? "" : " [" + data + "]") + " -> " + names);
				reply["request"] = DateTime.UtcNow.Ticks.ToString();
				reply["to"] = to.Select(f => (object)FacebookPlayer.Text(f, "id")).ToList();
				Answer(callback, new FBResult(Write(reply)));
			});
		}

		static FBResult Graph(string query, HttpMethod method, Dictionary<string, string> args)
		{
			string path = query;
			int q = path.IndexOf('?');
			if (q >= 0)
			{
				foreach (string pair in path.Substring(q + 1).Split('&'))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0 && !args.ContainsKey(pair.Substring(0, eq)))
						args[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
				}
				path = path.Substring(0, q);
			}
			path = path.Trim('/').ToLowerInvariant();
			if (!IsLoggedIn)
				return new FBResult("", "(#2500) An active access token must be used to query information about the current user.");
			// The Graph API also takes POST and DELETE, but this stub answers only GET and refuses
			// the rest.
			if (method != HttpMethod.GET)
				return new FBResult("", "(#100) Only GET is answered here, not " + method + " /" + path);
			string error;
			Dictionary<string, object> player = FacebookPlayer.Load(out error);
			if (player == null)
				return new FBResult("", error);
			switch (path)
			{
				case "me":
					var me = new Dictionary<string, object>();
					foreach (KeyValuePair<string, object> field in player)
						if (field.Key != "friends")
							me[field.Key] = field.Value;
					return new FBResult(Write(me));
				case "me/friends":
					var data = new List<object>();
					foreach (Dictionary<string, object> friend in FacebookPlayer.Friends(player).Where(FacebookPlayer.Installed))
					{
						var entry = new Dictionary<string, object>(friend);
						entry["installed"] = true;
						data.Add(entry);
					}
					var friends = new Dictionary<string, object>();
					friends["data"] = data;
					return new FBResult(Write(friends));
				case "me/picture":
					// The stub returns a blank texture of the requested size rather than the
					// user's profile image.
					var picture = new Texture2D(Size(args, "width"), Size(args, "height"));
					picture.name = UserId + "_picture";
					return new FBResult("", null, picture);
				default:
					return new FBResult("", "(#803) Unknown path /" + path);
			}
		}

		static int Size(Dictionary<string, string> args, string key)
		{
			string s;
			int n;
			return args.TryGetValue(key, out s) && int.TryParse(s, out n) && n > 0 ? n : 50;
		}

		static void Answer(FacebookDelegate callback, FBResult result)
		{
			if (callback != null)
				callback(result);
		}

		static string Write(object value)
		{
			var options = new JsonSerializerOptions();
			options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
			return JsonSerializer.Serialize(value, options);
		}
	}
}
