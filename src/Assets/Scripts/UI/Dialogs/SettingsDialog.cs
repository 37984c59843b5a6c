/*
 * Drives the settings panel. Awake builds a build and player info line. Start loads the audio
 * toggles from PlayerPrefs, aligns the notification and graphics toggles with their managers,
 * fills the language and teammate dropdowns, and subscribes to finished saves. The ignoreEvent
 * flag is raised while code sets control values, so the UI-wired handlers skip their side effects.
 * Account sync works as a small state machine: UpdateSyncUI picks text and button from login,
 * native authentication and linked-id state, and SyncPressed branches on the same conditions after
 * registering this dialog as the backend delegate. Debug handlers warp time, stages and prestiges,
 * or grant items.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using IdleEngine.Modules;
using I2.Loc;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Helpers;
using System;
using PlayFab;

public class SettingsDialog : MonoBehaviour, IBackendDelegate
{
    [SerializeField]
    private Toggle sfxToggle;
    [SerializeField]
    private Toggle musicToggle;
    [SerializeField]
    private Dropdown languageDropDown;
    [SerializeField]
    private Toggle notifsToggle;
    [SerializeField]
    private Toggle gfxToggle;
    [SerializeField]
    private Text syncText;
    [SerializeField]
    private Button syncButton;
    [SerializeField]
    private Button restorePurchasesButton;
    [SerializeField]
    private GameObject debugPanel;
    [SerializeField]
    private Toggle clockToggle;
    [SerializeField]
    private GameObject warpPanel;
    [SerializeField]
    private InputField warpHours;
    [SerializeField]
    private InputField warpStage;
    [SerializeField]
    private InputField warpPrestiges;
    [SerializeField]
    private InputField shardAmount;
    [SerializeField]
    private Dropdown teammateDropDown;
    [SerializeField]
    private Text buildAndPlayerInfoText;

    /// <summary>
    /// Term holding the localized language names, refreshed by each UpdateLanguageDropdown; its
    /// Languages array replaces the code list only when the counts match.
    /// </summary>
    private TermData languageNameData;

    /// <summary>
    /// Set when linking fails because the native identifier is already claimed. It makes
    /// UpdateSyncUI offer Load and SyncPressed reset the game, and is cleared at the start of each
    /// SignInAndLink.
    /// </summary>
    private bool loadableNativeAccount = false;
    /// <summary>
    /// While true, every change handler guarded by it returns at once, so assignments made from
    /// code play no sound and write no settings.
    /// </summary>
    private bool ignoreEvent = false;
    /// <summary>
    /// When true, the next finished save triggers ResetGame; OnSaveFinished clears it first.
    /// </summary>
    private bool waitingOnSaveForPrestigeCompensationScreen;

    void Awake()
    {
        debugPanel.SetActive(false);

        string buildVersion = BackendManager.instance.GetVersion();
        string endpoint = "production";
        string changeList = BackendManager.instance.currentManifestChangeList;
        string playfabId = BackendManager.instance.playfabID;

        // Example: version 1.2, change list 345 and id ABC give "R1.2 production 345 ABC".
        buildAndPlayerInfoText.text = "R" + buildVersion + " " + endpoint + " " + changeList + " " + playfabId;

        // Display any experiments the player is currently enrolled in
        foreach (KeyValuePair<string, string> expToGroup in BackendManager.instance.experimentToGroupMap)
        {
            // Only group names are appended, space separated; the experiment names are not shown.
            buildAndPlayerInfoText.text += " " + expToGroup.Value;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Setting Toggle.isOn raises onValueChanged, so the handlers are muted until
        // initialisation ends.
        ignoreEvent = true;

        // The toggle is overwritten only when a value was stored; otherwise it keeps its scene
        // state. Any stored value above zero counts as on.
        if (PlayerPrefs.HasKey("SFXEnabled"))
        {
            bool t = PlayerPrefs.GetInt("SFXEnabled", 1) > 0;
            // The label inside the check graphic is shown only while on, matching what
            // SFXToggleChanged does.
            sfxToggle.graphic.GetComponentInChildren<Text>().enabled = t;
            sfxToggle.isOn = t;
        }

        if (PlayerPrefs.HasKey("MusicEnabled"))
        {
            bool t = PlayerPrefs.GetInt("MusicEnabled", 1) > 0;
            musicToggle.graphic.GetComponentInChildren<Text>().enabled = t;
            musicToggle.isOn = t;
        }

        UpdateNotifToggle();

        // Any quality level other than 0 shows as on, matching GfxToggleChanged, which picks
        // either 0 or the top level.
        gfxToggle.isOn = Singleton<GraphicsSettingsManager>.instance.GetQualityLevel() != 0;

        UpdateSyncUI();

        UpdateLanguageDropdown();

        // Names are added in GetAllTeammates order, so GrantShardsPressed can use the dropdown
        // index directly on that list.
        List<Teammate> teammates = Singleton<TeammateManager>.instance.GetAllTeammates();
        List<string> names = new List<string>();
        for (int i = 0; i < teammates.Count; i++)
        {
                names.Add(teammates[i].Name);
        }

        teammateDropDown.ClearOptions();
        teammateDropDown.AddOptions(names);

        ignoreEvent = false;

        // Subscribed after setup and removed again in OnDestroy.
        Singleton<SaveManager>.instance.OnSaveStateSaveFinished += OnSaveFinished;
    }

    void OnDestroy()
    {
        Singleton<SaveManager>.instance.OnSaveStateSaveFinished -= OnSaveFinished;
    }

    /// <summary>
    /// Runs for every finished save but acts only while the wait flag is set. The flag is cleared
    /// before ResetGame, which calls Save again, so the reset runs once.
    /// </summary>
    void OnSaveFinished(ISaveState saveState)
    {
        if (waitingOnSaveForPrestigeCompensationScreen)
        {
            waitingOnSaveForPrestigeCompensationScreen = false;

            ResetGame();
        }
    }

    /// <summary>
    /// Rebuilds the language dropdown. The selected index is taken from the code list before names
    /// are replaced, so it matches positions in GetAllLanguages.
    /// </summary>
    private void UpdateLanguageDropdown()
    {
        List<string> languages = LocalizationManager.GetAllLanguages();

        // IndexOf gives -1 when the current language is not in the list; the first entry is then
        // selected.
        int selectedIndex = languages.IndexOf(LocalizationManager.CurrentLanguage);

        if (selectedIndex < 0 || selectedIndex >= languages.Count)
            selectedIndex = 0;

        languageNameData = LocalizationManager.GetTermData("General/LanguageName");

        // Display names are used only when there is exactly one per language, so positions stay
        // aligned.
        if (languageNameData != null && languageNameData.Languages.Length == languages.Count)
        {
            languages = new List<string>(languageNameData.Languages);
        }

        // The first entry equal to "Padding" after trimming is removed and the loop stops. Each
        // entry before it is replaced by its translation under Dialogs/Settings/Languages/, and
        // entries after it keep their untranslated form.
        for (int i = 0; i < languages.Count; i++)
        {
            if (languages[i].Trim() == "Padding")
            {
                languages.RemoveAt(i);
                break;
            }

            languages[i] = LocalizationManager.GetTermTranslation("Dialogs/Settings/Languages/" + languages[i]);
        }

        languageDropDown.ClearOptions();
        languageDropDown.AddOptions(languages);
        languageDropDown.value = selectedIndex;
    }

    /// <summary>
    /// Plays a tap, shows the label only when on, sets the effect volume to 0.6 or 0, and stores 1
    /// or 0 under SFXEnabled, which Start reads back.
    /// </summary>
    public void SFXToggleChanged(bool value)
    {
        if (ignoreEvent)
            return;

        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, 128, false, false, 1, true);
        sfxToggle.graphic.GetComponentInChildren<Text>().enabled = value;
        Singleton<AudioManager>.instance.EffectVolume = value ? .6f : 0f;

        // Store the state of the toggle in persistent game storage.
        PlayerPrefs.SetInt("SFXEnabled", value ? 1 : 0);
    }

    /// <summary>
    /// Same pattern as SFXToggleChanged, with a background volume of 0.3 or 0, stored under
    /// MusicEnabled.
    /// </summary>
    public void MusicToggleChanged(bool value)
    {
        if (ignoreEvent)
            return;

        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, 128, false, false, 1, true);
        musicToggle.graphic.GetComponentInChildren<Text>().enabled = value;
        Singleton<AudioManager>.instance.BackgroundVolume = value ? .3f : 0f;

        // Store the state of the toggle in persistent game storage.
        PlayerPrefs.SetInt("MusicEnabled", value ? 1 : 0);
    }

    /// <summary>
    /// Turning on asks NotificationManager to register. If that returns false, a permission popup
    /// is shown and UpdateNotifToggle resets the toggle to the manager's real state. Turning off
    /// unregisters.
    /// </summary>
    public void NotifsToggleChanged(bool value)
    {
        if (ignoreEvent)
            return;

        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, 128, false, false, 1, true);

        if (value)
        {
            if (!Singleton<NotificationManager>.instance.RegisterForNotifications())
            {
                Singleton<GameController>.instance.GetGenericPopup().ShowDialog(
                LocalizationManager.GetTermTranslation("Dialogs/Settings/NotifPermission"), false, null);
                UpdateNotifToggle();
                return;
            }
        }
        else
        {
            Singleton<NotificationManager>.instance.UnregisterForNotifications();
        }

        // The manager's state is read back after the request; the analytics event is tagged only
        // when it agrees with the requested value.
        bool enabled = Singleton<NotificationManager>.instance.NotificationsEnabled();
        notifsToggle.graphic.GetComponentInChildren<Text>().enabled = value;

        if (enabled == value)
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Notification Permissions", new Dictionary<string, object>()
            {
                { "Enabled", enabled }
            });
        }
    }

    /// <summary>
    /// Pulls the toggle to the manager's state. It touches the toggle only when the two differ, and
    /// mutes handlers meanwhile so NotifsToggleChanged does not register or unregister again.
    /// </summary>
    void UpdateNotifToggle()
    {
        bool enabled = Singleton<NotificationManager>.instance.NotificationsEnabled();
        if (notifsToggle.isOn != enabled)
        {
            ignoreEvent = true;
            notifsToggle.isOn = enabled;
            notifsToggle.graphic.GetComponentInChildren<Text>().enabled = enabled;
            ignoreEvent = false;
        }
    }

    /// <summary>
    /// On selects the highest quality level (count - 1) and off selects 0. For example, with 3
    /// levels, on sets level 2.
    /// </summary>
    public void GfxToggleChanged(bool value)
    {
        if (ignoreEvent)
            return;

        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, 128, false, false, 1, true);

        gfxToggle.graphic.GetComponentInChildren<Text>().enabled = value;
        int gfxLevel = value ? Singleton<GraphicsSettingsManager>.instance.GetQualityLevelCount() - 1 : 0;
        Singleton<GraphicsSettingsManager>.instance.SetQualityLevel(gfxLevel);
    }

    /// <summary>
    /// The index goes straight into GetAllLanguages, so dropdown positions must match that list's
    /// order.
    /// </summary>
    public void LanguageSelected(int index)
    {
        if (ignoreEvent)
            return;

        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, 128, false, false, 1, true);

        // The new language is set first, then the culture is fetched with true and every localized
        // component is refreshed.
        LocalizationManager.CurrentLanguage = LocalizationManager.GetAllLanguages()[index];
        StringFormatter.GetCultureInfo(true);
        LocalizationManager.LocalizeAll(false);

        // Rebuilt so the language names appear in the newly chosen language.
        UpdateLanguageDropdown();
    }

    public void RestorePurchasesPressed()
    {
        Singleton<IAPManager>.instance.RestorePurchases();
    }

    /// <summary>
    /// Each legal button opens a link held by LegalModule through Application.OpenURL.
    /// </summary>
    public void FAQPressed()
    {
        Application.OpenURL(Singleton<LegalModule>.instance.FAQLink);
    }

    public void TermsPressed()
    {
        Application.OpenURL(Singleton<LegalModule>.instance.TermsLink);
    }

    public void PrivacyPressed()
    {
        Application.OpenURL(Singleton<LegalModule>.instance.PrivacyLink);
    }

    public void ContactPressed()
    {
        // Opens a support email through RatingsPromptManager with a fixed subject.
        SceneSingleton<RatingsPromptManager>.instance.EmailSupport("DORTEDEX Tap Mania: Customer Service Request");
   	}

    /// <summary>
    /// Runs each time the dialog is shown, so login and notification permission changes made while
    /// it was hidden are picked up.
    /// </summary>
    void OnEnable()
    {
        UpdateSyncUI();
        UpdateNotifToggle();
    }

    /// <summary>
    /// Branches are checked in order, and the first match wins. Not logged in gives Login. A failed
    /// native auth after an attempt shows LockedDesc with no button. Not natively signed in gives
    /// SignIn. A loadable account, or a linked id that differs from the local user, gives Load. No
    /// linked id gives Link. Otherwise UnlinkDesc shows with no button.
    /// </summary>
    void UpdateSyncUI()
    {
        // Game Center name on iPhone, and Google Play on every other platform.
        string platform = Application.platform == RuntimePlatform.IPhonePlayer ? "General/GameCenter" : "General/GooglePlay";
        string nativePlatform = LocalizationManager.GetTermTranslation(platform);
        syncText.GetComponent<LocalizationParamsManager>().SetParameterValue("PLATFORM", nativePlatform);

        string nativeAccountPlayfabId = BackendManager.instance.LinkedNativePlatformId();

        if (!BackendManager.instance.loggedIn)
        {
            syncText.gameObject.SetActive(true);
            syncButton.gameObject.SetActive(true);

            syncText.GetComponent<Localize>().SetTerm("Dialogs/Settings/Sync/LoginDesc");
            syncButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Settings/Sync/Login");
            return;
        }
        else if (!Social.localUser.authenticated && BackendManager.attemptedNativePlatformAuth)
        {
            syncText.gameObject.SetActive(true);
            syncButton.gameObject.SetActive(false);

            syncText.GetComponent<Localize>().SetTerm("Dialogs/Settings/Sync/LockedDesc");
        }
        else if (!Social.localUser.authenticated)
        {
            syncText.gameObject.SetActive(true);
            syncButton.gameObject.SetActive(true);

            syncText.GetComponent<Localize>().SetTerm("Dialogs/Settings/Sync/SignInDesc");
            syncButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Settings/Sync/SignIn");
        }
        // If the game detects a native platform id but it doesn't match the local one, allow user to switch to native account
        else if (loadableNativeAccount || (nativeAccountPlayfabId != null && nativeAccountPlayfabId != Social.localUser.id))
        {
            syncButton.gameObject.SetActive(true);
            syncText.gameObject.SetActive(true);

            syncText.GetComponent<Localize>().SetTerm("Dialogs/Settings/Sync/LoadDesc");
            syncButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Settings/Sync/Load");
        }
        else if (nativeAccountPlayfabId == null)
        {
            syncText.gameObject.SetActive(true);
            syncButton.gameObject.SetActive(true);

            syncText.GetComponent<Localize>().SetTerm("Dialogs/Settings/Sync/LinkDesc");
            syncButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Settings/Sync/Link");
        }
        else
        {
            syncButton.gameObject.SetActive(false);
            syncText.gameObject.SetActive(true);

            syncText.GetComponent<Localize>().SetTerm("Dialogs/Settings/Sync/UnlinkDesc");
        }
    }

    /// <summary>
    /// Uses the same branch order as UpdateSyncUI. The dialog registers as backend delegate first
    /// so backend callbacks such as GameLinkedToDifferentPlatformId reach it. The button stays
    /// disabled until a sync callback or error popup re-enables it.
    /// </summary>
    public void SyncPressed()
    {
        BackendManager.instance.backendDelegate = this;
        syncButton.interactable = false;

        string nativeAccountPlayfabId = BackendManager.instance.LinkedNativePlatformId();

        if (!BackendManager.instance.loggedIn)
        {
            // Without a backend login, the game is relaunched with true.
            GameManager.instance.Relaunch(true);
        }
        else if (!Social.localUser.authenticated)
        {
            SignInAndLink();
        }
        else if (loadableNativeAccount || (nativeAccountPlayfabId != null && nativeAccountPlayfabId != Social.localUser.id))
        {
            // The dontForceNativeLogin key is deleted and PlayerPrefs saved before ResetGame loads
            // ClearScene, so the key is already gone on disk.
            PlayerPrefs.DeleteKey("dontForceNativeLogin");
            PlayerPrefs.Save();
            ResetGame();
        }
        else if (nativeAccountPlayfabId == null)
        {
            SignInAndLink();
        }
    }

    /// <summary>
    /// Authenticates with the native platform, then links it to the backend account. An
    /// already-claimed identifier sets loadableNativeAccount so the UI offers Load, and any other
    /// error shows a popup. In both those cases and on success, the UI is refreshed and the button
    /// re-enabled; an auth failure goes through the popup alone.
    /// </summary>
    void SignInAndLink()
    {
        // Cleared first so a claimed result from an earlier attempt does not outlive a successful
        // link.
        loadableNativeAccount = false;

        BackendManager.instance.AuthWithNativePlatform((bool result) => {
            if (result)
            {
                EditorLog.Log("Attempting to link");

                BackendManager.instance.LinkGamePlatform((PlayFabError error) => {
                    if (error != null && error.Error == PlayFabErrorCode.LinkedIdentifierAlreadyClaimed)
                    {
                        loadableNativeAccount = true;
                    }
                    else if (error != null)
                    {
                        DisplaySyncError();
                    }

                    // After another error, this refresh runs straight away, and the popup's close
                    // handler refreshes again.
                    UpdateSyncUI();
                    syncButton.interactable = true;
                });
            }
            else
            {
                DisplaySyncError();
            }
        });
    }

    /// <summary>
    /// Shows the sync error popup; whatever the popup result, its callback refreshes the UI and
    /// re-enables the button.
    /// </summary>
    void DisplaySyncError()
    {
        Singleton<GameController>.instance.GetGenericPopup().ShowDialog(
        LocalizationManager.GetTermTranslation("Dialogs/Settings/Sync/Error"), false, (bool dialogResult) => {
            UpdateSyncUI();
            
            syncButton.interactable = true;
        });
    }

    public void GameBelowMinVersion()
    {
    }

    public void GameBelowNewestVersion(BackendManager.BackendCallback<bool> callback)
    {
    }

    /// <summary>
    /// Resets the game without invoking the callback.
    /// </summary>
    public void GameLinkedToDifferentPlatformId(BackendManager.BackendCallback<bool> callback)
    {
        ResetGame();
    }

    /// <summary>
    /// Saves with true before loading ClearScene so progress is written before the scene change.
    /// Also reached from OnSaveFinished, SyncPressed and the backend delegate.
    /// </summary>
    public void ResetGame()
    {
        Singleton<SaveManager>.instance.Save(true);
        
        SceneManager.LoadScene("ClearScene");
    }

    /// <summary>
    /// Always answers yes, without prompting the player.
    /// </summary>
    public void AskForGamePlatformLogin(BackendManager.BackendCallback<bool> callback)
    {
        callback(true);
    }

    void GrantCurrency(string currency, int amount = 10000)
    {
    }

    public void GrantGold()
    {
        GrantCurrency("gold", 10000);
    }

    public void GrantCash()
    {
    }

    public void DisplayCircuitAnimation()
    {
    }

    public void DisplayCircuitOnboardingScreen()
    {
    }

    public void TestPrestigeCompensationScreen()
    {
    }

    public void GrantPrestige()
    {
        GrantCurrency("fake_stages", 100);
    }

    public void EnableUnlimitedPurchases()
    {
    }

    public void ToggleForceSurvivalMode()
    {
    }

    public void ToggleRuntimeStatsDisplay()
    {
    }

    /// <summary>
    /// The hours field takes precedence over the stage field. The prestige field is applied
    /// afterwards on its own. A field that fails to parse throws, and the panel then stays open.
    /// </summary>
    public void WarpPressed()
    {
        int currentStage = Singleton<OpponentManager>.instance.Stage;
        // Current stage raised to the prestige unlock stage if lower, read before any warp is
        // applied.
        int prestigeLevel = Math.Max(currentStage, (int)Singleton<ConfigManager>.instance.PrestigeUnlockStage);

        if (!string.IsNullOrEmpty(warpHours.text))
        {
            // Hours become seconds, so 1.5 gives 5400. The same span warps opponents, combat and
            // objectives, and the coins from the opponent warp are added to the inventory.
            float timeInS = float.Parse(warpHours.text) * 3600;

            double coins = Singleton<OpponentManager>.instance.TimeWarp(timeInS, false, true);

            Singleton<CombatManager>.instance.TimeWarp(timeInS, false);

            Singleton<InventoryManager>.instance.ChangeCoins(coins, false);

            Singleton<ObjectiveManager>.instance.TimeWarp(timeInS);
        }
        else if (!string.IsNullOrEmpty(warpStage.text))
        {
            // After the stage jump, repeated passes buy a passive skill or a level for each
            // combatant whose CanBuy reports one. The loop ends only after a full pass that buys
            // nothing.
            Singleton<OpponentManager>.instance.WarpToStage(int.Parse(warpStage.text));

            // Level up everyone as much as possible
            bool done = false;
            List<IAlliedCombatant> alliedCombatants = new List<IAlliedCombatant>();

            List<Teammate> teammates = Singleton<CombatManager>.instance.GetTeammates();
            for (int i = 0; i < teammates.Count; i++)
                alliedCombatants.Add(teammates[i]);

            // The player is added last, so within each pass teammates buy first.
            alliedCombatants.Add(Singleton<PlayerManager>.instance.Player);

            while (!done)
            {
                done = true;

                for (int i = 0; i < alliedCombatants.Count; i++)
                {
                    IAlliedCombatantExtensions.Buyable buyable = alliedCombatants[i].CanBuy();

                    if (buyable == IAlliedCombatantExtensions.Buyable.PassiveSkill)
                    {
                        Singleton<PassiveSkillManager>.instance.UnlockPassiveSkill(alliedCombatants[i].NextPassiveSkill());
                        done = false;
                    }
                    else if (buyable == IAlliedCombatantExtensions.Buyable.Level)
                    {
                        alliedCombatants[i].LevelUp();
                        done = false;
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(warpPrestiges.text))
        {
            int numPrestiges = int.Parse(warpPrestiges.text);
            int stageIncrease = 0;
            if (Singleton<OpponentManager>.instance.Stage > prestigeLevel)
            {
                // Splits the stages gained above prestigeLevel evenly across the prestiges. For
                // example, level 100, stage 150 and 5 prestiges give 10. A count of 0 throws
                // DivideByZeroException here when the stage is above prestigeLevel.
                stageIncrease = (Singleton<OpponentManager>.instance.Stage - prestigeLevel) / numPrestiges;
            }

            double prestigeCurrency = 0;

            double perkPoints = 0;

            // Sums rewards for numPrestiges - 1 simulated prestiges at prestigeLevel,
            // +stageIncrease, and so on; the last prestige is the real Prestige call below. For
            // example, 3 prestiges at level 100 with increase 10 sum stages 100 and 110.
            for (int i = 0; i < numPrestiges - 1; i++)
            {
                prestigeCurrency += Singleton<PlayerManager>.instance.PrestigeCurrencyForStages(prestigeLevel + i * stageIncrease);
                perkPoints += Singleton<PerkManager>.instance.PerkPointsForPrestige(prestigeLevel + i * stageIncrease);
            }

            Singleton<AchievementManager>.instance.UpdateRecord("num_prestiges", numPrestiges - 1);
            Singleton<InventoryManager>.instance.ChangeInventory("prestige", prestigeCurrency);
            Singleton<InventoryManager>.instance.ChangeInventory("perk_point", perkPoints);
            // Adds the PrestigeWithoutResettingCost amount as gold, then performs one real
            // prestige with false.
            Singleton<InventoryManager>.instance.ChangeInventory(
                "gold", Singleton<ConfigManager>.instance.PrestigeWithoutResettingCost);

            Singleton<PlayerManager>.instance.Prestige(false);
        }

        warpPanel.SetActive(false);
    }

    /// <summary>
    /// The dropdown value indexes GetAllTeammates directly; this relies on Start filling the
    /// dropdown from that list in the same order.
    /// </summary>
    public void GrantShardsPressed()
    {
        if (!string.IsNullOrEmpty(shardAmount.text))
        {
            int numShards = int.Parse(shardAmount.text);

            Singleton<TeammateManager>.instance.AddFragmentsToTeammate(
                Singleton<TeammateManager>.instance.GetAllTeammates()[teammateDropDown.value], numShards);
        }
    }

    /// <summary>
    /// Puts a suggested prestige count in the placeholder: one per 5 stages above prestigeLevel,
    /// rounded up, and only when the target is more than 5 above it. For example, level 100 and
    /// stage 112 give ceil(12/5) = 3. WarpPressed reads the text, not this hint.
    /// </summary>
    public void OnWarpStageSubmit()
    {
        int currentStage = Singleton<OpponentManager>.instance.Stage;
        int prestigeLevel = Math.Max(currentStage, (int)Singleton<ConfigManager>.instance.PrestigeUnlockStage);

        if (!string.IsNullOrEmpty(warpStage.text))
        {
            int stage  = int.Parse(warpStage.text);

            if (stage > prestigeLevel + 5)
            {
                warpPrestiges.placeholder.GetComponent<Text>().text = Math.Ceiling((stage - prestigeLevel) / 5.0).ToString();
            }
        }
    }

    /// <summary>
    /// Unlocks every teammate not yet unlocked by calling Unlock(1).
    /// </summary>
    public void TestButtonClicked()
    {
        List<Teammate> teammates = Singleton<TeammateManager>.instance.GetAllTeammates();

        for (int i = 0; i < teammates.Count; i++)
        {
            Teammate teammate = teammates[i];

            if (!teammate.IsUnlocked())
            {
                teammate.Unlock(1);
            }
        }
    }

    /// <summary>
    /// Deletes every PlayerPrefs key, including the audio and sync ones, then clears the save with
    /// true and loads ClearScene. Unlike ResetGame, nothing is saved first.
    /// </summary>
    public void ClearSave()
    {
        PlayerPrefs.DeleteAll();

        Singleton<SaveManager>.instance.ClearSave(true);

        SceneManager.LoadScene("ClearScene");
    }

    /// <summary>
    /// Stored inverted: on writes 0 to ignoreHardwareClock and off writes 1.
    /// </summary>
    public void ClockToggleChanged(bool value)
    {
        PlayerPrefs.SetInt("ignoreHardwareClock", value ? 0 : 1);
    }

    /// <summary>
    /// Adds 100000 perk points to the inventory.
    /// </summary>
    public void GrantPerks()
    {
        Singleton<InventoryManager>.instance.ChangeInventory("perk_point", 100000);
    }
}
