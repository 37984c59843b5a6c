using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace IdleEngine.Models
{
	public interface ISaveState
	{
		int SchemaVersion();
		void ImportFromString(string importString);
		string ExportToString();
		void ImportFromDict(Dictionary<string, UserDataRecord> dict);
		Dictionary<string, string> ExportToDict();
		DateTime? GetTimeStamp();
		void SetTimeStamp(DateTime ts);
		string GetGameVersion();
		void SetGameVersion(string version);
		void SetConfigSchemaVersion(string schema);
		void SetScope(string scope);
		ISaveState CreateEmptyCopy();
		T ValueOrDefault<T>(string key, T defaultValue = default(T), string bucket = "general");
		void SetValue(string key, object value, string bucket = "general");
	}
}
