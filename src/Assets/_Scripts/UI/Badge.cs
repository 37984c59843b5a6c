/*
 * Shows a badge, optionally with a count, for one BadgeManager location, updating on change events
 * from Start until destroyed. While this badge has items it hides its overrideWhenShowing badge,
 * and it shows that badge again otherwise. Clicking the parent tab clears the location's count
 * unless persistentAfterOpen is set.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class Badge : MonoBehaviour
{
	[SerializeField] private BadgeManager.BadgeLocation location;
	[SerializeField] private bool showItemCount;
	[SerializeField] private bool persistentAfterOpen;
	[SerializeField] private Badge overrideWhenShowing;

	private Text text;
	private Animator animator;
	/// <summary>
	/// Set by HideBadge; it blocks every update until ShowBadge clears it.
	/// </summary>
	private bool hide;

	private void Awake()
	{
		text = GetComponentInChildren<Text>();
		animator = GetComponent<Animator>();
	}

	private void Start()
	{
		BadgeManager.instance.OnBadgeChanged += OnBadgeChanged;

		OnBadgeChanged(location, BadgeManager.instance.GetItemCount(location));

		var button = GetComponentInParent<TabButton>();
		if (button != null && !persistentAfterOpen) {
			button.OnTabClicked += RemoveBadge;
		}
	}

	private void OnDestroy()
	{
		BadgeManager.instance.OnBadgeChanged -= OnBadgeChanged;
	}

	public void Refresh()
	{
		OnBadgeChanged(location, BadgeManager.instance.GetItemCount(location));
	}

	public void OnBadgeChanged(BadgeManager.BadgeLocation location, int itemCount)
	{
		if (hide) {
			return;
		}

		// Every badge stays hidden until the guide has finished.
		if (!GuideManager.instance.HasGuideFinished()) {
			gameObject.SetActive(false);
			return;
		}

		if (location == this.location) {
			gameObject.SetActive(itemCount > 0);
			if (overrideWhenShowing) {
				if (itemCount > 0) {
					overrideWhenShowing.HideBadge();
				} else {
					overrideWhenShowing.ShowBadge();
				}
			}

			if (showItemCount) {
				text.text = itemCount.ToString();
			}

			if (animator != null) {
				var animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
				// Restarts the current state at the phase of global time, keeping every badge in
				// step: with a 2-second clip at time 5.5, the normalized time is 0.75.
				animator.Play(animatorStateInfo.fullPathHash, -1, Time.time % animatorStateInfo.length / animatorStateInfo.length);
			}
		}
	}

	public void HideBadge()
	{
		hide = true;
		gameObject.SetActive(false);
	}

	public void ShowBadge()
	{
		hide = false;
		OnBadgeChanged(location, BadgeManager.instance.GetItemCount(location));
	}

	/// <summary>
	/// Reshows the override badge first, because this badge's count is being cleared.
	/// </summary>
	public void RemoveBadge()
	{
		if (overrideWhenShowing) {
			overrideWhenShowing.ShowBadge();
		}
		BadgeManager.instance.ClearItemCount(location);
	}
}
