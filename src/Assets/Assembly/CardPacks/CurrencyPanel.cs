/*
 * Displays a currency reward card whose data is a CurrencyGrant, a currency name plus an amount.
 * Card names come from localization terms built from the currency name. The subtitle is a single
 * term with amount and currency tokens that are filled in when localization runs. Assigning
 * CurrencyGrant resets the subtitle term, and the callback registered in Awake then substitutes
 * the tokens.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Nodes;
using IdleEngine.Modules;

public class CurrencyGrant {
	public CurrencyGrant (string currency, double amount) {
		Currency = currency;
		Amount = amount;
	}

	/// <summary>
	/// The currency name becomes the suffix of "General/Currency/" terms, so it must match a
	/// localization key.
	/// </summary>
	public string Currency {get; protected set;}
	public double Amount {get; set;}
}

public class CurrencyPanel : CardPanel 
{		
	public Image cardImage;

  [SerializeField]
  protected Text _amountLabel;

  protected CurrencyGrant currencyGrant;

  public CurrencyGrant CurrencyGrant {
	get {return currencyGrant;}
	set {
	  currencyGrant = value;
	  if (_amountLabel != null) {
	    // Re-setting the term makes the label relocalize through OnLocalizeCardSubtitle, so the
	    // new amount appears; nothing happens when no label is assigned.
	    _amountLabel.GetComponent<Localize>().SetTerm(CardSubtitleTerm());
	  }
	}
  }

  public Text amountLabel {
    get {return _amountLabel;}
  }

  protected override void Awake()
  {
    base.Awake();

    // Awake requires _amountLabel to be assigned and to carry a Localize component.
    Localize locComponent = _amountLabel.GetComponent<Localize>();
    locComponent.LocalizeCallBack.Target = this;
    // The callback is looked up by this method name string, so renaming OnLocalizeCardSubtitle
    // silently breaks the hookup.
    locComponent.LocalizeCallBack.MethodName = "OnLocalizeCardSubtitle";

    if (cardImage == null) {
      cardImage = GetComponent<Image>();
    }
  }

  public double Amount() {
    // Requires a grant to have been assigned, since currencyGrant starts out null.
    return currencyGrant.Amount;
  }

	public override string CardNameTerm()
  {
    // For example, currency "gold" gives the term "General/Currency/gold".
    return "General/Currency/" + currencyGrant.Currency;
  }

  public override string CardSubtitleTerm()
  {
    return "General/PlusXCurrency";
  }

	public override void OnLocalizeCardSubtitle() {
    // Localization can fire before any grant is assigned, and then there are no values to
    // substitute.
    if (currencyGrant == null) {
      return;
    }

    string amount = StringFormatter.FormatValueString(currencyGrant.Amount);
    // The singular or plural form of the currency term is chosen from the amount, then translated.
    string currencyType = LocalizationManager.GetTermTranslation(StringFormatter.GetTermForPlural("General/Currency/" + currencyGrant.Currency, currencyGrant.Amount));

    // Multiple tokens, just overwrite the whole string since someplace else will be calling SetTerm on the localize component.
    Localize.MainTranslation = Localize.MainTranslation
        .Replace("{[AMOUNT]}", amount)
        .Replace("{[CURRENCY]}", currencyType);
  }

	public override object Model() {
	  return currencyGrant;
  }
}
