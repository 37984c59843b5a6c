/*
 * Shows one stat row of the upgrade card dialog, with a localized header and a value label.
 * AnimateIn fades and slides both texts in. AnimateValueRoutine shows the old value with a green
 * gain, fades in, counts the gain into the value with a tick sound, and ends on the final value
 * and a completion text. SetStatValue puts in fixed green text for rows that do not count. Animate
 * and AnimateValue start these routines on the widget itself, while the dialog yields them
 * directly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using I2.Loc;

public class UpgradedStatWidget : MonoBehaviour
{
	[SerializeField] private Text statHeader;
	[SerializeField] private Text statValuesLabel;
	public void Animate()
	{
		StartCoroutine(AnimateIn());
	}

	public void AnimateValue(double startValue, double delta)
	{
		StartCoroutine(AnimateValueRoutine(startValue, delta));
	}

	public IEnumerator AnimateValueRoutine(double startValue, double delta)
	{
		// Do this weird thing so that the rendered string's length doesn't keep changing
		double leftValue = startValue;
		double rightValue = delta;

		statValuesLabel.text = string.Format("{0}  <color=#00ff00ff>+{1}</color>", StringFormatter.FormatValueStringShort(leftValue), StringFormatter.FormatValueStringShort(rightValue));

		yield return AnimateIn();

		int steps = 25;
		// The gain is spread over 25 frames in rounded increments, so 300 gives 12 per frame.
		// Gains of 12.5 or less round to 0 and instead count by 1 per frame, e.g. 10 frames for a
		// gain of 10.
		double stepDelta = System.Math.Round(delta / steps);

		if (stepDelta < 1)
		{
			steps = (int)System.Math.Round(delta);
			stepDelta = 1;
		}

		AudioSource tick = AudioManager.instance.PlaySound(AudioManager.instance.powerTick, 255, true);

		for (int i = 0; i < steps; ++i)
		{
			yield return null;

			leftValue += stepDelta;
			rightValue -= stepDelta;

			statValuesLabel.text = string.Format("{0}  <color=#00ff00ff>+{1}</color>", StringFormatter.FormatValueStringShort(leftValue), StringFormatter.FormatValueStringShort(rightValue));
		}

		// The exact end values are set after the loop because rounded steps may not add up; for
		// example, a gain of 310 only counts 12 × 25 = 300.
		leftValue = startValue + delta;
		rightValue = 0;

		statValuesLabel.text = string.Format("{0}  <color=#00ff00ff>   {1}</color>", StringFormatter.FormatValueStringShort(leftValue), LocalizationManager.GetTermTranslation("Dialogs/UpgradeCard/UpgradeComplete"));

		// The tick is stopped only if PlaySound returned a source.
		if (tick != null)
		{
			tick.Stop();
		}

		yield return null;
	}
	
	public IEnumerator AnimateIn()
	{
		// Needs a CanvasGroup on this object; the whole row starts invisible.
		CanvasGroup cGroup = GetComponent<CanvasGroup>();
		cGroup.alpha = 0;

		int steps = 10;
		Vector3 statLocalPosition = statHeader.transform.localPosition;
		Vector3 valueLocalPosition = statValuesLabel.transform.localPosition;

		for (int i = 0; i < steps; ++i)
		{
			// Each frame both texts sit (steps - i - 1) × 2 units left of where they were when the
			// routine began: 18 on the first frame and 0 on the last. Alpha meanwhile rises by 0.1
			// per frame up to 1.
			statHeader.transform.localPosition = new Vector3(statLocalPosition.x - (((steps - i) - 1) * 2), statLocalPosition.y);
			statValuesLabel.transform.localPosition = new Vector3(valueLocalPosition.x - (((steps - i) - 1) * 2), valueLocalPosition.y);

			cGroup.alpha = (i + 1) * (1f / steps);

			yield return null;
		}

		cGroup.alpha = 1;

		yield return new WaitForSeconds(0.1f);
	}

	public void SetStatTerm(string term)
	{
		statHeader.GetComponent<Localize>().SetTerm(term);
	}

	public void SetStatValue(string value)
	{
		statValuesLabel.text = string.Format("<color=#00ff00ff>{0}</color>", value);
		// Wrapping and a minimum resize size let longer fixed texts, such as perk descriptions,
		// span several lines.
		statValuesLabel.horizontalOverflow = HorizontalWrapMode.Wrap;
		statValuesLabel.resizeTextMinSize = 10;
	}

}
