/*
 * Shows or hides an object, or swaps its sprite, depending on how a cell's day compares to the
 * next claimable day. The owning cell calls SetDay, which evaluates at once. Start evaluates again
 * only when a day was already set.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardStateActivator : MonoBehaviour
{
    [System.Flags]
    public enum CompareMode
    {
        LessThan = 1 << 0,
        EqualTo = 1 << 1,
        GreaterThan = 1 << 2
    }

    [SerializeField, EnumFlags]
    private CompareMode compareMode;
    [SerializeField]
    private Sprite overrideSprite;
    private int day;

	private void Start () {
        if (day != 0)
        {
            EvaluateState();
        }
	}

	private void Update () {
		
	}

    public void SetDay(int day)
    {
        this.day = day;
        EvaluateState();
    }

    public void EvaluateState()
    {
        int daysCheckedIn = DailyRewardManager.instance.DaysCheckedIn() + 1;  // we want the next unlocked day, not the start of a 0 based array

        // With DaysCheckedIn 2 the next day is 3: day 5 tests the LessThan bit, day 3 tests
        // EqualTo and day 1 tests GreaterThan. The object shows when the flag for the matching
        // case is set.
        int lessThan = ((day > daysCheckedIn) && (compareMode & CompareMode.LessThan) != 0) ? 1 : 0;
        int equalTo = ((daysCheckedIn == day) && (compareMode & CompareMode.EqualTo) != 0) ? 1 : 0;
        int greaterThan = ((day < daysCheckedIn) && (compareMode & CompareMode.GreaterThan) != 0) ? 1 : 0;

        bool show = (lessThan + equalTo + greaterThan) > 0;

        var image = GetComponent<Image>();
        // When both an override sprite and an Image are present, the sprite is swapped instead of
        // the object being toggled.
        if (overrideSprite != null && image != null)
        {
            image.overrideSprite = show ? overrideSprite : null;
        }
        else
        {
            gameObject.SetActive(show);
        }
    }
}
