// Part of the stand-in of the Facebook Unity SDK: the local player and the kept sign-in.
// The player (id, name and the other /me fields, and "friends": a list of {id, name, first_name, last_name,
// installed}) is read from the JSON file that FACEBOOK_PLAYER_FILE names; without it, from Facebook/player.json
// beside the game (stubs/Facebook/player.json, copied to the output). The sign-in is kept in
// persistentDataPath/Facebook/session.json, so it lasts across launches until FB.Logout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook
{
	internal static class FacebookPlayer
	{
		internal static string FilePath()
		{
			string set = Environment.GetEnvironmentVariable("FACEBOOK_PLAYER_FILE");
			if (!string.IsNullOrEmpty(set))
				return Path.GetFullPath(set);
			string linked = Path.Combine(AppContext.BaseDirectory, "Facebook", "player.json");
			string asIs = Path.Combine(AppContext.BaseDirectory, "stubs", "Facebook", "player.json");
			return File.Exists(linked) || !File.Exists(asIs) ? linked : asIs;
		}

		// The player's fields, or null with the reason in error.
		internal static Dictionary<string, object> Load(out string error)
		{
			string path = FilePath();
			error = null;
			if (!File.Exists(path))
			{
				error = "no Facebook player file at " + path + " (set FACEBOOK_PLAYER_FILE)";
				return null;
			}
			var player = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
			if (player == null)
				error = "the Facebook player file " + path + " is not a JSON object";
			return player;
		}

		internal static string Text(Dictionary<string, object> fields, string key)
		{
			object value;
			return fields != null && fields.TryGetValue(key, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : "";
		}

		internal static IEnumerable<Dictionary<string, object>> Friends(Dictionary<string, object> player)
		{
			object list;
			if (!player.TryGetValue("friends", out list) || !(list is List<object>))
				return new Dictionary<string, object>[0];
			return ((List<object>)list).OfType<Dictionary<string, object>>();
		}

		internal static bool Installed(Dictionary<string, object> friend)
		{
			object installed;
			return friend.TryGetValue("installed", out installed) && installed is bool && (bool)installed;
		}
	}

	internal static class FacebookSession
	{
		static string SessionPath()
		{
			return Path.Combine(Application.persistentDataPath, "Facebook", "session.json");
		}

		// { user id, access token }, both "" while signed out.
		internal static string[] Read()
		{
			string path = SessionPath();
			var session = File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
			return new[] { FacebookPlayer.Text(session, "user_id"), FacebookPlayer.Text(session, "access_token") };
		}

		internal static string SignIn(string userId)
		{
			string token = "standin" + Guid.NewGuid().ToString("N");
			string path = SessionPath();
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var session = new Dictionary<string, object>();
			session["user_id"] = userId;
			session["access_token"] = token;
			File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(session));
			return token;
		}

		internal static void SignOut()
		{
			string path = SessionPath();
			if (File.Exists(path))
				File.Delete(path);
		}
	}
}
