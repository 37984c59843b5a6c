/*
 * Raises enter and exit events on objects as they overlap this object's 2D box trigger. Start
 * sizes the box to the rect plus padding. BecomeObserver fits another RectTransform with a trigger
 * box, a zero-gravity dynamic body and an OnScreenObserver, and the trigger callbacks forward to
 * that observer.
 */
using IdleEngine.Models;
using UnityEngine;

public class OnScreenDetector : MonoBehaviour
	{
	[SerializeField] Vector2 padding;
	[SerializeField] Vector2 offset;

	void Start()
		{
		BoxCollider2D box = GetComponent<BoxCollider2D>();
		RectTransform rect = GetComponent<RectTransform>();
		box.size = rect.rect.size + padding;
		box.offset = offset;
		}

	void OnTriggerEnter2D(Collider2D other)
		{
		OnScreenObserver observer = other.gameObject.GetComponent<OnScreenObserver>();
		if (observer != null)
			observer.EnteredScreen();
		}

	void OnTriggerExit2D(Collider2D other)
		{
		OnScreenObserver observer = other.gameObject.GetComponent<OnScreenObserver>();
		if (observer != null)
			observer.ExitedScreen();
		}

	public static void BecomeObserver(RectTransform other)
		{
		BoxCollider2D box = other.gameObject.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = other.rect.size;

		// Unity reports 2D trigger contacts only when one side has a Rigidbody2D; zero gravity
		// keeps the body from falling.
		Rigidbody2D body = other.gameObject.AddComponent<Rigidbody2D>();
		body.bodyType = RigidbodyType2D.Dynamic;
		body.gravityScale = 0f;

		OnScreenObserver observer = other.gameObject.AddComponent<OnScreenObserver>();
		}
	}
