/*
 * Builds a time-based schedule of identifiers from configuration dictionaries. Schedule sets a
 * window around the backend's current time and starts from the directly added items. For each
 * SchedulerCycle it walks cycle instances from the one containing the window start, and each
 * SchedulerCycleItem places identifiers at its start offsets through ProcessCycle,
 * ProcessCycleItem and GetNextSchedulableItem. These private methods pass the current cycle, item,
 * instance start and rotating index through fields rather than parameters, so they only work in
 * that call order. ResolveConstraints then removes overlapping items that break duplicate or count
 * limits and sorts the result by start, then priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IdleEngine.Modules;

namespace IdleEngine.Helpers
{
	/// <summary>
	/// Limits read from an item's dictionary and applied by Scheduler.ResolveConstraints among
	/// items that overlap in time; absent keys keep the field defaults.
	/// </summary>
	public class SchedulerItemConstraints
	{
		public int maxItems = 0; //0 = unconstrained
		public float duration = 0;
		/// <summary>
		/// A lower number ranks first: ResolveConstraints keeps the lowest values when it trims
		/// overlapping items.
		/// </summary>
		public int priority = 99;
		/// <summary>
		/// When false, this item is removed if an item with the same identifier that ranks ahead of
		/// it is still running at its start.
		/// </summary>
		public bool duplicateAllowed = true;
		public string circuitLimitation { get; protected set; }
		public SchedulerItemConstraints(IDictionary<string, object> dict)
		{
			object val;
            if (dict.TryGetValue("max_items", out val))
            {
                maxItems = Convert.ToInt32(val);
            }
            if (dict.TryGetValue("priority", out val))
            {
                priority = Convert.ToInt32(val);
            }
            if (dict.TryGetValue("duplicates_allowed", out val))
            {
                duplicateAllowed = Convert.ToBoolean(val);
            }
            if (dict.TryGetValue("circuit_limitation", out val))
            {
                circuitLimitation = Convert.ToString(val);
            }
            if (dict.TryGetValue("duration", out val))
            {
                duration = (float)Convert.ToDouble(val);
            }
		}
	}


	/// <summary>
	/// A Scheduler Cycle Item holds the definitions for an array of objects/durations to be scheduled when the cycle is executed. 
	/// In the simplest case, say having a cycle of 2 days and a single item with between 0 and 2 days, it would fully define a 2-day cycle.
	/// </summary>
	public class SchedulerCycleItem
	{
		public List<string> identifiers = new List<string>();
		/// <summary>
		/// Offsets from the cycle instance start, stored in seconds after the constructor applies
		/// the unit multiplier.
		/// </summary>
		public List<double> startDeltas = new List<double>();
		/// <summary>
		/// Lengths in seconds, stored as read; the constructor does not apply the delta unit to
		/// them.
		/// </summary>
		public List<double> durations = new List<double>();
		public bool retryOnFail;
		/// <summary>
		/// When true, the rotation stops once the running index reaches the end of identifiers
		/// instead of wrapping.
		/// </summary>
		public bool noWrap;
		/// <summary>
		/// This one instance is shared by reference with every SchedulerItem the scheduler
		/// generates from this cycle item.
		/// </summary>
		public SchedulerItemConstraints constraints;

		public SchedulerCycleItem(IDictionary<string, object> dict)
		{
			object val;
			if (dict.TryGetValue("retry_on_fail", out val))
			{
				retryOnFail = Convert.ToBoolean(val);
			}
			if (dict.TryGetValue("no_wrap", out val))
			{
				noWrap = Convert.ToBoolean(val);
			}
			// Retries advance the running index within one cycle instance, but the next instance
			// recomputes its index from the cycle count, so wrapped rotations can reuse
			// identifiers already tried.
			if (retryOnFail && !noWrap)
			{
				EditorLog.Log("WARNING: retryOnFail=true without noWrap will cause issues with indices being repeated");
			}

			// Start deltas default to days (86,400 seconds each); delta_unit "seconds" leaves them
			// as read. Example: a delta of 0.5 becomes 43,200 seconds.
			double deltaMultiplier = 60.0 * 60 * 24;
			if (dict.TryGetValue("delta_unit", out val) && (val as string).Equals("seconds"))
			{
				deltaMultiplier = 1;
			}
			var identifiersDict = dict["identifiers"] as IList<object>;
			for (int i = 0; i < identifiersDict.Count; i++)
			{
				identifiers.Add(identifiersDict[i] as string);
			}
			var startDeltasDict = dict["start_deltas"] as IList<object>;
			for (int i = 0; i < startDeltasDict.Count; i++)
			{
				startDeltas.Add(Convert.ToDouble(startDeltasDict[i]) * deltaMultiplier);
			}
			var durationsDict = dict["durations"] as IList<object>;
			for (int i = 0; i < durationsDict.Count; i++)
			{
				durations.Add(Convert.ToDouble(durationsDict[i]));
			}
			// Constraint keys are read from the same dictionary as the item, beside identifiers
			// and deltas.
			constraints = new SchedulerItemConstraints(dict);
		}
	}

	public class SchedulerItem
	{
		public string identifier;
		public DateTime start;
		public DateTime end;
		public SchedulerItemConstraints constraints;
		public SchedulerItem()
		{}

		public SchedulerItem(IDictionary<string, object> dict)
		{
			identifier = dict["identifier"] as string;
			// Parsed times are converted to universal time, as the cycle dates are.
			start = DateTime.Parse(dict["start"] as string).ToUniversalTime();
			end = DateTime.Parse(dict["end"] as string).ToUniversalTime();
			constraints = new SchedulerItemConstraints(dict);
		}
		
	}

	/// <summary>
	/// One repeating pattern: every cycleDays from baseDate, each cycle item places its identifiers
	/// again.
	/// </summary>
	public class SchedulerCycle
	{
		public DateTime baseDate;
		/// <summary>
		/// When present and an ISchedulable is set, ProcessCycle replaces baseDate using this data.
		/// </summary>
		public IDictionary<string, object> customBaseDate;
		public double cycleDays;
		/// <summary>
		/// Optional bounds checked against each item's start in GetNextSchedulableItem; validEnd
		/// also stops the instance loop.
		/// </summary>
		public DateTime? validStart;
		public DateTime? validEnd;
		public List<SchedulerCycleItem> cycleItems = new List<SchedulerCycleItem>();
		public SchedulerCycle(IDictionary<string, object> dict)
		{
			string val = dict["base_date"] as string;
			baseDate = DateTime.Parse(val).ToUniversalTime();
			cycleDays = Convert.ToDouble(dict["cycle_days"]);
			object tmp;
			if (dict.TryGetValue("custom_base_date", out tmp))
			{
				customBaseDate = tmp as IDictionary<string, object>;
			}
			if (dict.TryGetValue("valid_start", out tmp))
			{
				validStart = DateTime.Parse(tmp as string).ToUniversalTime();
			}
			if (dict.TryGetValue("valid_end", out tmp))
			{
				validEnd = DateTime.Parse(tmp as string).ToUniversalTime();
			}
			var dictArray = dict["items"] as IList<object>;
			for (int i = 0; i < dictArray.Count; i++)
			{
				var itemDict = dictArray[i] as IDictionary<string, object>;
				cycleItems.Add(new SchedulerCycleItem(itemDict));
			}
		}
	}

	public class Scheduler
	{
		public static bool debugOutput = false;
		/// <summary>
		/// Days before the current time that the window reaches back; cycle items ending before it
		/// are dropped.
		/// </summary>
		public double minWindowDays;
		public double maxWindowDays;
		public List<SchedulerCycle> cycles = new List<SchedulerCycle>();

		// directly added items that will be scheduled
		public List<SchedulerItem> customItems = new List<SchedulerItem>();

		private DateTime currentDate;
		private DateTime minWindowDate;
		private DateTime maxWindowDate;
		private List<SchedulerItem> scheduledItems;
		private ISchedulable scheduable;

		/// <summary>
		/// Working state for the running Schedule call, set by Schedule and ProcessCycle and read
		/// by the methods below them.
		/// </summary>
		private SchedulerCycle cycle;
		private SchedulerCycleItem cycleItem;
		private DateTime currentCycleStartDate;
		/// <summary>
		/// Running position into the identifier rotation; GetNextSchedulableItem advances it once
		/// per identifier tried.
		/// </summary>
		private int currentIndex;
		private int cyclesSinceBaseDate;
		
		public Scheduler(ISchedulable scheduable, IDictionary<string, object> dict)
		{
			this.scheduable = scheduable;
			minWindowDays = Convert.ToDouble(dict["min_window_days"]);
			maxWindowDays = Convert.ToDouble(dict["max_window_days"]);

			object val;
			if (dict.TryGetValue("cycles", out val))
			{
				var cyclesDict = val as IList<object>;
				for (int i = 0; i < cyclesDict.Count; i++)
				{
					var cycleDict = cyclesDict[i] as IDictionary<string, object>;
					cycles.Add(new SchedulerCycle(cycleDict));
				}
			}

			if (dict.TryGetValue("custom", out val))
			{
				var customDict = val as IList<object>;
				for (int i = 0; i < customDict.Count; i++)
				{
					var itemDict = customDict[i] as IDictionary<string, object>;
					customItems.Add(new SchedulerItem(itemDict));
				}
			}

			if (dict.TryGetValue("circuits", out val))
			{
				// Each scheduler with circuits replaces the shared inventory circuit list rather
				// than appending to it.
				Singleton<InventoryManager>.instance.circuitItems.Clear();
				var circuitDict = val as IList<object>;
				for (int i = 0; i < circuitDict.Count; i++)
				{
					var itemDict = circuitDict[i] as IDictionary<string, object>;
					Singleton<InventoryManager>.instance.circuitItems.Add(new SchedulerItem(itemDict));
				}
			}
		}
		
		//DO IT!
		public List<SchedulerItem> Schedule()
		{
			currentDate = Singleton<BackendManager>.instance.GetTime(true, false, false);
			// Example: with minWindowDays 7 and maxWindowDays 30, cycle items may end as far back
			// as seven days ago and start up to thirty days ahead.
			minWindowDate = currentDate.AddDays(-minWindowDays);
			maxWindowDate = currentDate.AddDays(maxWindowDays);

			// Custom items are copied in without window or validity checks but still go through
			// ResolveConstraints.
			scheduledItems = new List<SchedulerItem>(customItems);
			for (int i = 0; i < cycles.Count; i++)
			{
				cycle = cycles[i];
				ProcessCycle();
			}
			ResolveConstraints();
			return scheduledItems;
		}
		
		/// <summary>
		/// Rounds to the nearest multiple of span: adding half a span plus one tick before integer
		/// division turns 10.5 seconds past the minute into 11 with a one-second span. The result
		/// has the unspecified DateTime kind.
		/// </summary>
		public static DateTime Round(DateTime date, TimeSpan span) 
		{
			long ticks = (date.Ticks + (span.Ticks / 2) + 1) / span.Ticks;
			return new DateTime(ticks * span.Ticks);
		}

		public static DateTime Round(DateTime date)
		{
			return Round(date, TimeSpan.FromSeconds(1));
		}

		/// <summary>
		/// Truncates down to a multiple of span; the kind is unspecified here too.
		/// </summary>
		public static DateTime Floor(DateTime date, TimeSpan span) 
		{
			long ticks = date.Ticks / span.Ticks;
			return new DateTime(ticks * span.Ticks);
		}

		private void ProcessCycle()
		{
			// Overwrites the stored baseDate, so a later Schedule call passes the already-replaced
			// date as the fallback.
			if (scheduable != null && cycle.customBaseDate != null)
			{
				cycle.baseDate = scheduable.CustomBaseDate(cycle.customBaseDate, cycle.baseDate);
				if (debugOutput) { EditorLog.Log("*****Setting custom BASE DATE to "+ cycle.baseDate); }
			}

			DateTime firstCycle = cycle.baseDate;
			// Starts at the instance containing the window start. Example: window start 10.5 days
			// after baseDate with cycleDays 3 gives mod 1.5, first instance 9 days after baseDate
			// and cyclesSinceBaseDate 3. If the window starts before baseDate, the first instance
			// is baseDate with count 0.
			if (minWindowDate > cycle.baseDate)
			{
				double mod = (minWindowDate.Subtract(cycle.baseDate).TotalDays) % cycle.cycleDays;
				firstCycle = Round(minWindowDate.AddDays(-mod)); 
			}
			currentCycleStartDate = firstCycle;
			cyclesSinceBaseDate = (int)(firstCycle.Subtract(cycle.baseDate).TotalDays / cycle.cycleDays);

			if (debugOutput)
			{
				EditorLog.Log(string.Format("***Processing CYCLE: Curr Date: {0}, min/max window: {1} / {2}, firstCycle: {3}, cycles since base: {4}",
				                        DateTime.UtcNow, minWindowDate, maxWindowDate, firstCycle, cyclesSinceBaseDate));
			}
			// Instances are generated while their start is within the window end and before
			// validEnd; each advance is rounded to the second.
			while ((currentCycleStartDate <= maxWindowDate) && 
			       (!cycle.validEnd.HasValue || currentCycleStartDate < cycle.validEnd.Value))
			{
				if (debugOutput)
				{
					EditorLog.Log(string.Format("**Processing INSTANCE starting on {0}", currentCycleStartDate));
				}

				for (int i = 0; i < cycle.cycleItems.Count; i++)
				{
					cycleItem = cycle.cycleItems[i];
					ProcessCycleItem();
				}

				currentCycleStartDate = Round(currentCycleStartDate.AddDays(cycle.cycleDays));
				cyclesSinceBaseDate++;
			}
		}

		private void ProcessCycleItem()
		{
			// Each instance consumes startDeltas.Count positions, so the rotation continues across
			// instances. Example: two deltas, five identifiers and instance 3 give index 6, so
			// identifiers[1] then identifiers[2].
			currentIndex = cyclesSinceBaseDate * cycleItem.startDeltas.Count;
			// A noWrap item whose rotation is exhausted produces nothing for this and every later
			// instance.
			if (cycleItem.noWrap && currentIndex >= cycleItem.identifiers.Count)
			{
				return;
			}

			if (debugOutput)
			{
				EditorLog.Log(string.Format("*Processing ITEM with index {0}", currentIndex));
			}
			for (int i = 0; i < cycleItem.startDeltas.Count; i++)
			{
				if (cycleItem.noWrap && currentIndex >= cycleItem.identifiers.Count)
				{
					break;
				}

				DateTime startTime = Round(currentCycleStartDate.AddSeconds(cycleItem.startDeltas[i]));
				// The duration uses the index before GetNextSchedulableItem advances it, so it
				// stays that of the first identifier tried even after a retry, and it wraps
				// through durations independently of identifiers.
				DateTime endTime = Round(startTime.AddSeconds(cycleItem.durations[currentIndex % cycleItem.durations.Count]));
				SchedulerItem item = GetNextSchedulableItem(startTime, endTime);
				if (item != null)
				{
					if (debugOutput) { EditorLog.Log("...didn't bail, adding item"); }
					scheduledItems.Add(item);
				}				
			}
		}

		private SchedulerItem GetNextSchedulableItem(DateTime startTime, DateTime endTime)
		{
			// Advances the position even when the item is later rejected.
			string identifier = cycleItem.identifiers[currentIndex % cycleItem.identifiers.Count];
			currentIndex++;

			if (scheduable != null)
			{
				bool schedulable = scheduable.CanBeScheduled(identifier, startTime, endTime);
				// On rejection with retryOnFail, tries up to identifiers.Count - 1 further
				// positions in order with the same times, stopping at the end of the list for
				// noWrap items.
				if (!schedulable && cycleItem.retryOnFail)
				{
					int i = 1;
					while (!schedulable && i < cycleItem.identifiers.Count)
					{
						if (cycleItem.noWrap && currentIndex >= cycleItem.identifiers.Count)
						{
							break;
						}

						identifier = cycleItem.identifiers[currentIndex % cycleItem.identifiers.Count];
						schedulable = scheduable.CanBeScheduled(identifier, startTime, endTime);
						i++;
						currentIndex++;
					}
				}
				if (!schedulable)
				{
					return null;
				}
			}
			
			if (debugOutput)
			{
				EditorLog.Log(string.Format("Processing DELTA with start/end {0} / {1} and id {2}", startTime, endTime, identifier));
			}
			// validStart and validEnd bound the start time only; an item may run past validEnd.
			if ((cycle.validStart.HasValue && startTime < cycle.validStart.Value) || 
			    (cycle.validEnd.HasValue && startTime >= cycle.validEnd.Value))		
			{
				return null;
			}
			// Keeps any item overlapping the window, endpoints included.
			if (  endTime < minWindowDate || startTime> maxWindowDate )
			{
				return null;
			}			
			return new SchedulerItem()
			{ 
				identifier = identifier, 
				start = startTime, 
				end = endTime, 
				constraints = cycleItem.constraints
			};
		}

		/// <summary>
		/// Sweeps items by start time, keeping an active set of items still running at that start.
		/// Within the set, lower priority numbers are kept first: a later duplicate of an
		/// identifier with duplicates disallowed is removed, and the set is cut to the smallest
		/// positive maxItems among kept items. Removals also go to scheduledItems, so trimmed items
		/// never return.
		/// </summary>
		private void ResolveConstraints()
		{
			// Descending by start so the loop below, running from the end, visits ascending start.
			scheduledItems.Sort(delegate(SchedulerItem x, SchedulerItem y) {
				return y.start.CompareTo(x.start);
			});
			DateTime currentTime = DateTime.MinValue;
			var currentItems = new List<SchedulerItem>();
			for (int i = scheduledItems.Count-1; i >= 0; i--)
			{
				currentTime = scheduledItems[i].start;
				currentItems.Add(scheduledItems[i]);
				
				// An item ending exactly at currentTime no longer overlaps.
				currentItems.RemoveAll(x => x.end <= currentTime);
				currentItems.Sort(delegate(SchedulerItem x, SchedulerItem y) {
					return y.constraints.priority.CompareTo( x.constraints.priority);
				});
				var seen = new HashSet<string>();
				int counter = int.MaxValue; //no limit
				// Reading the descending-priority list backwards sees the lowest priority number
				// first, so that item wins duplicates.
				for (int j = currentItems.Count - 1; j >= 0; j--)
				{
					var item = currentItems[j];
					if (seen.Contains (item.identifier) && !item.constraints.duplicateAllowed)
					{
						if (debugOutput) { EditorLog.Log(string.Format("****CONSTRAINTS: Removing item {0} ({1}) due to dups", item.identifier, item.start)); }
					    scheduledItems.Remove(item);
					    currentItems.RemoveAt(j);
					}
					else
					{
						seen.Add(item.identifier);
						if (item.constraints.maxItems > 0)
						{
							counter = Math.Min(counter, item.constraints.maxItems);
						}
					}
				}
				currentItems.Sort(delegate (SchedulerItem x, SchedulerItem y) {
					return x.constraints.priority.CompareTo( y.constraints.priority);
				});
				// Each special_deal package among the leading active items raises the cap by one,
				// and the loop stops once j passes the raised cap. Example: cap 2 with the first
				// item a special deal gives 3. With no positive maxItems the cap stays unlimited.
				int adjustedCounter = counter;
				for (int j = 0; j < currentItems.Count; j++)
				{
					SchedulerItem item = currentItems[j];
					Package pack;
					Singleton<InventoryManager>.instance.packages.TryGetValue(item.identifier, out pack);
					if (pack != null && pack.Subcategory == "special_deal" && adjustedCounter != int.MaxValue)
					{
						adjustedCounter++;
					}
					if (j > adjustedCounter)
					{
						break;
					}
				}
				counter = adjustedCounter;
				// Active items at positions from the cap onward are removed from both lists.
				for (int j = currentItems.Count-1; j >= 0; j--)
				{
					var item = currentItems[j];
					if (j >= counter)
					{
						if (debugOutput) { EditorLog.Log(string.Format("****CONSTRAINTS: Removing item {0} ({1}) due to max N={2}", item.identifier, item.start, counter)); }
						scheduledItems.Remove(item);
						currentItems.RemoveAt(j);
					}
				}
			}
			// Final order is by start time, ties by ascending priority number.
			scheduledItems.Sort(delegate(SchedulerItem x, SchedulerItem y) {
				if (x.start.Equals(y.start))
				{
					return x.constraints.priority.CompareTo(y.constraints.priority);
				}
				return x.start.CompareTo(y.start);
			});
		}
		
		/// <summary>
		/// Logs the schedule day by day in the editor only, once Schedule has filled
		/// scheduledItems.
		/// </summary>
		public void PrintSchedule()
		{
			if (!UnityEngine.Application.isEditor)
			{
				return;
			}
			if (scheduledItems == null || scheduledItems.Count == 0)
			{
				return;
			}
			var outputBuilder = new StringBuilder();
			for (var day = scheduledItems [0].start; day < scheduledItems.GetLast ().end; day = day.AddDays(1))
			{
				outputBuilder.AppendLine(day.ToString("D"));
				for (int i = 0; i < scheduledItems.Count; i++)
				{
					SchedulerItem item = scheduledItems[i];
					DateTime nextDay = day.AddDays(1);
					if (item.start < nextDay && item.end > day)
					{
						// Times are shown only for ends falling inside the day; an item covering
						// the whole day prints its identifier alone.
						string startTime = item.start > day ? item.start.ToString("t") : string.Empty;
						string endTime = item.end < nextDay ? item.end.ToString("t") : string.Empty;
						if (!string.IsNullOrEmpty(startTime) || !string.IsNullOrEmpty(endTime))
						{
							outputBuilder.AppendLine(string.Format("{0} ({1}-{2})", item.identifier, startTime, endTime));
						}
						else
						{
							outputBuilder.AppendLine(item.identifier);
						}
					}
				}
				outputBuilder.AppendLine();
			}
			EditorLog.Log("******Schedule*******");
			EditorLog.Log(outputBuilder.ToString());
			EditorLog.Log("*************");
		}	
	}
}
