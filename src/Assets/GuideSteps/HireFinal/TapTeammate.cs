/*
 * Guide step that spotlights a teammate card in the first section of the teammates tab and
 * advances when that tab's hire panel is active.
 */
using UnityEngine;
using IdleEngine.Utils;
using IdleEngine.Widgets;

namespace GuideSteps.HireFinal
{
	public class TapTeammate : HireFinalStep
	{
		public TapTeammate()
		{
		}

		public override bool Construct ()
		{
			var canvas = Singleton<GameController>.instance.dialogCanvas;
			// Obtain the free pack's teammate in the first card section panel, or else its first teammate
			var teammatesTab = (TeammatesTab)Singleton<GuideManager>.instance.ComponentForKey("TeammatesTab");
			var sections = teammatesTab.GetComponentsInChildren<CardCollectionSection>();
			var panels = sections[0].GetComponentsInChildren<TeammatePanel>();
			TeammatePanel firstHireable = panels[0];
			// The scan stops at the first panel whose teammate identifier equals FREE_WRESTLER_ID,
			// the wrestler that TapPremiumPack rigs as loot. With no match, panels[0] stays
			// selected.
			for (int panelIndex = 0; panelIndex < panels.Length; panelIndex ++)
			{
				if (panels[panelIndex].teammate.Identifier == TapPremiumPack.FREE_WRESTLER_ID)
				{
					// preferred teammate, break
					firstHireable = panels[panelIndex];
					break;
				}
			}
			var imageButton = firstHireable.GetComponentInChildren<AlliedCombatantImage>();

			// The spotlight frames only the card image with the card-mask texture, while the arrow
			// points at the whole panel.
			Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, imageButton.gameObject, Singleton<SpriteManager>.instance.GetSprite("card-mask").texture);
			Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, firstHireable.gameObject, new Vector3(0,30,0)); 
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveSpotlight();
			Singleton<GuideManager>.instance.RemoveTapArrow();
			return true;
		}

		public override bool Validate ()
		{
			var teammatesTab = (TeammatesTab)Singleton<GuideManager>.instance.ComponentForKey("TeammatesTab");
			if (teammatesTab.hirePanel.gameObject.activeInHierarchy)
			{
				ShowNextStep(1);
				return true;
			}
			return false;
		}
	}
}
