/*
 * Keeps a record-based objective's window aligned when the tracked record falls. A negative delta
 * on the matching record shifts both the start and the target down by that amount. If the record
 * still reads below the start, both drop further by the gap, so the gain the objective requires
 * stays the same.
 */
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	public class AddFriendsObjective : RecordObjective
	{
		public AddFriendsObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex) : base(template, saved, storyIndex) {}

        

		public override void OnRecordUpdated (string id, double delta)
		{
			if(id == this.template.specifier)
			{
				if(delta < 0)
				{
					_startValue += delta;
					_targetValue += delta;
				}
				
				double curValue = AchievementManager.instance.GetRecord(this.template.specifier);
				
				if(curValue < _startValue)
				{
					double temp = _startValue - curValue;
					_startValue -= temp;
					_targetValue -= temp;
				}
			}
			
			base.OnRecordUpdated (id, delta);
		}
	}	
}
