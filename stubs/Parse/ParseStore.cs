// Stands in for the Parse backend server (objects, users, files): a small in-process store, one JSON
// file per class under <persistentDataPath>/ParseStore/ and saved files under ParseStore/files/.
// Each class file maps objectId -> fields; pointers and files are kept as {"__type": ...} records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Parse
{
	internal static class ParseStore
	{
		internal static volatile bool initialised;
		static readonly object gate = new object();
		static readonly Random random = new Random();

		static string folder { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "ParseStore"); } }

		internal static Dictionary<string, Dictionary<string, object>> Load(string className)
		{
			lock (gate)
			{
				string path = Path.Combine(folder, className + ".json");
				if (!File.Exists(path))
					return new Dictionary<string, Dictionary<string, object>>();
				return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, object>>>(File.ReadAllText(path));
			}
		}

		// Runs a change on a class's records and writes them back, all under one lock.
		internal static void Change(string className, Action<Dictionary<string, Dictionary<string, object>>> change)
		{
			lock (gate)
			{
				var records = Load(className);
				change(records);
				Directory.CreateDirectory(folder);
				File.WriteAllText(Path.Combine(folder, className + ".json"), JsonSerializer.Serialize(records));
			}
		}

		internal static List<ParseObject> All(string className)
		{
			return Load(className).Select(kv => ParseObject.FromRecord(className, kv.Key, kv.Value)).ToList();
		}

		internal static string NewObjectId(Dictionary<string, Dictionary<string, object>> records)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			string id;
			do
			{
				lock (random)
					id = new string(Enumerable.Range(0, 10).Select(_ => chars[random.Next(chars.Length)]).ToArray());
			} while (records.ContainsKey(id));
			return id;
		}

		internal static string SaveFile(string name, byte[] data)
		{
			string filesFolder = Path.Combine(folder, "files");
			Directory.CreateDirectory(filesFolder);
			string path = Path.Combine(filesFolder, Guid.NewGuid().ToString("N") + "-" + name);
			File.WriteAllBytes(path, data);
			return path;
		}

		// A string field of a stored record (as read from disk), or null.
		internal static string Text(Dictionary<string, object> record, string key)
		{
			object value;
			return record.TryGetValue(key, out value) && value is JsonElement e && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
		}

		// Game value -> plain JSON-able value.
		internal static object Encode(object value)
		{
			if (value is ParseFile file)
				return new Dictionary<string, object> { { "__type", "File" }, { "name", file.Name }, { "url", file.Url != null ? file.Url.ToString() : null } };
			if (value is ParseObject obj)
				return new Dictionary<string, object> { { "__type", "Pointer" }, { "className", obj.ClassName }, { "objectId", obj.ObjectId } };
			if (value is IDictionary dict)
			{
				var result = new Dictionary<string, object>();
				foreach (DictionaryEntry entry in dict)
					result[(string)entry.Key] = Encode(entry.Value);
				return result;
			}
			if (value is IEnumerable list && !(value is string))
				return list.Cast<object>().Select(Encode).ToList();
			return value;
		}

		// Stored JSON -> value as the client hands it out: Dictionary<string, object>, List<object>,
		// long or double, string, bool, null, a ParseObject pointer or a ParseFile.
		internal static object Decode(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var fields = e.EnumerateObject().ToDictionary(p => p.Name, p => Decode(p.Value));
					object type;
					if (fields.TryGetValue("__type", out type) && (string)type == "Pointer")
						return ParseObject.CreateWithoutData((string)fields["className"], (string)fields["objectId"]);
					if (fields.TryGetValue("__type", out type) && (string)type == "File")
						return new ParseFile((string)fields["name"], fields["url"] != null ? new Uri((string)fields["url"]) : null);
					return fields;
				case JsonValueKind.Array:
					return e.EnumerateArray().Select(Decode).ToList();
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		internal static bool IsNumber(object o)
		{
			return o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint || o is long || o is ulong
				|| o is float || o is double || o is decimal;
		}

		// Equality as a query sees it: numbers by value, objects by class and id.
		internal static bool SameValue(object a, object b)
		{
			if (IsNumber(a) && IsNumber(b))
				return Convert.ToDouble(a) == Convert.ToDouble(b);
			if (a is ParseObject pa && b is ParseObject pb)
				return pa.ClassName == pb.ClassName && pa.ObjectId == pb.ObjectId;
			return Equals(a, b);
		}
	}
}
