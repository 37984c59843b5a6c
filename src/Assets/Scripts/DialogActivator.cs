/*
 * Hides its own GameObject while a dialog is shown and reactivates it when the dialog is hidden,
 * subscribing to the scene's DialogManager events once that manager exists.
 */
using System.Collections;
using UnityEngine;

public class DialogActivator : MonoBehaviour
{
	private IEnumerator Start()
	{
		while (SceneSingleton<DialogManager>.instance == null)
		{
			yield return null;
		}
		SceneSingleton<DialogManager>.instance.OnShowDialog += OnShowDialog;
		SceneSingleton<DialogManager>.instance.OnHideDialog += OnHideDialog;
	}

	private void OnDestroy()
	{
		// Unsubscribes only while the manager still exists.
		if (SceneSingleton<DialogManager>.instance != null)
		{
			SceneSingleton<DialogManager>.instance.OnShowDialog -= OnShowDialog;
			SceneSingleton<DialogManager>.instance.OnHideDialog -= OnHideDialog;
		}
	}

	public void OnShowDialog(GameObject dialog)
	{
		gameObject.SetActive(false);
	}

	public void OnHideDialog(GameObject dialog)
	{
		gameObject.SetActive(true);
	}
}
