using UnityEngine;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine.UI;

namespace IdleEngine.Guides
{
    /// <summary>
    /// Base tutorial step. Every hook does nothing and returns false until a subclass overrides it.
    /// </summary>
    public class GuideStep
	{
		public GuideStep()
		{
		}

		/// <summary>
		/// Changes the game state to show the tutorial step.
		/// </summary>
		public virtual bool Construct()
		{
			return false;
		}

		/// <summary>
		/// Restores the game state changed when the step was constructed.
		/// </summary>
		public virtual bool Teardown()
		{
			return false;
		}

		/// <summary>
		/// Validate if the game state matches the values expected for progressing the tutorial step.
		/// </summary>
		public virtual bool Validate()
		{
			return false;
		}
	}
}
