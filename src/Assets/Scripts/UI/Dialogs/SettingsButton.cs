/*
 * Plays the menu tap sound and opens the release settings dialog on click, but only once the guide
 * has finished; before that the click does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]

public class SettingsButton : MonoBehaviour {

	[SerializeField] AsyncDialog _debug;
	[SerializeField] AsyncDialog _release;

	public void OnClick()
	{
		if (!Singleton<GuideManager>.instance.HasGuideFinished())
			return;
		
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, 128, false, false, 1, true);

		_release.LoadAndShow(null, false);
	}
}
