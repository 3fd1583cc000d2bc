// Stands in for JsonFx as the A* Pathfinding fork ships it (Pathfinding.Serialization.JsonFx): hands on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pathfinding.Serialization.JsonFx
{
	public static class JsonReader
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			DateParseHandling = DateParseHandling.None,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			NullValueHandling = NullValueHandling.Ignore,
			Converters = { new PlainObjectConverter () }
		};

		// An empty text gives a new T (with its field initialisers), or an empty array.
		public static T Deserialize<T> (string value)
		{
			if (string.IsNullOrEmpty (value))
				return typeof(T).IsArray ? (T)(object)Array.CreateInstance (typeof(T).GetElementType (), 0) : Activator.CreateInstance<T> ();
			return JsonConvert.DeserializeObject<T> (value, settings);
		}
	}

	public static class JsonWriter
	{
		public static string Serialize (object value)
		{
			return JsonConvert.SerializeObject (value);
		}
	}

	// A value typed object comes back as JsonFx gives it: int/long/double/string/bool,
	// Dictionary<string, object> for an object, object[] for an array.
	class PlainObjectConverter : JsonConverter
	{
		public override bool CanConvert (Type objectType) { return objectType == typeof(object); }

		public override bool CanWrite { get { return false; } }

		public override object ReadJson (Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return Plain (JToken.ReadFrom (reader));
		}

		public override void WriteJson (Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException ();
		}

		internal static object Plain (JToken t)
		{
			switch (t.Type) {
			case JTokenType.Object:
				return ((JObject)t).Properties ().ToDictionary (p => p.Name, p => Plain (p.Value));
			case JTokenType.Array:
				return t.Select (Plain).ToArray ();
			case JTokenType.Integer:
				long l = t.Value<long> ();
				return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
			default:
				return ((JValue)t).Value;
			}
		}
	}
}
