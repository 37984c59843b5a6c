// The start: does what Unity does for this game and no more. It creates the objects of the scene
// LoadingScene, runs the frame loop until the managers are processed, then opens the game's own play
// scene CombatTestScene and plays typed lines as the touch screen would: tap, press <button>, wait <seconds>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IdleEngine.Modules;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
	const float FrameTime = 1f / 30f;
	static Dictionary<string, Button> buttons = new Dictionary<string, Button>();
	static CombatTestScene scene;
	static CircuitCompleteAnimation circuitScreen;

	public static int Main(string[] args)
	{
		if (Array.IndexOf(args, "--local-servers") >= 0)
		{
			StartLocalServers();
		}
		Boot();
		OpenCombatTestScene();
		Print();
		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line);
			Play(line);
			Print();
		}
		EngineLoop.SendApplicationPause(true);
		EngineLoop.SendApplicationQuit();
		EngineLoop.Frame(FrameTime);
		EngineLoop.Reset();
		return 0;
	}

	// The outside servers' replacements on this machine (stubs/LocalServers), where the settings don't point elsewhere.
	static void StartLocalServers()
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CONTENT_SERVER_URL")))
		{
			string data = System.IO.Path.Combine(Application.dataPath, "Assets", "Resources", "Data");
			Environment.SetEnvironmentVariable("CONTENT_SERVER_URL", new LocalServers.ContentServer(data).Url);
		}
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LEGAL_SERVER_URL")))
		{
			Environment.SetEnvironmentVariable("LEGAL_SERVER_URL", new LocalServers.LegalServer("us").Url);
		}
	}

	public static void Boot()
	{
		GameObject loadingCamera = new GameObject("LoadingCamera", typeof(Camera));
		loadingCamera.tag = "MainCamera";
		new GameObject("Main Camera", typeof(Camera));
		GameObject eventSystem = new GameObject("EventSystem", typeof(EventSystem));
		GameObject loading = new GameObject("LoadingScene", typeof(RectTransform), typeof(Canvas));
		loading.SetActive(false);
		LoadingScene loadingScene = loading.AddComponent<LoadingScene>();
		FillBlanks(loadingScene, loading.transform);
		typeof(LoadingScene).GetField("eventSystemMgr").SetValue(loadingScene, eventSystem);
		GameObject bar = new GameObject("LoadingBar", typeof(RectTransform));
		bar.transform.SetParent(loading.transform, false);
		FillBlanks(bar.AddComponent<LoadingBar>(), bar.transform);
		bar.GetComponentInChildren<Text>(true).gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
		GameObject sound = new GameObject("AudioManager");
		sound.SetActive(false);
		for (int i = 0; i < 3; i++)
		{
			sound.AddComponent<AudioSource>();
		}
		AudioManager audioManager = sound.AddComponent<AudioManager>();
		foreach (FieldInfo field in typeof(AudioManager).GetFields())
		{
			AudioClip blank = AudioClip.Create(field.Name, 44100, 1, 44100, false);
			if (field.FieldType == typeof(AudioClip))
			{
				field.SetValue(audioManager, blank);
			}
			else if (field.FieldType == typeof(List<AudioClip>))
			{
				field.SetValue(audioManager, new List<AudioClip> { blank });
			}
		}
		sound.SetActive(true);
		FriendManager friends = new GameObject("FriendManager").AddComponent<FriendManager>();
		friends.friendGiftBoost = new IdleEngine.Models.Boost(0.1, "global_damage", friends.friendGiftCooldown);
		new GameObject("GameManager").AddComponent<GameManager>();
		loading.SetActive(true);
		for (int frame = 0; loading != null; frame++)
		{
			if (frame > 30 * 120)
			{
				throw new Exception("the game did not finish loading in two minutes of game time");
			}
			EngineLoop.Frame(FrameTime);
		}
		OpenRing();
		for (int frame = 0; frame < 3; frame++)
		{
			EngineLoop.Frame(FrameTime);
		}
	}

	// The objects of the scene MainRing (the fighters, the touch receiver, the sound, the camera's shaker, the fade) and those
	// of MainGUI that they hold on to (its controller present but not run), as blank placeholders; every skeleton they load
	// is the blank placeholder skeleton. Boot then runs the first frames, in which the fighters take up their skeletons.
	static void OpenRing()
	{
		SkeletonDataAsset skeleton = new SkeletonDataAsset { skeletonJSON = Resources.Load<TextAsset>("Animations/placeholder") };
		List<string> skeletons = new List<string> { "Player/player-male/player-male_SkeletonData", "Player/player-female/player-female_SkeletonData" };
		skeletons.AddRange(Singleton<OpponentManager>.instance.OpponentsById.Values.Select(opponent => opponent.SkeletonName));
		skeletons.AddRange(Singleton<TeammateManager>.instance.GetAllTeammates().Select(teammate => teammate.SkeletonName));
		foreach (string name in skeletons)
		{
			Resources.Register("Animations/" + name, skeleton);
		}
		GameObject gui = new GameObject("MainGUI", typeof(RectTransform), typeof(Canvas));
		gui.SetActive(false);
		FillBlanks(gui.AddComponent<DialogManager>(), gui.transform);
		gui.AddComponent<BottomMenu>();
		FillBlanks(gui.AddComponent<IntermittentAdManager>(), gui.transform);
		new GameObject("EncounterManager").AddComponent<EncounterManager>();
		GameController controller = gui.AddComponent<GameController>();
		FillBlanks(controller, gui.transform);
		controller.enabled = false;
		Overlays(controller);
		gui.SetActive(true);
		new GameObject("EventSystem", typeof(EventSystem));
		new GameObject("RingCamera", typeof(Camera), typeof(CameraShaker));
		new GameObject("EnvironmentFadeOverlay", typeof(EnvironmentFadeOverlay));
		Fighter<PlayerCharacterAnimation>("Player").SetActive(true);
		for (int i = 0; i < 4; i++)
		{
			GameObject teammate = Fighter<TeammateAnimation>("Teammate" + (i + 1));
			typeof(TeammateAnimation).GetField("teammateIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(teammate.GetComponent<TeammateAnimation>(), i);
			teammate.SetActive(true);
		}
		Fighter<OpponentAnimation>("Opponent").SetActive(true);
		GameObject receiver = new GameObject("ClickReceiver");
		receiver.SetActive(false);
		ClickReceiver clickReceiver = receiver.AddComponent<ClickReceiver>();
		typeof(ClickReceiver).GetField("_clickAnimation", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(clickReceiver, Prefab("ClickAnimation", typeof(SkeletonAnimation)));
		typeof(ClickReceiver).GetField("particlePrefabs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(clickReceiver, new List<GameObject> { Prefab("TapParticles", typeof(ParticleSystem)) });
		receiver.SetActive(true);
	}

	// What MainGUI shows over the ring, as the scene holds it: the circuit-complete screen (hidden, each amount's text in its own box, the
	// texts taking parameters, the clip that the missing animation would play), the circuit rewards listing and the card reveal; the HUD's
	// and dialogs' raycasters, which an ad turns off and on; what the currency bursts take (the root canvas's scaler, the cash container,
	// blank currency prefabs, the scene's sprite manager); the blank FTUE prefabs of the encounters' dialogs.
	static void Overlays(GameController controller)
	{
		circuitScreen = ScenePart<CircuitCompleteAnimation>(controller.transform);
		typeof(GameController).GetField("CircuitCompleteAnimation", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, circuitScreen);
		foreach (Text text in circuitScreen.GetComponentsInChildren<Text>(true))
		{
			GameObject box = new GameObject(text.name + "Box", typeof(RectTransform));
			box.transform.SetParent(circuitScreen.transform, false);
			text.transform.SetParent(box.transform, false);
			text.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
		}
		circuitScreen.gameObject.AddComponent<CircuitCompleteClip>();
		controller.CircuitsRewardsListingDialog = ScenePart<GenericDialog>(controller.transform);
		Field<GameObject>(controller.CircuitsRewardsListingDialog, "dialog").AddComponent<CanvasGroup>();
		controller.CircuitsRewardsListingDialog.gameObject.AddComponent<CanvasGroup>();
		controller.GetComponent<DialogManager>().TrackDialog(controller.CircuitsRewardsListingDialog);
		controller.rootCanvas.gameObject.AddComponent<CanvasScaler>();
		controller.hudCanvas.gameObject.AddComponent<GraphicRaycaster>();
		controller.dialogCanvas.gameObject.AddComponent<GraphicRaycaster>();
		typeof(GameController).GetField("mainCashContainer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, ScenePart<CashContainer>(controller.hudCanvas.transform));
		foreach (string currency in new[] { "Gold3D", "Cash3D", "EventToken3D", "PerkPoint3D", "Shard3D" })
		{
			Placeholder<FloatingCurrency>("Prefabs/Currency/" + currency);
		}
		GameObject sprites = new GameObject("SpriteManager");
		sprites.SetActive(false);
		sprites.AddComponent<SpriteManager>().dynamicSprites = new List<Sprite>();
		sprites.SetActive(true);
		Placeholder<TapBlocker>("Prefabs/FTUE/TapBlocker");
		foreach (string side in new[] { "Left", "Right" })
		{
			Speaker(Placeholder<CharacterDialog>("Prefabs/FTUE/" + side + "CharacterDialog"));
		}
		Reveal(controller);
	}

	// The card reveal as the scene holds it: a hidden dialog of MainGUI with its frame, its tap area, its Collect button (wired as the
	// scene wires it), the skip button in its own area, the pack's animation, fragment bar and star bonus in the pack's area, the card's
	// info panel, the currency boxes and the summary's scroller; then the card prefabs that CardManager takes, their texts localized.
	static void Reveal(GameController controller)
	{
		RevealCardDialog reveal = Part<RevealCardDialog>(null);
		reveal.transform.SetParent(controller.transform, false);
		controller.revealCardDialog = reveal;
		GenericDialog frame = reveal.gameObject.AddComponent<GenericDialog>();
		FillBlanks(frame, reveal.transform);
		Field<GameObject>(frame, "dialog").AddComponent<CanvasGroup>();
		Field<Button>(reveal, "adForCardButton").gameObject.AddComponent<RequestAdViewButton>();
		Field<Button>(reveal, "collectButton").onClick.AddListener(reveal.CollectButtonPressed);
		Resources.Register("Animations/Cards/premium_pack/pack_opening_SkeletonData", new SkeletonDataAsset());
		foreach (Type type in new[] { typeof(CardInfoPanel), typeof(CashContainer), typeof(HardCurrencyText), typeof(EventTokenText), typeof(PerkPointText) })
		{
			GameObject box = new GameObject(type.Name + "Box", typeof(RectTransform));
			GameObject text = new GameObject(type.Name, typeof(RectTransform), typeof(Text));
			box.transform.SetParent(reveal.transform, false);
			text.transform.SetParent(box.transform, false);
			FillBlanks((MonoBehaviour)text.AddComponent(type), text.transform);
			GameObject holder = type == typeof(CashContainer) ? text : box;
			for (int i = 0; i < 2; i++)
			{
				new GameObject("Image" + i, typeof(RectTransform), typeof(Image)).transform.SetParent(holder.transform, false);
			}
			if (holder == box)
			{
				box.AddComponent<CurrencyContainer>();
			}
		}
		foreach (Type type in new[] { typeof(CardName), typeof(CardSubtitle), typeof(StarContainer) })
		{
			new GameObject(type.Name, typeof(RectTransform), typeof(Text), typeof(I2.Loc.Localize), type).transform.SetParent(reveal.GetComponentInChildren<CardInfoPanel>(true).transform, false);
		}
		foreach (FieldInfo field in typeof(RevealCardDialog).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(field => field.FieldType == typeof(Text)))
		{
			GameObject text = ((Text)field.GetValue(reveal)).gameObject;
			text.AddComponent<I2.Loc.Localize>();
			text.AddComponent<I2.Loc.LocalizationParamsManager>();
			FillBlanks(text.AddComponent<EpicElement>(), text.transform);
		}
		RectTransform summary = Field<RectTransform>(reveal, "summaryArea");
		summary.gameObject.AddComponent<CanvasGroup>();
		Part<ScrollRect>(summary, null, true, scroller => scroller.content = Part<RectTransform>(scroller.transform));
		Part<Image>(Field<RectTransform>(reveal, "gainedFragmentsContainer"));
		CardArt(Field<TeammatePanel>(reveal, "wrestlerLootPrefabOverride").transform);
		Field<GameObject>(reveal, "revealCardFlashPrefab").AddComponent<CanvasGroup>();
		CardBack back = Field<CardBack>(reveal, "cardBackPrefab");
		FillBlanks(back, back.transform);
		Field<Button>(reveal, "skipButton").transform.SetParent(Part<RectTransform>(reveal.transform, "SkipArea"), false);
		Transform pack = Part<RectTransform>(reveal.transform, "PackArea");
		foreach (string name in new[] { "cardRevealAnim", "fragmentBar", "starBonusText" })
		{
			FieldInfo field = typeof(RevealCardDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
			field.SetValue(reveal, typeof(Host).GetMethod("Part").MakeGenericMethod(field.FieldType).Invoke(null, new object[] { pack, name, true, null }));
		}
		Field<Component>(reveal, "starBonusText").gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
		foreach (FieldInfo field in typeof(CardManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(field => typeof(CardPanel).IsAssignableFrom(field.FieldType)))
		{
			if (field.GetValue(CardManager.instance) == null)
			{
				Component card = (Component)typeof(Host).GetMethod("Part").MakeGenericMethod(field.FieldType).Invoke(null, new object[] { null, null, true, null });
				foreach (Text text in card.GetComponentsInChildren<Text>(true))
				{
					text.gameObject.AddComponent<I2.Loc.Localize>();
				}
				field.SetValue(CardManager.instance, card);
				Resources.Register("placeholders/CardManager/" + field.Name, card.gameObject);
				card.gameObject.SetActive(true);
			}
		}
		TeammatePanel wrestler = Field<TeammatePanel>(CardManager.instance, "wrestlerPanelPrefab");
		if (wrestler.GetComponentInChildren<AlliedCombatantImage>(true) == null)
		{
			CardArt(wrestler.transform);
		}
	}

	// A card's art: the fighter's image with its background.
	public static void CardArt(Transform card)
	{
		new GameObject("Background", typeof(RectTransform), typeof(Image), typeof(AlliedCombatantBackground)).transform.SetParent(Part<AlliedCombatantImage>(card).transform, false);
	}

	// A part of a scene or prefab: its object (with a CanvasGroup) under the parent, its blanks filled, set up, then active if it has a parent.
	public static T Part<T>(Transform parent, string name = null, bool blanks = true, Action<T> setup = null) where T : Component
	{
		GameObject part = new GameObject(name ?? typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup));
		part.SetActive(false);
		if (parent != null)
		{
			part.transform.SetParent(parent, false);
		}
		T component = part.GetComponent<T>() ?? part.AddComponent<T>();
		if (blanks && component is MonoBehaviour)
		{
			FillBlanks((MonoBehaviour)(object)component, part.transform);
		}
		setup?.Invoke(component);
		if (parent != null)
		{
			part.SetActive(true);
		}
		return component;
	}

	public static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
	}

	// A character dialog as its prefab holds it: its speaker's sprites, its localized header, its fading continue text.
	public static void Speaker(CharacterDialog dialog)
	{
		dialog.possibleSprites = new[] { Sprite.Create(null, default, default), Sprite.Create(null, default, default) };
		dialog.HeaderText.gameObject.AddComponent<I2.Loc.Localize>();
		dialog.ContinueText.gameObject.AddComponent<CanvasGroup>();
	}

	static T Placeholder<T>(string path) where T : MonoBehaviour
	{
		T part = ScenePart<T>(null);
		part.gameObject.AddComponent<CanvasGroup>();
		Resources.Register(path, part.gameObject);
		part.gameObject.SetActive(true);
		return part;
	}

	static T ScenePart<T>(Transform parent) where T : MonoBehaviour
	{
		GameObject part = new GameObject(typeof(T).Name, typeof(RectTransform));
		part.SetActive(false);
		part.transform.SetParent(parent, false);
		T component = part.AddComponent<T>();
		FillBlanks(component, part.transform);
		return component;
	}

	static GameObject Fighter<T>(string name) where T : MonoBehaviour
	{
		GameObject fighter = new GameObject(name);
		fighter.SetActive(false);
		FillBlanks(fighter.AddComponent<T>(), fighter.transform);
		return fighter;
	}

	static GameObject Prefab(string name, Type type)
	{
		GameObject prefab = new GameObject(name, type);
		Resources.Register("placeholders/ring/" + name, prefab);
		return prefab;
	}

	public static CombatTestScene OpenCombatTestScene()
	{
		buttons.Clear();
		GameObject root = new GameObject("CombatTestScene", typeof(RectTransform), typeof(Canvas));
		root.SetActive(false);
		scene = root.AddComponent<CombatTestScene>();
		FillBlanks(scene, root.transform);
		scene.teammateCells = new List<TeammateCell>();
		for (int i = 0; i < 4; i++)
		{
			GameObject cellObject = new GameObject("TeammateCell" + (i + 1), typeof(RectTransform));
			cellObject.transform.SetParent(root.transform, false);
			TeammateCell cell = cellObject.AddComponent<TeammateCell>();
			FillBlanks(cell, cellObject.transform);
			string n = (i + 1).ToString();
			Wire(cell.levelButton, "level" + n, cell.LevelButtonPressed);
			Wire(cell.specialButton, "special" + n, cell.SpecialButtonPressed);
			Wire(cell.fragmentButton, "upgrade" + n, cell.FragmentButtonPressed);
			scene.teammateCells.Add(cell);
		}
		Wire(scene.attackButton, "attack", scene.AttackPressed);
		Wire(scene.levelUpButton, "levelup", scene.LevelUpPressed);
		Wire(scene.specialButton, "special", scene.SpecialPressed);
		Wire(scene.hireButton, "hire", scene.HireButtonPressed);
		Wire(scene.challengeBossButton, "boss", scene.ChallengeBossPressed);
		root.SetActive(true);
		EngineLoop.Frame(FrameTime);
		return scene;
	}

	public static void Play(string line)
	{
		string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "tap":
				Touch();
				EngineLoop.Frame(FrameTime);
				break;
			case "press":
				Button button;
				if (words.Length < 2 || !buttons.TryGetValue(words[1], out button))
				{
					Console.WriteLine("no button " + (words.Length < 2 ? "" : words[1]) + "; buttons: " + string.Join(", ", buttons.Keys));
					break;
				}
				if (!button.gameObject.activeInHierarchy || !button.interactable)
				{
					Console.WriteLine(words[1] + " is not pressable now");
				}
				Click(button);
				EngineLoop.Frame(FrameTime);
				break;
			case "wait":
				float seconds = words.Length > 1 ? float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) : 1f;
				for (float t = 0f; t < seconds; t += FrameTime)
				{
					EngineLoop.Frame(FrameTime);
				}
				break;
			default:
				Console.WriteLine("lines: tap | press <" + string.Join("|", buttons.Keys) + "> | wait <seconds>");
				break;
		}
	}

	// A touch at the screen's centre lands on what is shown over the ring: an encounter's blocker (once it takes touches, a second after it
	// shows), the card reveal (its tap area, or its Collect button once that shows), the circuit-complete screen, the circuit rewards listing (which it closes); else on the ring.
	static void Touch()
	{
		GameController controller = GameController.instance;
		TapBlocker blocker = GuideManager.instance.Blocker;
		if (blocker != null && blocker.isActiveAndEnabled)
		{
			TimeSpan left = TimeSpan.FromSeconds(blocker.TapToContinueDelay + 0.05) - (DateTime.Now - blocker.TimeAdded);
			if (left > TimeSpan.Zero)
			{
				System.Threading.Thread.Sleep(left);
			}
			blocker.OnClick();
		}
		else if (controller.revealCardDialog != null && controller.revealCardDialog.isActiveAndEnabled)
		{
			Button collect = Field<Button>(controller.revealCardDialog, "collectButton");
			Button tapArea = Field<Button>(controller.revealCardDialog, "invisibutton");
			Click(collect.gameObject.activeInHierarchy ? collect : tapArea);
		}
		else if (controller.CircuitCompletedAnimationShowing)
		{
			circuitScreen.OnClick();
		}
		else if (controller.CircuitsRewardsListingDialog.IsVisible())
		{
			controller.CircuitsRewardsListingDialog.SetDialogVisible(false);
		}
		else
		{
			Input.FeedMouseClick(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
		}
	}

	public static string Texts()
	{
		List<string> shown = new List<string>();
		foreach (Text text in scene.GetComponentsInChildren<Text>(true).Concat(circuitScreen.GetComponentsInChildren<Text>(true)).Concat(GameController.instance.dialogCanvas.GetComponentsInChildren<Text>(true))
			.Concat(GameController.instance.revealCardDialog != null ? GameController.instance.revealCardDialog.GetComponentsInChildren<Text>(true) : new Text[0]))
		{
			if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
			{
				shown.Add(text.name + ": " + text.text);
			}
		}
		return string.Join(" | ", shown);
	}

	static void Print()
	{
		Console.WriteLine(Texts());
	}

	static void Click(Button button)
	{
		ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	static void Wire(Button button, string name, UnityEngine.Events.UnityAction action)
	{
		button.onClick.AddListener(action);
		buttons[name] = button;
	}

	// The scene's references, as blank placeholders: a child object holding the component that each empty field names.
	public static void FillBlanks(MonoBehaviour component, Transform parent)
	{
		for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.GetValue(component) != null)
				{
					continue;
				}
				Type fieldType = field.FieldType;
				bool isList = fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>);
				Type elementType = isList ? fieldType.GetGenericArguments()[0] : fieldType;
				if (elementType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(elementType))
				{
					continue;
				}
				object blank = Blank(field.Name, elementType, parent);
				if (isList)
				{
					IList list = (IList)Activator.CreateInstance(fieldType);
					list.Add(blank);
					blank = list;
				}
				field.SetValue(component, blank);
			}
		}
	}

	static object Blank(string name, Type type, Transform parent)
	{
		GameObject blank = new GameObject(name, typeof(RectTransform));
		bool prefab = typeof(MonoBehaviour).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("UnityEngine");
		if (prefab)
		{
			blank.SetActive(false);
		}
		else
		{
			blank.transform.SetParent(parent, false);
		}
		if (type == typeof(GameObject))
		{
			return blank;
		}
		if (type == typeof(Transform) || type == typeof(RectTransform))
		{
			return blank.transform;
		}
		Component component = blank.AddComponent(type);
		if (prefab)
		{
			Resources.Register("placeholders/" + parent.name + "/" + name, blank);
			blank.SetActive(true);
		}
		if (component is Button)
		{
			GameObject label = new GameObject(name + "Label", typeof(RectTransform), typeof(Text));
			label.transform.SetParent(blank.transform, false);
		}
		return component;
	}
}

// The animator's part for the circuit-complete clip, which is missing: it raises the clip's events in turn, each reward waiting for the screen's tap.
public class CircuitCompleteClip : MonoBehaviour
{
	void OnEnable()
	{
		StartCoroutine(Play(GetComponent<CircuitCompleteAnimation>(), GetComponentInChildren<Animator>(true)));
	}

	IEnumerator Play(CircuitCompleteAnimation screen, Animator animator)
	{
		foreach (string reward in new[] { "GoldReward", "PerkReward" })
		{
			yield return new WaitForSeconds(1f);
			if (animator.GetBool(reward))
			{
				screen.SetAllowAnimClick();
				while (!animator.GetBool("Clicked"))
				{
					yield return null;
				}
				if (reward == "GoldReward")
				{
					screen.PresentGoldCurrencyAnimation();
				}
				else
				{
					screen.PresentPerkCurrencyAnimation();
				}
			}
		}
		screen.TriggerCircuitAnimationComplete();
	}
}
