using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Icons that go from player to a destination, with an option to show text
/// </summary>
public class ClickIcon : MonoBehaviour
{
	private static List<ClickIcon> iconPool = new List<ClickIcon>();

	public Action OnIconDestinationReached;
	public Text signLabel;
	public Image icon;
	public Text label;

	private Vector2 startPosition;
	private Vector2 destination;

	public bool pause;

	private float timeScale;

	// time to get from player to destination
	private float startTime;
	private float endTime;

	// time to scale up
	private float scaleInStartTime;
	private float scaleInEndTime;

	// time to move
	private float moveEndTime;

	// time to fade out
	private float fadeStartTime;
	private float fadeEndTime;

	// time to scale down
	private float scaleOutStartTime;
	private float scaleOutEndTime;

	// scale value
	private float startingScale;
	private float holdingScale;
	private float endingScale;

	// color value
	private Color startingColor;
	private Color holdingColor;
	private Color endingColor;

	private CanvasGroup canvasGroup;

	//---------------------------------------------------------------------

	/// <summary>
	/// Creates or Reuses a ClickIcon object and positions it
	/// </summary>
	public static ClickIcon CreateAtPosition(
		Vector2 globalPosition, Vector2 globalDestination,
		string text, Sprite icon,
		Transform parentTrans, bool signed = false,
		int fontSize = 48, float duration = 1.0f,
		float startStrong = 1.0f,float endStrong = 1.0f,float fadeStrong = 1.0f,
		Color? color1 = null, Color? color2 = null, Color? color3 = null
	)
	{
		// get a deactivated ClickIcon object
		ClickIcon clickIcon = null;
		for (int i = 0; i < iconPool.Count; i++)
		{
			ClickIcon ci = iconPool [i];
			if (ci == null || ci.gameObject == null)
			{
				iconPool.RemoveAt(i);
				i--;
			}
			else if (!ci.gameObject.activeInHierarchy)
			{
				ci.gameObject.transform.SetAsLastSibling();
				ci.gameObject.SetActive(true);
				clickIcon = ci;
				clickIcon.GetComponent<CanvasGroup>().alpha = 1.0f;
				break;
			}
		}

		// no deactivated object found
		if (clickIcon == null)
		{
			// create a new ClickIcon object clone
			clickIcon = Instantiate(Singleton<GameController>.instance.clickIconPrefab);
			iconPool.Add(clickIcon);
		}

		// convert from worldPosition to canvasPosition
		Vector2 localPosition = parentTrans.InverseTransformPoint(globalPosition);
		Vector2 localDestination = parentTrans.InverseTransformPoint(globalDestination);

		// set parent of the clickIcon object to our UIRoot canvas
		clickIcon.transform.SetParent(parentTrans, false);

		// update the position
		clickIcon.transform.localPosition = localPosition;
		clickIcon.transform.localScale = Vector2.one;
		clickIcon.icon.transform.localScale = Vector2.one;
		clickIcon.label.transform.localScale = Vector2.one;
		clickIcon.signLabel.resizeTextMaxSize = clickIcon.signLabel.fontSize = clickIcon.label.resizeTextMaxSize = clickIcon.label.fontSize = fontSize;
		clickIcon.icon.GetComponent<LayoutElement>().preferredHeight = fontSize;

		// set enabled/disabled
		clickIcon.signLabel.enabled = signed;
		clickIcon.icon.enabled = icon != null;

		// set the data
		clickIcon.icon.sprite = icon;
		clickIcon.label.text = text;
		clickIcon.startPosition = localPosition;
		clickIcon.destination = localDestination;
		clickIcon.timeScale = duration;

		// calculate time to destination
		float distance = (localPosition - localDestination).magnitude;
		float timeToLive = TimeToLive(distance)*duration;

		// start time
		clickIcon.startTime = Time.time;
		clickIcon.moveEndTime = Time.time + timeToLive;
		clickIcon.RefreshFadeOutTime();

		// start scale in time
		clickIcon.scaleInStartTime = Time.time;
		clickIcon.scaleInEndTime = Time.time + (timeToLive * 0.4f);

		clickIcon.scaleOutStartTime = Time.time + (timeToLive * 0.7f);
		clickIcon.scaleOutEndTime = Time.time + timeToLive;

		// set scale value
		clickIcon.startingScale = startStrong;
		clickIcon.holdingScale = endStrong;
		clickIcon.endingScale = fadeStrong;

		// set color value
		clickIcon.startingColor = color1??Color.white;
		clickIcon.holdingColor = color2??Color.white;
		clickIcon.endingColor = color3??Color.white;
			
		return clickIcon;
	}

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void OnDisable()
    {
        if (OnIconDestinationReached != null)
        {
            OnIconDestinationReached();
            OnIconDestinationReached = null;
        }
    }

