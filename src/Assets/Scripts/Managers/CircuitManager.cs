using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Manager;
using IdleEngine.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;


public class CircuitsManager : Singleton<CircuitsManager>
{
	private const string HAVE_PRESENTED_ONBOARDING_UI_KEY = "have_presented_circuits_onboard_ui";
	private const string EARNED_CIRCUIT_REWARDS_KEY = "earned_circuit_rewards";
	private const string PENDING_CIRCUIT_REWARDS_KEY = "pending_circuit_rewards";
	private const string LAST_CIRCUIT_COMPLETED_AT_KEY = "last_circuit_complete";
	private const string CIRCUIT_NUM_ON_PRESTIGE_KEY = "circuit_num_on_prestige";

	public const string LOOT_DROP_PREFIX = "loot_drop-";
	public const string GOLD_REWARD_ID = "gold";
	public const string PERK_POINT_REWARD_ID = "perk_point";

	/// <summary>
	/// Whether circuits are enabled. This gets flipped whenever a new feature depends on circuits.
	/// By default, this is enabled.
	/// </summary>
	public static bool CIRCUITS_ENABLED = true;

	/// <summary>
	/// Fires when we hit a circuit completion moment.
	/// </summary>
	public event Action<CircuitConfig> OnCircuitChanged;

	// Notifies anyone who needs to wait for the circuit check to be done loading
	public event Action OnPlayerCircuitChecked;

	private Dictionary<string, CircuitConfig> CircuitsById = new Dictionary<string, CircuitConfig>();
	private List<CircuitConfig> CircuitsOrderedByStage = new List<CircuitConfig>();
	private Dictionary<string, int> pendingRewards = new Dictionary<string, int>();

	// PERSISTED

	// Has the player done the onboarding process for circuits.
	// Can be used for new players or for transplay
	private bool HavePresentedOnboardingUI;

	private bool _loaded;

	public CircuitConfig PlayersCurrentCircuit { get; private set; }
	public CircuitConfig PlayersNextCircuit { get; private set; }
	public DateTime LastCircuitCompletedAt { get; private set; }

	// Used for computing if a player has a past circuit to redeem from
	public int CircuitNumberOnPrestige { get; private set; }

	// This gets saved in SaveManager. This represents the circuit rewards that the player has seen and earned, but has perhaps not claimed yet
	public List<string> CircuitRewardsGranted { get; protected set; }

	// END PERSISTED

	public bool ShouldShowOnboardingUI { get; protected set; }


	void Start()
	{
		// Listen to opponent changed so that we can track when players open new circuits
		OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
	}

	public void AttachSaveListeners()
	{
		SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
		SaveManager.instance.OnSaveStateLoadFinished += LoadFinished;
		SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
	}

	public void SaveToSaveState(ISaveState saveState)
	{
		saveState.SetValue(HAVE_PRESENTED_ONBOARDING_UI_KEY, HavePresentedOnboardingUI, "general");
		saveState.SetValue(EARNED_CIRCUIT_REWARDS_KEY, CircuitRewardsGranted, "general");
		saveState.SetValue(PENDING_CIRCUIT_REWARDS_KEY, pendingRewards, "general");
		saveState.SetValue(LAST_CIRCUIT_COMPLETED_AT_KEY, (double)BackendManager.ToUnixTime(LastCircuitCompletedAt), "general");
		saveState.SetValue(CIRCUIT_NUM_ON_PRESTIGE_KEY, CircuitNumberOnPrestige, "general");
	}

	public void LoadFromSaveState(ISaveState saveState)
	{
		HavePresentedOnboardingUI = saveState.ValueOrDefault(HAVE_PRESENTED_ONBOARDING_UI_KEY, false, "general");
		CircuitRewardsGranted = saveState.ValueOrDefault(
			EARNED_CIRCUIT_REWARDS_KEY, new List<string>(), "general");
		pendingRewards = saveState.ValueOrDefault(
			PENDING_CIRCUIT_REWARDS_KEY, new Dictionary<string, int>(), "general");
		LastCircuitCompletedAt = BackendManager.FromUnixTime(
			(long)saveState.ValueOrDefault<double>(
				LAST_CIRCUIT_COMPLETED_AT_KEY, BackendManager.ToUnixTime(AchievementManager.instance.installDate), "general"));
		CircuitNumberOnPrestige = saveState.ValueOrDefault(CIRCUIT_NUM_ON_PRESTIGE_KEY, 0, "general");
	}

