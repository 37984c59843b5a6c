/*
 * Record of one item use: item id, amount consumed and optional time. It converts to and from a
 * dictionary with short keys for JSON storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class ItemUseLog
{
	public ItemUseLog(string itemID, double amountConsumed, DateTime? timestamp = null)
	{
		this.itemID = itemID;
		this.amountConsumed = amountConsumed;
		this.timestamp = timestamp;
	}

	public DateTime? timestamp;
	public string itemID;
	public double amountConsumed;

	public override string ToString ()
	{
		return string.Format ("[ItemUseLog]: Used {0} {1} times at {2}", 
			this.itemID, this.amountConsumed, this.timestamp.HasValue ? timestamp.Value.ToString("O") : "unknown");
	}

	private const string ITEM_ID_KEY = "i";
	private const string AMOUNT_CONSUMED_KEY = "ac";
	private const string TIMESTAMP_KEY = "ts";

	/// <summary>
	/// The timestamp key is omitted when there is no time, which FromJsonDict reads back as null.
	/// </summary>
	public Dictionary<string, object> ToJsonDict ()
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		result[ITEM_ID_KEY] = itemID;
		result[AMOUNT_CONSUMED_KEY] = amountConsumed;
		if (timestamp.HasValue)
		{
			result[TIMESTAMP_KEY] = timestamp.Value.ToString("O");
		}
		return result;
	}

	/// <summary>
	/// Missing keys fall back to a null id, an amount of 0 and no time. A timestamp string that
	/// does not parse also gives no time. A non-string id or timestamp value makes its cast throw.
	/// </summary>
	public static ItemUseLog FromJsonDict (IDictionary<string, object> dict)
	{
		// Error defaults
		string itemID = null;
		double amountConsumed = 0;
		DateTime? timestamp = null;

		// Safe conversions
		object val;
		if (dict.TryGetValue(ITEM_ID_KEY, out val)) 
		{
			itemID = (string)val;
		}
		if (dict.TryGetValue(AMOUNT_CONSUMED_KEY, out val)) 
		{
			amountConsumed = Convert.ToDouble(val);
		}
		if (dict.TryGetValue(TIMESTAMP_KEY, out val))
		{
			string timestamp_str = (string)val;
			DateTime parsed;
			if (DateTime.TryParse(timestamp_str, out parsed))
			{
				timestamp = parsed;
			}
		}

		return new ItemUseLog(itemID, amountConsumed, timestamp);
	}
}
