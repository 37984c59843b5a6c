using UnityEngine;

public class FanSign : MonoBehaviour
{
    private Vector3 startPosition;
    private Vector3 movement;
    private Vector3 endPosition;
    private float elapsed;
    private const float waveRange = 1.2f;

    private void Start()
    {
        startPosition = transform.localPosition;
        movement = new Vector3(0f, 0.05f * transform.localScale.y);
        movement = transform.localRotation * movement;
        endPosition = startPosition + movement;

        elapsed = Random.value * waveRange;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;

        var percent = elapsed % waveRange / waveRange;

        percent = percent < 0.5f ? percent * 2f : 2f * (1f - percent);

        transform.localPosition = Vector3.Lerp(startPosition, endPosition, percent);
    }
}
