/*
 * Drives the part of the perk guide that teaches spending perk points on a teammate. Each class
 * adds its spotlight, tap arrow, character dialog or blocker in Construct and removes them in
 * Teardown. In Validate it calls ShowNextStep once the player has done the expected action:
 * opening the Teammates tab, selecting a card, opening its detail dialog, levelling a perk, or
 * clicking the blocker. Steps pass data along through GuideManager keys: CardForPerkUpgrade goes
 * from SelectTeammateKofi to TeammateDetails, and the SuperstarDetailDialog entry that
 * TeammateDetails waits for is then read by UpgradePerk. A missing tab, panel or key usually ends
 * the guide with GuideFinish(false), but some of UpgradePerk's layout checks only return false.
 */
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace GuideSteps.Perks
{
	public class ExplainSpendingPoints : PerkGuideStep
	{
		public override bool Construct()
		{
			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			// Guide Menu
			BottomMenuButton perkGuideButton = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[1];
			// Spotlights the second BottomMenuButton under the bottom menu (index 1). Validate
			// then waits for the Teammates tab to become active.
			GuideManager.instance.AddSpotlight( dialogCanvas.gameObject, perkGuideButton.gameObject );
			GuideManager.instance.AddTapArrow( dialogCanvas.gameObject, perkGuideButton.gameObject, new Vector3( 0, 30, 0 ) );

			// john cena dialog
			CharacterDialog johnCenaDialog = GuideManager.instance.AddCharacterDialog( true, dialogCanvas.gameObject, Vector3.up * 150.0f);
			// Uses the sprite at index 1 of the dialog's possible sprites, the same index the
			// other guide dialogs here pick.
			johnCenaDialog.CharacterImage.sprite = johnCenaDialog.possibleSprites[1];
			johnCenaDialog.HeaderText.GetComponent<Localize>().SetTerm( "Guide/Tutorial/Header/JohnCena" );
			johnCenaDialog.TypewriterMessageText( LocalizationManager.GetTermTranslation( "Guide/Perk/Message/UsePerkPoints" ) );
			// The continue prompt is hidden because this step advances on the tab change, not on a
			// tap of the dialog.
			johnCenaDialog.ContinueText.enabled = false;

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			// Removes the three pieces Construct added: spotlight, tap arrow and character dialog.
			GuideManager.instance.RemoveSpotlight();
			GuideManager.instance.RemoveTapArrow();
			GuideManager.instance.RemoveCharacterDialog();
			return true;
		}

		public override bool Validate()
		{
			if( SceneSingleton<BottomMenu>.instance.ActiveTab() == BottomMenu.Tab.Teammates )
			{
				ShowNextStep();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Finds the first teammate whose upgrade the player can afford and spotlights its select
	/// button. It advances once that card's selection glow is active.
	/// </summary>
	public class SelectTeammateKofi : PerkGuideStep
	{
		/// <summary>
		/// The spotlighted panel's selection glow. It is looked up with includeInactive, so it is
		/// found before the card is selected, and Validate then polls its isActiveAndEnabled.
		/// </summary>
		TeammateSelectedGlow _glow;

		public override bool Construct()
		{
			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			// The step only works on the Teammates tab; on any other tab the guide ends through
			// GuideFinish(false).
			if( SceneSingleton<BottomMenu>.instance.ActiveTab( true ) != BottomMenu.Tab.Teammates )
			{
				PerkGuide.instance.GuideFinish( false );
				return false;
			}

			TeammatesTab teammatesTab = (TeammatesTab) GuideManager.instance.ComponentForKey( "TeammatesTab" );
			SupportDeckPanel teammatesPanel = teammatesTab.GetComponentInChildren<SupportDeckPanel>();
			if( teammatesPanel == null )
			{
				PerkGuide.instance.GuideFinish( false );
				return false;
			}

			double perkPointsCurrentlyHeld = InventoryManager.instance.InventoryOfItem( "perk_point", true );

			// try to find the first teammate that is up for grabs and spotlight that one
			TeammatePanel[] teammatePanels = teammatesPanel.GetComponentsInChildren<TeammatePanel>();
			TeammatePanel panelToSpotlight = null;
			// Picks the first panel in hierarchy order whose first teammate-category perk costs no
			// more than the points held. For example, with 3 points held and costs 5, 2 and 1, the
			// second panel is chosen and the loop stops.
			for( int i = 0; i < teammatePanels.Length; ++i )
			{
				var teammate = teammatePanels[i].teammate as IdleEngine.Models.Teammate;
				var perk = PerkManager.instance.GetPerksByCategory( IdleEngine.Models.Perk.PerkCategory.Teammate, teammate.Identifier )[0];
				if( perk.LevelUpgradeCost() <= perkPointsCurrentlyHeld )
				{
					panelToSpotlight = teammatePanels[i];
					if( teammate.IsKnockedOut() )
						teammate.Revive();

					break;
				}
			}

			// If no teammate's upgrade is affordable, there is nothing to spotlight, so the guide
			// ends.
			if( panelToSpotlight == null )
			{
				PerkGuide.instance.GuideFinish( false );
				return false;
			}

			TeammateSelectButton cardSelectButton = panelToSpotlight.GetComponentInChildren<TeammateSelectButton>();
			GuideManager.instance.AddSpotlight( dialogCanvas.gameObject, cardSelectButton.gameObject );
			GuideManager.instance.AddTapArrow( dialogCanvas.gameObject, panelToSpotlight.gameObject, Vector3.up * 60.0f );

			// Hands the chosen panel to TeammateDetails, which reads this key and removes it in
			// its own Teardown.
			GuideManager.instance.SetComponentForKey( "CardForPerkUpgrade", panelToSpotlight, true );
			_glow = panelToSpotlight.GetComponentInChildren<TeammateSelectedGlow>( true );

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			// Leaves the CardForPerkUpgrade key in place for the next step.
			GuideManager.instance.RemoveSpotlight();
			GuideManager.instance.RemoveTapArrow();
			return true;
		}

		public override bool Validate()
		{
			if( _glow.isActiveAndEnabled )
			{
				ShowNextStep();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Spotlights the button inside the selected card's glow. It advances once a
	/// SuperstarDetailDialog entry is registered with GuideManager.
	/// </summary>
	public class TeammateDetails : PerkGuideStep
	{
		public override bool Construct()
		{
			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			var card = GuideManager.instance.ComponentForKey( "CardForPerkUpgrade" ) as TeammatePanel;
			if( card == null )
			{
				PerkGuide.instance.GuideFinish( false );
				return false;
			}

			// Without includeInactive, this finds only an active glow, and the previous step
			// waited for the glow to be active.
			TeammateSelectedGlow glow = card.GetComponentInChildren<TeammateSelectedGlow>();
			var button = glow.GetComponentInChildren<Button>();
			var spotlight = GuideManager.instance.AddSpotlight( dialogCanvas.gameObject, button.gameObject );
			spotlight.SetSecondaryTarget( glow.transform as RectTransform );
			GuideManager.instance.AddTapArrow( dialogCanvas.gameObject, button.gameObject, Vector3.up * 30.0f );

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();
			GuideManager.instance.RemoveTapArrow();
			// Clears the panel handed over by SelectTeammateKofi now that this step has used it.
			GuideManager.instance.RemoveComponentForKey( "CardForPerkUpgrade" );
			return true;
		}

		public override bool Validate()
		{
			if( GuideManager.instance.ComponentForKey( "SuperstarDetailDialog" ) != null )
			{
				ShowNextStep();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Scrolls the detail dialog toward its perks and spotlights the level-up button of the first
	/// PerkPanel found. It advances once that perk's level rises above the level recorded here.
	/// </summary>
	public class UpgradePerk : PerkGuideStep
	{
		IdleEngine.Models.Perk _perk;
		/// <summary>
		/// The perk level at Construct time. Validate advances on any rise above it.
		/// </summary>
		int _perkLevel;

		const float _arrowScale = 0.85f;

		public override bool Construct()
		{
			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			SuperstarDetailDialog dialog = GuideManager.instance.ComponentForKey( "SuperstarDetailDialog" ) as SuperstarDetailDialog;
			if( dialog == null )
			{
				PerkGuide.instance.GuideFinish( false );
				return false;
			}

			IdleEngine.Models.Teammate teammate = dialog.Teammate;
			if( teammate == null )
			{
				PerkGuide.instance.GuideFinish( false );
				return false;
			}

			PerkCollection perkCollection = dialog.GetComponentInChildren<PerkCollection>();
			if( perkCollection == null )
				return false;

			ScrollRect scrollRect = perkCollection.GetComponentInParent<ScrollRect>();
			// A perk collection whose y is within 0.01 of zero makes the step return false without
			// adding any UI.
			if( Mathf.Abs( perkCollection.transform.localPosition.y ) < 0.01f )
				return false;

			// Moves the content by half the collection's offset, with the sign flipped. A
			// collection at y = -600 puts the content at y = 300.
			float desiredY = perkCollection.transform.localPosition.y * -0.5f;
			scrollRect.content.localPosition = new Vector3( 0, desiredY );

			PerkPanel perkPanel = perkCollection.GetComponentInChildren<PerkPanel>();
			if( perkPanel == null )
				return false;

			_perk = perkPanel.Perk;
			_perkLevel = _perk.Level;

			var spotlight = GuideManager.instance.AddSpotlight( dialogCanvas.gameObject, perkPanel.levelUpButton.gameObject );
			spotlight.SetSecondaryTarget( perkPanel.transform as RectTransform );
			// Unlike the earlier steps, the arrow is parented to the perk panel rather than the
			// dialog canvas.
			GuideManager.instance.AddTapArrow( perkPanel.gameObject, perkPanel.levelUpButton.gameObject, Vector3.up * 30.0f );

			var arrow = GuideManager.instance.Arrow;
			// Shrinks the arrow to 85%. Teardown multiplies by 1/0.85 to undo it, so a scale of
			// 1.0 becomes 0.85 and then 1.0 again.
			arrow.transform.localScale *= _arrowScale;

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();

			var arrow = GuideManager.instance.Arrow;
			// The scale is restored only if an arrow still exists, and this happens before
			// RemoveTapArrow is called.
			if( arrow != null )
			{
				float arrowScale = 1.0f / _arrowScale;
				arrow.transform.localScale *= arrowScale;
			}

			GuideManager.instance.RemoveTapArrow();
			return true;
		}

		public override bool Validate()
		{
			if( _perk.Level > _perkLevel )
			{
				ShowNextStep();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Shows a closing message behind a blocker and advances once the blocker has been clicked.
	/// </summary>
	public class WrapUp : PerkGuideStep
	{
		public override bool Construct()
		{
			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			GuideManager.instance.AddBlocker( dialogCanvas.gameObject );

			CharacterDialog johnCenaDialog = GuideManager.instance.AddCharacterDialog( true, dialogCanvas.gameObject, Vector3.up * 150.0f);
			johnCenaDialog.CharacterImage.sprite = johnCenaDialog.possibleSprites[1];
			johnCenaDialog.HeaderText.GetComponent<Localize>().SetTerm( "Guide/Tutorial/Header/JohnCena" );
			johnCenaDialog.TypewriterMessageText( LocalizationManager.GetTermTranslation( "Guide/Perk/Message/GetMorePerkPoints" ) );

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveCharacterDialog();
			GuideManager.instance.RemoveBlocker();

			// Resumes teammate and opponent combat as the guide closes.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;

			return true;
		}

		public override bool Validate()
		{
			if( GuideManager.instance.Blocker.HasBeenClicked )
			{
				ShowNextStep();
				return true;
			}

			return false;
		}
	}

}
