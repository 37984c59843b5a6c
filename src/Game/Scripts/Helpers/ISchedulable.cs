using System;
using System.Collections.Generic;

namespace IdleEngine.Helpers
{
	public interface ISchedulable
	{
		bool CanBeScheduled(string identifier, DateTime start, DateTime end);
		DateTime CustomBaseDate(IDictionary<string, object> config, DateTime defaultDate);
	}
}
