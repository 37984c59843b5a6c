using System.Collections;
using UnityEngine;

public class CurrencyContainerWiggler : MonoBehaviour
{
    private const float WIGGLE_DURATION = 0.3f;
    private const float WIGGLE_SCALE = 0.15f;

    public string currencyID;

    private Vector3 _restScale = Vector3.one;
    private Coroutine _wiggle;

    private void Awake()
    {
        _restScale = transform.localScale;
    }

    private void OnEnable()
    {
        InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
    }

    private void OnDisable()
    {
        InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
        if (_wiggle != null)
        {
            StopCoroutine(_wiggle);
            _wiggle = null;
        }
        transform.localScale = _restScale;
    }

    private void OnInventoryChanged(string itemID, double delta)
    {
        if (delta <= 0 || itemID != currencyID || !isActiveAndEnabled)
        {
            return;
        }
        if (_wiggle != null)
        {
            StopCoroutine(_wiggle);
        }
        _wiggle = StartCoroutine(Wiggle());
    }

    private IEnumerator Wiggle()
    {
        float elapsed = 0f;
        while (elapsed < WIGGLE_DURATION)
        {
            float t = elapsed / WIGGLE_DURATION;
            transform.localScale = _restScale * (1f + WIGGLE_SCALE * Mathf.Sin(t * Mathf.PI));
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }
        transform.localScale = _restScale;
        _wiggle = null;
    }
}
