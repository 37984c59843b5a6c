using UnityEngine;

/// <summary>
/// Animates several sprites consecutively.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class EnvironmentAnimation : MonoBehaviour
{
	[SerializeField]
	private Sprite[] _sprites;

	private const float ANIMATION_LOOP_DURATION = 0.5f;

	private SpriteRenderer _spriteRenderer;

	private void Awake()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
	}

	private void Update()
	{
		// for simplicity, use real time, rather than time-since-to-enabled
		var frameLength = ANIMATION_LOOP_DURATION / _sprites.Length;
		// The whole array loops every 0.5 s. With 4 sprites each frame lasts 0.125 s, so Time.time
		// 0.3 gives floor(2.4) = 2. _sprites must be non-empty.
		var currentFrame = Mathf.FloorToInt(Time.time / frameLength) % _sprites.Length;

		_spriteRenderer.sprite = _sprites[currentFrame];
	}
}
