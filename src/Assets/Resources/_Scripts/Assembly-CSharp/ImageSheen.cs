/*
 * Sweeps a sheen sprite across a masked Image. Awake builds a hidden, inactive template child.
 * Each sweep clones that template, places the clone past one edge, tweens it across and destroys
 * it when the tween completes. Sweeps start from Start, from Update every interval seconds while
 * autoSheen is set, or from PerformSheen. Live clones are tracked so that enabling or disabling
 * the component kills their tweens and removes them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Mask))]
public class ImageSheen : MonoBehaviour
	{
	public Image OwnerImage { get; protected set; }
	public Mask OwnerMask { get; protected set; }

	[Range(1, 10)] public float interval = 4f;
	[Range(20, 1000)] public float speed = 250f;
	public float yScale = 1f;
	public float zRotation = 0f;
	public bool autoSheen = true;

	/// <summary>
	/// Template that SheenAnimation clones; it stays inactive, so only the clones are drawn.
	/// </summary>
	GameObject sheenObject;
	Image sheenImage;

	List<GameObject> activeSheens = new List<GameObject>();

	float t = 0;

	void Awake()
		{
		OwnerImage = GetComponent<Image>();
		OwnerMask = GetComponent<Mask>();

		sheenObject = new GameObject();
		sheenObject.hideFlags = HideFlags.HideInHierarchy;
		sheenImage = sheenObject.AddComponent<Image>();
		sheenObject.transform.SetParent(transform, false);
		sheenObject.SetActive(false);
		}

	void Start()
		{
		sheenImage.sprite = Singleton<SpriteManager>.instance.GetSprite("sheen");

		if (autoSheen)
			PerformSheen();
		}

	void OnEnable()
		{
		ResetSheen();
		}

	void OnDisable()
		{
		ResetSheen();
		}

	void Update()
		{
		t += Time.deltaTime;
		if (t > interval)
			{
			t = 0;
			if (autoSheen)
				PerformSheen();
			}
		}

	void ResetSheen()
		{
		for (int i = 0; i < activeSheens.Count; i++)
			{
			Go.killAllTweensWithTarget(activeSheens[i].transform);
			Destroy(activeSheens[i]);
			}
		activeSheens.Clear();
		}

	void SheenAnimation()
		{
		RectTransform newSheen = Instantiate(sheenObject).GetComponent<RectTransform>();
		newSheen.SetParent(transform, false);
		newSheen.name = "SHEEN";
		newSheen.localScale = new Vector3(1f, yScale, 1f);
		newSheen.localRotation = Quaternion.Euler(new Vector3(0, 0, zRotation));
		newSheen.gameObject.SetActive(true);

		//Figure out whether to continue on horizontally or vertically
		bool horizontal = true;
		// Unit vector from zRotation; the branches push its smaller component to ±1. At 30° it is
		// about (0.5, -0.87), becomes (1, -0.87) and stays horizontal. At 60° it is about (0.87,
		// -0.5), becomes (0.87, -1) and turns vertical.
		Vector2 normalVec = new Vector2(Mathf.Sin((Mathf.PI / 180) * zRotation), -Mathf.Cos((Mathf.PI / 180) * zRotation));
		if (Mathf.Abs(normalVec.x) >= 1f || Mathf.Abs(normalVec.y) >= 1f)
			{
			horizontal = Mathf.Abs(normalVec.y) >= 1f;
			}
		else if (Mathf.Abs(normalVec.x) < Mathf.Abs(normalVec.y))
			{
			normalVec.Set(normalVec.x < 0f ? -1 : 1, normalVec.y);
			}
		else
			{
			normalVec.Set(normalVec.x, normalVec.y < 0f ? -1 : 1);
			horizontal = false;
			}
		Rect rect = OwnerImage.rectTransform.rect;

		//Set the sheen bounds to cover completely
		newSheen.anchorMin = new Vector2(0.5f, 1f);
		newSheen.anchorMax = new Vector2(0.5f, 1f); //anchor to top center
		newSheen.pivot = new Vector2(0.5f, 1f);
		if (horizontal)
			{
			// The sheen spans three times the owner's width (its height when vertical) and is 60
			// units tall, so it overhangs the mask on both sides.
			newSheen.offsetMin = new Vector2(-rect.width * 1.5f, 0f);
			newSheen.offsetMax = new Vector2(rect.width * 1.5f, 60f);
			}
		else
			{
			newSheen.offsetMin = new Vector2(-rect.height * 1.5f, 0f);
			newSheen.offsetMax = new Vector2(rect.height * 1.5f, 60f);
			}

		//Ensure the sheen is within bounds when starting
		Vector2 pos = new Vector2(normalVec.x * rect.size.x * 1f, Mathf.Min(newSheen.rect.height, (-0.5f + normalVec.y) * rect.size.y * 1f));
		// At 0° x is 0 and y is -1.5 × height, so on a 100-tall image the sheen starts 150 units
		// below its top anchor.
		newSheen.anchoredPosition = pos;

		//Get how far to move it within the Image
		Vector2 destination = new Vector2(0, Mathf.Max(rect.size.x, rect.size.y) * 2f);
		// Travel is twice the larger side, turned by zRotation: straight up by 200 for a 100×50
		// image at 0°.
		destination = newSheen.localRotation * destination;
		float length = destination.magnitude;

		// Only an owner rect with no size gives zero; the clone is dropped before it is tracked or
		// tweened.
		if (length == 0)
			{
			Destroy(newSheen.gameObject);
			return;
			}

		activeSheens.Add(newSheen.gameObject);

		//Animate it along the desired vector and play the duration of the tween
		GoTweenConfig config = new GoTweenConfig();
		config.anchoredPosition(destination, true);
		// Completion removes the clone from the list before destroying it, so only sweeps still in
		// flight stay tracked.
		config.onComplete(x =>
			{
			activeSheens.Remove(newSheen.gameObject);
			Destroy(newSheen.gameObject);
			});
		Go.to(newSheen.transform, GetSheenDuration(), config);
		}

	public void PerformSheen()
		{
		if (!isActiveAndEnabled)
			return;

		// The sprite is assigned in Start, so a call that arrives earlier waits in _PerformSheen,
		// which polls once per frame.
		if (sheenImage.sprite == null)
			StartCoroutine(_PerformSheen());
		else
			SheenAnimation();
		}

	IEnumerator _PerformSheen()
		{
		while (sheenImage.sprite == null)
			yield return null;

		SheenAnimation();
		}

	/// <summary>
	/// Rotation keeps the length, so this is 2 × max(width, height) / speed: 200 / 250 = 0.8
	/// seconds for a 100×50 image.
	/// </summary>
	public float GetSheenDuration()
		{
		Rect rect = OwnerImage.rectTransform.rect;

		//Get how far we have to move in total, based on the rotation
		Vector2 end = new Vector2(0, Mathf.Max(rect.size.x, rect.size.y) * 2f);
		Quaternion rot = Quaternion.Euler(new Vector3(0, 0, zRotation));
		end = rot * end;
		float dist = end.magnitude;

		//Within that amount of time, get the duration
		return dist / speed;
		}
	}
