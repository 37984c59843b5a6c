// Stand-in for spine-unity: the skeleton components (advanced from their own Update), the data asset and BoneFollower.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public interface ISkeletonComponent
	{
		Skeleton Skeleton { get; }
	}

	public interface IAnimationStateComponent
	{
		AnimationState AnimationState { get; }
	}

	public class SkeletonDataAsset : ScriptableObject
	{
		private SkeletonData _skeletonData;

		public TextAsset skeletonJSON;

		public SkeletonData GetSkeletonData(bool quiet, Dictionary<string, object> parsedJson = null)
		{
			if (_skeletonData != null)
			{
				return _skeletonData;
			}
			Dictionary<string, object> root = parsedJson;
			if (root == null && skeletonJSON != null && !string.IsNullOrEmpty(skeletonJSON.text))
			{
				root = Json.Deserialize(new StringReader(skeletonJSON.text)) as Dictionary<string, object>;
			}
			_skeletonData = SkeletonJsonReader.Read(root);
			return _skeletonData;
		}
	}

	internal static class SkeletonBuild
	{
		internal static Skeleton Create(SkeletonDataAsset asset, string skinName)
		{
			SkeletonData data = asset != null ? asset.GetSkeletonData(false) : SkeletonData.Placeholder();
			Skeleton skeleton = new Skeleton(data);
			if (!string.IsNullOrEmpty(skinName) && skinName != "default")
			{
				skeleton.SetSkin(skinName);
			}
			return skeleton;
		}
	}

	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
	{
		private bool _valid;
		private SkeletonDataAsset _builtFrom;

		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		public List<Slot> separatorSlots = new List<Slot>();
		[System.NonSerialized]
		public Skeleton skeleton;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		protected bool valid
		{
			get { return _valid; }
		}

		public virtual void Awake()
		{
			Initialize(false);
		}

		public virtual void Initialize(bool overwrite)
		{
			if (_valid && !overwrite && _builtFrom == skeletonDataAsset)
			{
				return;
			}
			_valid = false;
			_builtFrom = skeletonDataAsset;
			separatorSlots.Clear();
			skeleton = SkeletonBuild.Create(skeletonDataAsset, initialSkinName);
			_valid = true;
			OnInitialized();
		}

		protected virtual void OnInitialized()
		{
		}
	}

	public class SkeletonAnimation : SkeletonRenderer, IAnimationStateComponent
	{
		[SerializeField]
		private string _animationName;

		[System.NonSerialized]
		public AnimationState state;
		public bool loop;
		public float timeScale = 1f;

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		public string AnimationName
		{
			get
			{
				if (!valid)
				{
					return _animationName;
				}
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
		}

		protected override void OnInitialized()
		{
			state = new AnimationState(skeleton.Data);
			if (!string.IsNullOrEmpty(_animationName))
			{
				state.SetAnimation(0, _animationName, loop);
			}
		}

		public virtual void Update()
		{
			if (valid)
			{
				state.Update(Time.deltaTime * timeScale);
			}
		}
	}

	public class SkeletonGraphic : MaskableGraphic, ISkeletonComponent, IAnimationStateComponent
	{
		private bool _valid;
		private SkeletonDataAsset _builtFrom;
		private Skeleton _skeleton;
		private AnimationState _state;

		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName = "default";
		public string startingAnimation;
		public bool startingLoop;
		public float timeScale = 1f;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return _skeleton;
			}
		}

		public SkeletonData SkeletonData
		{
			get
			{
				Initialize(false);
				return _skeleton.Data;
			}
		}

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return _state;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			Initialize(false);
		}

		public void Initialize(bool overwrite)
		{
			if (_valid && !overwrite && _builtFrom == skeletonDataAsset)
			{
				return;
			}
			_valid = false;
			_builtFrom = skeletonDataAsset;
			_skeleton = SkeletonBuild.Create(skeletonDataAsset, initialSkinName);
			_state = new AnimationState(_skeleton.Data);
			_valid = true;
			if (!string.IsNullOrEmpty(startingAnimation))
			{
				_state.SetAnimation(0, startingAnimation, startingLoop);
			}
		}

		public virtual void Update()
		{
			if (_valid)
			{
				_state.Update(Time.deltaTime * timeScale);
			}
		}
	}

	public class BoneFollower : MonoBehaviour
	{
		public string boneName;
		public bool followSkeletonFlip = true;

		public SkeletonRenderer SkeletonRenderer { get; set; }

		private void LateUpdate()
		{
			if (SkeletonRenderer == null || string.IsNullOrEmpty(boneName))
			{
				return;
			}
			Skeleton skeleton = SkeletonRenderer.Skeleton;
			Bone bone = skeleton == null ? null : skeleton.FindBone(boneName);
			if (bone == null)
			{
				return;
			}
			Transform skeletonTransform = SkeletonRenderer.transform;
			if (transform.parent == skeletonTransform)
			{
				transform.localPosition = new Vector3(bone.WorldX, bone.WorldY, transform.localPosition.z);
			}
			else
			{
				Vector3 world = skeletonTransform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0f));
				transform.position = new Vector3(world.x, world.y, transform.position.z);
			}
			if (followSkeletonFlip)
			{
				Vector3 scale = transform.localScale;
				float x = System.Math.Abs(scale.x);
				transform.localScale = new Vector3(skeleton.FlipX ? -x : x, scale.y, scale.z);
			}
		}
	}
}