	public void LoadFinished(ISaveState saveState)
	{
		if (!CIRCUITS_ENABLED)
		{
			return;
		}

		// Find the circuit that the player is currently in
		UpdatePlayerCircuit(false);

		// Accommodate for the transplay onboarding process
		// Present previous circuits as a pager
		if (!HavePresentedOnboardingUI)
		{
			// Only display circuit onboarding if we're past the first circuit
			if (PlayersCurrentCircuit.Identifier != FirstCircuit().Identifier)
			{
				ShouldShowOnboardingUI = true;
				// Update the circuit count for transplayed players.
				CircuitNumberOnPrestige = Mathf.Max(CircuitNumberOnPrestige, PlayersCurrentCircuit.CircuitOrder);
			}
			else
			{
				HavePresentedOnboardingUI = true;
			}
		}
		else
		{
			GrantAllPendingCircuitRewards();
		}

		_loaded = true;
		EnvironmentManager.instance.UpdateEnvironment();
	}

	public void OnPrestige()
	{
		CircuitNumberOnPrestige = Mathf.Max(CircuitNumberOnPrestige, PlayersCurrentCircuit.CircuitOrder);
	}

	public CircuitConfig FirstCircuit()
	{
		return CircuitsOrderedByStage[0];
	}

	public bool FinishedLoading()
	{
		return _loaded;
	}

	private void OnOpponentKnockedOut(Opponent opponent, double reward)
	{
		if (!CIRCUITS_ENABLED)
		{
			return;
		}

		if (opponent.IsBoss)
		{
			UpdatePlayerCircuit(true);
		}
	}

	private void SetCircuit(CircuitConfig circuitConfig)
	{
		PlayersCurrentCircuit = circuitConfig;
	}

	private void UpdatePlayerCircuit(bool allowCircuitTransition)
	{
		if (!CIRCUITS_ENABLED)
		{
			return;
		}

		// Look at the player's highest stage reached
		CircuitConfig circuitForPlayerHighestStage = GetCircuitForPlayersHighestStage();
		if (circuitForPlayerHighestStage != null && circuitForPlayerHighestStage != PlayersCurrentCircuit)
		{
			SetCircuit(circuitForPlayerHighestStage);
			CircuitsManager.instance.SetAllOwedCircuitRewardsAsPending();

			EditorLog.Log("Updating Player Circuit:");
			PlayersCurrentCircuit.LogInfo();

			if (allowCircuitTransition)
			{
				if (OnCircuitChanged != null)
				{
					OnCircuitChanged(PlayersCurrentCircuit);
				}
				GameController.instance.CircuitCompleted();
				LastCircuitCompletedAt = BackendManager.instance.GetTime();
			}
		}

		// Notify anyone who is listening
		if (OnPlayerCircuitChecked != null)
		{
			OnPlayerCircuitChecked();
		}
	}

	// If not found, return null
	public CircuitConfig GetPreviousCircuit()
	{
		if (FirstCircuit() == PlayersCurrentCircuit)
		{
			return null;
		}

		for (int i = 1; i < CircuitsOrderedByStage.Count; i++)
		{
			CircuitConfig prevConfig = CircuitsOrderedByStage[i - 1];
			CircuitConfig currConfig = CircuitsOrderedByStage[i];
			if (currConfig == PlayersCurrentCircuit)
			{
				return prevConfig;
			}
		}

		EditorLog.LogError("Failed to find previous circuit");
		return null;
	}

	public CircuitConfig GetCircuitForPlayersHighestStage()
	{
		int maxStage = Mathf.Max(OpponentManager.instance.Stage, OpponentManager.instance.GetHighestStageReached());

		// Return the circuit with the highest stage since it's ordered
		return GetCircuitForPlayerStage(maxStage);
	}

	public CircuitConfig GetCircuitForPlayerStage(int stage)
	{
		for (int i = CircuitsOrderedByStage.Count - 1; i >= 0; i--)
		{
			CircuitConfig config = CircuitsOrderedByStage[i];
			if (config.StartsAtStage <= stage)
			{
				return config;
			}
		}
		return null;
	}

