/*
 * Runs the circuit-complete popup. SetUp fills in the finished circuit's number and name, finds
 * which rewards are still pending, shows only those reward rows, and restarts the epic effects.
 * After that, Update keeps the Animator's reward bools raised. The Animator calls back into the
 * public methods to fly gold and perk icons, change the reward caption, and open click windows.
 * OnClick works in two stages: while the animator allows it, a click sets Clicked to advance the
 * sequence; once the animator marks the end, a click closes the popup. SetUp must run before the
 * animation plays, because every later step reads the amounts it stores.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Modules.Util;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CircuitCompleteAnimation : MonoBehaviour
{
    /// <summary>
    /// These are the parameter names inside the localized circuit number and name terms, so they
    /// must match the placeholders in those terms.
    /// </summary>
    private const string CIRCUIT_NUM_LOC = "CircuitNum";
    private const string CIRCUIT_NAME_LOC = "CircuitName";
    private const string BR_LOC = "BR";

    [SerializeField] private Text CircuitNumberCompletedText;
    [SerializeField] private Text CircuitCompletedText;

    [SerializeField] private Animator Animator;

    [SerializeField] private float burstDuration = 0.3f;

    //Animator string parameters
    private const string ANIM_BOOL_GOLD_REWARD = "GoldReward";
    private const string ANIM_BOOL_PERK_REWARD = "PerkReward";
    private const string ANIM_BOOL_CARD_REWARD = "CardReward";
    /// <summary>
    /// OnClick raises Clicked to advance the sequence, and each present step lowers it again, so
    /// every step waits for its own click.
    /// </summary>
    private const string ANIM_BOOL_CLICKED = "Clicked";
    private const string REWARD_PARAM = "Reward";

    //Epicness
    [SerializeField]
    private List<EpicElement> epicElements;

    //Reward Display
    [SerializeField]
    private Text GoldAmountText;
    [SerializeField]
    private Text PerkAmountText;
    [SerializeField]
    private Text CardAmountText;
    [SerializeField]
    private Image GoldImage;
    [SerializeField]
    private Image PerkImage;
    [SerializeField]
    private Image PackImage;
    [SerializeField]
    private LocalizationParamsManager RewardText;

    /// <summary>
    /// TriggerCircuitAnimationComplete sets this near the end of the sequence; while it is true,
    /// OnClick closes the popup.
    /// </summary>
    private bool m_Tappable;

    /// <summary>
    /// The animator sets this through SetAllowAnimClick, and the first click that uses it clears
    /// it, so each allowance advances the animation only once.
    /// </summary>
    private bool m_AllowAnimClick;

    // Rewards
    private int goldAmount;
    private int perkAmount;
    private int packAmount;
    /// <summary>
    /// DisplayCardRewardText builds its translation term from this loot_drop key. SetUp clears the
    /// three amounts but not this name.
    /// </summary>
    private string packName = string.Empty;

    public void SetUp()
    {
        goldAmount = 0;
        perkAmount = 0;
        packAmount = 0;
        m_AllowAnimClick = false;

        this.Animator.SetBool(ANIM_BOOL_CLICKED, false);
        m_Tappable = false;

        //Set Circuit Number and Name
        CircuitsManager.CircuitConfig circuit = Singleton<CircuitsManager>.instance.GetPreviousCircuit();
        // The circuit just finished supplies the title, while the player's current circuit
        // supplies the rewards. CircuitOrder is zero-based, so order 0 is shown as 1.
        CircuitsManager.CircuitConfig circuitRewards = Singleton<CircuitsManager>.instance.PlayersCurrentCircuit;

        CircuitNumberCompletedText.GetComponent<LocalizationParamsManager>().SetParameterValue(CIRCUIT_NUM_LOC, (circuit.CircuitOrder + 1).ToString());
        CircuitCompletedText.GetComponent<LocalizationParamsManager>().SetParameterValue(CIRCUIT_NAME_LOC, circuit.LocalizedName().ToUpper());
        CircuitCompletedText.GetComponent<LocalizationParamsManager>().SetParameterValue(BR_LOC, Environment.NewLine);

        //Set Reward Details
        var rewards = circuitRewards.Rewards;

        // Only rewards still pending are counted. Keys starting with loot_drop- are packs, gold
        // and perk_point are currencies, and any other key is skipped. If there is more than one
        // loot_drop key, the last one iterated sets packAmount and packName.
        foreach (var item in rewards.Keys)
        {
            var amount = rewards[item];

            if (Singleton<CircuitsManager>.instance.HasPendingReward(item, amount))
            {
                if (item.StartsWith("loot_drop-"))
                {
                    packAmount = rewards[item];
                    packName = item;
                }
                else if (item == "gold")
                {
                    goldAmount = rewards[item];
                }
                else if (item == "perk_point")
                {
                    perkAmount = rewards[item];
                }
            }
        }

        // Each reward row is shown or hidden through the text's parent object, so its icon and
        // label switch together.
        if (this.goldAmount > 0)
        {
            this.GoldAmountText.transform.parent.gameObject.SetActive(true);
            this.GoldAmountText.text = this.goldAmount.ToString();
        }
        else
        {
            this.GoldAmountText.transform.parent.gameObject.SetActive(false);
        }

        if (this.perkAmount > 0)
        {
            this.PerkAmountText.transform.parent.gameObject.SetActive(true);
            this.PerkAmountText.text = this.perkAmount.ToString();
        }
        else
        {
            this.PerkAmountText.transform.parent.gameObject.SetActive(false);
        }

        if (this.packAmount > 0)
        {
            this.CardAmountText.transform.parent.gameObject.SetActive(true);
            // The label shows the circuit's display count rather than packAmount; packAmount only
            // decides whether the row appears.
            this.CardAmountText.text = "x" + circuitRewards.CardPacksEarnedDisplay;
            // The backend asset path is tried first, and SpriteManager is used when that load
            // gives no sprite.
            this.PackImage.sprite = Singleton<BackendManager>.instance.LoadAsset<Sprite>("Sprites/CardPacks/" + circuitRewards.CardPackRewardImage);

            if (this.PackImage.sprite == null)
            {
                this.PackImage.sprite = Singleton<SpriteManager>.instance.GetSprite(circuitRewards.CardPackRewardImage);
            }
        }
        else
        {
            this.CardAmountText.transform.parent.gameObject.SetActive(false);
        }

        // Reset all epic elements
        for (int i = 0; i < epicElements.Count; i++)
        {
            epicElements[i].ResetStatus();
        }

        //BeEpic
        for (int i = 0; i < epicElements.Count; i++)
        {
            // Every element was reset in the loop above, so effects left over from an earlier
            // showing don't carry over. Only non-null, active and enabled elements are played.
            EpicElement epicElement = epicElements[i];
            if (epicElement != null && epicElement.isActiveAndEnabled)
                epicElement.BeEpic();
        }
    }

    void Update()
    {
        this.BoolUpdater();
    }
    
    // Called by the animator
    public void PresentGoldCurrencyAnimation()
    {
        // This is the gold step. It does nothing beyond lowering Clicked when no gold is pending.
        // Otherwise the gold is added to inventory first, and the callback, which runs when the
        // floating icons finish, redeems it and removes the pending circuit reward.
        Animator.SetBool(ANIM_BOOL_CLICKED, false);
        if (this.goldAmount == 0)
        {
            return;
        }

        Singleton<InventoryManager>.instance.ChangeInventory("gold", this.goldAmount, true);

        FloatingCurrencyConfig currencyConfig = new FloatingCurrencyConfig();
        // The burst starts at the gold icon's world position, converted from its local origin.
        currencyConfig.startPosition = this.GoldImage.transform.TransformPoint(Vector3.zero);
        currencyConfig.type = FloatingCurrency.FloatingCurrencyType.Gold;
        currencyConfig.burstRadius = 2.0f;
        currencyConfig.callback = () =>
        {
            Singleton<InventoryManager>.instance.RedeemPendingCurrency("gold", this.goldAmount);

            Singleton<CircuitsManager>.instance.RemovePendingReward("gold", this.goldAmount);
            
        };
        currencyConfig.relativeStrength = 2.5f;
        currencyConfig.desiredZ = -0.5f;
        currencyConfig.burstParent = Singleton<GameController>.instance.iconLayerCanvas;
        currencyConfig.burstDuration = this.burstDuration;

        Singleton<GameController>.instance.PresentCurrencyAnimation(currencyConfig);
    }

    // Called by the animator
    public void PresentPerkCurrencyAnimation()
    {
        // This follows the same order as the gold step, applied to perk points: inventory change
        // first, then redeem and clear the pending reward in the burst callback.
        Animator.SetBool(ANIM_BOOL_CLICKED, false);
        if (this.perkAmount == 0)
        {
            return;
        }

        Singleton<InventoryManager>.instance.ChangeInventory("perk_point", this.perkAmount, true);

        FloatingCurrencyConfig currencyConfig = new FloatingCurrencyConfig();
        currencyConfig.startPosition = this.PerkImage.transform.TransformPoint(Vector3.zero);
        currencyConfig.type = FloatingCurrency.FloatingCurrencyType.PerkPoint;
        currencyConfig.burstRadius = 2.0f;
        currencyConfig.callback = () =>
        {
            Singleton<InventoryManager>.instance.RedeemPendingCurrency("perk_point", this.perkAmount);
            Singleton<CircuitsManager>.instance.RemovePendingReward("perk_point", this.perkAmount);

        };
        currencyConfig.relativeStrength = 2.5f;
        currencyConfig.desiredZ = -0.5f;
        currencyConfig.burstParent = Singleton<GameController>.instance.iconLayerCanvas;
        currencyConfig.burstDuration = this.burstDuration;

        Singleton<GameController>.instance.PresentCurrencyAnimation(currencyConfig);
    }

    /// <summary>
    /// Trigers Animator Bools
    /// </summary>
    private void BoolUpdater()
    {
        // Update calls this every frame. The bools are only ever set to true here, so each nonzero
        // reward keeps its branch enabled in the Animator.
        if (goldAmount > 0)
        {
            Animator.SetBool(ANIM_BOOL_GOLD_REWARD, true);
        }

        if (perkAmount > 0)
        {
            Animator.SetBool(ANIM_BOOL_PERK_REWARD, true);
        }

        if (packAmount > 0)
        {
            Animator.SetBool(ANIM_BOOL_CARD_REWARD, true);
        }
    }

    /// <summary>
    /// These helpers fill the caption's Reward parameter with the translated name of the reward
    /// currently on screen.
    /// </summary>
    public void DisplayGoldRewardText()
    {
        this.RewardText.SetParameterValue(REWARD_PARAM, LocalizationManager.GetTermTranslation("General/Currency/gold"), true);
    }

    public void DisplayPerkPointsRewardText()
    {
        this.RewardText.SetParameterValue(REWARD_PARAM, LocalizationManager.GetTermTranslation("General/Currency/perk_point_2"), true);
    }

    public void DisplayCardRewardText()
    {
        // The term path ends with the pack key stored by SetUp, so it only points at a real pack
        // when a pack reward was found.
        this.RewardText.SetParameterValue(REWARD_PARAM, LocalizationManager.GetTermTranslation("Config/Circuits/CircuitRewardLoot/" + this.packName), true);
    }

    /// <summary>
    /// Reward button clicked
    /// </summary>
    public void OnClick()
    {
        // Both checks run on the same click, so when both flags are set, one tap advances the
        // animation and also closes the popup.
        if (m_AllowAnimClick)
        {
            this.Animator.SetBool(ANIM_BOOL_CLICKED, true);
            m_AllowAnimClick = false;
        }

        if (m_Tappable)
        {
            Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
            // Dismissal is signalled by clearing this GameController flag; nothing in this
            // component hides the popup itself.
            Singleton<GameController>.instance.CircuitCompletedAnimationShowing = false;
        }
    }

    /// <summary>
    /// Called near end of animator animation, so that user can click button
    /// </summary>
    public void TriggerCircuitAnimationComplete()
    {
        m_Tappable = true;
    }

    /// <summary>
    /// The animator calls this to open the window in which a click advances the sequence.
    /// </summary>
    public void SetAllowAnimClick()
    {
        m_AllowAnimClick = true;
    }
}
