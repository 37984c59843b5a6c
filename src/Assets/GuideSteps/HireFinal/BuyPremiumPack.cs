/*
 * Guide step that highlights the first option in the pack options panel registered with the guide
 * manager, and advances by one when the card reveal dialog becomes visible.
 */
using UnityEngine;
using IdleEngine.Utils;

namespace GuideSteps.HireFinal
{
	public class BuyPremiumPack : HireFinalStep
	{
		public BuyPremiumPack()
		{
		}

		public override bool Construct ()
		{
			var picker = (PurchasePackOptionsPanel)Singleton<GuideManager>.instance.ComponentForKey("PurchasePackOptionsPanel");
			var button = picker.GetComponentInChildren<PurchasePackOptionButton>();
			// Returning false before any overlay is added leaves the step unconstructed while the
			// panel has no option button.
			if (button == null)
			{
				return false;
			}
			var canvas = Singleton<GameController>.instance.dialogCanvas;
			// The arrow aims at the whole picker, while the spotlight frames only the option
			// button.
			Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, picker.gameObject, new Vector3(0,80,0));
			Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, button.gameObject, null);
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveTapArrow();
			Singleton<GuideManager>.instance.RemoveSpotlight();
			return true;
		}

		public override bool Validate ()
		{
			if (Singleton<GameController>.instance.revealCardDialog.gameObject.activeInHierarchy)
			{
				ShowNextStep(1);
				return true;
			}
			return false;
		}
	}
}