	public void LoadConfigsFromCSV()
	{
		CircuitsById = new Dictionary<string, CircuitConfig>();
		CircuitsOrderedByStage = new List<CircuitConfig>();

		CSVLoader.ReadCSVFromFile("circuits", delegate (Dictionary<string, string> lineDict)
		{
			CircuitConfig config = new CircuitConfig(lineDict);
			if (CircuitsById.ContainsKey(config.Identifier))
			{
				EditorLog.LogError("Found more than one circuit with the same identifier: " + config.Identifier);
			}
			CircuitsById[config.Identifier] = config;
			CircuitsOrderedByStage.Add(config);
			return;
		});

		// Sort them by order
		CircuitsOrderedByStage.Sort(SortCircuitsByStage);

		// Iterate through them and point them at their next circuit
		for (int i = 0; i < CircuitsOrderedByStage.Count - 1; i++)
		{
			CircuitConfig currConfig = CircuitsOrderedByStage[i];
			CircuitConfig nextConfig = CircuitsOrderedByStage[i + 1];
			currConfig.NextCircuit = nextConfig;
		}

		ValidateCircuitData();

		// Set the circuit order as the index after we have ordered it
		for (int i = 0; i < CircuitsOrderedByStage.Count; i++)
		{
			CircuitsOrderedByStage[i].SetOrder(i);
		}
	}

	static int SortCircuitsByStage(CircuitConfig c1, CircuitConfig c2)
	{
		return c1.StartsAtStage - c2.StartsAtStage;
	}

	private void ValidateCircuitData()
	{
		// Look for circuits that start at the same stage, because that's wrong and should be fixed on the config
		for (int i = 1; i < CircuitsOrderedByStage.Count; i++)
		{
			CircuitConfig prevConfig = CircuitsOrderedByStage[i - 1];
			CircuitConfig currConfig = CircuitsOrderedByStage[i];
			if (currConfig.StartsAtStage == prevConfig.StartsAtStage)
			{
				EditorLog.LogError("Two Circuits Configured which start at the same stage: " + prevConfig.Identifier + " and " + currConfig.Identifier);
			}
		}
	}

	public CircuitConfig GetCircuitForId(string circuitId)
	{
		return CircuitsById[circuitId];
	}

	public List<CircuitConfig> GetOrderedCircuitConfigs()
	{
		return CircuitsOrderedByStage;
	}

	public bool CircuitCompleted(string circuitId)
	{
		return CircuitsById[circuitId].CircuitOrder < PlayersCurrentCircuit.CircuitOrder;
	}

	public bool CircuitReached(string circuitId)
	{
		return CircuitsById[circuitId].CircuitOrder <= PlayersCurrentCircuit.CircuitOrder;
	}

	public bool HasCircuitThatStartsAtStage(int stage)
	{
		for (int i = 0; i < CircuitsOrderedByStage.Count; i++)
		{
			if (CircuitsOrderedByStage[i].StartsAtStage == stage)
			{
				return true;
			}
		}
		return false;
	}

	// PENDING REWARD BEHAVIOR

	// Get all the completed circuits that the player should see the presentations for
	public void SetAllOwedCircuitRewardsAsPending()
	{
		List<string> owedCircuits = new List<string>();
		for (int i = 0; i < CircuitsOrderedByStage.Count; i++)
		{
			CircuitConfig candidateConfig = CircuitsOrderedByStage[i];
			if (candidateConfig.StartsAtStage <= PlayersCurrentCircuit.StartsAtStage)
			{
				// if that circuit isn't in CircuitRewardsGranted, then it's a new circuit that should be appended to the pager
				if (!CircuitRewardsGranted.Contains(candidateConfig.Identifier))
				{
					owedCircuits.Add(candidateConfig.Identifier);
				}
			}
			else
			{
				// Since it's ordered, we can skip out if we encounter a bad config
				break;
			}
		}

		while (owedCircuits.Count > 0)
		{
			string popped = owedCircuits.Pop(0);
			CircuitConfig circuit = CircuitsById[popped];

			// Loop through that circuit's rewards and add them to pendingRewards
			foreach (string rewardKey in circuit.Rewards.Keys)
			{
				int amount = circuit.Rewards[rewardKey];
				// Skip 0-value rewards
				if (amount == 0)
				{
					continue;
				}

				// Only self-grant loot drops, gold and perk points
				if (!rewardKey.StartsWith(LOOT_DROP_PREFIX) && rewardKey != GOLD_REWARD_ID && rewardKey != PERK_POINT_REWARD_ID)
				{
					continue;
				}

				// Add to the pending rewards if we find it
				if (pendingRewards.ContainsKey(rewardKey))
				{
					pendingRewards[rewardKey] = pendingRewards[rewardKey] + amount;
				}
				else
				{
					pendingRewards[rewardKey] = amount;
				}
			}

			CircuitRewardsGranted.Add(popped);
		}
	}

