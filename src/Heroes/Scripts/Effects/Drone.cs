using System;
using System.Collections;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Defines an animation for a drone, based on stages.
/// </summary>
[RequireComponent(typeof(SkeletonAnimation))]
public class Drone : MonoBehaviour
{
	// _acceleration defines how fast we will change velocity in each direction
	[SerializeField]
	private Vector2 _acceleration;
	// _spawnPosition defines a point where we will pop in initially with zero velocity.
	[SerializeField]
	private Vector2 _spawnPosition;
	// _verticalStage defines how high we should float and for how long.
	[SerializeField]
	private AnimationStageData _verticalStage;
	// _horizontalStage defines how fast we should move and where.
	[SerializeField]
	private AnimationStageData _horizontalStage;

	/// <summary>
	/// Stages run in declaration order and wrap: Left → LeftToRight → Right → RightToLeft → Left. A
	/// new member also needs a case in GetStageData, which throws otherwise.
	/// </summary>
	private enum AnimationStage
	{
		Left,
		LeftToRight,
		Right,
		RightToLeft,
	}
	private static readonly int ANIMATION_STAGE_COUNT = Enum.GetNames(typeof (AnimationStage)).Length;
	private AnimationStage _currentStage;
	private AnimationStage _nextStage
	{
		get { return (AnimationStage) (((int)_currentStage + 1) % ANIMATION_STAGE_COUNT); }
	}

	private float _lastStageStartTime;
	private Vector2 _velocity;

	private const float STARTING_SCALE = 0.67f;
	private const float SCALE_DOWN_TIME = 0.1f;
	private float _lastEnableTime;

	[Serializable]
	public struct AnimationStageData
	{
		/// <summary>
		/// How much local space the drone should move in.
		/// </summary>
		public Rect bounds;
		/// <summary>
		/// The maximum magnitude of velocity the drone can go in each direction.
		/// </summary>
		public Vector2 maxVelocity;
		/// <summary>
		/// How long this stage of the animation should take, if the drone is inside its bounds.
		/// </summary>
		public float duration;
	}

	private void OnEnable()
	{
		// Reset on every enable, so a drone shrunk by a click comes back at starting size.
		transform.localScale = new Vector3(STARTING_SCALE, STARTING_SCALE, 1);

		// Get a starting point on either the left or right
		if (UnityEngine.Random.Range(0, 2) == 0)
		{
			// RightToLeft starts at _spawnPosition moving in -x, so _spawnPosition.x is expected
			// on the right. The other branch mirrors it.
			SetPosition(_spawnPosition);

			// Right to left
			_currentStage = AnimationStage.RightToLeft;
			_velocity = new Vector2(-_horizontalStage.maxVelocity.x, _horizontalStage.maxVelocity.y);
		}
		else
		{
			SetPosition(new Vector2(-_spawnPosition.x, _spawnPosition.y));

			// Left to right
			_currentStage = AnimationStage.LeftToRight;
			_velocity = new Vector2(_horizontalStage.maxVelocity.x, _horizontalStage.maxVelocity.y);
		}

		_lastEnableTime = Time.time;
		_lastStageStartTime = Time.time;
	}

	private void OnDisable()
	{
		// Runs on every deactivation, including the timeout below.
		SceneSingleton<IntermittentAdManager>.instance.SetDeactivateTime();
	}

	private void Update()
	{
		var position = (Vector2)transform.position;
		Vector2 accel = Vector2.zero;

		AnimationStageData stageData;
		// If it's been too long, fly away to the right.
		// The drone should fly away if it's off screen when it times out on purpose.
		if (_lastEnableTime + Singleton<IdleEngine.Modules.ConfigManager>.instance.IntermittentAdDuration < Time.time)
		{
			// After IntermittentAdDuration the drone accelerates away from the horizontal bounds'
			// centre, toward the nearer side. It deactivates once |x| exceeds |_spawnPosition.x|.
			if (Mathf.Abs(position.x) > Mathf.Abs(_spawnPosition.x))
			{
				gameObject.SetActive(false);
				return;
			}

			stageData = _horizontalStage;
			if (position.x > stageData.bounds.center.x)
			{
				accel.x = _acceleration.x;
			}
			else
			{
				accel.x = -_acceleration.x;
			}
		}
		else
		{
			stageData = GetStageData(_currentStage);
			if (position.x > stageData.bounds.xMax)
			{
				accel.x = -_acceleration.x;
			}
			else if (position.x < stageData.bounds.xMin)
			{
				accel.x = _acceleration.x;
			}
			else
			{
				// Inside bounds it keeps accelerating the way it already moves. Mathf.Sign(0) is
				// 1, so zero velocity heads toward +x or +y.
				accel.x = Mathf.Sign(_velocity.x) * _acceleration.x;
			}
		}

		if (position.y > stageData.bounds.yMax)
		{
			accel.y = -_acceleration.y;
		}
		else if (position.y < stageData.bounds.yMin)
		{
			accel.y = _acceleration.y;
		}
		else
		{
			accel.y = Mathf.Sign(_velocity.y) * _acceleration.y;
		}

		accel *= Time.deltaTime;

		// _acceleration is per second. Each axis is clamped to the stage's maxVelocity: with limit
		// 2, velocity 1.9 and step 0.3 give 2.
		_velocity = new Vector2(
			Mathf.Clamp(_velocity.x + accel.x, -stageData.maxVelocity.x, stageData.maxVelocity.x),
			Mathf.Clamp(_velocity.y + accel.y, -stageData.maxVelocity.y, stageData.maxVelocity.y)
		);
		SetPosition(position + _velocity * Time.deltaTime);

		// If we are ready to switch stages, and the new stage
		// contains our position, switch it up.
		var nextStageData = GetStageData(_nextStage);
		// Both conditions must hold: the duration has passed and the position is inside the next
		// stage's bounds. Otherwise the current stage continues.
		if (_lastStageStartTime + stageData.duration < Time.time &&
			nextStageData.bounds.Contains(transform.position))
		{
			_currentStage = (AnimationStage)(((int)_currentStage + 1) % ANIMATION_STAGE_COUNT);
			_lastStageStartTime = Time.time;
		}
	}

	private void SetPosition(Vector2 worldPosition)
	{
		transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
	}

	// Return AnimationStageData for this drone
	private AnimationStageData GetStageData(AnimationStage stage)
	{
		switch (stage)
		{
			case AnimationStage.Left:
				return _verticalStage;
			case AnimationStage.Right:
				// Mirrors the vertical stage about x = 0 on a struct copy, so centre (-3, 1)
				// becomes (3, 1). _verticalStage itself is untouched.
				var data = _verticalStage;
				data.bounds.center = new Vector2(-data.bounds.center.x, data.bounds.center.y);
				return data;
			case AnimationStage.LeftToRight:
			case AnimationStage.RightToLeft:
				return _horizontalStage;
			default:
				throw new ArgumentException("Unknown stage " + stage);
		}
	}

	public void OnClick()
	{
		StartCoroutine(OnClickCoroutine());
	}

	public IEnumerator OnClickCoroutine()
	{
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
		var startTime = Time.time;
		var endTime = Time.time + SCALE_DOWN_TIME;
		while (Time.time < endTime)
		{
			// The arguments are reversed, so scale runs from 1 to 0 over SCALE_DOWN_TIME and is
			// 0.5 halfway through.
			var scale = Mathf.InverseLerp(endTime, startTime, Time.time);
			transform.localScale = new Vector3(scale, scale, 1);
			yield return null;
		}
	}
}
