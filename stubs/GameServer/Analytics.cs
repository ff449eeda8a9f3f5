// Part of the stand-in of the game's HTTP server (see StandInServer.cs): reading an analytics event.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace GameServer
{
	public static class Analytics
	{
		// "Name {prop=value, ...}" for a JSON {"event":"Name","properties":{...}}; null when the text is
		// not such an object.
		public static string Describe(string json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					JsonElement root = doc.RootElement;
					JsonElement name;
					if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("event", out name) || name.ValueKind != JsonValueKind.String)
						return null;
					List<string> props = new List<string>();
					JsonElement properties;
					if (root.TryGetProperty("properties", out properties) && properties.ValueKind == JsonValueKind.Object)
					{
						foreach (JsonProperty prop in properties.EnumerateObject())
							props.Add(prop.Name + "=" + (prop.Value.ValueKind == JsonValueKind.String ? prop.Value.GetString() : prop.Value.GetRawText()));
					}
					return name.GetString() + " {" + string.Join(", ", props) + "}";
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}
}
