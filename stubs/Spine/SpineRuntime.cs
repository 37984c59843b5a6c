// Stand-in for the Spine runtime (spine-csharp): skeleton data, skeleton, animation state with its track events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
	public class ExposedList<T> : IEnumerable<T>
	{
		public T[] Items = new T[4];
		public int Count;

		public void Add(T item)
		{
			EnsureCount(Count + 1);
			Items[Count - 1] = item;
		}

		internal void EnsureCount(int count)
		{
			if (count > Items.Length)
			{
				Array.Resize(ref Items, Math.Max(count, Items.Length * 2));
			}
			if (count > Count)
			{
				Count = count;
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return Items[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class Animation
	{
		internal readonly List<Event> events = new List<Event>();

		public string Name { get; private set; }
		public float Duration { get; private set; }

		internal Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}
	}

	public class Skin
	{
		public string Name { get; private set; }

		internal Skin(string name)
		{
			Name = name;
		}
	}

	public class EventData
	{
		public string Name { get; private set; }
		internal string defaultString;

		internal EventData(string name)
		{
			Name = name;
		}
	}

	public class Event
	{
		public EventData Data { get; private set; }
		public string String { get; private set; }
		internal readonly float time;

		internal Event(float time, EventData data, string text)
		{
			this.time = time;
			Data = data;
			String = text;
		}
	}

	internal class BoneData
	{
		internal string name;
		internal BoneData parent;
		internal float x;
		internal float y;
		internal float rotation;
		internal float scaleX = 1f;
		internal float scaleY = 1f;
	}

	public class SlotData
	{
		public string Name { get; private set; }
		internal string attachmentName;

		internal SlotData(string name, string attachmentName)
		{
			Name = name;
			this.attachmentName = attachmentName;
		}
	}

	public class Attachment
	{
		public string Name { get; private set; }

		internal Attachment(string name)
		{
			Name = name;
		}
	}

	public class Slot
	{
		public SlotData Data { get; private set; }
		public Attachment Attachment { get; set; }

		internal Slot(SlotData data)
		{
			Data = data;
		}
	}

	public class Bone
	{
		internal readonly BoneData data;
		internal readonly Bone parent;
		internal float a;
		internal float b;
		internal float c;
		internal float d;

		public float WorldX { get; private set; }
		public float WorldY { get; private set; }

		internal Bone(BoneData data, Bone parent)
		{
			this.data = data;
			this.parent = parent;
		}

		internal void UpdateWorldTransform(bool flipX)
		{
			double radians = data.rotation * Math.PI / 180.0;
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);
			float la = cos * data.scaleX;
			float lb = -sin * data.scaleY;
			float lc = sin * data.scaleX;
			float ld = cos * data.scaleY;
			if (parent == null)
			{
				float flip = flipX ? -1f : 1f;
				a = la * flip;
				b = lb * flip;
				c = lc;
				d = ld;
				WorldX = data.x * flip;
				WorldY = data.y;
				return;
			}
			WorldX = parent.a * data.x + parent.b * data.y + parent.WorldX;
			WorldY = parent.c * data.x + parent.d * data.y + parent.WorldY;
			a = parent.a * la + parent.b * lc;
			b = parent.a * lb + parent.b * ld;
			c = parent.c * la + parent.d * lc;
			d = parent.c * lb + parent.d * ld;
		}
	}

	public class SkeletonData
	{
		internal const float DefaultDuration = 1f;

		internal readonly List<BoneData> bones = new List<BoneData>();
		internal readonly List<SlotData> slots = new List<SlotData>();
		internal readonly Dictionary<string, EventData> events = new Dictionary<string, EventData>();
		internal bool placeholder;

		public ExposedList<Animation> Animations { get; private set; }
		public ExposedList<Skin> Skins { get; private set; }

		internal SkeletonData()
		{
			Animations = new ExposedList<Animation>();
			Skins = new ExposedList<Skin>();
		}

		internal static SkeletonData Placeholder()
		{
			return new SkeletonData { placeholder = true };
		}

		public Animation FindAnimation(string animationName)
		{
			foreach (Animation animation in Animations)
			{
				if (animation.Name == animationName)
				{
					return animation;
				}
			}
			if (placeholder && !string.IsNullOrEmpty(animationName))
			{
				Animation animation = new Animation(animationName, DefaultDuration);
				Animations.Add(animation);
				return animation;
			}
			return null;
		}

		internal Skin FindSkin(string skinName)
		{
			foreach (Skin skin in Skins)
			{
				if (skin.Name == skinName)
				{
					return skin;
				}
			}
			if (placeholder)
			{
				Skin skin = new Skin(skinName);
				Skins.Add(skin);
				return skin;
			}
			return null;
		}
	}

	public class Skeleton
	{
		private bool _flipX;
		private readonly ExposedList<Bone> _bones = new ExposedList<Bone>();

		public SkeletonData Data { get; private set; }
		public ExposedList<Slot> Slots { get; private set; }
		public Skin Skin { get; private set; }
		public float A { get; set; }

		public bool FlipX
		{
			get { return _flipX; }
			set
			{
				_flipX = value;
				UpdateWorldTransform();
			}
		}

		public Skeleton(SkeletonData data)
		{
			Data = data;
			A = 1f;
			Slots = new ExposedList<Slot>();
			Dictionary<BoneData, Bone> byData = new Dictionary<BoneData, Bone>();
			foreach (BoneData boneData in data.bones)
			{
				Bone parent = null;
				if (boneData.parent != null)
				{
					byData.TryGetValue(boneData.parent, out parent);
				}
				Bone bone = new Bone(boneData, parent);
				byData[boneData] = bone;
				_bones.Add(bone);
			}
			foreach (SlotData slotData in data.slots)
			{
				Slots.Add(new Slot(slotData));
			}
			SetToSetupPose();
		}

		public void SetSkin(Skin newSkin)
		{
			Skin = newSkin;
		}

		internal void SetSkin(string skinName)
		{
			Skin skin = Data.FindSkin(skinName);
			if (skin == null)
			{
				throw new ArgumentException("Skin not found: " + skinName, "skinName");
			}
			SetSkin(skin);
		}

		public void SetToSetupPose()
		{
			foreach (Slot slot in Slots)
			{
				slot.Attachment = slot.Data.attachmentName == null ? null : new Attachment(slot.Data.attachmentName);
			}
			UpdateWorldTransform();
		}

		public Slot FindSlot(string slotName)
		{
			foreach (Slot slot in Slots)
			{
				if (slot.Data.Name == slotName)
				{
					return slot;
				}
			}
			return null;
		}

		public Bone FindBone(string boneName)
		{
			foreach (Bone bone in _bones)
			{
				if (bone.data.name == boneName)
				{
					return bone;
				}
			}
			return null;
		}

		public void SetAttachment(string slotName, string attachmentName)
		{
			Slot slot = FindSlot(slotName);
			if (slot == null)
			{
				if (Data.placeholder)
				{
					return;
				}
				throw new Exception("Slot not found: " + slotName);
			}
			slot.Attachment = attachmentName == null ? null : new Attachment(attachmentName);
		}

		internal void UpdateWorldTransform()
		{
			foreach (Bone bone in _bones)
			{
				bone.UpdateWorldTransform(_flipX);
			}
		}
	}

	public class TrackEntry
	{
		internal float time;
		internal float lastTime = -1f;
		internal bool started;

		public Animation Animation { get; private set; }
		public bool Loop { get; private set; }

		internal TrackEntry(Animation animation, bool loop)
		{
			Animation = animation;
			Loop = loop;
		}
	}

	public delegate void StartEndDelegate(AnimationState state, int trackIndex);

	public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

	public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

	public class AnimationState
	{
		private readonly SkeletonData _data;

		public event StartEndDelegate Start;
		public event StartEndDelegate End;
		public event EventDelegate Event;
		public event CompleteDelegate Complete;

		public ExposedList<TrackEntry> Tracks { get; private set; }

		public AnimationState(SkeletonData data)
		{
			_data = data;
			Tracks = new ExposedList<TrackEntry>();
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Animation animation = _data.FindAnimation(animationName);
			if (animation == null)
			{
				throw new ArgumentException("Animation not found: " + animationName, "animationName");
			}
			ClearTrack(trackIndex);
			Tracks.EnsureCount(trackIndex + 1);
			TrackEntry entry = new TrackEntry(animation, loop);
			Tracks.Items[trackIndex] = entry;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			TrackEntry entry = GetCurrent(trackIndex);
			if (entry == null)
			{
				return;
			}
			Tracks.Items[trackIndex] = null;
			if (End != null)
			{
				End(this, trackIndex);
			}
		}

		internal void Update(float delta)
		{
			for (int i = 0; i < Tracks.Count; i++)
			{
				TrackEntry entry = Tracks.Items[i];
				if (entry == null)
				{
					continue;
				}
				if (!entry.started)
				{
					entry.started = true;
					if (Start != null)
					{
						Start(this, i);
					}
					if (Tracks.Items[i] != entry)
					{
						continue;
					}
				}
				float last = entry.lastTime;
				entry.time += delta;
				entry.lastTime = entry.time;
				if (!FireEvents(i, entry, last))
				{
					continue;
				}
				float duration = entry.Animation.Duration;
				int loopCount;
				if (entry.Loop)
				{
					if (duration <= 0f || Math.Floor(entry.time / duration) <= Math.Floor(Math.Max(last, 0f) / duration))
					{
						continue;
					}
					loopCount = (int)(entry.time / duration);
				}
				else
				{
					if (last >= duration || entry.time < duration)
					{
						continue;
					}
					loopCount = 1;
				}
				if (Complete != null)
				{
					Complete(this, i, loopCount);
				}
				if (!entry.Loop && Tracks.Items[i] == entry)
				{
					ClearTrack(i);
				}
			}
		}

		private bool FireEvents(int trackIndex, TrackEntry entry, float last)
		{
			Animation animation = entry.Animation;
			float duration = animation.Duration;
			float time = entry.Loop ? entry.time : Math.Min(entry.time, duration);
			int loops = entry.Loop && duration > 0f ? (int)(time / duration) : 0;
			int firstLoop = entry.Loop && duration > 0f ? (int)(Math.Max(last, 0f) / duration) : 0;
			for (int loop = firstLoop; loop <= loops; loop++)
			{
				foreach (Spine.Event e in animation.events)
				{
					float at = loop * duration + e.time;
					if (at > last && at <= time)
					{
						if (Event != null)
						{
							Event(this, trackIndex, e);
						}
						if (Tracks.Items[trackIndex] != entry)
						{
							return false;
						}
					}
				}
			}
			return true;
		}
	}
}
