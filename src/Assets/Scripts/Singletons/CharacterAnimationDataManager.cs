using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.Json;
using UnityEngine;

/// <summary>
/// Manager for character animation data. Downloads character animation information from
/// the player's configData version of animations.json, and uses it to provide consistent
/// lists of character animation names to pull from when randomizing playback.
/// </summary>
public class CharacterAnimationDataManager : Singleton<CharacterAnimationDataManager>
{
	/// <summary>
	/// Parsed form of one top-level section of animations.json. The optional dictionaries and
	/// slotResetExceptions stay null when their key is missing. The effect dictionaries also stay
	/// null below MIN_GRAPHICS_LEVEL_FOR_PARTICLES.
	/// </summary>
	private class AnimationData
	{
		private const string ANIMATION_NAMES_KEY = "animations";
		private const string SPINE_EFFECTS_KEY = "spine_effects";
		private const string ATTACK_EFFECTS_KEY = "attack_effects";
		private const string HOLD_EFFECTS_KEY = "hold_effects";
		private const string SLOT_RESET_EXCEPTIONS_KEY = "slot_reset_exceptions";
		private const int MIN_GRAPHICS_LEVEL_FOR_PARTICLES = 1;

		public readonly Dictionary<CharacterAnimationState, string[]> animationNames;
		public readonly Dictionary<string, string[]> spineEffects;
		public readonly Dictionary<string, string> attackEffects, holdEffects;
		public readonly string[] slotResetExceptions;

		public AnimationData(JsonObject json, string attackEffectsId = null)
		{
			// Quality is read only here. A quality change rebuilds every set through
			// OnGraphicsQualityChanged.
			var areParticlesEnabled = Singleton<GraphicsSettingsManager>.instance.GetQualityLevel() >= MIN_GRAPHICS_LEVEL_FOR_PARTICLES;

			// The animations key is required, unlike the optional keys below, which are read with
			// TryGetValue.
			var animationNamesJson = (JsonObject)json[ANIMATION_NAMES_KEY];
			animationNames = new Dictionary<CharacterAnimationState, string[]>();
			foreach (var kv in animationNamesJson)
			{
				// Keys match enum names ignoring case. An unknown name throws, and two keys
				// mapping to the same state make Add throw.
				var state = (CharacterAnimationState)Enum.Parse(typeof(CharacterAnimationState), kv.Key, true);
				var namesJson = (JsonArray)kv.Value;
				var names = new string[namesJson.Count];
				for (int i = 0; i < names.Length; i++)
					names[i] = (string)namesJson[i];

				animationNames.Add(state, names);
			}

			// Load spine effects
			object spineEffectsObject = null;
			json.TryGetValue(SPINE_EFFECTS_KEY, out spineEffectsObject);
			var spineEffectsJson = spineEffectsObject as JsonObject;
			if(spineEffectsJson != null)
			{
				spineEffects = new Dictionary<string, string[]>();
				foreach (var kv in spineEffectsJson)
				{
					var effectsJson = (JsonArray)kv.Value;
					var effects = new string[effectsJson.Count];
					for (int i = 0; i < effects.Length; i++)
					{
						effects[i] = (string)effectsJson[i];

						// Any SpawnEffectEvents tied to a CharacterAnimationState must specify
						// the char anim combat effect with string.Format notation ( i.e. {0} )
						// in the effect string in order for us to insert the correct ID for
						// the actual spawn call.
						if(attackEffectsId != null)
							effects[i] = string.Format(effects[i], attackEffectsId);
					}

					spineEffects.Add(kv.Key, effects);
				}
			}

			// Load per-player attack effects
			object attackEffectsObject = null;
			json.TryGetValue(ATTACK_EFFECTS_KEY, out attackEffectsObject);
			var attackEffectsJson = attackEffectsObject as JsonObject;
			if(areParticlesEnabled && attackEffectsJson != null)
			{
				// Pools are named by effect and created once with 4 objects. Sets share them by
				// name, which is why DeleteUnusedPools checks every set first.
				attackEffects = new Dictionary<string, string>();
				foreach(var kv in attackEffectsJson)
				{
					var effectName = (string)kv.Value;
					// With attackEffectsId "fire", "slash_{0}" becomes "slash_fire". Hold effect
					// names get no substitution.
					if(attackEffectsId != null)
						effectName = string.Format(effectName, attackEffectsId);

					attackEffects.Add(kv.Key, effectName);

					// Make sure there's an object pool for this effect
					if(!Singleton<ObjectPool>.instance.PoolExists(effectName))
						Singleton<ObjectPool>.instance.CreatePool(effectName, null, 4);
				}
			}

			// Load hold effects
			object holdEffectsObject = null;
			json.TryGetValue(HOLD_EFFECTS_KEY, out holdEffectsObject);
			var holdEffectsJson = holdEffectsObject as JsonObject;
			if(areParticlesEnabled && holdEffectsJson != null)
			{
				holdEffects = new Dictionary<string, string>();
				foreach(var kv in holdEffectsJson)
				{
					var effectName = (string)kv.Value;
					holdEffects.Add(kv.Key, effectName);

					// Make sure it's going to spawn right
					if(!Singleton<ObjectPool>.instance.PoolExists(effectName))
						Singleton<ObjectPool>.instance.CreatePool(effectName, null, 4);
				}
			}

			// Load slot reset exceptions
			object slotResetExceptionsObject = null;
			json.TryGetValue(SLOT_RESET_EXCEPTIONS_KEY, out slotResetExceptionsObject);
			var slotResetExceptionsJson = slotResetExceptionsObject as JsonArray;
			if(slotResetExceptionsJson != null)
			{
				slotResetExceptions = new string[slotResetExceptionsJson.Count];
				for (int i = 0; i < slotResetExceptionsJson.Count; i++)
					slotResetExceptions[i] = (string)slotResetExceptionsJson[i];
			}
		}
	}

