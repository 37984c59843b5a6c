using System;
using System.IO;
using System.Reflection;
using I2.Loc;
using IdleEngine.Modules;
using LocalServers;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
	// The settings dialog as its scene gives it: toggles with a checkmark holding a label, a localized sync text.
	static SettingsDialog OpenSettings()
	{
		SceneAudio();
		GameObject root = new GameObject("SettingsDialog", typeof(RectTransform));
		root.SetActive(false);
		SettingsDialog dialog = root.AddComponent<SettingsDialog>();
		Host.FillBlanks(dialog, root.transform);
		foreach (Toggle toggle in root.GetComponentsInChildren<Toggle>(true))
			Child<Text>((toggle.graphic = Child<Image>(toggle.transform)).transform);
		Text sync = Field<Text>(dialog, "syncText");
		sync.gameObject.AddComponent<LocalizationParamsManager>();
		sync.gameObject.AddComponent<Localize>();
		Field<Button>(dialog, "syncButton").GetComponentInChildren<Text>(true).gameObject.AddComponent<Localize>();
		root.SetActive(true);
		Game.Wait(0.1f);
		return dialog;
	}

	static T Child<T>(Transform parent) where T : Component
	{
		GameObject child = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(T));
		child.transform.SetParent(parent, false);
		return child.GetComponent<T>();
	}

	static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
	}

	// The AudioManager of the ring scene: a pool of sources on its object and its clips.
	static AudioManager SceneAudio()
	{
		GameObject go = new GameObject("AudioManager");
		go.SetActive(false);
		for (int i = 0; i < 8; i++)
			go.AddComponent<AudioSource>();
		AudioManager audio = go.AddComponent<AudioManager>();
		audio.menuTap = audio.ringBell = audio.bgm = audio.titleTrack = Clip("clip");
		go.SetActive(true);
		Game.Wait(0.1f);
		return audio;
	}

	static AudioClip Clip(string name)
	{
		return (AudioClip)typeof(AudioClip).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(float) }, null).Invoke(new object[] { name, 2f });
	}

	static LegalModule LoadLegal(string region)
	{
		LegalModule legal = Singleton<LegalModule>.instance;
		Singleton<BackendManager>.instance.playerProfile = new PlayerProfileModel { Locations = new System.Collections.Generic.List<LocationModel> { new LocationModel { CountryCode = region } } };
		bool done = false;
		legal.StartCoroutine(Then(legal.LoadDataSync(), () => done = true));
		for (int i = 0; i < 300 && !done; i++)
			Game.Wait(0.1f);
		return legal;
	}

	static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action after)
	{
		yield return routine;
		after();
	}

	internal static string DataFolder([System.Runtime.CompilerServices.CallerFilePath] string file = "")
	{
		return Path.Combine(Path.GetDirectoryName(file), "..", "src", "Assets", "Resources", "Data");
	}

	// Starts the game with its content downloaded from the local replacement of the content server, serving the given folder.
	internal static void StartServed(string served, string data = null)
	{
		using (ContentServer server = new ContentServer(served))
		{
			Environment.SetEnvironmentVariable("CONTENT_SERVER_URL", server.Url);
			try { Game.Start(data); } finally { Environment.SetEnvironmentVariable("CONTENT_SERVER_URL", null); }
		}
	}

	[Fact]
	public void SwitchingTheLanguageChangesATranslatedText()
	{
		Game.Start();
		SettingsDialog settings = OpenSettings();
		Text sync = Field<Text>(settings, "syncText");
		string english = sync.text;
		settings.LanguageSelected(LocalizationManager.GetAllLanguages().IndexOf("Spanish"));
		Assert.StartsWith("Sincronizar", sync.text);
		Assert.NotEqual(english, sync.text);
		Assert.Equal(new[] { "Inglés", "Español" }, Field<Dropdown>(settings, "languageDropDown").options.ConvertAll(o => o.text));
		settings.LanguageSelected(LocalizationManager.GetAllLanguages().IndexOf("English"));
	}

	[Fact]
	public void AProfaneNameIsRefusedAndACleanOneKept()
	{
		Game.Start();
		PlayerName field = new GameObject("PlayerName", typeof(RectTransform), typeof(Text)).AddComponent<PlayerName>();
		Game.Wait(0.1f);
		string before = Singleton<PlayerManager>.instance.Player.Name;
		foreach (string refused in new[] { "Shit", "la-mierda", "Mierda Bob", "" })
		{
			field.ChangeName(refused);
			Assert.Equal(before, Singleton<PlayerManager>.instance.Player.Name);
		}
		field.ChangeName("Clean Champ");
		Assert.Equal("Clean Champ", field.GetComponent<Text>().text);
		Singleton<GameManager>.instance.UpdatePublicInfo();
		Assert.Equal("Clean Champ", Singleton<BackendManager>.instance.publicInfo["name"]);
		field.RandomName();
		Assert.DoesNotContain("{[", Singleton<PlayerManager>.instance.Player.Name);
		Assert.NotEqual("Clean Champ", Singleton<PlayerManager>.instance.Player.Name);
	}

	[Fact]
	public void ALockedAttireSaysHowItUnlocksInEitherLanguageThenUnlocksByItsRecordAndIsWorn()
	{
		Game.Start();
		AttireManager attires = Singleton<AttireManager>.instance;
		IdleEngine.Models.Attire champion = attires.GetAttireByIdentifier("body_champion");
		Assert.False(champion.unlocked);
		Assert.Equal("Tap 500 times to unlock.", champion.UnlockDescription());
		LocalizationManager.CurrentLanguage = "Spanish";
		try { Assert.Equal("Toca 500 veces para desbloquearlo.", champion.UnlockDescription()); }
		finally { LocalizationManager.CurrentLanguage = "English"; }
		Singleton<AchievementManager>.instance.SetRecord("num_taps", 500);
		Assert.True(champion.unlocked);
		attires.SetAttire(champion);
		Assert.Same(champion, attires.GetSelectedAttire(IdleEngine.Models.Attire.Category.Body));
		Assert.Equal("fx_default", attires.GetSelectedAttire(IdleEngine.Models.Attire.Category.FX).identifier);
	}

	[Fact]
	public void MutingStopsASound()
	{
		Game.Start();
		SettingsDialog settings = OpenSettings();
		AudioManager audio = Singleton<AudioManager>.instance;
		AudioSource playing = audio.PlaySound(audio.ringBell);
		settings.SFXToggleChanged(false);
		Assert.Equal(0f, playing.volume);
		Assert.Null(audio.PlaySound(audio.ringBell));
		Assert.Equal(0, PlayerPrefs.GetInt("SFXEnabled"));
	}

	[Fact]
	public void TheLegalLinksComeFromTheLocalReplacement()
	{
		using (LegalServer server = new LegalServer("us"))
		{
			Environment.SetEnvironmentVariable("LEGAL_SERVER_URL", server.Url);
			Game.Start();
			LegalModule legal = LoadLegal(null);
			Environment.SetEnvironmentVariable("LEGAL_SERVER_URL", null);
			Assert.Equal(server.LinkFor("us", "Terms"), legal.TermsLink);
			Assert.Equal(server.LinkFor("us", "Privacy"), legal.PrivacyLink);
		}
	}

	[Fact]
	public void TheContentDownloadUsesTheLocalServersManifest()
	{
		string served = Path.Combine(Game.NewDataPath(), "served");
		Directory.CreateDirectory(served);
		foreach (string file in Directory.GetFiles(DataFolder()))
			File.Copy(file, Path.Combine(served, Path.GetFileName(file)));
		string localization = Path.Combine(served, "localization.csv");
		File.WriteAllText(localization, File.ReadAllText(localization).Replace("Could not sync your progress. Try again later.,", "Served sync error,"));
		string data = Game.NewDataPath();
		Directory.CreateDirectory(data);
		foreach (string earlier in new[] { "loot", "loot_tables" })
			File.Copy(Path.Combine(served, earlier + ".csv"), Path.Combine(data, earlier + "-prodstaging-5-2000-01-01T00-00-00.csv"));
		StartServed(served, data);
		Assert.True(Singleton<BackendManager>.instance.latestManifestsDownloaded);
		Assert.Equal("Served sync error", LocalizationManager.GetTermTranslation("Dialogs/Settings/Sync/Error", "English"));
		Assert.Single(Directory.GetFiles(Application.persistentDataPath, "opponents-prodstaging-5-*.csv"));
		foreach (string config in new[] { "loot", "loot_tables" })
			Assert.DoesNotContain("2000-01-01", Assert.Single(Directory.GetFiles(Application.persistentDataPath, config + "-prodstaging-5-*.csv")));
	}

	[Fact]
	public void LegalLinksFollowTheRegionFallBackToTheUSAndStayOffline()
	{
		Game.Start();
		string terms = Singleton<LegalModule>.instance.TermsLink;
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { Assert.Equal(terms, LoadLegal("us").TermsLink); } finally { Console.SetOut(console); }
		Assert.Contains("ERROR while download legal: no setting points https://social.publisher.example/", log.ToString());
		using (LegalServer server = new LegalServer("us", "fr"))
		{
			Environment.SetEnvironmentVariable("LEGAL_SERVER_URL", server.Url);
			Assert.Equal(server.LinkFor("fr", "FAQ"), LoadLegal("FR").FAQLink);
			Assert.Equal(server.LinkFor("us", "Other"), LoadLegal("de").OtherLegalLink);
			Environment.SetEnvironmentVariable("LEGAL_SERVER_URL", null);
		}
	}

	[Fact]
	public void TheMusicToggleIsKeptForTheNextLaunch()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		OpenSettings().MusicToggleChanged(false);
		Assert.Equal(0f, Singleton<AudioManager>.instance.BackgroundVolume);
		Game.Start(data);
		Assert.False(Field<Toggle>(OpenSettings(), "musicToggle").isOn);
		Assert.Equal(0f, Singleton<AudioManager>.instance.BackgroundVolume);
	}

	[Fact]
	public void TheGraphicsToggleSetsTheQualityThatActivatorsFollow()
	{
		Game.Start();
		SettingsDialog settings = OpenSettings();
		QualitySettingActivator effect = new GameObject("Effect").AddComponent<QualitySettingActivator>();
		effect.compareMode = QualitySettingActivator.Comparator.GreaterOrEqualTo;
		effect.quality = QualitySettingActivator.QualitySetting.High;
		Game.Wait(0.1f);
		settings.GfxToggleChanged(false);
		Assert.Equal(0, PlayerPrefs.GetInt("GfxQualityLevel", -1));
		Assert.False(effect.gameObject.activeSelf);
		settings.GfxToggleChanged(true);
		Assert.True(effect.gameObject.activeSelf);
	}

	[Fact]
	public void NotSignedInTheSyncSaysSoAndRelaunchGoesBackToLoading()
	{
		Game.Start();
		SettingsDialog settings = OpenSettings();
		Assert.Equal("Sync is unavailable: sign in to Google Play in your device settings.", Field<Text>(settings, "syncText").text);
		Assert.False(Field<Button>(settings, "syncButton").gameObject.activeSelf);
		PlayerManager player = Singleton<PlayerManager>.instance;
		Singleton<GameManager>.instance.Relaunch(true);
		Game.Wait(0.1f);
		Assert.Equal("ClearScene", SceneManager.GetActiveScene().name);
		Assert.False(PlayerPrefs.HasKey("dontForceNativeLogin"));
		new GameObject("ClearScene").AddComponent<ClearScene>();
		Game.Wait(0.1f);
		Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
		Assert.True(player == null);
	}
}
