using System;
using UnityEngine;

/// <summary>
/// Provides layers of background detail to a run environment
/// Will populate the layer with a random amount of a designated objects based on the dimensions of the layer.
/// Multitude of handles to modify object variance;
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class EnvironmentElementSpawningLayer : MonoBehaviour
{
	public GameObject element;
	[Range(0, 25)]
	public int elementCount;
	[Range(0, 90)]
	public float rotationRange;
	public float scaleRange;
	[Range(0.1f, 2f)]
	public float scale = 1f;
	public string identifier;

	[Tooltip("This can be used as part of placement to ensure layering that implies 3D")]
	[SerializeField]
	private float fauxZ = 0.1f;

	protected RectTransform rectTransform;
	private float lastCheck;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	private void Start()
	{
		// Set the identifier so that it is sure to be unique to this layer.
		identifier = string.Format("{0}-{1}",
			string.IsNullOrEmpty(identifier) ? element.name : identifier,
			gameObject.GetInstanceID());

		// Must follow the identifier line, because the pool is keyed by that identifier. The pool
		// holds elementCount objects.
		Singleton<ObjectPool>.instance.CreatePool(element, identifier, elementCount);

		CheckElementPopulation();
	}

	private void Update()
	{
		// Check on the environmental element population periodically
		lastCheck += Time.deltaTime;
		// Checks run about five times a second. lastCheck resets to zero, so time past 0.2 s is
		// dropped rather than carried over.
		if (lastCheck > .2f)
		{
			lastCheck = 0;
			CheckElementPopulation();
		}
	}

	private void CheckElementPopulation()
	{
		//Disable environment element spawning when the component is disabled
		if (!enabled)
		{
			return;
		}

		int available = Singleton<ObjectPool>.instance.AvailablePoolObjects(identifier);
		while (available > 0)
		{
			var o = Singleton<ObjectPool>.instance.Spawn(identifier);

			// Ensure the detail has the correct color and parent it to the layer
			o.transform.SetParent(transform, false);
			// Scale is varied uniformly by ±scaleRange. For example, scale 1 with scaleRange 0.2
			// gives 0.8 to 1.2.
			o.transform.localScale = (Vector3.one) * (scale + UnityEngine.Random.Range(-scaleRange, scaleRange));

			//position it in the layer dimensions
			bool placed = false;
			int attempt = 0;
			while (attempt++ < 20)
			{
				RectTransform rt = o.GetComponent<RectTransform>();
				var position = new Vector3(
					UnityEngine.Random.Range(-0.5f * rectTransform.rect.size.x, 0.5f * rectTransform.rect.size.x),
					UnityEngine.Random.Range(-0.5f * rectTransform.rect.size.y, 0.5f * rectTransform.rect.size.y),
					0);
				// For a layer 10 high, y = -5 gives depthPercent 1 and z = -fauxZ, while y = 5
				// gives 0 and z = 0. Lower elements get the more negative z.
				var depthPercent = 1f - (position.y / rectTransform.rect.size.y + 0.5f);
				position.Set((float)Math.Round(position.x, 1), (float)Math.Round(position.y, 1), depthPercent * fauxZ * -1f);
				rt.localPosition = position;
				placed = true;
				// This decrement is what ends the outer while loop.
				available--;
				break;
			}

			// Apply a random rotation
			if (rotationRange > 0f)
			{
				o.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, RandomExtensions.NormalizedValue(-rotationRange, rotationRange)));
			}
		}
	}
}
