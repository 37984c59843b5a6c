/*
 * Describes a dialog whose content prefab is loaded on demand into the single generic dialog frame
 * owned by DialogManager. LoadAndShow runs a coroutine on DialogManager that sets up and shows the
 * frame, loads and instantiates the prefab on first use, fires OnLoadComplete once and then
 * activates the content. Unload drops the instance reference, so the next show loads the prefab
 * again.
 */
using System;
using System.Collections;
using UnityEngine;
using IdleEngine.Helpers;
using IdleEngine.Modules;

[Serializable]
public class AsyncDialog
{
	[SerializeField] private Vector2 _anchorMin;
	[SerializeField] private Vector2 _anchorMax;
	[SerializeField] private Vector2 _sizeDelta;
	[SerializeField] private Vector2 _anchoredPosition;
	[SerializeField] private string _resourcePath;
	[SerializeField, I2.Loc.TermsPopup] private string _titleTerm;
	[SerializeField] private bool _unloadResourcesOnClose;
	[SerializeField] private bool _treatAsFullScreen;
	[SerializeField] private bool _alwaysShowOverlay;
	[SerializeField] private bool _showHeader = true;
	[SerializeField] private bool _showCloseButton = true;

	public event Action<GameObject> OnLoadComplete;

	public GameObject gameObject { get; private set; }

	public bool isLoading { get; private set; }

	public bool isLoaded { get { return gameObject != null; } }

	/// <summary>
	/// Counts the loading phase as showing, so a second request during the load sees the dialog as
	/// already open.
	/// </summary>
	public bool isShowing { get { return isLoading || (isLoaded && gameObject.activeInHierarchy); } }

	public void LoadAndShow(string titleOverride = null, bool disableBackButton = false)
	{
		SceneSingleton<DialogManager>.instance.StartCoroutine(LoadAndShowCoroutine(titleOverride, disableBackButton));
	}

	IEnumerator LoadAndShowCoroutine(string titleOverride = null, bool disableBackButton = false)
	{
		isLoading = true;
		var dialog = SceneSingleton<DialogManager>.instance.genericDialog;
		dialog.Setup(_anchorMin, _anchorMax, _sizeDelta, _anchoredPosition, titleOverride ?? _titleTerm, _showHeader, _treatAsFullScreen, _alwaysShowOverlay, _showCloseButton);
		// The frame is shared, so another dialog's content is cleared before this one is shown.
		if (gameObject != dialog.content) {
			dialog.ClearContent();
		}
		dialog.SetDialogVisible(true, true, disableBackButton);

		if (gameObject == null) {
			var asset = BackendManager.instance.LoadAssetAsync<GameObject>(_resourcePath, false, false);
			yield return asset;
			// The source asset is deactivated so the clone starts inactive; OnLoadComplete
			// handlers can then prepare it before the activation further down.
			asset.asset.SetActive(false);
			gameObject = GameObject.Instantiate(asset.asset);
			dialog.SetContent(gameObject, this);
		}

		if (OnLoadComplete != null) {
			OnLoadComplete(gameObject);
			// Handlers are cleared after one call, so subscribers added later run only on a later
			// show.
			OnLoadComplete = null;
		}

		gameObject.SetActive(true);

		isLoading = false;
	}

	public void Unload()
	{
		// Only clears the reference; the instance is not destroyed here.
		gameObject = null;
		if (_unloadResourcesOnClose) {
			Resources.UnloadUnusedAssets();
		}
	}
}