	/// <summary>
	/// Distance to Time Of Arrival factor
	/// </summary>
	private static float TimeToLive(float distance)
	{
		// 0 ~ 100.  short
		if (distance < 100.0f) 
		{
			return 0.5f;
		}
		else if (distance < 200.0f) 
		{
			return 0.75f;
		}
		// 100 ~ 500.  normal
		else if (distance < 500.0f)
		{
			return 1.0f;
		}
		else if (distance < 650.0f)
		{
			return 1.3f;
		}
		else
		{
			return 1.6f;
		}
	}

	/// <summary>
	/// Refreshes starting time of fading and deactivation
	/// after vanishing time was altered
	/// </summary>
	public void RefreshFadeOutTime()
	{
		// calculate time to destination
		float distance = (startPosition - destination).magnitude;
		float timeToLive = TimeToLive(distance)*timeScale;

		endTime = Time.time + timeToLive;
		fadeStartTime = Time.time + (timeToLive * 0.7f);
		fadeEndTime = Time.time + timeToLive;
	}

	//---------------------------------------------------------------------

    void Update()
    {
        // the icon is timed out, disable
        if (Time.time > endTime)
        {
            this.gameObject.SetActive(false);
            return;
        }

        // pause logic
        if (pause)
        {
            startTime += Time.deltaTime;
            endTime += Time.deltaTime;

            scaleInStartTime += Time.deltaTime;
            scaleInEndTime += Time.deltaTime;

            moveEndTime += Time.deltaTime;

            fadeStartTime += Time.deltaTime;
            fadeEndTime += Time.deltaTime;

            scaleOutEndTime += Time.deltaTime;
            scaleOutStartTime += Time.deltaTime;

            return;
        }

        // time calculation
        // rawTime goes from 0 to 1 linearly throughout the lifetime of the icon
        float rawTime = Mathf.InverseLerp(startTime, moveEndTime, Time.time);

        //speedTime is for x Position
        float speedTime = Mathf.Pow(rawTime, 1.4f);

        //timeForY is for y Position
        float timeForY = Mathf.Pow(rawTime, 0.7f);

        // compute
        Vector2 position = new Vector2(Vector2.Lerp(startPosition, destination, speedTime).x, Vector2.Lerp(startPosition, destination, timeForY).y);
        transform.localPosition = position;

        // start fading when its 70% away from the destination
        // fade over its remaining 30% to go
        float fadeTime = Mathf.InverseLerp(fadeStartTime, fadeEndTime, Time.time);

        canvasGroup.alpha = 1.0f - fadeTime;

        // time calculation
        // start scaleInTime goes from 0 to 1 as rawScale goes to 0.4 (40%) 
        // start scaleOutTime goes from 0 to 1 as rawScale goes to 0.7 (70%) 
        // end scaleOutTime goes from 0 to 1 as rawScale goes to 1.0 (100%) 
        if (scaleInStartTime < Time.time && Time.time < scaleInEndTime)
        {
            float scaleTime = Mathf.InverseLerp(scaleInStartTime, scaleInEndTime, Time.time);
            icon.transform.localScale = Vector2.one * Mathf.Lerp(startingScale, holdingScale, scaleTime);
            label.transform.localScale = Vector2.one * Mathf.Lerp(startingScale, holdingScale, scaleTime);
            label.color = Color.Lerp(startingColor, holdingColor, scaleTime);
        }
        else if (scaleOutStartTime < Time.time && Time.time < scaleOutEndTime)
        {
            float scaleTime = Mathf.InverseLerp(scaleOutStartTime, scaleOutEndTime, Time.time);
            icon.transform.localScale = Vector2.one * Mathf.Lerp(holdingScale, endingScale, scaleTime);
            label.transform.localScale = Vector2.one * Mathf.Lerp(holdingScale, endingScale, scaleTime);
            label.color = Color.Lerp(holdingColor, endingColor, scaleTime);
        }
        else
        {
            icon.transform.localScale = Vector2.one * holdingScale;
            label.transform.localScale = Vector2.one * holdingScale;
            label.color = holdingColor;
        }
    }
}
