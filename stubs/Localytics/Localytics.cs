// Stand-in for the Localytics analytics SDK (LocalyticsUnity): accepts each call and logs it while LoggingEnabled is set.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LocalyticsUnity
{
	public static class Localytics
	{
		public static bool LoggingEnabled { get; set; }

		public static string CustomerId { get; set; }

		public static void TagEvent(string eventName, Dictionary<string, string> attributes, long customerValueIncrease)
		{
			string described = attributes == null ? string.Empty : string.Join(", ", attributes.Select(kv => kv.Key + "=" + kv.Value));
			Log("TagEvent " + eventName + " {" + described + "}" + (customerValueIncrease != 0 ? " value " + customerValueIncrease : string.Empty));
		}

		public static void TagScreen(string screen)
		{
			Log("TagScreen " + screen);
		}

		public static void SetCustomDimension(int dimension, string value)
		{
			Log("SetCustomDimension " + dimension + " = " + value);
		}

		public static void SetProfileAttribute(string attributeName, long attributeValue)
		{
			Log("SetProfileAttribute " + attributeName + " = " + attributeValue);
		}

		public static void SetProfileAttribute(string attributeName, string attributeValue)
		{
			Log("SetProfileAttribute " + attributeName + " = " + attributeValue);
		}

		public static void IncrementProfileAttribute(string attributeName, long attributeValue)
		{
			Log("IncrementProfileAttribute " + attributeName + " by " + attributeValue);
		}

		private static void Log(string message)
		{
			if (LoggingEnabled)
			{
				Debug.Log("Localytics: " + message + (CustomerId == null ? string.Empty : " (customer " + CustomerId + ")"));
			}
		}
	}
}
