// Stand-in for the Spine runtime (Spine, Spine.Unity): the skeleton art is absent, so every animation lasts a fixed
// stand-in length; the AnimationState keeps its tracks and fires TrackEntry.Complete when an animation ends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		public const float StandInLength = 1.5f;

		// Per track: the playing entry first, then the queued ones.
		readonly Dictionary<int, List<TrackEntry>> tracks = new Dictionary<int, List<TrackEntry>>();

		List<TrackEntry> Track(int index)
		{
			if (!tracks.TryGetValue(index, out var track)) tracks[index] = track = new List<TrackEntry>();
			return track;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var track = Track(trackIndex);
			track.Clear();
			var entry = new TrackEntry(loop);
			track.Add(entry);
			return entry;
		}

		// A delay of 0 or less counts from the end of the previous entry (its current loop when it loops).
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			var track = Track(trackIndex);
			var entry = new TrackEntry(loop);
			if (track.Count == 0) entry.time = -Math.Max(delay, 0);
			else
			{
				var last = track[track.Count - 1];
				float end = last.loop ? StandInLength * (1 + (int)(Math.Max(last.time, 0) / StandInLength)) : Math.Max(StandInLength, last.time);
				entry.delay = delay <= 0 ? end + delay : delay;
			}
			track.Add(entry);
			return entry;
		}

		public void Update(float delta)
		{
			foreach (var track in tracks.Values.ToArray())
			{
				if (track.Count == 0) continue;
				var entry = track[0];
				float before = Math.Max(entry.time, 0);
				entry.time += delta;
				if (entry.time >= 0 && (entry.loop ? (int)(entry.time / StandInLength) > (int)(before / StandInLength) : before < StandInLength && entry.time >= StandInLength))
					entry.OnComplete();
				if (track.Count > 1 && track[0] == entry && entry.time >= track[1].delay)
				{
					track.RemoveAt(0);
					track[0].time = entry.time - track[0].delay;
				}
			}
		}
	}

	public class TrackEntry
	{
		internal readonly bool loop;
		internal float time, delay;

		internal TrackEntry(bool loop)
		{
			this.loop = loop;
		}

		public event AnimationState.TrackEntryDelegate Complete;

		internal void OnComplete() => Complete?.Invoke(this);
	}

	public class Event
	{
		public EventData Data { get; internal set; }
	}

	public class EventData
	{
		public string Name { get; internal set; }
	}
}

namespace Spine.Unity
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SpineAnimation : Attribute { }

	// Advances its AnimationState in its own Update, as the Spine components do, so it stops while inactive.
	public class SkeletonGraphic : MonoBehaviour
	{
		[NonSerialized] Spine.AnimationState state;
		public Spine.AnimationState AnimationState => state ?? (state = new Spine.AnimationState());
		void Update() => AnimationState.Update(Time.deltaTime);
	}

	public class SkeletonAnimation : MonoBehaviour
	{
		[NonSerialized] Spine.AnimationState state;
		public Spine.AnimationState AnimationState => state ?? (state = new Spine.AnimationState());
		void Update() => AnimationState.Update(Time.deltaTime);
	}
}
