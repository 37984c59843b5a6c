/*
 * Holds the settings for one burst of floating currency icons and spawns it. Callers fill in the
 * public fields, then call GenerateFloatingCurrency. That method takes icons of the chosen type,
 * parents them under burstParent at the start point, gives each a random size and ratio, and adds
 * them to currencyBurst, which is never cleared here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FloatingCurrencyConfig {

	private const float DEFAULT_FLOATING_CURRENCY_Z = 8f;
	private const float kDefaultIconCount = 25f;
	private const int batchCount = 4;

	public readonly List<FloatingCurrency> currencyBurst = new List<FloatingCurrency> ();
	public Vector3? startPosition = null;
	public Vector3? destination = null;
	public FloatingCurrency.FloatingCurrencyType type;
	public float desiredZ = FloatingCurrencyConfig.DEFAULT_FLOATING_CURRENCY_Z;
	public float burstRadius = 0f;
	public float relativeStrength = 1f;
	public float timescale = 1f;
	public float scaleFactor = 1f;
	public int batchSize = 10;
	public float burstDuration = 0.8f;
	/// <summary>
	/// Field initializers run in the constructor, so GameController.instance must already exist
	/// when a config is created.
	/// </summary>
	public Transform burstParent = GameController.instance.iconLayerCanvas;
	public Action callback;
	public List<Vector3> overrideBezierPoints = null;

	public int EstimatedCount() {
		// This is the same count that GenerateFloatingCurrency spawns: a relativeStrength of 0.4
		// gives 25 × 0.4 = 10 icons.
		return Mathf.RoundToInt (kDefaultIconCount * this.relativeStrength);
	}

	public void GenerateFloatingCurrency() {
		if (!this.startPosition.HasValue) {
			this.startPosition = Vector3.zero;
		}
		// Without a destination nothing spawns and the callback is never attached.
		if (!this.destination.HasValue) {
			return;
		}
		
		// Both points are flattened to desiredZ, which is 8 by default.
		this.destination = new Vector3 (this.destination.Value.x, this.destination.Value.y, this.desiredZ);
		this.startPosition = new Vector3 (this.startPosition.Value.x, this.startPosition.Value.y, this.desiredZ);

		var canvasScaler = GameController.instance.rootCanvas.GetComponent<CanvasScaler>();
		// Icon scale is defaultSpriteDPI × 0.25 × scaleFactor × a random 0.75–1.25. At 96 DPI and
		// scaleFactor 1, each icon gets a uniform scale between 18 and 30.
		var baseScaleFactor = canvasScaler.defaultSpriteDPI * 0.25f;

		var count = Mathf.RoundToInt(FloatingCurrencyConfig.kDefaultIconCount * this.relativeStrength);

		for (var i = 0; i < count; i++) {
			var floatingCurrency = FloatingCurrency.GetFloatingCurrencyForType (this.type);
			floatingCurrency.transform.SetParent (this.burstParent, false);
			floatingCurrency.transform.position = this.startPosition.Value;
			floatingCurrency.burstRadius = this.burstRadius;
			floatingCurrency.burstDuration = this.burstDuration;
			this.currencyBurst.Add (floatingCurrency);

			//default scale factor should be 0.25f

			floatingCurrency.transform.localScale = Vector3.one * baseScaleFactor * this.scaleFactor * UnityEngine.Random.Range (0.75f, 1.25f);
			floatingCurrency.SetModRatio( RandomExtensions.NormalizedValue(0f, 1f) );
			floatingCurrency.SetBezierControlPoints( this.overrideBezierPoints );

			// The callback is subscribed on the first icon only, not once per icon. With a count
			// of 0 it is never attached.
			if (i == 0 && this.callback != null) {
				floatingCurrency.OnComplete += this.callback;
			}
		}
	}
}