	public void OnboardingComplete()
	{
		SetAllOwedCircuitRewardsAsPending();
		StartCoroutine(OpenAllPendingOnboardingPacksAndGrantPendingRewards());
	}

	private IEnumerator OpenAllPendingOnboardingPacksAndGrantPendingRewards()
	{
		for (int i = 0; i < CircuitsOrderedByStage.Count; i++)
		{
			while (GameController.instance.revealCardDialog.isActiveAndEnabled)
			{
				yield return null;
			}
			CircuitConfig config = CircuitsOrderedByStage[i];
			OpenPendingCardPacksForCircuit(config);
			yield return null;
			if (config == PlayersCurrentCircuit)
			{
				break;
			}
		}

		GrantAllPendingCircuitRewards();

		HavePresentedOnboardingUI = true;
		SaveManager.instance.Save();
	}

	private void GrantAllPendingCircuitRewards()
	{
		foreach (string rewardKey in pendingRewards.Keys)
		{
			int amount = pendingRewards[rewardKey];
			if (amount <= 0)
			{
				continue;
			}

			// Loot_drops work a little differently because of how the cascade works after achievements
			if (rewardKey.StartsWith(LOOT_DROP_PREFIX))
			{
				while (amount > 0)
				{
					InventoryManager.instance.ChangeInventory(rewardKey, 1);

					amount--;
				}
			}
			else
			{
				InventoryManager.instance.ChangeInventory(rewardKey, amount);
			}
		}

		// All these rewards have been awarded
		pendingRewards.Clear();
	}

	public void OpenPendingCardPacksForCircuit(CircuitConfig circuit)
	{
		// This should only be done one time, right before the user is about to see their new circuit
		Dictionary<string, int> rewards = circuit.Rewards;
		foreach (string rewardKey in rewards.Keys)
		{
			if (!rewardKey.StartsWith(LOOT_DROP_PREFIX))
			{
				continue;
			}
			int amount = rewards[rewardKey];
			if (amount <= 0)
			{
				continue;
			}

			if (pendingRewards.ContainsKey(rewardKey))
			{
				RemovePendingReward(rewardKey, amount);

				InventoryManager.instance.ChangeInventory(rewardKey, amount);
			}
		}
	}

	// Call this when you want remaining pending circuit loot drops to be opened
	public void OpenPendingCardPacksForNewCircuit()
	{
		OpenPendingCardPacksForCircuit(PlayersCurrentCircuit);
	}

	public void RemovePendingReward(string rewardId, int amount)
	{
		if (pendingRewards.ContainsKey(rewardId))
		{
			pendingRewards[rewardId] = pendingRewards[rewardId] - amount;
			if (pendingRewards[rewardId] <= 0)
			{
				pendingRewards.Remove(rewardId);
			}
		}
		else
		{
			EditorLog.LogError("Tried to remove pending rewards in CircuitsManager that did not exist: " + rewardId + " => " + amount);
		}
	}

	public bool HasPendingReward(string rewardId, int amount)
	{
		return pendingRewards.ContainsKey(rewardId) && pendingRewards[rewardId] >= amount;
	}

	// END PENDING REWARD BEHAVIOR

	private Dictionary<string, List<Teammate>> CachedCharactersUnlockedPerCircuit = null;
	public List<Teammate> GetTeammatesUnlockedAtCircuit(string circuitId)
	{
		if (CachedCharactersUnlockedPerCircuit == null)
		{
			CachedCharactersUnlockedPerCircuit = new Dictionary<string, List<Teammate>>();

			// Loop through all the teammates
			List<Teammate> allTeammates = TeammateManager.instance.GetAllTeammates();
			for (int i = 0; i < allTeammates.Count; i++)
			{
				Teammate teammate = allTeammates[i];
				if (teammate.CircuitsParticipant())
				{
					// Find the array for the circuit
					string circuitKey = teammate.MinCircuit;
					List<Teammate> teammatesForCircuit;
					if (!CachedCharactersUnlockedPerCircuit.TryGetValue(circuitKey, out teammatesForCircuit))
					{
						teammatesForCircuit = new List<Teammate>();
					}

					teammatesForCircuit.Add(teammate);
					CachedCharactersUnlockedPerCircuit[circuitKey] = teammatesForCircuit;
				}
			}
		}

		List<Teammate> charactersUnlocked;
		CachedCharactersUnlockedPerCircuit.TryGetValue(circuitId, out charactersUnlocked);
		return charactersUnlocked;
	}

