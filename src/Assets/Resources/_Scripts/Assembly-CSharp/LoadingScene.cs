/*
 * Runs the loading screen. Start begins additive loads of the ring and GUI scenes with activation
 * held back and plays an intro animation. Meanwhile, backend listener callbacks and manager
 * awakenings raise a progress figure reported through OnLoadProgressChanged, and once managers are
 * processed the wait coroutines let each scene activate. Update finishes when both scenes are
 * loaded, progress has been topped up and the animation is done. It first initialises ads, then on
 * the next frame swaps to the main camera, records load time excluding paused time, unloads this
 * scene and deactivates itself.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Image))]
public class LoadingScene : MonoBehaviour, IBackendDelegate, ILoadingListener
	{
    public GenericPopup genericPopupPrefab;
    public GameObject eventSystemMgr;

    [SerializeField] List<CanvasGroup> earlyFadeElements;
	[SerializeField] Image earlyFadeSprite;
	[SerializeField] Image dortedexTapManiaLogo;
	[SerializeField] RectTransform logoContainer;
	[SerializeField] Image loadingSpinner;
	
	/// <summary>
	/// These flags, together with processedManagers, must all be true before Update finishes
	/// loading.
	/// </summary>
	Boolean ringLoaded;
	Boolean uiLoaded;
	Boolean uiPrewarmed;
	Boolean loadingAnimComplete;
	Camera loadingCamera;
	Camera mainCamera;
	// Loading Time Analytics Tracking
	DateTime lastUnpauseTime;
	/// <summary>
	/// Seconds spent loading before the latest pause; lastUnpauseTime marks the start of the
	/// current stretch.
	/// </summary>
	Double accumulatedLoadTime;

    /* LOADING PROGRESS EVENTS*/
    AsyncOperation ringLoadOp = null;
    AsyncOperation uiLoadOp = null;
    public Action<float> OnLoadProgressChanged;
    /// <summary>
    /// Sum of the shares reported so far by backend and manager callbacks, starting at the freebie
    /// share.
    /// </summary>
    float nonSceneProgress = 0f;
	const float SCENE_ACTIVATION_READY = 0.9f;

	bool adsInitialized = false;

    bool processedManagers = false;
    const float loginProgressAmount = 0.05f;
    const float friendsProgressAmount = 0.025f;
    const float csvProgressAmount = 0.05f;
    const float liveEventProgressAmount = 0.025f;
    const float assetProgressAmount = 0.05f;
    const float languageProgressAmount = 0.05f;
    const float prewarmProgressAmount = 0.10f;
    /// <summary>
    /// The shares sum to 0.795, leaving 0.205 for scene loading.
    /// </summary>
    const float managerProgressAmount = 0.425f;
    const float freebieProgressAmount = 0.02f;

	void Awake()
		{
		lastUnpauseTime = DateTime.Now;

		Singleton<BackendManager>.instance.backendDelegate = this;
		Singleton<BackendManager>.instance.loadingListener = this;
		Singleton<GameManager>.instance.OnManagerAwoken += OnManagerAwoken;

		nonSceneProgress = freebieProgressAmount;
        }

	void Start()
		{
		loadingCamera = Camera.main;
		StartCoroutine(LoadingAnimation());
        LoadScenes();
		}

	void Update()
		{
		// finish loading up the game
		if (uiLoaded && ringLoaded && uiPrewarmed && loadingAnimComplete && processedManagers)
			{
			// Ads are initialised one frame before the scene switch; the return defers the rest,
			// including the spinner update, to the next frame.
			if (!adsInitialized)
				{
				Singleton<GameManager>.instance.InitializeAds();
				adsInitialized = true;
				return;
				}
			else
				{
				loadingCamera.gameObject.SetActive(false);
				mainCamera.gameObject.SetActive(true);

				// Time since the last resume plus the time before earlier pauses, so background
				// time is excluded.
				double timeTaken = ((DateTime.Now - lastUnpauseTime).TotalSeconds + accumulatedLoadTime);
				Singleton<AnalyticsManager>.instance.TagEvent("Loading Complete", new Dictionary<string, object>
			        {
			        	{ "Load Time", timeTaken }
			        	, { "Load Was Interrupted", accumulatedLoadTime > 0 }
			        	, { "Low-spec Device", GraphicsSettingsManager.IsShittyDevice() }
			        });
			    UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("LoadingScene");

                // Detaching here keeps later backend and manager callbacks from reaching this
                // object after it deactivates.
                Singleton<BackendManager>.instance.loadingListener = null; Singleton<GameManager>.instance.OnManagerAwoken -= OnManagerAwoken;
                this.gameObject.SetActive(false);

                Singleton<CombatManager>.instance.CombatPaused = false;
                }
			}
        else if (processedManagers && uiLoaded && ringLoaded)
        {
            // With both scenes activated and managers done, progress is reported as 0.9 + 0.1 =
            // 1.0 and the prewarm step counts as finished.
            float progress = prewarmProgressAmount;
            OnLoadProgressChanged(SCENE_ACTIVATION_READY + progress);
            uiPrewarmed = true;
        }
        else if (uiLoadOp != null && ringLoadOp != null)
            {
            // While activation is held, each load stops at 0.9, so the averaged scene share tops
            // out at 0.9 × 0.205 ≈ 0.18 on top of nonSceneProgress.
            float sceneProgress = ((uiLoadOp.progress + ringLoadOp.progress) / 2) * (1 - NonSceneProgressPossible());

            if (OnLoadProgressChanged != null)
                OnLoadProgressChanged(sceneProgress + nonSceneProgress);
            }
        else if (OnLoadProgressChanged != null)
            {
            OnLoadProgressChanged(nonSceneProgress);
            }

		// Spins the loader at 270 degrees per second.
		loadingSpinner.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, loadingSpinner.transform.localRotation.eulerAngles.z + Time.deltaTime * -270f));
		}

	public IEnumerator LoadingAnimation()
		{
		for (int i = 0; i < earlyFadeElements.Count; i++)
			{
			CanvasGroup cGroup = earlyFadeElements[i];
			// Each element fades in over 0.3 seconds, holds for the delay passed last, then fades
			// out.
			yield return cGroup.gameObject.FadeAlphaRoutine(0f, 1f, 0.3f, 0f);

			float delay = 1.25f;
			// The last-element test comes first, so a one-element list gets the 0.5-second hold
			// and starts ring activation. With several elements, the first holds 2 seconds and the
			// middle ones 1.25.
			if (i == earlyFadeElements.Count - 1)
				{
				delay = 0.5f;
				ActivateMainRing();
				}
			else if (i == 0)
				{
				delay = 2f;
				}

			yield return cGroup.gameObject.FadeAlphaRoutine(1f, 0f, 0.3f, delay);
			}

		float logoDropDuration = 0.3f;
		dortedexTapManiaLogo.gameObject.SetActive(true);
		dortedexTapManiaLogo.GetComponent<CanvasRenderer>().SetAlpha(0f);
		StartCoroutine(earlyFadeSprite.gameObject.FadeAlphaRoutine(1f, 0f, logoDropDuration, 0f));
		StartCoroutine(dortedexTapManiaLogo.gameObject.FadeAlphaRoutine(0f, 1f, logoDropDuration * 0.5f, 0f));

		// The logo drops from triple size to normal over 0.3 seconds while the fade sprite fades
		// out and the logo fades in over half that time.
		dortedexTapManiaLogo.transform.localScale = Vector3.one * 3f;
		GoTweenConfig tween = new GoTweenConfig();
		tween.scale(1f, false);
		Go.to(dortedexTapManiaLogo.transform, logoDropDuration, tween);
		yield return new WaitForSeconds(logoDropDuration);

		logoContainer.gameObject.SetActive(true);

		// Backend callbacks and the loading event system are released before the GUI scene
		// activates, as ActivateScenes also does.
		Singleton<BackendManager>.instance.backendDelegate = null;
		eventSystemMgr.SetActive(false);

		ActivateMainUI();
		loadingAnimComplete = true;
		}

	void OnApplicationPause(bool paused)
		{
		if (paused)
			{
			// Closes the running stretch at each pause and reports the total so far; resuming
			// starts a new stretch.
			accumulatedLoadTime += (DateTime.Now - lastUnpauseTime).TotalSeconds;

			Singleton<AnalyticsManager>.instance.TagEvent("Loading Interrupted", new Dictionary<string, object>
			    {
			    	{ "Load Time", accumulatedLoadTime }
			    	, { "Low-spec Device", GraphicsSettingsManager.IsShittyDevice() }
			    });
			}
		else
			{
			lastUnpauseTime = DateTime.Now;
			}
		}

    IEnumerator WaitForUIToLoad()
        {
        yield return new WaitUntil(() => processedManagers);
        yield return new WaitUntil(() => uiLoadOp != null);
        // Held loads report exactly 0.9 once ready, so this waits for the GUI scene to finish
        // loading before letting it activate.
        yield return new WaitUntil(() => uiLoadOp.progress == SCENE_ACTIVATION_READY);

        uiLoadOp.allowSceneActivation = true;
        yield return uiLoadOp;

        uiLoaded = true;

        // After activation two cameras are expected. The first that is not the loading camera
        // becomes mainCamera and stays hidden until Update swaps the cameras.
        Camera[] cameras = Camera.allCameras;
        if (cameras.Length != 2)
            {
            Debug.LogWarning("Found " + cameras.Length + " cameras, expected a loading scene camera and a main scene camera");
            }

        // Looking for camera that isn't the loading camera
        for (int i = 0; i < cameras.Length; i++)
            {
            if (cameras[i] != loadingCamera)
                {
                mainCamera = cameras[i];
                break;
                }
            }

        // hide the main camera until the game is loaded enough to show it off
        mainCamera.gameObject.SetActive(false);
        }

    IEnumerator WaitForRingToLoad()
        {
        yield return new WaitUntil(() => processedManagers);
        yield return new WaitUntil(() => ringLoadOp != null);
        // Same gate as the GUI wait: managers processed, load started and ready at 0.9.
        yield return new WaitUntil(() => ringLoadOp.progress == SCENE_ACTIVATION_READY);

        ringLoadOp.allowSceneActivation = true;
        yield return ringLoadOp;

        ringLoaded = true;
        }

	public void ActivateScenes()
		{
		Singleton<BackendManager>.instance.backendDelegate = null;

		eventSystemMgr.SetActive(false);
		ActivateMainRing();
		ActivateMainUI();
		}

	void LoadMainRing()
		{
		// Guards against starting a second load of the same scene.
		if (this.ringLoadOp != null)
			return;

        this.ringLoadOp = SceneManager.LoadSceneAsync("MainRing", LoadSceneMode.Additive);
        this.ringLoadOp.allowSceneActivation = false;
		}
	
	void ActivateMainRing()
		=> StartCoroutine(WaitForRingToLoad());

	void LoadMainUI()
		{
		if (this.uiLoadOp != null)
			return;

        this.uiLoadOp = SceneManager.LoadSceneAsync("MainGUI", LoadSceneMode.Additive);
		this.uiLoadOp.allowSceneActivation = false;
		}

	void ActivateMainUI()
		=> StartCoroutine(WaitForUIToLoad());

	public void LoadScenes()
		{
		this.LoadMainRing();
		this.LoadMainUI();
		}

