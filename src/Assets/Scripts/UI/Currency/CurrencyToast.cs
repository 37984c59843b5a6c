/*
 * Toast that slides left by its own width when the watched currency changes, holds for 2 seconds,
 * slides back and then deactivates itself. Start computes baseX, the slide speed and a world-space
 * currencyDestination, then deactivates the object. OnEnable subscribes to inventory events and
 * starts a show cycle. OnDisable unsubscribes and resets the position.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using System;
using UnityEngine.Events;

public class CurrencyToast : MonoBehaviour {

    /// <summary>
    /// The speed is set so a full slide of one width takes this long.
    /// </summary>
    const float timeToSlideOut = .5f;
    const float holdInterval = 2f;

    public Vector3 currencyDestination { get; protected set; }
    public string currency;
    [SerializeField]
    private Transform destTrans;

    /// <summary>
    /// Above 0 means the toast is showing. It only counts down once the toast has fully slid out.
    /// </summary>
    private double holdTime = 0;
    private RectTransform trans;
    /// <summary>
    /// Set only in Start. OnEnable runs before Start, so the first enable subscribes to nothing.
    /// </summary>
    private bool started = false;
    private float baseX;
    private float speed;

    private void Awake()
    {
        trans = (transform as RectTransform);
    }

    
	// Use this for initialization
	private void Start ()
    {
        // A point one toast width to the left of destTrans, in destTrans's parent space, converted
        // to world space.
        currencyDestination = destTrans.parent.TransformPoint(new Vector3(destTrans.localPosition.x - trans.rect.width, destTrans.localPosition.y));
        currencyDestination = new Vector3(currencyDestination.x, currencyDestination.y, -0.5f);
        baseX = trans.anchoredPosition.x;
        speed = trans.rect.width / timeToSlideOut;
        started = true;

        gameObject.SetActive(false);
	}

    private void Update()
    {
        // The branches below run in order: slide back toward baseX when the hold is over, slide
        // out while holding, count the hold down once fully out, and deactivate once back at
        // baseX.
        if (holdTime == 0 && trans.anchoredPosition.x != baseX)
        {
            trans.anchoredPosition = new Vector2(Math.Min(baseX, trans.anchoredPosition.x + Time.deltaTime * speed), trans.anchoredPosition.y);
        }
        else if (holdTime > 0 && trans.anchoredPosition.x != baseX - trans.rect.width)
        {
            trans.anchoredPosition = new Vector2(Math.Max(baseX - trans.rect.width, trans.anchoredPosition.x - Time.deltaTime * speed), trans.anchoredPosition.y);
        }
        else if (holdTime > 0)
        {
            holdTime = Math.Max(0, holdTime - Time.deltaTime);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (!started)
            return;

        InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
        InventoryManager.instance.OnPendingInventoryChanged += OnPendingInventoryChanged;
        // Calling the handler with the watched currency sets the hold and the text, so every
        // enable after Start begins a show cycle.
        OnInventoryChanged(currency, 0);
    }

    private void OnDisable()
    {
        InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
        InventoryManager.instance.OnPendingInventoryChanged -= OnPendingInventoryChanged;

        holdTime = 0;
        if (started)
        {
            trans.anchoredPosition = new Vector2(baseX, trans.anchoredPosition.y);
            gameObject.SetActive(false);
        }
    }

    public void OnInventoryChanged(string itemID, double delta)
    {
        if (itemID != currency)
            return;

        // Each matching change resets the hold to a full 2 seconds, which keeps the toast out
        // while changes keep coming.
        holdTime = holdInterval;
        GetComponentInChildren<Text>().text = StringFormatter.FormatValueString(InventoryManager.instance.InventoryOfItem(currency));
    }

    public void OnPendingInventoryChanged(string itemID, double delta)
    {
        OnInventoryChanged(itemID, delta);
    }
}
