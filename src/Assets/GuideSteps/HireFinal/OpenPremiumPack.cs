/*
 * Guide step with no overlay that waits for the card reveal dialog to close, then hides the pack
 * purchase dialog and advances.
 */
using UnityEngine;
using IdleEngine.Utils;

namespace GuideSteps.HireFinal
{
	public class OpenPremiumPack : HireFinalStep
	{
		public OpenPremiumPack()
		{
		}

		public override bool Construct ()
		{
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			return true;
		}

		public override bool Validate ()
		{
			var revealCardDialog = Singleton<GameController>.instance.revealCardDialog.gameObject;
			// This check also runs from Construct, so if the reveal dialog is already inactive the
			// step finishes at once.
			if (revealCardDialog != null && !revealCardDialog.activeInHierarchy)
			{
				Singleton<GameController>.instance.purchasePackDialog.GetComponent<GenericDialog>().SetDialogVisible(false);
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