	private AnimationData[] _animationData;
	private JsonObject _playerJson;

	protected override void Awake()
	{
		base.Awake();
		LoadData();
	}

	private void Start()
	{
		// Connect attire manager so we load correct attire data
		Singleton<IdleEngine.Modules.AttireManager>.instance.OnAttireChanged += OnAttireChanged;
		Singleton<GraphicsSettingsManager>.instance.OnQualityChanged += OnGraphicsQualityChanged;
	}

	private void LoadData()
	{
		var configString = Singleton<IdleEngine.Modules.BackendManager>.instance.GetLatestVersionOfConfigFile("animations", false);
		var root = (JsonObject)PlayFabSimpleJson.DeserializeObject(configString);
		
		// Index i is later used as (int)type, so CharacterAnimationDataType values must run 0, 1,
		// 2… with Player first. Each lowercased name must be a top-level key.
		var types = Enum.GetNames(typeof(CharacterAnimationDataType));
		_animationData = new AnimationData[types.Length];
		for (int i = 0; i < types.Length; i++)
		{
			var json = (JsonObject)root[types[i].ToLower(System.Globalization.CultureInfo.InvariantCulture)];
			if (i == 0)
			{
				// Cache this data and call data creation separately based on attire
				_playerJson = json;
				CreatePlayerAnimationData();
			}
			else
			{
				_animationData[i] = new AnimationData(json);
			}
		}
	}

	/// <summary>
	/// Listen for attire changing
	/// </summary>
	public void OnAttireChanged(IdleEngine.Models.Attire attire, IdleEngine.Models.Attire.Category category)
	{
		if(category == IdleEngine.Models.Attire.Category.FX)
		{
			// Unload animation data, rebuild, and clean up old pools
			var oldAnimationData = _animationData[(int)CharacterAnimationDataType.Player];
			CreatePlayerAnimationData();
			DeleteUnusedPools(oldAnimationData);

			// purge the assets to avoid excess memory/resource usage
			Resources.UnloadUnusedAssets();
		}
	}

	private void CreatePlayerAnimationData()
	{
		var attachmentId = Singleton<IdleEngine.Modules.AttireManager>.instance.GetSelectedAttire(IdleEngine.Models.Attire.Category.FX).attachment;
		_animationData[(int)CharacterAnimationDataType.Player] = new AnimationData(_playerJson, attachmentId);
	}