	public void CheckForAndDisplayOnboardingUI()
	{
		// Display circuit onboard ui if ready
		if (ShouldShowOnboardingUI)
		{
			GameController.instance.CircuitsOnboardDialog.LoadAndShow();
			ShouldShowOnboardingUI = false;
		}
	}

	// Class that represents the data for a given circuit
	public class CircuitConfig
	{
		private const string ID_KEY = "identifier";
		private const string STARTS_AFTER_STAGE_KEY = "starts_at_stage";
		private const string CARD_PACKS_EARNED_DISPLAY_KEY = "card_packs_earned_display";

		private const string CARD_PACK_REWARD_IMAGE_KEY = "card_pack_reward_image";

		private const string BG_ENVIRONMENT_KEY = "background_environment";
		private const string TOP_HUD_COLOR_KEY = "top_hud_color_index";
		private const string BG_FEATURE_KEY = "background_featureset";
		private const string BG_COLOR_KEY = "background_colorset";

		// Fields from CSV
		public string Identifier { get; protected set; }
		public int StartsAtStage { get; protected set; }
		public int CardPacksEarnedDisplay { get; protected set; }

		public string CardPackRewardImage { get; protected set; }

		// Autopopulated fields in the config
		public CircuitConfig NextCircuit;

		public int BackgroundEnvironment { get; protected set; }
		public int BackgroundFeatureSet { get; protected set; }
		public int BackgroundColorSet { get; protected set; }
		public int StageDisplayColor { get; protected set; }
		public int CircuitOrder { get; protected set; }

		public Dictionary<string, int> Rewards { get; protected set; }

		public CircuitConfig(Dictionary<string, string> dict)
		{
			Identifier = dict[ID_KEY];
			StartsAtStage = int.Parse(dict[STARTS_AFTER_STAGE_KEY]);

			CardPackRewardImage = dict[CARD_PACK_REWARD_IMAGE_KEY];

			int cardPacksEarnedDisplay = -1;
			int.TryParse(dict[CARD_PACKS_EARNED_DISPLAY_KEY], out cardPacksEarnedDisplay);
			CardPacksEarnedDisplay = cardPacksEarnedDisplay;

			BackgroundEnvironment = int.Parse(dict[BG_ENVIRONMENT_KEY]);
			BackgroundFeatureSet = int.Parse(dict[BG_FEATURE_KEY]);
			BackgroundColorSet = int.Parse(dict[BG_COLOR_KEY]);
			StageDisplayColor = int.Parse(dict[TOP_HUD_COLOR_KEY]);

			// Parse the rewards
			Rewards = new Dictionary<string, int>();
			for (int i = 0; dict.TryGetValue(string.Format("rewards{0}.currency", i), out string currencyKey) && !string.IsNullOrEmpty(currencyKey); i++)
			{
				// It exists
				string amount = dict[string.Format("rewards{0}.amount", i)];
				Rewards[currencyKey] = (int)Convert.ToDouble(amount, CultureInfo.InvariantCulture);
			}
		}

		public void LogInfo()
		{
			EditorLog.Log("Circuit Info. Identifier: " + Identifier + "; StartsAfterStage: " + StartsAtStage);
		}

		public string LocalizedName()
		{
			return LocalizationManager.GetTermTranslation(
				"Config/Circuits/Title/" + Identifier);
		}

		public string LocalizedDescription()
		{
			return LocalizationManager.GetTermTranslation(
				"Config/Circuits/Description/" + Identifier);
		}

		public void SetOrder(int order)
		{
			CircuitOrder = order;
		}

		public Sprite GetLargeIcon()
		{
			return GameController.instance.OrderedCircuitIcons.Get(CircuitOrder);
		}
	}
}
