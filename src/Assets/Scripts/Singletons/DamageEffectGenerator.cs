/*
 * Plays a randomly chosen particle effect near this object when the combat manager reports an
 * opponent hit, provided graphics quality is at least 1 and no dialog is showing. Effect instances
 * are kept in lists keyed by prefab name and reused once inactive; otherwise a new copy is
 * instantiated. Dropping quality below 1 destroys every kept instance. Dialog events toggle the
 * component's enabled flag, which gates spawning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DamageEffectGenerator : MonoBehaviour
{
	private const int MIN_GRAPHICS_LEVEL_FOR_EFFECT = 1;

	[SerializeField]
	List<GameObject> FXList;

	/// <summary>
	/// Constructed in Start with FXList's count, so FXList must be filled before then.
	/// </summary>
	RandomNoRepeat _randomizer;

	/// <summary>
	/// Keyed by prefab name, so two prefabs sharing a name share one instance list.
	/// </summary>
	Dictionary<string, List<GameObject>> FXPool = new Dictionary<string, List<GameObject>>(); //* existing FX	


	IEnumerator Start()
	{
		_randomizer = new RandomNoRepeat(FXList.Count);
		Singleton<IdleEngine.Modules.CombatManager>.instance.OnOpponentDamaged += OpponentHit;
		Singleton<GraphicsSettingsManager>.instance.OnQualityChanged += OnGraphicsQualityChanged;

		// Combat and quality handlers attach immediately; dialog handlers attach only after this
		// wait.
		while (SceneSingleton<DialogManager>.instance == null)
		{
			yield return null;
		}
		SceneSingleton<DialogManager>.instance.OnShowDialog += OnShowDialog;
		SceneSingleton<DialogManager>.instance.OnHideDialog += OnHideDialog;
	}

	void OnDestroy()
	{
		Singleton<IdleEngine.Modules.CombatManager>.instance.OnOpponentDamaged -= OpponentHit;
		Singleton<GraphicsSettingsManager>.instance.OnQualityChanged -= OnGraphicsQualityChanged;
		if (SceneSingleton<DialogManager>.instance != null)
		{
			SceneSingleton<DialogManager>.instance.OnShowDialog -= OnShowDialog;
			SceneSingleton<DialogManager>.instance.OnHideDialog -= OnHideDialog;
		}
	}

	public void OnGraphicsQualityChanged(int quality)
	{
		if (quality < MIN_GRAPHICS_LEVEL_FOR_EFFECT)
		{
			// destroy all my existing FX stuff
			foreach (var movableObjectList in FXPool.Values)
			{
				for (int i = 0; i < movableObjectList.Count; i++)
				{
					Destroy(movableObjectList[i]);
				}
			}
			// Emptied so that later hits instantiate fresh copies.
			FXPool.Clear();
		}
	}

	public void OnShowDialog(GameObject dialog)
	{
		enabled = false;
	}

	public void OnHideDialog(GameObject dialog)
	{
		enabled = true;
	}

	public void AnimateDamage()
	{
		if (enabled==false)
		{
			return;
		}

		var damageEffect = FXList[_randomizer.GetNextValue()];
		List<GameObject> availableFX;
		if (!FXPool.TryGetValue(damageEffect.name, out availableFX))
		{
			availableFX = new List<GameObject>();
			FXPool[damageEffect.name] = availableFX;
		}

		GameObject usedFX = null;
		// Reuses the first inactive instance found.
		for (int i = 0; i < availableFX.Count && usedFX == null; i++)
		{
			var movableObject = availableFX[i];
			if (!movableObject.gameObject.activeSelf)
			{
				usedFX = movableObject;
				usedFX.gameObject.SetActive(true);
				break;
			}
		}
		if (usedFX == null)
		{
			usedFX = Instantiate(damageEffect);
			availableFX.Add(usedFX);
		}
		usedFX.transform.SetParent(transform, false);
		// Random offset of x in -1..1 and y in 5..9 relative to this object, at z -0.2.
		usedFX.transform.localPosition = new Vector3(Random.Range(-1f,1f), 7f + Random.Range(-2f, 2f), -0.2f);

		// The prefab's root must carry a ParticleSystem for Play to succeed.
		ParticleSystem psmesh = usedFX.GetComponent<ParticleSystem>();

		psmesh.Play();
	}

	public void OpponentHit(double damage, bool wasSpecial)
	{
		if (Singleton<GraphicsSettingsManager>.instance.GetQualityLevel() >= MIN_GRAPHICS_LEVEL_FOR_EFFECT && enabled)
		{
			AnimateDamage();
		}
	}
}
