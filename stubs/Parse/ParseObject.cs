// Stands in for Parse.ParseObject of the Parse client SDK: a keyed record of a class, saved to and
// fetched from the in-process store (ParseStore). Tasks are System.Threading.Tasks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		Dictionary<string, object> _data = new Dictionary<string, object>();
		readonly HashSet<string> _changed = new HashSet<string>();

		public ParseObject(string className)
		{
			ClassName = className;
		}

		internal string ClassName { get; private set; }
		public string ObjectId { get; internal set; }
		public DateTime? UpdatedAt { get; internal set; }
		public ParseACL ACL { get; set; }

		public static ParseObject Create(string className)
		{
			return className == "_User" ? new ParseUser() : new ParseObject(className);
		}

		public static ParseObject CreateWithoutData(string className, string objectId)
		{
			ParseObject result = Create(className);
			result.ObjectId = objectId;
			return result;
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}

		public object this[string key]
		{
			get { return _data[key]; }
			set { _data[key] = value; _changed.Add(key); }
		}

		public bool ContainsKey(string key)
		{
			return _data.ContainsKey(key);
		}

		public void Remove(string key)
		{
			_data.Remove(key);
			_changed.Add(key);
		}

		public T Get<T>(string key)
		{
			return (T)ConvertTo(_data[key], typeof(T));
		}

		public bool TryGetValue<T>(string key, out T value)
		{
			object stored;
			if (_data.TryGetValue(key, out stored))
			{
				try
				{
					value = (T)ConvertTo(stored, typeof(T));
					return true;
				}
				catch (Exception)
				{
				}
			}
			value = default(T);
			return false;
		}

		public Task SaveAsync()
		{
			var changes = TakeChanges();
			return Task.Run(() => Save(changes, null));
		}

		public Task<ParseObject> FetchAsync()
		{
			return Task.Run(() =>
			{
				Dictionary<string, object> record = null;
				if (ObjectId == null || !ParseStore.Load(ClassName).TryGetValue(ObjectId, out record))
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
				Apply(record);
				return this;
			});
		}

		// The keys set or removed since the last save, encoded now, on the caller's thread.
		internal Dictionary<string, object> TakeChanges()
		{
			var changes = _changed.ToDictionary(key => key, key => _data.ContainsKey(key) ? ParseStore.Encode(_data[key]) : Removed);
			_changed.Clear();
			if (ACL != null)
				changes["ACL"] = ACL.Encode();
			return changes;
		}

		internal static readonly object Removed = new object();

		// Creates the record (new id) or updates the stored one with the changed keys only.
		internal void Save(Dictionary<string, object> changes, Action<Dictionary<string, Dictionary<string, object>>> check)
		{
			DateTime now = DateTime.UtcNow;
			ParseStore.Change(ClassName, records =>
			{
				if (check != null)
					check(records);
				Dictionary<string, object> record;
				if (ObjectId == null)
				{
					string objectId = ParseStore.NewObjectId(records);
					record = new Dictionary<string, object> { { "createdAt", now.ToString("o") } };
					records[objectId] = record;
					ObjectId = objectId;
				}
				else if (!records.TryGetValue(ObjectId, out record))
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
				foreach (var change in changes)
				{
					if (change.Value == Removed)
						record.Remove(change.Key);
					else
						record[change.Key] = change.Value;
				}
				record["updatedAt"] = now.ToString("o");
			});
			UpdatedAt = now;
		}

		internal static ParseObject FromRecord(string className, string objectId, Dictionary<string, object> record)
		{
			ParseObject result = CreateWithoutData(className, objectId);
			result.Apply(record);
			return result;
		}

		// Takes the stored fields (read from disk) as this object's data.
		internal void Apply(Dictionary<string, object> record)
		{
			// The stored ACL is not read back, so objects fetched or found by a query have a null
			// ACL in this stub, unlike Parse, which hands back each object's ACL. Saving such an
			// object still keeps the stored ACL, because TakeChanges writes an ACL only when one
			// is set.
			var data = new Dictionary<string, object>();
			foreach (var field in record)
			{
				var value = field.Value as System.Text.Json.JsonElement?;
				if (field.Key == "updatedAt")
					UpdatedAt = DateTime.Parse(value.Value.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				else if (field.Key != "createdAt" && field.Key != "password" && field.Key != "ACL")
					data[field.Key] = value.HasValue ? ParseStore.Decode(value.Value) : null;
			}
			_data = data;
			_changed.Clear();
		}

		// The client's value conversion: lists and string-keyed dictionaries element by element,
		// numbers and other primitives by Convert.
		internal static object ConvertTo(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
				return value;
			if (type.IsGenericType)
			{
				Type definition = type.GetGenericTypeDefinition();
				Type[] arguments = type.GetGenericArguments();
				if ((definition == typeof(IList<>) || definition == typeof(IEnumerable<>) || definition == typeof(List<>)) && value is IList list)
				{
					var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(arguments[0]));
					foreach (object item in list)
						result.Add(ConvertTo(item, arguments[0]));
					return result;
				}
				if ((definition == typeof(IDictionary<,>) || definition == typeof(Dictionary<,>)) && arguments[0] == typeof(string) && value is IDictionary dict)
				{
					var result = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(arguments));
					foreach (DictionaryEntry entry in dict)
						result[entry.Key] = ConvertTo(entry.Value, arguments[1]);
					return result;
				}
			}
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			throw new InvalidCastException("Cannot convert " + value.GetType() + " to " + type);
		}
	}
}
