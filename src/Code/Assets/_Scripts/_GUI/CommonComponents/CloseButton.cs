/*
 * Close handler: plays the menu tap sound, then hides the target through
 * GenericDialog.SetDialogVisible(false) when it has one, and otherwise deactivates it.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Button))]
public class CloseButton : MonoBehaviour
{
	[SerializeField]
	private GameObject _objectToDeactivate;

	public void OnClick()
	{
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
		GenericDialog dialog = _objectToDeactivate.GetComponent<GenericDialog>();
		if (dialog != null)
		{
			dialog.SetDialogVisible(false);
		}
		else
		{
			_objectToDeactivate.SetActive(false);
		}
	}
}