	private static readonly List<string> deletedPoolNames = new List<string>();
	private void DeleteUnusedPools(AnimationData deletedData)
	{
		// This static buffer is cleared on each call, so the method is not reentrant.
		deletedPoolNames.Clear();

		// Build up a list of pools that will be deleted if they are not being used
		// by other animation data sets
		if(deletedData.attackEffects != null)
			deletedPoolNames.AddRange(deletedData.attackEffects.Values.Distinct());
		if(deletedData.holdEffects != null)
			deletedPoolNames.AddRange(deletedData.holdEffects.Values.Distinct());

		// For each animation data set, check if there are any pools named in our
		// list. If so, we leave it alone. Otherwise it's safe to delete it.
		for (int i = 0; i < _animationData.Length; i++)
		{
			var dataSet = _animationData[i];
			if(dataSet.attackEffects != null)
			{
				foreach (var attackEffect in dataSet.attackEffects.Values)
					deletedPoolNames.Remove(attackEffect);
			}

			if(dataSet.holdEffects != null)
			{
				foreach (var holdEffect in dataSet.holdEffects.Values)
					deletedPoolNames.Remove(holdEffect);
			}
		}

		// Whatever's left should be deleted
		for (int i = 0; i < deletedPoolNames.Count; i++)
		{
			if(Singleton<ObjectPool>.instance.PoolExists(deletedPoolNames[i]))
				Singleton<ObjectPool>.instance.DestroyPool(deletedPoolNames[i]);
		}
	}

	public string GetRandomAnimationName(ICharacterAnimation owner, CharacterAnimationState state)
	{
		// Teammate specials bypass the JSON and use the teammate's own signature move.
		if(owner.type == CharacterAnimationDataType.Teammate && state == CharacterAnimationState.Special)
		{
			var teammate = ((TeammateAnimation)owner).Teammate;
			return teammate.SignatureMoveAnimation;
		}

		var animationNames = GetAnimationData(owner).animationNames;
		if(animationNames == null)
		{
			Debug.LogError("Null anim names for " + owner, owner as MonoBehaviour);
			return null;
		}

		string[] animList = null;
		// A missing state or an empty list yields null rather than an exception.
		if(animationNames.TryGetValue(state, out animList) && animList != null && animList.Length > 0)
		{
			return animList.Random();
		}
		else
		{
			return null;
		}
	}

	public string GetSpineEffectName(ICharacterAnimation owner, string animationName)
	{
		var spineEffects = GetAnimationData(owner).spineEffects;
		string[] effects;
		if(spineEffects != null && spineEffects.TryGetValue(animationName, out effects))
			return effects.Random();
		return null;
	}

	public GameObject SpawnAttackEffect(ICharacterAnimation owner, string animationName)
	{
		string effectName;
		var attackEffects = GetAnimationData(owner).attackEffects;
		if(attackEffects != null && attackEffects.TryGetValue(animationName, out effectName))
		{
			var soulStrike = Singleton<ObjectPool>.instance.Spawn(effectName);
			// Pooled objects are reused, so the loop flag is set on every spawn: attack effects
			// play once, held effects loop.
			SetParticleSystemLoop(soulStrike, false);
			return soulStrike;
		}

		return null;
	}

	public GameObject SpawnHeldEffect(ICharacterAnimation owner, string animationName)
	{
		string effectName;
		var holdEffects = GetAnimationData(owner).holdEffects;
		if(holdEffects != null && holdEffects.TryGetValue(animationName, out effectName))
		{
			var holdEffect = Singleton<ObjectPool>.instance.Spawn(effectName);
			SetParticleSystemLoop(holdEffect, true);
			return holdEffect;
		}

		return null;
	}

	private void SetParticleSystemLoop(GameObject obj, bool loop)
	{
		var particleSystems = obj.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particleSystems.Length; i++)
		{
			var main = particleSystems[i].main;
			main.loop = loop;
		}
	}

	public string[] GetSlotResetExceptions(ICharacterAnimation owner)
	{
		return GetAnimationData(owner).slotResetExceptions;
	}

	private AnimationData GetAnimationData(ICharacterAnimation charAnim)
	{
		var type = charAnim.type;
		// The slot is indexed by enum value. An empty slot is logged, and null is still returned.
		var data = _animationData[(int)type];
		if (data == null)
		{
			Debug.LogError("No animation data for " + type);
		}
		return data;
	}

	private void OnGraphicsQualityChanged(int quality)
	{
		var oldData = _animationData;
		// LoadData makes pools for the new quality before comparing, so only names no current set
		// uses are destroyed. Below quality 1 every old effect pool goes.
		LoadData();

		// Delete unused pools
		for (int i = 0; i < _animationData.Length; i++)
		{
			DeleteUnusedPools(oldData[i]);
		}

		// purge the assets to avoid excess memory/resource usage
		Resources.UnloadUnusedAssets();
	}
}
