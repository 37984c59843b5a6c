/*
 * Fills one listing row from a circuit's config: title, icon, a circuit number starting at 1,
 * entry text, superstar teammate unlocks, and the gold, perk and pack rewards. SetUp is the only
 * entry point. It works out whether the circuit is attained before building anything, passes that
 * flag to each superstar entry, and ends by handing it to SetCircuitAttained to gray out images
 * and toggle check marks. Empty reward containers are destroyed, not hidden, so a second SetUp on
 * the same instance cannot bring them back.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class CircuitRewardListing : MonoBehaviour
{
	const string STAGE_NUMBER_LOC_STRING = "Number";
	const string LINE_BREAK_LOC_STRING = "BR";
    private const string NUM_LOC = "NUM";
    private const string CURRENT_CIRCUIT_LOC = "Dialogs/Circuits/Listing/CurrentCircuit";
    private const string STARTING_CIRCUIT_LOC = "Dialogs/Circuits/Listing/StartingCircuit";

	[SerializeField] private Text Title;
	[SerializeField] private Text EntryAt;
	[SerializeField] GameObject SuperStarUnlocksContainer;
	[SerializeField] CircuitSuperstarReward rewardPrefab;
	[SerializeField] I2.Loc.LocalizationParamsManager EntryTextLocalizeParamManager;
	[SerializeField] GameObject SuperStarUnlocksRoot;
	[SerializeField] GameObject RewardsRoot;
	[SerializeField] Image IconImage;

    [SerializeField] I2.Loc.LocalizationParamsManager CircuitNumber;

    [Header("Rewards")]
	[SerializeField] GameObject[] GoldContainers;
	[SerializeField] GameObject[] PerkContainers;
	[SerializeField] GameObject[] PackContainers;
	[SerializeField] Text GoldAmountText;
	[SerializeField] Text PerkAmountText;
	[SerializeField] Text PackAmountText;
	[SerializeField] Image PackImage;

	[Header("State Changes")]
	[SerializeField] Image[] GrayedOutImagesOnDisable;
	[SerializeField] Material greyscale;
	[SerializeField] GameObject[] RewardCheckMarks;

	public CircuitsManager.CircuitConfig CircuitConfig {get; protected set; }

	public void SetUp (CircuitsManager.CircuitConfig circuitConfig)
	{
		CircuitConfig = circuitConfig;
		Title.text = circuitConfig.LocalizedName();
		IconImage.sprite = circuitConfig.GetLargeIcon();
        // CircuitOrder counts from zero, so order 0 shows as "1".
        CircuitNumber.SetParameterValue(NUM_LOC, (circuitConfig.CircuitOrder + 1).ToString());

		gameObject.GetComponentInChildren<Image>().enabled = true;

		// The starting-circuit term takes precedence when the first circuit is also the player's
		// current one. For any other circuit, the term already on the Localize component is left
		// unchanged.
		if (circuitConfig == Singleton<CircuitsManager>.instance.FirstCircuit ())
        {
            EntryTextLocalizeParamManager.GetComponent<I2.Loc.Localize>().SetTerm(STARTING_CIRCUIT_LOC);
        }
        else if (circuitConfig == Singleton<CircuitsManager>.instance.PlayersCurrentCircuit)
        {
            EntryTextLocalizeParamManager.GetComponent<I2.Loc.Localize>().SetTerm(CURRENT_CIRCUIT_LOC);
        }

		EntryTextLocalizeParamManager.SetParameterValue(LINE_BREAK_LOC_STRING, System.Environment.NewLine);
		EntryTextLocalizeParamManager.SetParameterValue(STAGE_NUMBER_LOC_STRING, circuitConfig.StartsAtStage.ToString());


		// A circuit counts as attained when it starts no later than the player's current circuit.
		// For example, with the current circuit at stage 100, a circuit starting at 50 is attained
		// and one starting at 150 is not.
		bool circuitAttained = circuitConfig.StartsAtStage <= Singleton<CircuitsManager>.instance.PlayersCurrentCircuit.StartsAtStage;

		// Superstar rewards
		var unlockedTeammates = Singleton<CircuitsManager>.instance.GetTeammatesUnlockedAtCircuit (circuitConfig.Identifier);
		// Entries spawned by an earlier SetUp are destroyed before new ones are added, so they do
		// not pile up.
		var children = SuperStarUnlocksContainer.Children ();
		foreach (var child in children) 
		{
			Destroy (child);
		}
		// A null or empty teammate list hides the superstar section. The activeSelf check avoids
		// calling SetActive when nothing would change.
		bool shouldBeActive = unlockedTeammates != null && unlockedTeammates.Count > 0;
		if (SuperStarUnlocksRoot.gameObject.activeSelf != shouldBeActive) 
		{
			SuperStarUnlocksRoot.SetActive (shouldBeActive);
		}
		if (shouldBeActive) 
		{
			unlockedTeammates.Sort (CardCollectionContainer.SortByGrade);
			for (int i = 0; i < unlockedTeammates.Count; i++) 
			{
				var reward = GameObject.Instantiate (rewardPrefab);
				// Passing false keeps the prefab's local layout under the container instead of
				// preserving its world position.
				reward.transform.SetParent (SuperStarUnlocksContainer.transform, false);
				reward.SetUp (unlockedTeammates [i], circuitAttained);
			}
		}

		// Rewards
		int goldReward = 0;
		int perkReward = 0;
		int packReward = 0;

		var rewards = circuitConfig.Rewards;
		// Any key starting with "loot_drop-" feeds the pack count, and the last such key
		// enumerated wins. Keys other than these three kinds are ignored.
		foreach (var reward in rewards.Keys) {
			if (reward.StartsWith ("loot_drop-")) {
				packReward = rewards [reward];
			} else if (reward == "gold") {
				goldReward = rewards [reward];

			} else if (reward == "perk_point") {
				perkReward = rewards [reward];

			}
		}

		// The section shows if any reward is non-zero. For example, gold 0, perk 2 and pack 0
		// shows the section and destroys the gold containers.
		shouldBeActive = goldReward + perkReward + packReward > 0;
		if (RewardsRoot.gameObject.activeSelf != shouldBeActive) 
		{
			RewardsRoot.SetActive (shouldBeActive);
		}

		if (shouldBeActive) 
		{
			if (goldReward == 0) {
				for (int i = 0; i < GoldContainers.Length; i++) {
					GameObject.Destroy (GoldContainers [i]);
				}
			} else {
				GoldAmountText.text = goldReward.ToString ();
			}
			if (perkReward == 0) {
				for (int i = 0; i < PerkContainers.Length; i++) {
					GameObject.Destroy (PerkContainers [i]);
				}
			} else {
				PerkAmountText.text = perkReward.ToString ();
			}
			if (packReward == 0) {
				for (int i = 0; i < PackContainers.Length; i++) {
					GameObject.Destroy (PackContainers [i]);
				}
			} else {
				// The label shows CardPacksEarnedDisplay; packReward only decides whether the pack
				// containers survive.
				PackAmountText.text = "x" + circuitConfig.CardPacksEarnedDisplay;
				// The asset-bundle path is tried first, and SpriteManager is used only when that
				// returns null.
				PackImage.sprite = BackendManager.instance.LoadAsset<Sprite>(
					"Sprites/CardPacks/" + circuitConfig.CardPackRewardImage,
					false,
					false);
				if (PackImage.sprite == null) {
					PackImage.sprite = SpriteManager.instance.GetSprite (circuitConfig.CardPackRewardImage);
				}
			}
		}

		SetCircuitAttained(circuitAttained);
	}

	/// <summary>
	/// Greyscale is assigned only when the circuit is not attained. Check marks are set to match
	/// the flag in both cases.
	/// </summary>
	void SetCircuitAttained(bool attained)
	{
		if (!attained) {
			for (int i = 0; i < GrayedOutImagesOnDisable.Length; i++) 
			{
				Image image = GrayedOutImagesOnDisable [i];
				image.material = greyscale;
			}
		}

		for (int i = 0; i < RewardCheckMarks.Length; i++) 
		{
			GameObject mark = RewardCheckMarks [i];
			if (mark.activeSelf != attained) {
				mark.SetActive (attained);
			}
		}
	}
}