#region IBackendDelegate
	void IBackendDelegate.GameLinkedToDifferentPlatformId(BackendManager.BackendCallback<Boolean> callback)
		{
		throw new Exception("Deprecated");
		}

	void IBackendDelegate.ResetGame()
		{
		Singleton<GameManager>.instance.Relaunch(false);
		}

	void IBackendDelegate.AskForGamePlatformLogin(BackendManager.BackendCallback<Boolean> callback)
		{
		string title = I2.Loc.LocalizationManager.GetTermTranslation("LoadingScreen/Linking/Signin");
		// On iOS the placeholder gets the GameCenter term and elsewhere the GooglePlay term; the
		// popup result goes to the callback when one is given.
		string platform = Application.platform == RuntimePlatform.IPhonePlayer ? I2.Loc.LocalizationManager.GetTermTranslation("General/GameCenter") : I2.Loc.LocalizationManager.GetTermTranslation("General/GooglePlay");
		title = title.Replace("{[PLATFORM]}", platform);

		this.GetGenericPopup().ShowDialog(title, true, (result) =>
			{
			if (callback != null)
				callback(result);
			});
		}

    void ILoadingListener.LoginComplete()
    {
        nonSceneProgress += loginProgressAmount;
    }

    void ILoadingListener.FriendsLoaded()
    {
        nonSceneProgress += friendsProgressAmount;
    }

    void ILoadingListener.CSVProcessed()
    {
        nonSceneProgress += csvProgressAmount;
    }

    void ILoadingListener.LiveEventsProcessed()
    {
        nonSceneProgress += liveEventProgressAmount;
    }

    void ILoadingListener.AssetsProcessed()
    {
        nonSceneProgress += assetProgressAmount;
    }
		
    void ILoadingListener.LanguageProcessed()
    {
        nonSceneProgress += languageProgressAmount;
    }

	void ILoadingListener.ManagersProcessed()
		{
		EditorLog.Log("Managers done");

        processedManagers = true;
		}

	void OnManagerAwoken()
		{
		// Each awakening adds an eighteenth of the manager share, so 18 calls add the full 0.425.
		nonSceneProgress += managerProgressAmount / 18f;
		}
#endregion

    /// <summary>
    /// Total of every non-scene share, 0.795; Update scales scene progress by one minus this value.
    /// </summary>
    float NonSceneProgressPossible()
    {            
        float prewarmAmount = prewarmProgressAmount;
        float maxPossible = loginProgressAmount + friendsProgressAmount + csvProgressAmount
        + liveEventProgressAmount + assetProgressAmount + languageProgressAmount + managerProgressAmount
        + prewarmAmount + freebieProgressAmount;

        return maxPossible;
    }

    /* UI HELPERS */
    public GenericPopup GetGenericPopup()
    {
        GenericPopup popup = Instantiate(genericPopupPrefab);
        // Parented under this object's Canvas and made the last sibling so it draws above the
        // loading screen.
        popup.transform.SetParent(GetComponent<Canvas>().transform, false);
        popup.transform.SetAsLastSibling();

        return popup;
    }
	}
