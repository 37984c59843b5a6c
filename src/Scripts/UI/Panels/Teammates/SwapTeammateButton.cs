/*
 * A hire/swap button in one of two modes chosen in the inspector. The paid mode acts on click and
 * stays enabled only while coins cover the cost; the free mode acts after a completed ad view.
 * UpdateState sets the cost and picks a Hire or Swap label.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwapTeammateButton : MonoBehaviour 
{
	[SerializeField] private Text costText;
	[SerializeField] private Image costIcon;
	[SerializeField] private Text actionText;
	[SerializeField] private bool isFree;

	private double cost;
	private bool slotOpen;

	private Button button;

	public bool IsFree { get { return isFree; } }

	void Awake()
	{
		button = GetComponentInChildren<Button>();

		if (isFree)
			GetComponent<RequestAdViewButton>().AdViewComplete += AdViewComplete;
		else
			button.onClick.AddListener(SwapPressed);
	}

	void Update()
	{
		if (!isFree)
			button.interactable = (InventoryManager.instance.CurrentCoins(true) >= cost);
	}

	public void UpdateState(double cost, bool slotOpen)
	{
		this.cost = cost;

		if (!isFree)
		{
			costText.gameObject.SetActive(cost > 0);
			costIcon.gameObject.SetActive(cost > 0);

			if (cost > 0)
				costText.text = InventoryManager.instance.FormatValueString(cost);
		}
			
		// An open slot reads Hire and a filled one reads Swap. The free wording is used for the
		// free mode or a zero cost.
		if (slotOpen)
			actionText.GetComponent<I2.Loc.Localize>().SetTerm(isFree || cost == 0 ? "Panels/Teammates/Hire/HireForFree" : "Panels/Teammates/Hire/Hire");
		else
			actionText.GetComponent<I2.Loc.Localize>().SetTerm(isFree || cost == 0 ? "Panels/Teammates/Hire/SwapForFree" : "Panels/Teammates/Hire/Swap");
	}

	private void SwapPressed()
	{
		GetComponentInParent<HirePanel>().SwapPressed(isFree);
	}

	/// <summary>
	/// A finished ad passes the cost to ChangeCoins before swapping. The button is re-enabled
	/// whether or not the ad was watched.
	/// </summary>
	private void AdViewComplete(bool watched)
	{
		if (watched)
		{
			InventoryManager.instance.ChangeCoins(cost);
			SwapPressed();
		}
		button.interactable = true;
	}
}
