/*
 * Resolves sprites by name, by currency and inside text. On Awake, the inspector list of dynamic
 * sprites is indexed by sprite name; GetSprite checks that index first and otherwise loads the
 * sprite through the backend. SpriteForCurrency maps a currency code and size to fixed sprite
 * fields or named sprites, and maps loot-drop currencies to the loot table's pack image.
 * ReplaceTextWithIcons swaps icon tokens for inline quad tags, either through localization
 * parameters or by direct string replacement.
 */
using System.Collections.Generic;
using System.Text;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class SpriteManager : Singleton<SpriteManager>
{
	/// <summary>
	/// In SpriteForCurrency, coin gives the large cash sprite for both Medium and Large, while gold
	/// gives goldLargeSprite for Medium and the named item-gold sprite for Large.
	/// </summary>
	public enum SpriteSize
	{
		Icon,
		Medium,
		Large
	}

	/// <summary>
	/// Indexed by name on Awake; in the editor, OnValidate keeps it sorted by name with nulls last.
	/// </summary>
	public List<Sprite> dynamicSprites;
	public Sprite powerSprite;
	public Sprite cashSprite;
	public Sprite cashLargeSprite;
	public Sprite goldSprite;
	public Sprite goldLargeSprite;

	public Sprite cardSprite;
	public Sprite cardLargeSprite;
	public Sprite shardSprite;
	public Sprite shardLargeSprite;

	public Sprite mysteryBoxSprite;
	public Sprite mysteryBoxLargeSprite;

	/// <summary>
	/// The button sprites come in normal, highlighted and disabled triples for each size and color.
	/// </summary>
	public Sprite buttonMediumBlue;
	public Sprite buttonMediumBlueHighlighted;
	public Sprite buttonMediumBlueDisabled;

	public Sprite buttonMediumGold;
	public Sprite buttonMediumGoldHighlighted;
	public Sprite buttonMediumGoldDisabled;

	public Sprite buttonMediumGray;
	public Sprite buttonMediumGrayHighlighted;
	public Sprite buttonMediumGrayDisabled;

	public Sprite buttonMediumGreen;
	public Sprite buttonMediumGreenHighlighted;
	public Sprite buttonMediumGreenDisabled;

	public Sprite buttonMediumRed;
	public Sprite buttonMediumRedHighlighted;
	public Sprite buttonMediumRedDisabled;

	public Sprite buttonSmallBlue;
	public Sprite buttonSmallBlueHighlighted;
	public Sprite buttonSmallBlueDisabled;

	public Sprite buttonSmallGold;
	public Sprite buttonSmallGoldHighlighted;
	public Sprite buttonSmallGoldDisabled;

	public Sprite buttonSmallGray;
	public Sprite buttonSmallGrayHighlighted;
	public Sprite buttonSmallGrayDisabled;

	public Sprite buttonSmallGreen;
	public Sprite buttonSmallGreenHighlighted;
	public Sprite buttonSmallGreenDisabled;

	public Sprite buttonSmallRed;
	public Sprite buttonSmallRedHighlighted;
	public Sprite buttonSmallRedDisabled;

	public Sprite buttonTopNav;
	public Sprite buttonTopNavHighlighted;
	public Sprite buttonTopNavDisabled;

	public Sprite buttonInnerTab;
	public Sprite buttonInnerTabHighlighted;
	public Sprite buttonInnerTabDisabled;

	protected Dictionary<string, Sprite> dynamicSpriteDictionary;

    /// <summary>
    /// Maps token names to the sprite names written into quad tags; in plain text a token appears
    /// as {[KEY]}, so {[CASH_ICON]} becomes a quad named icon-cash.
    /// </summary>
    private Dictionary<string, string> iconReplacementMap = new Dictionary<string, string>{
        { "CASH_ICON", "icon-cash" },
        { "GOLD_ICON", "icon-gold" },
        { "POWER_ICON", "icon-power" },
        { "FRAGMENT_ICON", "icon-fragment" },
        { "STAR_ICON", "card-star-full@2x" },
        { "PERK_ICON", "icon-perk_point" },
        { "EVENT_ICON", "item-event_token" },
    };

    protected override void Awake()
	{	
		base.Awake();

		dynamicSpriteDictionary = new Dictionary<string, Sprite>();
		ProcessDynamicSprites();
	}

	private void ProcessDynamicSprites()
	{
		for (int i = 0; i < dynamicSprites.Count; i++)
		{
			Sprite sprite = dynamicSprites[i];

			if(sprite == null)
			{
				continue;
			}

			// Null slots are skipped, and a duplicate name overwrites the earlier entry, so the
			// later list entry wins.
			dynamicSpriteDictionary[sprite.name] = sprite;
		}

		System.GC.Collect();
	}

    private void Start()
    {
        // Releases assets that are no longer referenced once startup has run.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// A dictionary hit is returned directly. A miss loads the name under Resources/Sprites through
    /// BackendManager, and that result is returned as-is, even when null.
    /// </summary>
    public Sprite GetSprite(string spriteName)
	{
		Sprite dynSprite;
		if(dynamicSpriteDictionary.TryGetValue(spriteName, out dynSprite))
		{
			return dynSprite;
		}

		return BackendManager.instance.LoadAsset<Sprite>(string.Format("Resources/Sprites/{0}", spriteName));
	}

	public Sprite SpriteForCurrency(string currency, SpriteSize size = SpriteSize.Icon, double amount = 0)
	{
		// The prefix loot_drop- is 10 characters long, so loot_drop-abc yields table id abc. The
		// pack image is loaded under Sprites/CardPacks first, and looked up through GetSprite if
		// that load returns null.
		if (currency.StartsWith("loot_drop-"))
		{
			string lootTableId = currency.Substring(10);
			string packedSpriteName = LootTableManager.instance.GetSpriteName(lootTableId);
			Sprite lootDropSprite = BackendManager.instance.LoadAsset<Sprite>("Sprites/CardPacks/" + packedSpriteName);

			if (lootDropSprite == null)
			{
				lootDropSprite = Singleton<SpriteManager>.instance.GetSprite(packedSpriteName);
			}

			return lootDropSprite;
		}

		if (currency.Equals("coin"))
		{
            if (size == SpriteSize.Icon)
            {
                return cashSprite;
            }
            else if (size == SpriteSize.Medium)
            {
                return cashLargeSprite;
            }
            else if (size == SpriteSize.Large)
            {
                return cashLargeSprite;
            }
        }
        else if (currency.Equals("event_point"))
        {
            return SpriteManager.instance.GetSprite("item-event_token");
        }
        else if (currency.Equals(PerkManager.PerkPointCurrency))
        {
            return SpriteManager.instance.GetSprite("icon-perk_point");
		}
		else if (currency.Equals("boss_only_time"))
		{
			return SpriteManager.instance.GetSprite("icon-boss_only");
		}
		else if (currency.Equals("gold"))
		{
			if (size == SpriteSize.Icon)
			{
				return goldSprite;
			}
			else if (size == SpriteSize.Medium)
			{
				return goldLargeSprite;
			}

			return SpriteManager.instance.GetSprite("item-gold");
		}

		// Any currency not matched above gives null, and so does coin with a size outside the
		// three enum values.
		return null;
	}

    // Expects amounts in the form {[CASH_ICON]}, {[POWER_ICON]}, etc.
    // One or more of the icon amounts can be replaced and this will replace Strings like these for Sprites
    public void ReplaceTextWithIcons(TextWithIcons text)
    {
        // The keys are copied to a list so they can be walked by index.
        List<string> keys = new List<string>(iconReplacementMap.Keys);
        LocalizationParamsManager locParamsManager = text.GetComponent<LocalizationParamsManager>();

        // Text uses Localization Params Manager
        if (locParamsManager != null)
        {
            // Each token becomes a localization parameter whose value is the quad tag, so the
            // localized string decides where the icon appears.
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                // The quad tag names the sprite and is wrapped in an opaque white color tag.
                string value = string.Format("<color=\"ffffffff\"><quad name={0} /></color>", iconReplacementMap[key]);
                locParamsManager.SetParameterValue(key, value, true);
            }
        }
        // Text does not use Localization Params Manager
        else
        {
            // Without localization, every {[KEY]} occurrence in the current text is replaced, and
            // the text is reassigned once at the end.
            StringBuilder sb = new StringBuilder(text.text);
            for (int i = 0; i < keys.Count; i++)
            {
                string oldValue = "{[" + keys[i] + "]}";
                string newValue = string.Format("<color=\"ffffffff\"><quad name={0} /></color>", iconReplacementMap[keys[i]]);
                sb.Replace(oldValue, newValue);
            }

            text.text = sb.ToString();
        }
    }

	private void OnValidate()
	{
		// Editor callback that sorts by sprite name and pushes null entries to the end.
		dynamicSprites.Sort(delegate(Sprite x, Sprite y)
		{
			if (x == null)
			{
				return 1;
			}

			if (y == null)
			{
				return -1;
			}

			return x.name.CompareTo(y.name);
		});
	}
}
