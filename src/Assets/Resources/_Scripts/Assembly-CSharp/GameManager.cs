using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine.SceneManagement;

public class GameManager : Singleton<GameManager>
	{
	public const string ADS_APP_KEY = "IRONSOURCE_APP_KEY";
	const string SAVABLE_BOOSTS_KEY = "savable_boosts";
	const string CLEAR_SCENE = "ClearScene";

	public event Action OnManagerAwoken;

	public CurrencyGrant[] AdditionalGrantsForNextLootRoll { get; set; }
	public string LootGrantOverrideImageID { get; set; }

	List<Boost> savableBoosts = new List<Boost>();

	protected override void Awake()
		{
		base.Awake();
		}

	void Start()
		{
		Singleton<BackendManager>.instance.LoginAndLoad(LoginAndLoadFinished);
		}

	void LoginAndLoadFinished(bool result)
		{
		StartCoroutine(LoadManagersRoutine());
		}

	IEnumerator LoadManagersRoutine()
		{
		if (!Singleton<ConfigManager>.instance.ConfigLoaded)
			{
			yield return Singleton<ConfigManager>.instance.LoadData();
			Singleton<CircuitsManager>.instance.LoadConfigsFromCSV();
			}

		Singleton<InventoryManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		yield return Singleton<AchievementManager>.instance.LoadData();
		Singleton<AchievementManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		Singleton<PlayerManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		yield return Singleton<PassiveSkillManager>.instance.LoadData();
		Singleton<PassiveSkillManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		yield return Singleton<TeammateManager>.instance.LoadData();
		Singleton<TeammateManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		yield return Singleton<PerkManager>.instance.LoadData();
		Singleton<PerkManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		Singleton<CircuitsManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		yield return Singleton<OpponentManager>.instance.LoadData();
		Singleton<OpponentManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		Singleton<CombatManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		yield return Singleton<LootTableManager>.instance.LoadData();
		Singleton<LootTableManager>.instance.AttachSaveListeners();
		Singleton<LootTableManager>.instance.OnLootRolled += OnLootRolled;
		yield return ManagerAwoken();

		yield return Singleton<ObjectiveManager>.instance.LoadData();
		Singleton<ObjectiveManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		Singleton<LiveEventsManager>.instance.AttachSaveListeners();
		Singleton<LiveEventsManager>.instance.RandomPlayerCreator = CreateRandomPlayer;
		yield return ManagerAwoken();

		Singleton<RechargingCardManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		Singleton<IAPManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		Singleton<RivalsManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		Singleton<EnvironmentManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		Singleton<BadgeManager>.instance.AttachSaveListeners();
		yield return ManagerAwoken();

		SaveManager saveManager = Singleton<SaveManager>.instance;
		saveManager.OnSaveStateLoadFinished += LoadFromSaveState;
		saveManager.OnSaveStateSaveStarted += SaveToSaveState;
		saveManager.SaveState = new DORTEDEXSaveState();
		saveManager.Load();
		yield return ManagerAwoken();

		UpdatePublicInfo();
		Singleton<LiveEventsManager>.instance.Initialize();
		Singleton<AudioManager>.instance.AttachListeners();
		Singleton<FriendManager>.instance.GameLoaded();
		Singleton<NotificationManager>.instance.ClearNotifications();
		Singleton<LegalModule>.instance.LoadData();
		Singleton<DailyRewardManager>.instance.GetServerInventory();

		if (Singleton<BackendManager>.instance.loadingListener != null)
			{
			Singleton<BackendManager>.instance.loadingListener.ManagersProcessed();
			}
		}

	Dictionary<string, string> CreateRandomPlayer()
		{
		return new Dictionary<string, string> { { "name", Singleton<RandomNameGenerator>.instance.GetRandomName(UnityEngine.Random.value > 0.5f, true, true) } };
		}

	IEnumerator ManagerAwoken()
		{
		if (OnManagerAwoken != null)
			{
			OnManagerAwoken();
			}
		yield return null;
		}

	void LoadFromSaveState(ISaveState saveState)
		{
		savableBoosts.Clear();
		List<object> saved = saveState.ValueOrDefault<List<object>>(SAVABLE_BOOSTS_KEY, null);
		if (saved == null)
			{
			return;
			}
		for (int i = 0; i < saved.Count; i++)
			{
			IDictionary<string, object> dict = saved[i] as IDictionary<string, object>;
			if (dict == null)
				{
				continue;
				}
			Boost boost = Boost.FromJsonDict(dict);
			if (boost.Duration > 0 && boost.TimeElapsed >= boost.Duration)
				{
				continue;
				}
			Singleton<BoostManager>.instance.RunBoost(boost);
			savableBoosts.Add(boost);
			}
		}

	void SaveToSaveState(ISaveState saveState)
		{
		List<object> saved = new List<object>();
		for (int i = 0; i < savableBoosts.Count; i++)
			{
			Boost boost = savableBoosts[i];
			if (boost.Duration > 0 && boost.TimeElapsed >= boost.Duration)
				{
				continue;
				}
			saved.Add(boost.ToJsonDict());
			}
		saveState.SetValue(SAVABLE_BOOSTS_KEY, saved);
		UpdatePublicInfo();
		}

	public void SafeAddSavableBoost(Boost boost)
		{
		if (boost == null || savableBoosts.Contains(boost))
			{
			return;
			}
		savableBoosts.Add(boost);
		Singleton<SaveManager>.instance.Save(true);
		}

	public void SafeRemoveSavableBoost(Boost boost)
		{
		if (boost == null)
			{
			return;
			}
		Singleton<BoostManager>.instance.CancelBoost(boost);
		if (savableBoosts.Remove(boost))
			{
			Singleton<SaveManager>.instance.Save(true);
			}
		}

	public void InitializeAds()
		{
		string userId = Singleton<BackendManager>.instance.playfabID;
		if (string.IsNullOrEmpty(userId))
			{
			userId = BackendManager.UniqueId();
			}
		Singleton<AdManager>.instance.initIronSourceWithAppKeyAndUserId(ADS_APP_KEY, userId);
		}

	public void Relaunch(bool forceNativeLogin = false)
		{
		if (forceNativeLogin)
			{
			PlayerPrefs.DeleteKey("dontForceNativeLogin");
			PlayerPrefs.Save();
			BackendManager.attemptedNativePlatformAuth = false;
			}
		SceneManager.LoadScene(CLEAR_SCENE);
		}

	public void IdleTimePassed(double seconds)
		{
		Singleton<CombatManager>.instance.TimeWarp(seconds, false);
		Singleton<ObjectiveManager>.instance.TimeWarp((float)seconds);
		Singleton<BoostManager>.instance.UpdateFiniteBoosts((float)seconds);

		ConfigManager config = Singleton<ConfigManager>.instance;
		if (seconds < config.IdleIncomeMinTime)
			{
			return;
			}

		double idleSeconds = Math.Min(seconds, config.IdleIncomeMaxTime);
		double cash = Math.Round(Singleton<OpponentManager>.instance.TimeWarp(idleSeconds, false) * config.IdleIncomePercent);
		if (cash <= 0)
			{
			return;
			}

		Singleton<InventoryManager>.instance.ChangeCoins(cash, false);

		GameController controller = FindObjectOfType<GameController>();
		if (controller == null)
			{
			return;
			}
		AsyncDialog dialog = controller.idleCurrencyDialog;
		dialog.OnLoadComplete += (GameObject content) =>
			{
			content.GetComponentInChildren<IdleCurrencyDialog>(true).PresentIdleIncome(cash, seconds);
			};
		dialog.LoadAndShow(null, false);
		}

	public bool CanMakeIAPPurchase()
		{
		IAPManager iap = Singleton<IAPManager>.instance;
		if (iap.InIAPProcess)
			{
			return false;
			}
		if (iap.IsInitialized() && (!iap.VerifyReceiptsWithPlayfab || Singleton<BackendManager>.instance.loggedIn))
			{
			return true;
			}

		iap.InitializePurchasing();
		GameController controller = FindObjectOfType<GameController>();
		if (controller != null)
			{
			controller.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/Offline/Description"), true, (bool result) =>
				{
				if (result)
					{
					Relaunch(false);
					}
				});
			}
		return false;
		}

	public void UpdatePublicInfo()
		{
		Player player = Singleton<PlayerManager>.instance.Player;
		if (player == null)
			{
			return;
			}

		Dictionary<string, string> info = new Dictionary<string, string>
			{
				{ "name", player.Name },
				{ "combatant_type", player.CombatantTypeId },
				{ "signature_move", player.SignatureMoveName },
				{ "stage", Singleton<OpponentManager>.instance.Stage.ToString() }
			};
		string runningMate = Singleton<FriendManager>.instance.runningMateID;
		if (!string.IsNullOrEmpty(runningMate))
			{
			info["runningMate"] = runningMate;
			}

		Singleton<BackendManager>.instance.SetPublicInfo(info, true);
		}

	public void OnLootRolled(Loot[] loot, string tableID)
		{
		CurrencyGrant[] grants = AdditionalGrantsForNextLootRoll;
		string imageID = LootGrantOverrideImageID;
		AdditionalGrantsForNextLootRoll = null;
		LootGrantOverrideImageID = null;

		if (loot == null && grants == null)
			{
			return;
			}
		// during prestige GameController presents the rolled loot itself
		if (loot != null && CanvasTeammateEliminatedIcon.PrestigeAnimationPlaying)
			{
			return;
			}

		GameController controller = FindObjectOfType<GameController>();
		if (controller == null || !controller.isActiveAndEnabled || controller.revealCardDialog == null)
			{
			return;
			}
		controller.revealCardDialog.GetComponent<GenericDialog>().SetDialogVisible(true);
		controller.revealCardDialog.PresentLoot(loot, tableID, imageID, grants);
		}
	}
