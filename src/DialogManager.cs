/*
 * Manages modal dialogs. It tracks registered dialogs and keeps a separate stack of shown ones,
 * whose last entry is the top-most. The first dialog to open captures a half-resolution screenshot
 * as a static backdrop and disables HUD raycasts. Closing the last dialog hides that backdrop
 * again. Every show or hide recomputes overlays, which blacks out or fades dialogs behind the top
 * one and raises events for listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

[ExecuteInEditMode]
public class DialogManager : SceneSingleton<DialogManager>
{
	/// <summary>
	/// Tint applied to a dialog's overlay when it is not fully blacked out; HideDialog also resets
	/// a closed dialog's overlay to it.
	/// </summary>
	private static readonly Color transparentOverlay = new Color(0f, 0f, 0f, 0.75f);

	[SerializeField] private GenericDialog _emptyGenericDialog;
	public GenericDialog genericDialog { get { return _emptyGenericDialog; } }
	/// <summary>
	/// Dialogs registered through TrackDialog; CloseAllDialogs and IsAnyDialogShowing scan this
	/// list, whether or not each dialog is currently shown.
	/// </summary>
	private List<GenericDialog> _dialogs = new List<GenericDialog>();
	/// <summary>
	/// Dialogs passed to ShowDialog, in show order; the last entry is treated as the top-most by
	/// UpdateOverlays.
	/// </summary>
	private List<GenericDialog> _activeDialogs = new List<GenericDialog>();
	/// <summary>
	/// Overlay count from the previous UpdateOverlays, so OnDialogBlackoutChanged fires only when
	/// the count changes.
	/// </summary>
	private int _lastDialogCount;

	private Texture2D _screenshotTexture;
	private Sprite _screenshotSprite;
	[SerializeField] private Image _screenshotImage;
	[SerializeField] private Image _screenshotBackground;
	[SerializeField] private Camera _screenshotCamera;
	[SerializeField] private GraphicRaycaster _hudRaycaster;

	// Event that fires before we take a screenshot of the game.
	public event Action OnWillTakeScreenshot;

	// Events that fire when a dialog is shown or hidden; the parameter is the dialog's GameObject.
	public event Action<GameObject> OnShowDialog;
	public event Action<GameObject> OnHideDialog;

	/// <summary>
	/// Raised from UpdateOverlays with whether dialogs behind the top one were hidden and the
	/// current overlay count.
	/// </summary>
	public event Action<bool, int> OnDialogBlackoutChanged;


	protected override void Awake()
	{
		base.Awake();

        // Create the texture we'll render to
		// Make it smaller than the screen to improve performance
		int division = 2;
		// Integer division halves each side, e.g. a 1920x1080 screen gives a 960x540 texture.
		_screenshotTexture = new Texture2D(Screen.width / division, Screen.height / division);
		_screenshotSprite = Sprite.Create(_screenshotTexture, new Rect(0, 0, Screen.width / division, Screen.height / division), new Vector2(0.5f, 0.5f));
		_screenshotImage.sprite = _screenshotSprite;
		// The backdrop stays hidden until ShowDialog opens the first dialog.
		_screenshotImage.gameObject.SetActive(false);
		_screenshotBackground.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		// The sprite and texture are created at runtime in Awake, so they are destroyed explicitly
		// here.
		Destroy(_screenshotSprite);
		Destroy(_screenshotTexture);
	}

	public void TrackDialog(GenericDialog dialog) {
		_dialogs.Add(dialog);
	}

	public void RemoveDialog(GenericDialog dialog) {
		_dialogs.Remove(dialog);
	}

	public void CloseAllDialogs(GenericDialog except = null) {
		for(int i = 0; i < _dialogs.Count; i++) {
			// A dialog is closed only if it differs from the one to keep and has closeAfterIdle
			// set. It is deactivated before HideDialog so that HideDialog's showing-check no
			// longer counts it.
			if(_dialogs[i] != except && _dialogs[i].closeAfterIdle) {
				_dialogs[i].gameObject.SetActive(false);
				HideDialog(_dialogs[i].gameObject);
			}
		}
		SceneSingleton<BottomMenu>.instance.DismissTab(false);
	}

	/// <summary>
	/// Returns true on the first match: any tracked dialog active in the hierarchy, the
	/// post-prestige dialog, a guide character dialog (unless excluded), or the circuit-completed
	/// animation. Otherwise it reports whether a bottom-menu tab is open, unless tabs are ignored.
	/// </summary>
	public bool IsAnyDialogShowing(bool includeGuides = true, bool ignoreTabs = false)
	{
		for(int i = 0; i < _dialogs.Count; i++) {
			if(_dialogs[i].gameObject.activeInHierarchy) {
				return true;
			}
		}
		if(Singleton<GameController>.instance.postPrestigeDialog.isActiveAndEnabled) {
			return true;
		}
		if(includeGuides && Singleton<GuideManager>.instance.GetActiveCharacterDialog() != null) {
			return true;
		}
		if(Singleton<GameController>.instance.CircuitCompletedAnimationShowing || Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow) {
			return true;
		}
		if(!ignoreTabs) {
			return SceneSingleton<BottomMenu>.instance.ActiveTab(true, true) != BottomMenu.Tab.None;
		} else {
			return false;
		}
	}

	public bool IsAnyDialogShowingOrQueued(bool ignoreTabs = false)
	{
		return IsAnyDialogShowing(true, ignoreTabs) || Singleton<EncounterManager>.instance.HasQueuedDialogs();
	}

	public void ShowDialog(GameObject dialog)
	{
		// Before we hide the background, take a screenshot of the game.
		// This is more efficient than rendering offscreen in an extra Camera.
		if(!IsAnyDialogShowing(false)) {
			if(OnWillTakeScreenshot != null)
				OnWillTakeScreenshot();
			// Runs only when nothing was showing, so later stacked dialogs reuse the first
			// capture.
			TakeScreenshot();
			_screenshotImage.gameObject.SetActive(true);
			_screenshotBackground.gameObject.SetActive(true);
			// Disabling the HUD raycaster stops clicks from reaching the HUD behind the dialog.
			_hudRaycaster.enabled = false;
		}

		if(RatingsPromptManager.instance != null)
			RatingsPromptManager.instance.ShouldListen = !IsAnyDialogShowing();

		GenericDialog generic = dialog.GetComponent<GenericDialog>();
		if(generic != null) {
			// Only GenericDialog components join the overlay stack; a CanvasGroup is added if
			// missing because UpdateOverlays sets its alpha.
			_activeDialogs.AddExclusive(generic);
			if(generic.GetComponent<CanvasGroup>() == null) {
				generic.gameObject.AddComponent<CanvasGroup>();
			}
			StartCoroutine(_UpdateOverlays());
		}

		if(OnShowDialog != null)
			OnShowDialog(dialog);
	}

	public void HideDialog(GameObject dialog)
	{
		// After this dialog is closed, no more dialogs are showing,
		// then hide our screenshot image and re-enable HUD interaction.
		if(!IsAnyDialogShowing(false)) {
			_screenshotImage.gameObject.SetActive(false);
			_screenshotBackground.gameObject.SetActive(false);
			_hudRaycaster.enabled = true;
		}

		if(RatingsPromptManager.instance != null)
			RatingsPromptManager.instance.ShouldListen = !IsAnyDialogShowing();

		GenericDialog generic = dialog.GetComponent<GenericDialog>();
		if(generic != null) {
			_activeDialogs.Remove(generic);
			UpdateOverlays();
			if(generic.overlay != null)
				generic.overlay.color = transparentOverlay;
		}

		if(OnHideDialog != null)
			OnHideDialog(dialog);

		if(Singleton<PerkGuideUpgradeSuperstar>.instance.CanGuideStart())
			Singleton<PerkGuideUpgradeSuperstar>.instance.GuideStart();
		else if(Singleton<PerkGuideUpgradeTeammate>.instance.CanGuideStart())
			Singleton<PerkGuideUpgradeTeammate>.instance.GuideStart();
	}

	public void TakeScreenshot()
	{
		// Render our texture, reading from the render texture.
		// https://docs.unity3d.com/ScriptReference/Camera-targetTexture.html
		// https://docs.unity3d.com/ScriptReference/Texture2D.ReadPixels.html
		// https://forum.unity.com/threads/how-to-create-a-texture-and-copy-rendertexture-into-it.16176/
		RenderTexture rt = RenderTexture.GetTemporary(_screenshotTexture.width, _screenshotTexture.height, 0);
		_screenshotCamera.targetTexture = rt;
		_screenshotCamera.Render();
		RenderTexture previousActive = RenderTexture.active;
		// ReadPixels reads from the active render texture, so the target must be made active
		// first. The previous one is restored afterwards so other rendering is not redirected.
		RenderTexture.active = rt;
		_screenshotTexture.ReadPixels(new Rect(0, 0, _screenshotTexture.width, _screenshotTexture.height), 0, 0);
		// Apply uploads the read pixels so the sprite shows them.
		_screenshotTexture.Apply();
		RenderTexture.active = previousActive;
		_screenshotCamera.targetTexture = null;
		RenderTexture.ReleaseTemporary(rt);
	}

	// See how many full-screen dialogs we have open.
	public int ActiveOverlays()
	{
		int count = 0;
		for(int i = _activeDialogs.Count - 1; i >= 0; i--) {
			if(_activeDialogs[i].isActiveAndEnabled) {
				count++;
			}
		}

		// An open bottom-menu tab counts as one more overlay; e.g. two active dialogs plus a tab
		// give 3.
		if(SceneSingleton<BottomMenu>.instance.ActiveTab(true, false) != BottomMenu.Tab.None) {
			count++;
		}
		return count;
	}

	// Show top-most overlay; hide overlays behind it.
	// Called when dialog are shown or closed. 
	public void UpdateOverlays()
	{
		int count = ActiveOverlays();
		bool blackoutBG = _activeDialogs.Count >= 1 && _activeDialogs.GetLast().treatAsFullScreen;
		// Example: two dialogs open with the top one not set to alwaysShowOverlay gives count 2.
		// Its overlay turns black and the dialog beneath gets alpha 0. With a single
		// non-full-screen dialog, the overlay stays transparentOverlay.
		bool unblackout = count > 1 || blackoutBG;

		// If there are multiple dialogs open, black out everything except the 
		// top-most overlay.
		bool wantsScreenshot = blackoutBG;

		bool wantsBlackout = _activeDialogs.Count >= 1 && _activeDialogs.GetLast().alwaysShowOverlay;

		for(int i = _activeDialogs.Count - 1; i >= 0; i--) {
			GenericDialog dialog = _activeDialogs[i];
			if(i == _activeDialogs.Count - 1) {
				if(dialog.overlay != null) {
					if(unblackout && !wantsBlackout) {
						dialog.overlay.color = Color.black;
						wantsScreenshot = true;
					} else {
						dialog.overlay.color = transparentOverlay;
					}
				}
				// This dialog requires a dialog blackout to show;
				// hide alphas behind it.
				if(dialog.treatAsFullScreen) {
					wantsScreenshot = true;
				}
				dialog.GetComponentInChildren<CanvasGroup>().alpha = 1f;
			} else {
				if(wantsScreenshot) { 
					// Lower dialogs are hidden only when the top one is blacked out or
					// full-screen; otherwise their alpha is left as it was.
					dialog.GetComponentInChildren<CanvasGroup>().alpha = 0f;
				}
			}
		}

		if(_lastDialogCount != count && OnDialogBlackoutChanged != null && !wantsBlackout)
			OnDialogBlackoutChanged(wantsScreenshot, count);

		_lastDialogCount = count;
	}

	IEnumerator _UpdateOverlays()
	{
		// Waits one frame so changes made later in this frame are seen by ActiveOverlays.
		yield return null;
		UpdateOverlays();
	}
}
