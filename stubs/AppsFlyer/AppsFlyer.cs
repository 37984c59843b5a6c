// Stand-in for the AppsFlyer attribution SDK: accepts each call and logs it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Debug.Log("AppsFlyer: " + eventName + Describe(eventValues));
	}

	public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> additionalParameters)
	{
		Debug.Log("AppsFlyer: validateReceipt " + price + " " + currency + Describe(additionalParameters));
	}

	private static string Describe(Dictionary<string, string> values)
	{
		if (values == null || values.Count == 0)
		{
			return string.Empty;
		}
		return " {" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
	}
}
