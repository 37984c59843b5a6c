using System.Collections.Generic;

namespace IdleEngine.Modules
{
	public class AppsFlyerManager : Singleton<AppsFlyerManager>
	{
		public void TrackEvent(string eventName, Dictionary<string, string> eventValues)
		{
			AppsFlyer.trackRichEvent(eventName, eventValues ?? new Dictionary<string, string>());
		}
	}
}
