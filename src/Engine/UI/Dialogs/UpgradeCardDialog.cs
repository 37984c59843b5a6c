/*
 * Plays the grade-up sequence for one teammate card. UpgradeTeammate fills the card, name,
 * fragment bar and stars with the pre-upgrade state, then starts UpgradeCardRoutine, which
 * performs the real upgrade through TeammateManager and animates the result. The routine reads old
 * and new stats around that call and builds hidden stat widgets with their animations up front. It
 * then pops the card in, drains the fragment bar while counting the power label up, and animates
 * the new star. Finally it plays each widget in turn and closes after two seconds or a tap. The
 * back button stays disabled while this object is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PaperPlaneTools;
using IdleEngine.Modules;
using IdleEngine.Models;
using I2.Loc;

using UnityEngine.EventSystems;
using IdleEngine.Helpers;
using System;

public class UpgradeCardDialog : MonoBehaviour
{
	[SerializeField] private Text cardName;
	[SerializeField] private StarContainer cardStars;
	[SerializeField] private TeammatePanel teammateCard;
	[SerializeField] private FragmentBar fragmentBar;

	[SerializeField] private UpgradedStatWidget statWidgetPrefab;
	[SerializeField] private RectTransform statWidgetContainer;

	[SerializeField] private ParticleSystem cardSpecialFX;

	private CardPanel activeCard;
	private bool screenTapped = false;
    
	
    void Start()
	{
		// Trims the card used by this dialog. The grade stars and name lose their
		// AlliedCombatantStateActivator and are hidden. An active power entry is disabled and its
		// parent loses the activator; an inactive entry's parent is destroyed.
		GameObject gradeParent = teammateCard.GetComponentInChildren<TeammateGradeStars>(true).gameObject;

		if (gradeParent != null)
		{
			Destroy(gradeParent.GetComponent<AlliedCombatantStateActivator>());
			gradeParent.SetActive(false);
		}

		foreach (AlliedCombatantPower power in teammateCard.GetComponentsInChildren<AlliedCombatantPower>(true))
		{
			GameObject grandparent = power.transform.parent.gameObject;

			// The power label lookup in the routine needs at least one power entry to survive
			// here.
			if (power.isActiveAndEnabled)
			{
				power.enabled = false;
				Destroy(grandparent.GetComponent<AlliedCombatantStateActivator>());
			}
			else
			{
				Destroy (grandparent);
			}
		}

		GameObject nameParent = teammateCard.GetComponentInChildren<AlliedCombatantName>().gameObject;

		if (nameParent != null)
		{
			Destroy(nameParent.GetComponent<AlliedCombatantStateActivator>());
			nameParent.SetActive(false);
		}
	}


	private void OnEnable()
	{
        // Paired with OnDisable, so the back button is off exactly while this object is active,
        // including the whole animation.
        Singleton<BackButtonManager>.instance.backButtonEnabled = false;
	}

	private void OnDisable()
	{
        Singleton<BackButtonManager>.instance.backButtonEnabled = true;
	}

	public void ScreenTapped()
	{
		// Set by a tap to cut short the final two-second wait in UpgradeCardRoutine.
		screenTapped = true;
	}

	public void UpgradeTeammate(Teammate teammate)
	{
		teammateCard.SetTeammate(teammate);

		gameObject.SetActive(true);

		teammateCard.gameObject.SetActive(true);
		activeCard = teammateCard;

		cardName.GetComponent<Localize>().SetTerm(teammate.GetNameTerm());
		// The bar and stars show the state before the upgrade; the routine applies the upgrade a
		// frame later and then drains the bar.
		fragmentBar.SetValue(teammate.Fragments, teammate.FragmentsForNextGrade());

		cardStars.SetStarCount(activeCard.CardGrade());


		// activeCard is only ever assigned teammateCard, so the routine always takes its teammate
		// branch.
		StartCoroutine(UpgradeCardRoutine(activeCard));
	}

	private IEnumerator UpgradeCardRoutine(CardPanel upgradedCard)
	{
		// Give everything a chance to set itself up
		yield return null;

        // Clear out any existing stat widgets
        statWidgetContainer.DestroyAllChildren();

        fragmentBar.gameObject.SetActive(true);

        Teammate teammate = null;

        List<UpgradedStatWidget> newStatWidgets = new List<UpgradedStatWidget>();
        List<IEnumerator> statRoutines = new List<IEnumerator>();

        // These stay at zero or null unless the teammate branch runs; a null powerLabel later
        // selects the fragment-only drain loop.
        int usedFragments = 0;

        double currentPower = 0;
        double newPower = 0;

        Text powerLabel = null;

        AudioManager.instance.PlayBackgroundClip(AudioManager.instance.cardUpgrade, false, 0.5f);

        // For Teammates, handle the various upgrades to their stats and add labels.
        if (activeCard == teammateCard)
        {
			teammate = teammateCard.teammate as Teammate;
			// Old damage, health and power are read under ApplySpeculative with the current level,
			// grade and fragments, and undone with the same values before the real upgrade.
			int lvl = teammate.Level, grd = teammate.Grade, frags = teammate.Fragments;
			List<Teammate> bonds = teammate.ApplySpeculative(lvl, grd, frags);
			double oldDamage = teammate.Damage();
			double oldHealth = teammate.TotalHealth ();
			currentPower = teammate.CalculatePower(true);
			teammate.UnApplySpeculative(bonds, lvl, grd, frags);
            // Make sure our shading of star icons is right
            usedFragments = teammate.FragmentsForNextGrade();
			// The real upgrade happens here. usedFragments was read just before it, so it holds
			// the cost of the grade just bought.
			TeammateManager.instance.UpgradeTeammate(teammateCard.teammate as Teammate);
			// New values are read the same way, now with the post-upgrade level, grade and
			// fragments.
			bonds = teammate.ApplySpeculative(teammate.Level, teammate.Grade, teammate.Fragments);
			double newDamage = teammate.Damage();
			double newHealth = teammate.TotalHealth ();
            newPower = teammate.CalculatePower(true);
			teammate.UnApplySpeculative(bonds, teammate.Level, teammate.Grade, teammate.Fragments);
			

            // Widgets are created without a parent and inactive; they move into the container and
            // appear only after the star animation.
            UpgradedStatWidget damageWidget = GameObject.Instantiate<UpgradedStatWidget>(statWidgetPrefab);

            damageWidget.gameObject.SetActive(false);
            damageWidget.SetStatTerm("Dialogs/UpgradeCard/Damage");
            newStatWidgets.Add(damageWidget);
            // This only creates the routine; its body, including setting the label, runs when it
            // is yielded later. The second argument is the gain, e.g. 120 to 150 damage passes 120
            // and 30.
            statRoutines.Add(damageWidget.AnimateValueRoutine(oldDamage, newDamage - oldDamage));

            UpgradedStatWidget hitpointsWidget = GameObject.Instantiate<UpgradedStatWidget>(statWidgetPrefab);

            hitpointsWidget.gameObject.SetActive(false);
            hitpointsWidget.SetStatTerm("Dialogs/UpgradeCard/Hitpoints");
            newStatWidgets.Add(hitpointsWidget);
            statRoutines.Add(hitpointsWidget.AnimateValueRoutine(oldHealth, newHealth - oldHealth));

            // Perk caps are indexed by grade; grd still holds the grade from before the upgrade.
            int oldPerkCap = ConfigManager.instance.PerkLevelCapByGrade[grd];
            int newPerkCap = ConfigManager.instance.PerkLevelCapByGrade[teammate.Grade];

            // No perk cap row is added when the old cap is 0 or lower.
            if (oldPerkCap > 0)
            {
                UpgradedStatWidget perkCapWidget = GameObject.Instantiate<UpgradedStatWidget>(statWidgetPrefab);

                perkCapWidget.gameObject.SetActive(false);
                perkCapWidget.SetStatTerm("Dialogs/UpgradeCard/PerkCap");
                newStatWidgets.Add(perkCapWidget);

                // A new cap of 0 or 9999 shows the PerkCapMax text with only a fade-in, instead of
                // a counted increase.
                if (newPerkCap != 0 && newPerkCap != 9999)
                    statRoutines.Add(perkCapWidget.AnimateValueRoutine(oldPerkCap, newPerkCap - oldPerkCap));
                else
                {
                    perkCapWidget.SetStatValue(LocalizationManager.GetTermTranslation("Dialogs/UpgradeCard/PerkCapMax"));
                    statRoutines.Add(perkCapWidget.AnimateIn());
                }
            }

            // Go over each slot unlock for this teammate and display it if they just unlocked a new one
            for (int i = 0; i < ConfigManager.instance.PerkSlotUnlocksByGrade.Count; ++i)
            {
                // Each index is a perk slot. Only the first slot whose unlock grade equals the new
                // grade is considered, and the loop stops there whether or not a perk exists for
                // it.
                if (ConfigManager.instance.PerkSlotUnlocksByGrade[i] != teammate.Grade)
                    continue;

                List<Perk> unlockedPerks = PerkManager.instance.GetPerksByCategory(Perk.PerkCategory.Teammate, teammate.Identifier);

                // The teammate's perk list must reach slot i for that perk's description to be
                // shown.
                if (unlockedPerks.Count > i)
                {
                    UpgradedStatWidget perkUnlockedWidget = GameObject.Instantiate<UpgradedStatWidget>(statWidgetPrefab);

                    perkUnlockedWidget.gameObject.SetActive(false);
                    perkUnlockedWidget.SetStatTerm("Dialogs/UpgradeCard/PerkUnlocked");
                    newStatWidgets.Add(perkUnlockedWidget);

                    perkUnlockedWidget.SetStatValue(unlockedPerks[i].Description());
                    statRoutines.Add(perkUnlockedWidget.AnimateIn());
                }

                break;
            }

            // includeInactive finds the label even while hidden; it first shows the old power and
            // counts up during the drain.
            powerLabel = teammateCard.GetComponentInChildren<AlliedCombatantPower>(true).GetComponent<Text>();

            Debug.LogFormat("Old power is {0}, new is {1}", currentPower, newPower);
            powerLabel.text = StringFormatter.FormatValueString(currentPower);
        }

        // Animate the card showing up
        Vector3 tinyScale = Vector3.one * 0.01f;
		// The card starts squashed to 1% width. The name, stars and fragment bar start at 1% size,
		// with the name 60 units below its place.
		Vector3 narrowScale = new Vector3(0.01f, 1, 1);
		
		float duration = 10f;
		float elapsed = 0f;

		Vector3 nameOrigTransform = cardName.transform.localPosition;
		Vector3 nameLowTransform = nameOrigTransform - new Vector3(0, 60,0);

		cardName.transform.localScale = tinyScale;
		cardName.transform.localPosition = nameLowTransform;

		cardStars.transform.localScale = tinyScale;
		
		activeCard.transform.localScale = narrowScale;
		
		fragmentBar.transform.localScale = tinyScale;


		// Each tween grows its part back to full size over 0.5 s with a BackOut ease; the name
		// also rises back to its original position.
		GoTween animateNameTween = new GoTween(cardName.transform, 0.5f, new GoTweenConfig()
			.localPosition(nameOrigTransform)
			.scale(Vector3.one)
			.setEaseType(GoEaseType.BackOut));

		GoTween animateStarsTween = new GoTween(cardStars.transform, 0.5f, new GoTweenConfig()
			.scale(Vector3.one)
			.setEaseType(GoEaseType.BackOut));

		GoTween animateCardTween = new GoTween(activeCard.transform, 0.5f, new GoTweenConfig()
			.scale(Vector3.one).setEaseType(GoEaseType.BackOut));

		GoTween animateFragTween = new GoTween(fragmentBar.transform, 0.5f, new GoTweenConfig()
			.scale(Vector3.one)
			.setEaseType(GoEaseType.BackOut));

		Go.addTween(animateFragTween);

		bool flowDone = false;
		GoTweenFlow phase1Flow = new GoTweenFlow();

		// The flow starts the card first, the stars 0.05 s later, and the name and fragment bar at
		// 0.1 s. A timeScale of 1.3 runs the whole flow faster.
		phase1Flow.insert(0, animateCardTween);
		phase1Flow.insert(0.05f, animateStarsTween);
		phase1Flow.insert(0.1f, animateNameTween);
        phase1Flow.insert(0.1f, animateFragTween);
        (phase1Flow).autoRemoveOnComplete = true;
		// The handler raises a local flag that the loop below polls each frame, so the routine
		// waits for the whole flow to finish.
		phase1Flow.setOnCompleteHandler((x) => { flowDone = true; });
		phase1Flow.timeScale = 1.3f;
		phase1Flow.play();

		while (!flowDone)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.25f);

		// Now that the card is complete, do a little magic as we tick down the fragments
		
		// determine how many steps we should use in our rolling down the fragments
		int newGrade = activeCard.CardGrade();

        // Capped at 25 steps: 10 used fragments give 10 steps, and any amount from 25 up gives 25.
        int numberOfSteps = Mathf.Min(usedFragments, 25);

		GoTweenConfig vibrate = new GoTweenConfig();
		vibrate.shake(new Vector3(3, 5), GoShakeType.Position);
        // The shake ping-pongs for one 0.1 s iteration per step and is completed explicitly once
        // the drain loop ends.
        vibrate.setIterations(numberOfSteps, GoLoopType.PingPong);
        vibrate.onComplete(x => {});

		GoTweenChain vibrateObj = new GoTweenChain();
        vibrateObj.append(new GoTween(activeCard.rectTransform, 0.1f, vibrate));

		vibrateObj.play();

        int remainingFrags = usedFragments;

        // If we ere animating the power label, do it
        if (powerLabel != null)
        {
            // Integer division happens before rounding. With 10 used fragments and 10 steps, each
            // frame removes one fragment and adds a tenth of the power gain to the label.
            int step = Mathf.Max(1, Mathf.RoundToInt(usedFragments / numberOfSteps));
            double powerStep = (newPower - currentPower) / numberOfSteps;

            powerLabel.color = Color.green;

            for(int i = 0; i < numberOfSteps; i++)
            {
                remainingFrags -= step;

                if (remainingFrags < 0)
                    step += -remainingFrags;

                fragmentBar.ChangeValue(-step);
                powerLabel.text = StringFormatter.FormatValueString(currentPower + ((i + 1) * powerStep));

                // Each frame spawns an FXCardUpgrade2 effect parented to the card, at a random
                // point inside the card's rect.
                GameObject starFX = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/FX/FXCardUpgrade2"));

                starFX.transform.SetParent(activeCard.transform);

                Rect cardSize = activeCard.rectTransform.rect;

                starFX.transform.localPosition = new Vector2(UnityEngine.Random.Range(cardSize.width * -0.5f, cardSize.width * 0.5f), UnityEngine.Random.Range(cardSize.height * -0.5f, cardSize.height * 0.5f));

                yield return null;
            }
            yield return new WaitForSeconds(0.1f);

            powerLabel.color = Color.white;
        }
        else
        {
            // This loop advances by fragments rather than by steps. For example, 60 used fragments
            // give steps of 60 / 25 = 2 over 30 frames, draining the bar to zero.
            int step = Mathf.Max(1, Mathf.RoundToInt(usedFragments / numberOfSteps));

            for (int i = 0; i < usedFragments; i += step)
            {
                remainingFrags -= step;

                if (remainingFrags < 0)
                    step += -remainingFrags;

                fragmentBar.ChangeValue(-step);

                GameObject starFX = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/FX/FXCardUpgrade2"));

                starFX.transform.SetParent(activeCard.transform);

                Rect cardSize = activeCard.rectTransform.rect;

                starFX.transform.localPosition = new Vector2(UnityEngine.Random.Range(cardSize.width * -0.5f, cardSize.width * 0.5f), UnityEngine.Random.Range(cardSize.height * -0.5f, cardSize.height * 0.5f));

                yield return null;
            }
        }

		// Stop the vibration
		vibrateObj.complete();

		
		// Restore the card's muted position (its position vibrates a little)
		activeCard.transform.localPosition = Vector3.zero;


		// Show our grade up achievement
		yield return cardStars.AnimateStar(newGrade);
        // The star animation above runs as a nested coroutine, so this pause begins only after it
        // ends; newGrade was read after the upgrade.
        yield return new WaitForSeconds(0.2f);

        // Animate all of our new stat widgets into place
        for (int i = 0; i < newStatWidgets.Count; ++i)
        {
            // Widgets play strictly one after another. Each is parented without keeping its world
            // position, shown, and its stored routine is yielded to completion before the next.
            UpgradedStatWidget widget = newStatWidgets[i];

            // First, re-parent it to the widget container
            widget.transform.SetParent(statWidgetContainer, false);
            widget.gameObject.SetActive(true);

            // Now animate it in
            yield return statRoutines[i];
        }

		// Set to inactive
		elapsed = 0f;
		// The dialog stays up for 2 s of scaled time or until a tap. The flag is cleared first, so
		// taps during the animation do not skip this wait.
		duration = 2f;
		screenTapped = false;
		while (elapsed < duration && !screenTapped)
		{
			elapsed += Time.deltaTime;
			yield return null;
		}

		screenTapped = false;
		// Deactivating runs OnDisable, which re-enables the back button; the flag is cleared again
		// for the next upgrade.
		gameObject.SetActive(false);
	}
}
