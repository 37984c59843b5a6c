/*
 * Holds the Text that LaunchCarousel fills with one announcement string.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnnouncementPanel : MonoBehaviour {
	[SerializeField]
	public Text announcement;
}
