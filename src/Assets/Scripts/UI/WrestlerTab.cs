/*
 * Registers the prestige tab button with GuideManager under the PrestigeTabButton key at Start.
 */
using UnityEngine;
using IdleEngine.Modules;

public class WrestlerTab : MonoBehaviour
{
	[SerializeField]
	private WrestlerTabButton perkTab;
	[SerializeField]
	private WrestlerTabButton prestigeTab;
	
	private void Start()
	{
		GuideManager.instance.SetComponentForKey("PrestigeTabButton", prestigeTab, true);
	}
}
