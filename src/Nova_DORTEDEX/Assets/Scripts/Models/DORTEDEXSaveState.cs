/*
 * Save data kept as named buckets of JSON objects, with helpers that read and write single keys
 * inside a bucket (default "general"). The whole save can be imported or exported as one JSON
 * string, or as one JSON string per bucket for PlayFab user-data records. Timestamp, game version,
 * config schema and scope are stored as short keys in the general bucket. A save with no parseable
 * timestamp counts as empty.
 */
using System;
using System.Collections.Generic;
using PlayFab.Json;
using PlayFab.ClientModels;
using IdleEngine.Modules;
using IdleEngine.Models;

public class DORTEDEXSaveState : ISaveState
{
	/// <summary>
	/// Each key is a bucket name; each value is that bucket's key/value object.
	/// </summary>
	public Dictionary<string,JsonObject> SaveInfo = new Dictionary<string,JsonObject >();

	public DORTEDEXSaveState ()
	{
	}

	public int SchemaVersion()
	{
		return 3;
	}

	public void ImportFromString( string importString)
	{
		EditorLog.Log ( importString);

		SaveInfo = new Dictionary<string ,JsonObject>();
		// Each top-level value becomes a bucket. Because of the "as" cast, a value that is not a
		// JSON object is stored as a null bucket.
		JsonObject dict = PlayFabSimpleJson.DeserializeObject<JsonObject>(importString);
		if( dict != null)
		{
			List<string> keys = new List<string>( dict.Keys);
			for( int i = 0; i < keys.Count; ++i)
			{
				string key = keys[i];
				SaveInfo[key] = dict[key] as JsonObject;
			}
		}
	}
	
	public string  ExportToString()
	{
		string savestr = PlayFabSimpleJson.SerializeObject( SaveInfo);
		EditorLog.Log ( savestr);
		return savestr;
	}
	
	/// <summary>
	/// One record per bucket, each holding that bucket's JSON text; this is the inverse of
	/// ExportToDict.
	/// </summary>
	public void  ImportFromDict( Dictionary<string, UserDataRecord> dict)
	{
		SaveInfo = new Dictionary<string ,JsonObject>();
		List<string> labels = new List<string>( dict.Keys);
		for( int i = 0; i < labels.Count; ++i)
		{
			string label = labels[i];
			string val = dict[label].Value;

			JsonObject savestate;
			try {
				savestate = PlayFabSimpleJson.DeserializeObject<JsonObject>(val);
			}
			catch (System.Runtime.Serialization.SerializationException e) {
				EditorLog.Log("ERROR: Save import failed: " + e.Message);
				// A failure on any record clears every bucket already read and stops, so a partial
				// save is never kept. Exceptions of other types are not caught here.
				SaveInfo.Clear();
				break;
			}
			SaveInfo[label] = savestate;
		}
	}
	
	public Dictionary<string, string> ExportToDict()
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		List<string> buckets = new List<string>( SaveInfo.Keys);
		for( int i = 0; i < buckets.Count; ++i)
		{
			string bucketId = buckets[i];
			result[bucketId] = PlayFabSimpleJson.SerializeObject( SaveInfo[bucketId]);
		}
		return result;
	}

	public DateTime? GetTimeStamp()
	{
		DateTime ts;
		string tsString = this.ValueOrDefault<string>("ts", null);
		if (tsString != null && DateTime.TryParse(tsString, out ts))
		{
			// Parsing accepts any DateTime.TryParse format and the result is converted to UTC.
			// SetTimeStamp writes the round-trip "O" format so the value parses back.
			return ts.ToUniversalTime();
		}
		return null;
	}
	public void SetTimeStamp( DateTime ts)
	{
		SetValue("ts", ts.ToString("O"));
	}

	public string GetGameVersion()
	{
		string v = this.ValueOrDefault<string>("v", "0.0");
		return v;
	}
	public void SetGameVersion( string version)
	{
		SetValue("v", version);
	}

	public string GetConfigSchemaVersion()
	{
		string v = this.ValueOrDefault<string>("cs", "0");
		return v;
	}

	public void SetConfigSchemaVersion( string schema)
	{
		SetValue("cs", schema);
	}

	public string GetScope()
	{
		string v = this.ValueOrDefault<string>("s", "unknown");
		return v;
	}

	public void SetScope( string scope)
	{
		SetValue("s", scope);
	}
	
	public ISaveState CreateEmptyCopy()
	{
		return new DORTEDEXSaveState();
	}
	
	public bool IsEmpty()
	{
		// A missing or unparseable "ts" makes the save count as empty, even if other buckets hold
		// data.
		return !GetTimeStamp().HasValue;
	}
	
	public T ValueOrDefault<T>( string key, T def, string bucket = "general")
	{
		JsonObject bucketObj;
		if (!this.SaveInfo.TryGetValue(bucket, out bucketObj))
		{
			return def;
		}
		// Type conversion and defaulting are left to the config manager's EntryOrDefault.
		T result = ConfigManager.instance.EntryOrDefault<T>(bucketObj, key, def);
		return result;
	}

	public T GetValue<T>( string key, string bucket = "general")
	{
		JsonObject bucketObj;
		if (!this.SaveInfo.TryGetValue(bucket, out bucketObj))
		{
			return default(T);
		}
		object val;
		if (!bucketObj.TryGetValue(key, out val))
		{
			return default(T);
		}
		else
		{
			// A direct cast, so the stored object must already be of type T. For example, a boxed
			// long read as int throws InvalidCastException; use ValueOrDefault when conversion is
			// needed.
			return (T)val;
		}
	}
	
	public void SetValue( string key, object val, string bucket = "general")
	{
		JsonObject bucketObj;
		if (!this.SaveInfo.TryGetValue(bucket, out bucketObj))
		{
			bucketObj = new JsonObject();
			this.SaveInfo[bucket] = bucketObj;
		}
		// Passing null deletes the key; a missing bucket is still created first.
		if (val == null)
		{
			bucketObj.Remove(key);
		}
		else
		{
			bucketObj[key] = val;
		}
	}
}
