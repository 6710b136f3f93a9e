// Stand-in for DOTween (DG.Tweening): transform tweens that run in the frame loop on a hidden runner, with SetDelay
// and OnComplete, eased as DOTween's default (OutQuad); a tween dies with its target.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public class Tweener
	{
		static readonly List<Tweener> active = new List<Tweener>();
		static TweenRunner runner;

		readonly Transform target;
		readonly System.Func<Vector3> getter;
		readonly System.Action<Vector3> setter;
		readonly Vector3 end;
		readonly float duration;
		float delay, elapsed;
		bool started;
		Vector3 start;
		TweenCallback onComplete;

		internal Tweener(Transform target, System.Func<Vector3> getter, System.Action<Vector3> setter, Vector3 end, float duration)
		{
			this.target = target;
			this.getter = getter;
			this.setter = setter;
			this.end = end;
			this.duration = duration;
			if (runner == null)
			{
				active.Clear();
				var go = new GameObject("DOTweenStandIn");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<TweenRunner>();
			}
			active.Add(this);
		}

		public Tweener SetDelay(float delay) { this.delay = delay; return this; }

		public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

		// Returns true when the tween is over (completed, or its target destroyed).
		bool Advance(float deltaTime)
		{
			if (target == null) return true;
			elapsed += deltaTime;
			if (elapsed < delay) return false;
			if (!started) { started = true; start = getter(); }
			float t = duration <= 0 ? 1 : Mathf.Min(1, (elapsed - delay) / duration);
			setter(start + (end - start) * (t * (2 - t)));
			if (t < 1) return false;
			onComplete?.Invoke();
			return true;
		}

		internal static void StepAll(float deltaTime)
		{
			// Tweens made during this step (in an OnComplete) start on the next frame.
			foreach (var tween in active.ToArray())
				if (tween.Advance(deltaTime)) active.Remove(tween);
		}
	}

	class TweenRunner : MonoBehaviour
	{
		void Update() => Tweener.StepAll(Time.deltaTime);
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
			=> new Tweener(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration);

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
			=> new Tweener(target, () => target.position, v => target.position = v, endValue, duration);

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
			=> new Tweener(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
	}
}
