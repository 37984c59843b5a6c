using System.Collections;
using UnityEngine;

public class CameraFlash : MonoBehaviour
{
    private SpriteRenderer sprRenderer;
    private float timescale = 1f;

    private void Awake()
    {
        sprRenderer = GetComponent<SpriteRenderer>();
        sprRenderer.enabled = false;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        Singleton<IdleEngine.Modules.OpponentManager>.instance.OnOpponentKnockedOut += OpponentKnockedOut;

        StartCoroutine(FlashRoutine());
    }

    private void OnDisable()
    {
        Singleton<IdleEngine.Modules.OpponentManager>.instance.OnOpponentKnockedOut -= OpponentKnockedOut;
    }

    private void OpponentKnockedOut(IdleEngine.Models.Opponent opp, double reward)
    {
        // Gotta get those cameras flashing quick on Hype Moments!
        timescale = 8f;
    }

    private IEnumerator FlashRoutine()
    {
        float delay = 2f + Random.Range(0, 8) * 0.5f;

        while (delay > 0f)
        {
            delay -= Time.deltaTime * timescale;
            yield return null;
        }

        sprRenderer.enabled = true;
        yield return null;
        yield return null;
        sprRenderer.enabled = false;

        timescale = 1f;
        Singleton<ObjectPool>.instance.Recycle(gameObject);
    }
}
