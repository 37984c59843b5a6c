/*
 * Fills the labels shown after a prestige and then plays the EpicElement effects one after
 * another. The labels are: the prestige count as a Roman numeral, the global damage bonus, the
 * player's combatant type, the perks unlocked at exactly this prestige count, the new perk level
 * cap when it changed, and the perk points earned. PresentAnimation starts the coroutine. Set
 * cachedStagesCompleted before calling it, because the perk point figure is computed from it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Assets;
using IdleEngine.Models;
using IdleEngine.Helpers;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using I2.Loc;

public class PostPrestigeDialog : MonoBehaviour {

    [SerializeField]
    Text prestigeAmountLabel;
    [SerializeField]
    Text prestigeBonusAmountLabel;
    [SerializeField]
    Text perkCapLabel;
    [SerializeField]
    Text perkUnlockLabel;
    [SerializeField]
    TextWithIcons perkPointLabel;
    [SerializeField]
    Image wrestlerTypeIcon;
    [SerializeField]
    CombatantTypeLabel playerTypeLabel;
    [SerializeField]
    private List<EpicElement> epicElements;

    /// <summary>
    /// Stages completed before the prestige, fed to PerkPointsForPrestige. At its default of 0 the
    /// label shows the points for zero stages.
    /// </summary>
    public int cachedStagesCompleted = 0;

    public void PresentAnimation() {
        StartCoroutine(PresentAnimationRoutine());
    }

    public IEnumerator PresentAnimationRoutine() {
        int numberOfPrestiges = (int)Singleton<AchievementManager>.instance.GetRecord("num_prestiges");
        string prestigeNumber = numberOfPrestiges.ToRomanNumeral();
        prestigeAmountLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", prestigeNumber);
        double globalDmg = Singleton<IdleEngine.Modules.BoostManager>.instance.GetConstantValue("global_damage", 0, null, null);
        // The "+#0%" format multiplies by 100, so 0.25 shows as "+25%", using the inventory
        // manager's culture.
        prestigeBonusAmountLabel.text = globalDmg.ToString("+#0%", Singleton<InventoryManager>.instance.GetCultureInfo());

        CombatantType type = Singleton<PlayerManager>.instance.Player.GetCombatantType();
        wrestlerTypeIcon.sprite = Singleton<SpriteManager>.instance.GetSprite(string.Format("icon-type-{0}-large", type.Identifier));
        playerTypeLabel.SetCombatantType(type);

        int numPrestiges = Singleton<PlayerManager>.instance.NumPrestiges();
        List<Perk> allPerks = Singleton<PerkManager>.instance.GetAllPerks();
        int numUnlocked = 0;
        for (int i = 0; i < allPerks.Count; i++) {
            // Only perks whose threshold equals the current prestige count exactly are counted,
            // and a threshold of 0 is excluded. At 3 prestiges with thresholds {0, 3, 3, 5}, 2
            // perks are counted.
            if (allPerks[i].UnlockThreshold > 0 && numPrestiges == allPerks[i].UnlockThreshold) {
                numUnlocked++;
            }
        }
        LocalizationParamsManager paramsMgr = perkUnlockLabel.GetComponent<LocalizationParamsManager>();
        paramsMgr.SetParameterValue("AMOUNT", string.Format("<color=#00FF00>{0}</color>", numUnlocked.FormatValueString()));
        paramsMgr.SetParameterValue("PERKS", LocalizationManager.GetTermTranslation(StringFormatter.GetTermForPlural("General/Perk", numUnlocked)));
        perkUnlockLabel.gameObject.SetActive(numUnlocked > 0);

        int levelCap = Singleton<ConfigManager>.instance.GetPerkLevelCapForPrestige(numPrestiges);
        perkCapLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", 
            string.Format("<color=#00FF00>{0}</color>", levelCap.FormatValueString()));
        // The cap label shows only after more than one prestige, and only when the cap differs
        // from the cap of the previous prestige count.
        perkCapLabel.gameObject.SetActive(numPrestiges > 1 && levelCap != Singleton<ConfigManager>.instance.GetPerkLevelCapForPrestige(numPrestiges-1));
        
        perkPointLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", 
            Singleton<PerkManager>.instance.PerkPointsForPrestige(cachedStagesCompleted).FormatValueString());

        Singleton<SpriteManager>.instance.ReplaceTextWithIcons(perkPointLabel);
        perkPointLabel.imageOffset = new Vector2(0f, -5f);

		// Every element is reset before any plays, so a repeated presentation starts from scratch.
		// The next loop skips null or inactive elements, waits 0.6 s between effects and adds 0.5
		// s at the end.
		for (int i = 0; i < epicElements.Count; i++) {
			epicElements[i].ResetStatus();
		}
        for (int i = 0; i < epicElements.Count; i++) {
			EpicElement element = epicElements[i];
			if (element == null || !element.isActiveAndEnabled) continue;
            element.BeEpic();
            yield return new WaitForSeconds(0.6f);
        }
        yield return new WaitForSeconds(0.5f);
    }

}
