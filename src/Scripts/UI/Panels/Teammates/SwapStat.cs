/*
 * Drives one row of the hire preview: a localized stat name, the current value and, when it
 * differs, the value after the swap with a looping sheen. Hiding the second value also narrows the
 * row by the width of its container.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using System.Collections;

public class SwapStat : MonoBehaviour 
{
	[SerializeField] private Text statLabel;
	[SerializeField] private Text currentLabel;
	[SerializeField] private Text swappedLabel;
	[SerializeField] private RawImage sheen;
	[SerializeField] public RectTransform swappedContainer;

	private Coroutine sheenCoRot;
	private Vector2 origSize;

	void Awake()
	{
		origSize = (transform as RectTransform).sizeDelta;
	}

	public void SetStat(string statId, double current, double swapped)
	{
		statLabel.GetComponent<I2.Loc.Localize>().SetTerm("Panels/Teammates/Hire/" + statId);
		currentLabel.text = StringFormatter.FormatValueString(current);

		var rect = transform as RectTransform;
		if (current != swapped)
		{
			swappedContainer.gameObject.SetActive(true);

			rect.sizeDelta = origSize;
			swappedLabel.text = StringFormatter.FormatValueString(swapped);

			// The handle ensures that only one sheen loop runs at a time.
			if (sheenCoRot == null)
				sheenCoRot = StartCoroutine(Sheen());
		}
		else
		{
			swappedContainer.gameObject.SetActive(false);

			rect.sizeDelta = new Vector2(origSize.x - swappedContainer.rect.width, origSize.y);

			if (sheenCoRot != null)
			{
				StopCoroutine(sheenCoRot);
				sheenCoRot = null;
			}
		}
	}

	/// <summary>
	/// Unity stops coroutines when the object is disabled, so clearing the handle lets the next
	/// SetStat start a fresh sheen.
	/// </summary>
	void OnDisable()
	{
		sheenCoRot = null;
	}

	/// <summary>
	/// Scrolls the sheen texture left by 2 UV units per sheenTime and keeps drifting through the
	/// delay before wrapping. With the defaults the cycle is 3 s and totalDist is -6: x goes from 1
	/// to -1 in the first second, reaches -5 at the end, then resets to 1.
	/// </summary>
	private IEnumerator Sheen(float sheenTime = 1f, float delay = 2f)
	{
		sheen.uvRect = new Rect(1, sheen.uvRect.position.y, sheen.uvRect.size.x, sheen.uvRect.size.y);

		float elapsed = 0;
		float uvPerSec = -2f / sheenTime;
		float totalDist = uvPerSec * (sheenTime + delay);

		while (true)
		{
			float progress = elapsed / (sheenTime + delay);
			sheen.uvRect = new Rect(1 + progress * totalDist, sheen.uvRect.position.y, sheen.uvRect.size.x, sheen.uvRect.size.y);
			yield return null;

			elapsed = (elapsed + Time.deltaTime) % (sheenTime + delay);
		}
	}
}
