/*
 * Runs the superstar perk-upgrade guide. It pauses combat, leads the player to the Player tab and
 * then its perks tab, has them level the same perk twice, shows a closing message, and unpauses
 * combat. Each step adds its spotlight, tap arrow and character dialog in Construct, removes them
 * in Teardown, and in Validate calls ShowNextStep once the expected action is seen. UI is found
 * through GuideManager keys for the perks panel, the perks tab button and the perk scroll. Most
 * steps return false while circuit-completed animations or the reveal-card dialog are up, and end
 * the guide with GuideFinish(false) when the player has left the expected tab or panel. The two
 * perk steps add perk points so the upgrade can be afforded.
 */
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Perks
{
	public class LetsUpgradeSuperstar : PerkUpgradeSuperstarGuideStep
	{
		public override bool Construct()
		{
			// Nothing is built and combat is not paused while any dialog is showing or queued.
			if( SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued() )
				return false;

			if( GameController.instance.postPrestigeDialog.gameObject.activeInHierarchy
				|| GameController.instance.CircuitCompletedAnimationShowing ||
			   GameController.instance.CircuitCompletedAnimationPreppedToShow ||
			   GameController.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible() )
				return false;

			// Pauses teammates, combat and opponent for the whole guide; FinalText's Teardown
			// clears all three flags again.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.CombatPaused = CombatManager.instance.OpponentPaused = true;

			// Removes any blocker still present before the spotlight is added.
			GuideManager.instance.RemoveBlocker();

			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			// Index 0 is the first BottomMenuButton; Validate waits for the Player tab to become
			// active.
			BottomMenuButton playerTabButton = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[0];
			GuideManager.instance.AddSpotlight( dialogCanvas.gameObject, playerTabButton.gameObject );
			GuideManager.instance.AddTapArrow( dialogCanvas.gameObject, playerTabButton.gameObject, new Vector3( 0, 30, 0 ) );

			CharacterDialog johnCenaDialog = GuideManager.instance.AddCharacterDialog( true, dialogCanvas.gameObject, Vector3.up * 150.0f);
			johnCenaDialog.CharacterImage.sprite = johnCenaDialog.possibleSprites[1];
			johnCenaDialog.HeaderText.GetComponent<Localize>().SetTerm( "Guide/Tutorial/Header/JohnCena" );
			johnCenaDialog.TypewriterMessageText( LocalizationManager.GetTermTranslation( "Guide/PerkUpgradeSuperstar/Message/LetsUpgrade" ) );
			johnCenaDialog.ContinueText.enabled = false;

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();
			GuideManager.instance.RemoveCharacterDialog();
			GuideManager.instance.RemoveTapArrow();
			return true;
		}

		public override bool Validate()
		{
			if( SceneSingleton<BottomMenu>.instance.ActiveTab() == BottomMenu.Tab.Player )
			{
				ShowNextStep();
				return true;
			}

			return false;
		}
	}

	public class GoToPerksTab : PerkUpgradeSuperstarGuideStep
	{
		public override bool Construct()
		{
			if( GameController.instance.CircuitCompletedAnimationShowing || GameController.instance.CircuitCompletedAnimationPreppedToShow || GameController.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible() )
				return false;

			// If the player left the Player tab between steps, the guide ends instead of
			// rebuilding this step.
			if( SceneSingleton<BottomMenu>.instance.ActiveTab() != BottomMenu.Tab.Player )
			{
				PerkGuideUpgradeSuperstar.instance.GuideFinish( false );
				return false;
			}

			var perksPanel = GuideManager.instance.ComponentForKey( "SuperstarTabPerksPanel" ) as GameObject;
			// If the perks panel is already open, the step moves straight on without adding any
			// UI.
			if( perksPanel != null && perksPanel.activeInHierarchy )
			{
				ShowNextStep();
				return true;
			}

			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			var perksTabButton = GuideManager.instance.ComponentForKey( "SuperstarTabPerksTabButton" ) as GameObject;

			GuideManager.instance.AddSpotlight( dialogCanvas.gameObject, perksTabButton.gameObject );
			GuideManager.instance.AddTapArrow( dialogCanvas.gameObject, perksTabButton.gameObject, new Vector3( 0, 30, 0 ) );

			// This dialog sits higher (260) than the one in the opening step (150).
			CharacterDialog johnCenaDialog = GuideManager.instance.AddCharacterDialog( true, dialogCanvas.gameObject, Vector3.up * 260.0f);
			johnCenaDialog.CharacterImage.sprite = johnCenaDialog.possibleSprites[1];
			johnCenaDialog.HeaderText.GetComponent<Localize>().SetTerm( "Guide/Tutorial/Header/JohnCena" );
			johnCenaDialog.TypewriterMessageText( LocalizationManager.GetTermTranslation( "Guide/PerkUpgradeSuperstar/Message/GoToPerksTab" ) );
			johnCenaDialog.ContinueText.enabled = false;

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();
			GuideManager.instance.RemoveCharacterDialog();
			GuideManager.instance.RemoveTapArrow();
			return true;
		}

		public override bool Validate()
		{
			var perksPanel = GuideManager.instance.ComponentForKey( "SuperstarTabPerksPanel" ) as GameObject;
			if( perksPanel != null && perksPanel.activeInHierarchy )
			{
				ShowNextStep();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Has the player level up the perk on the first PerkPanel under the perk scroll, adding any
	/// missing points first. It advances when that perk's level goes up.
	/// </summary>
	public class ClickDamagePerk : PerkUpgradeSuperstarGuideStep
	{
		IdleEngine.Models.Perk _perk;
		int _perkLevel;

		const float _arrowScale = 0.85f;

		public override bool Construct()
		{
			if( GameController.instance.CircuitCompletedAnimationShowing || GameController.instance.CircuitCompletedAnimationPreppedToShow || GameController.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible() )
				return false;

			var perksPanel = GuideManager.instance.ComponentForKey( "SuperstarTabPerksPanel" ) as GameObject;
			// Requires both the Player tab and an active perks panel; otherwise the guide ends.
			if( SceneSingleton<BottomMenu>.instance.ActiveTab() != BottomMenu.Tab.Player || perksPanel == null || !perksPanel.activeInHierarchy )
			{
				PerkGuideUpgradeSuperstar.instance.GuideFinish( false );
				return false;
			}

			Canvas dialogCanvas = GameController.instance.dialogCanvas;


			var perkPanelScroll = GuideManager.instance.ComponentForKey( "SuperstarTabPerkPanelScroll" ) as GameObject;
			// GetComponentInChildren returns the first PerkPanel in hierarchy order under the
			// scroll.
			var lastPerkPanel = perkPanelScroll.GetComponentInChildren<PerkPanel>();
			if( lastPerkPanel == null )
				return false;

			_perk = lastPerkPanel.Perk;
			_perkLevel = _perk.Level;

			var spotlight = GuideManager.instance.AddSpotlight( dialogCanvas.gameObject, lastPerkPanel.levelUpButton.gameObject );
			spotlight.SetSecondaryTarget( lastPerkPanel.transform as RectTransform );
			GuideManager.instance.AddTapArrow( lastPerkPanel.gameObject, lastPerkPanel.levelUpButton.gameObject, Vector3.up * 30.0f );

			var arrow = GuideManager.instance.Arrow;
			// Shrinks the arrow to 85%; Teardown multiplies by 1/0.85 to bring it back to the
			// earlier scale.
			arrow.transform.localScale *= _arrowScale;

			CharacterDialog johnCenaDialog = GuideManager.instance.AddCharacterDialog( true, dialogCanvas.gameObject, Vector3.up * 260.0f);
			johnCenaDialog.CharacterImage.sprite = johnCenaDialog.possibleSprites[1];
			johnCenaDialog.HeaderText.GetComponent<Localize>().SetTerm( "Guide/Tutorial/Header/JohnCena" );
			johnCenaDialog.TypewriterMessageText( LocalizationManager.GetTermTranslation( "Guide/PerkUpgradeSuperstar/Message/TapDMGPerkOne" ) );
			johnCenaDialog.ContinueText.enabled = false;

			double myPerkPoints = InventoryManager.instance.InventoryOfItem( "perk_point" );
			// Adds points up to the upgrade cost, rounded up. With 2 points held and a cost of 5,
			// 3 points are added; with 2.5 held, the delta of 2.5 becomes 3. RefreshUI is then
			// called on the panel.
			if( myPerkPoints < _perk.LevelUpgradeCost() )
			{
				double delta = _perk.LevelUpgradeCost() - myPerkPoints;
				InventoryManager.instance.ChangeInventory( "perk_point", Mathf.Ceil( (float)delta ) );
				lastPerkPanel.RefreshUI();
			}

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();

			var arrow = GuideManager.instance.Arrow;
			if( arrow != null )
			{
				float arrowScale = 1.0f / _arrowScale;
				arrow.transform.localScale *= arrowScale;
			}

			GuideManager.instance.RemoveCharacterDialog();
			GuideManager.instance.RemoveTapArrow();
			return true;
		}

		public override bool Validate()
		{
			// Any rise over the level recorded in Construct counts, so a single level is enough to
			// advance.
			if( _perk.Level > _perkLevel )
			{
				ShowNextStep();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Repeats ClickDamagePerk with the second message. It re-reads the perk's current level, so
	/// one more upgrade is needed to advance.
	/// </summary>
	public class ClickDamagePerkAgain : PerkUpgradeSuperstarGuideStep
	{
		IdleEngine.Models.Perk _perk;
		int _perkLevel;

		const float _arrowScale = 0.85f;

		public override bool Construct()
		{
			if( GameController.instance.CircuitCompletedAnimationShowing || GameController.instance.CircuitCompletedAnimationPreppedToShow || GameController.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible() )
				return false;

			var perksPanel = GuideManager.instance.ComponentForKey( "SuperstarTabPerksPanel" ) as GameObject;
			if( SceneSingleton<BottomMenu>.instance.ActiveTab() != BottomMenu.Tab.Player || perksPanel == null || !perksPanel.activeInHierarchy )
			{
				PerkGuideUpgradeSuperstar.instance.GuideFinish( false );
				return false;
			}

			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			var perkPanelScroll = GuideManager.instance.ComponentForKey( "SuperstarTabPerkPanelScroll" ) as GameObject;
			var lastPerkPanel = perkPanelScroll.GetComponentInChildren<PerkPanel>();
			if( lastPerkPanel == null )
				return false;

			_perk = lastPerkPanel.Perk;
			_perkLevel = _perk.Level;

			var spotlight = GuideManager.instance.AddSpotlight( dialogCanvas.gameObject, lastPerkPanel.levelUpButton.gameObject );
			spotlight.SetSecondaryTarget( lastPerkPanel.transform as RectTransform );
			GuideManager.instance.AddTapArrow( lastPerkPanel.gameObject, lastPerkPanel.levelUpButton.gameObject, Vector3.up * 30.0f );

			var arrow = GuideManager.instance.Arrow;
			arrow.transform.localScale *= _arrowScale;

			CharacterDialog johnCenaDialog = GuideManager.instance.AddCharacterDialog( true, dialogCanvas.gameObject, Vector3.up * 260.0f);
			johnCenaDialog.CharacterImage.sprite = johnCenaDialog.possibleSprites[1];
			johnCenaDialog.HeaderText.GetComponent<Localize>().SetTerm( "Guide/Tutorial/Header/JohnCena" );
			johnCenaDialog.TypewriterMessageText( LocalizationManager.GetTermTranslation( "Guide/PerkUpgradeSuperstar/Message/TapDMGPerkTwo" ) );
			johnCenaDialog.ContinueText.enabled = false;

			double myPerkPoints = InventoryManager.instance.InventoryOfItem( "perk_point" );
			// Adds points again for the next level's cost, which may differ from the first. For
			// example, a cost of 8 with 1 point held adds 7.
			if( myPerkPoints < _perk.LevelUpgradeCost() )
			{
				double delta = _perk.LevelUpgradeCost() - myPerkPoints;
				InventoryManager.instance.ChangeInventory( "perk_point", Mathf.Ceil( (float)delta ) );
				lastPerkPanel.RefreshUI();
			}

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();

			var arrow = GuideManager.instance.Arrow;
			if( arrow != null )
			{
				float arrowScale = 1.0f / _arrowScale;
				arrow.transform.localScale *= arrowScale;
			}

			GuideManager.instance.RemoveCharacterDialog();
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
	/// Shows the closing message behind a blocker and advances once the blocker is clicked.
	/// </summary>
	public class FinalText : PerkUpgradeSuperstarGuideStep
	{
		public override bool Construct()
		{
			if( GameController.instance.CircuitCompletedAnimationShowing || GameController.instance.CircuitCompletedAnimationPreppedToShow || GameController.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible() )
				return false;

			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			GuideManager.instance.AddBlocker( dialogCanvas.gameObject );

			// The multiplication by 0 makes the whole offset zero, so the dialog gets no vertical
			// offset whatever the resolution scale.
			CharacterDialog johnCenaDialog = GuideManager.instance.AddCharacterDialog( true, dialogCanvas.gameObject, Vector3.up * 0 * -1 * Constants.Screen.resolutionScaleFactor.y);
			johnCenaDialog.HeaderText.GetComponent<Localize>().SetTerm( "Guide/Tutorial/Header/JohnCena" );
			// Unlike the earlier steps, this passes the localization term itself rather than a
			// translated string.
			johnCenaDialog.TypewriterMessageTerm( "Guide/PerkUpgradeSuperstar/Message/FinalText" );

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			// Clears all three pause flags that LetsUpgradeSuperstar set.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.CombatPaused = CombatManager.instance.OpponentPaused = false;
			GuideManager.instance.RemoveBlocker();
			GuideManager.instance.RemoveCharacterDialog();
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
