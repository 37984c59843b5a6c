/*
 * Plays a one-shot glow pulse around a card. It clones the outerGlow image, tints the clone, grows
 * it and fades it out over a short time, then destroys it. Each call starts its own coroutine and
 * its own clone, so calls that overlap show separate glows.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AlliedCombatantGlowEffect : MonoBehaviour {

	[SerializeField]
	private Image outerGlow;

	public void ShowCardGlow(Color color, float duration = 0.125f, float growth = 0.1f, float start = 1.0f, float fadeOutStart = 0.5f)
	{
		StartCoroutine(_ShowCardGlow(color, duration, growth, start, fadeOutStart));
	}

	private IEnumerator _ShowCardGlow(Color color, float duration, float growth = 0.1f, float start = 1.0f, float fadeOutStart = 0.5f)
	{
		if (outerGlow == null)
		{
			yield break;
		}
		float elapsed = 0.0f;
		// The CanvasGroup is added to the template before Instantiate, so the clone inherits it
		// and its alpha can be faded.
		if (outerGlow.GetComponent<CanvasGroup> () == null) {
			outerGlow.gameObject.AddComponent (typeof(CanvasGroup));
		}
		GameObject cardObj = Instantiate(outerGlow.gameObject);
		cardObj.GetComponent<Image>().color = color;
		cardObj.SetActive(true);
		yield return null;

		CanvasGroup cGroup = cardObj.GetComponent<CanvasGroup> ();
		// The clone is purely visual, so it must not catch clicks meant for the card beneath it.
		cGroup.blocksRaycasts = cGroup.interactable = false;

		Transform newParent = outerGlow.transform.parent;
		// Because the prefab is in a sort layer, we need to do this in order
		// for the ui mask to still work.
		cardObj.transform.SetParent(newParent, false);

		cardObj.transform.localScale = Vector3.one * start;
		// With the defaults, scale goes from 1.0 toward 1.1 over 0.125 s. Fading starts halfway:
		// at t = 0.75, alpha = 1 − 0.25/0.5 = 0.5.
		while (elapsed < duration)
		{
			float t = elapsed/duration;
			cardObj.transform.localScale = Vector3.one * (start + growth*t);

			if(t >= fadeOutStart){
				cGroup.alpha = 1.0f - (t - fadeOutStart)/(1.0f - fadeOutStart);
			}
			elapsed += Time.deltaTime;
			yield return null;
		}
		Destroy (cardObj);
	}

}
