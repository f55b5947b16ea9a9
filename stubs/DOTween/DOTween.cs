// Stand-in of DOTween (DG.Tweening): the shortcut tweens that the scripts call move their targets
// over game time (linear), with From, SetRelative, SetDelay, OnStart, OnComplete and DOKill;
// sequences run their callbacks after their delay. A hidden persistent component updates every tween
// each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only three of DOTween's ease values exist here, and the stub never reads them.
	/// </summary>
	public enum Ease { Linear, OutBack, InQuart }

	public class Tween
	{
		internal Component target;
		internal float delay, duration, elapsed;
		internal bool captured, started, relative, from;
		internal TweenCallback onStart, onComplete;
		internal Func<Vector3> getter;
		internal Action<Vector3> setter;
		internal Vector3 startValue, endValue;
		internal Func<float, Vector3> shake;
		internal List<TweenCallback> callbacks = new List<TweenCallback>();
		internal Vector3 mask = Vector3.one;

		// Takes b's value on the tweened axes and a's on the others.
		Vector3 Mix(Vector3 a, Vector3 b) { return new Vector3(mask.x > 0 ? b.x : a.x, mask.y > 0 ? b.y : a.y, mask.z > 0 ? b.z : a.z); }
		void Apply(Vector3 v) { setter(Mix(getter(), v)); }

		// True once the tween has ended.
		internal bool Update(float dt)
		{
			if ((object)target != null && target == null) return true;
			// A From tween jumps to its start value at once, before its delay.
			if (from && !captured) Capture();
			elapsed += dt;
			if (elapsed < delay) return false;
			if (!started) {
				started = true;
				onStart?.Invoke();
				if (!captured) Capture();
			}
			float t = duration <= 0 ? 1f : Mathf.Clamp((elapsed - delay) / duration, 0f, 1f);
			if (setter != null) Apply(shake != null && t < 1f ? startValue + shake(t) : Vector3Lerp(startValue, endValue, t));
			if (t < 1f) return false;
			foreach (var call in callbacks) call();
			onComplete?.Invoke();
			return true;
		}

		void Capture()
		{
			captured = true;
			if (getter == null) return;
			Vector3 current = getter();
			Vector3 value = relative ? current + endValue : Mix(current, endValue);
			if (from) {
				startValue = value;
				endValue = current;
				Apply(startValue);
			} else {
				startValue = current;
				endValue = shake != null ? current : value;
			}
		}

		static Vector3 Vector3Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
	}

	public class Tweener : Tween { }

	public class Sequence : Tween
	{
		public Sequence AppendCallback(TweenCallback callback)
		{
			callbacks.Add(callback);
			return this;
		}
	}

	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static Runner runner;

		class Runner : MonoBehaviour
		{
			void Update()
			{
				foreach (var t in tweens.ToArray()) if (t.Update(Time.deltaTime)) tweens.Remove(t);
			}
		}

		internal static T Add<T>(T tween) where T : Tween
		{
			if (runner == null) {
				var go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				tweens.Clear();
				runner = go.AddComponent<Runner>();
			}
			tweens.Add(tween);
			return tween;
		}

		public static Sequence Sequence() { return Add(new Sequence()); }
		/// <summary>
		/// Only a tween's target is compared with the argument here, while DOTween.Kill also kills
		/// tweens whose id equals it.
		/// </summary>
		public static int Kill(object target) { return tweens.RemoveAll(t => (object)t.target == target); }
	}

	public static class TweenSettingsExtensions
	{
		public static T From<T>(this T t) where T : Tweener { t.from = true; return t; }
		public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		/// <summary>
		/// The ease is ignored here, so every tween moves linearly, unlike DOTween, which applies
		/// the chosen ease curve.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { return t; }
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class ShortcutExtensions
	{
		static Tweener To(Component target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
		{
			return DOTween.Add(new Tweener { target = target, getter = getter, setter = setter, endValue = end, duration = duration });
		}

		static Tweener Axis(Component target, Func<Vector3> getter, Action<Vector3> setter, Vector3 axis, float end, float duration)
		{
			var tween = To(target, getter, setter, axis * end, duration);
			tween.mask = axis;
			return tween;
		}

		public static Tweener DOMoveX(this Transform t, float end, float duration) { return Axis(t, () => t.position, v => t.position = v, new Vector3(1, 0, 0), end, duration); }
		public static Tweener DOMoveY(this Transform t, float end, float duration) { return Axis(t, () => t.position, v => t.position = v, new Vector3(0, 1, 0), end, duration); }
		public static Tweener DOLocalMoveX(this Transform t, float end, float duration) { return Axis(t, () => t.localPosition, v => t.localPosition = v, new Vector3(1, 0, 0), end, duration); }
		public static Tweener DOAnchorPosX(this RectTransform t, float end, float duration) { return Axis(t, () => t.anchoredPosition, v => t.anchoredPosition = v, new Vector3(1, 0, 0), end, duration); }
		public static Tweener DOAnchorPosY(this RectTransform t, float end, float duration) { return Axis(t, () => t.anchoredPosition, v => t.anchoredPosition = v, new Vector3(0, 1, 0), end, duration); }
		public static Tweener DOScale(this Transform t, float end, float duration) { return To(t, () => t.localScale, v => t.localScale = v, new Vector3(end, end, end), duration); }

		public static int DOKill(this Component target) { return DOTween.Kill(target); }

		/// <summary>
		/// Vibrato is ignored here: each frame takes a fresh random offset on x and y that shrinks
		/// linearly to zero. DOTween uses vibrato to set how much the shake vibrates.
		/// </summary>
		public static Tweener DOShakePosition(this Transform t, float duration, float strength, int vibrato)
		{
			var tween = To(t, () => t.localPosition, v => t.localPosition = v, Vector3.zero, duration);
			tween.shake = f => new Vector3(UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0) * (1f - f);
			return tween;
		}
	}
}
