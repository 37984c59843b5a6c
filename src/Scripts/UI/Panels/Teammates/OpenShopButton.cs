/*
 * Switches the bottom menu to its Shop tab when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OpenShopButton : MonoBehaviour
{
	public void OnClick()
	{
		SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Shop);
	}
}
