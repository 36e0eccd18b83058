// Stand-in for DOTween (DG.Tweening): the UI shortcuts the game calls. Each tween moves its value from
// where it is when it starts (after any delay) to the end value over the loop's frames, using scaled
// time and the chosen ease, then calls its OnComplete callback. A tween whose target was destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { OutQuad, InBack, OutBack }

	public class Tweener
	{
		static readonly List<Tweener> running = new List<Tweener>();

		readonly UnityEngine.Object target;
		readonly Func<float> getter;
		readonly Action<float> setter;
		readonly float end, duration;
		float start, elapsed, delay;
		bool started;
		// DOTween's default ease.
		Ease ease = Ease.OutQuad;
		TweenCallback onComplete;

		internal Tweener(UnityEngine.Object target, Func<float> getter, Action<float> setter, float end, float duration)
		{
			this.target = target;
			this.getter = getter;
			this.setter = setter;
			this.end = end;
			this.duration = duration;
			running.Add(this);
			// EngineLoop.Reset drops every handler, so the tick is hooked again (once) on each new tween.
			EngineLoop.FrameStarted -= Tick;
			EngineLoop.FrameStarted += Tick;
		}

		public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
		public Tweener SetDelay(float delay) { this.delay = delay; return this; }
		public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

		static void Tick()
		{
			foreach (Tweener t in running.ToArray())
				if (t.target == null || t.Step(Time.deltaTime)) running.Remove(t);
		}

		// Advances by dt; true once the tween has finished.
		bool Step(float dt)
		{
			if (delay > 0f)
			{
				delay -= dt;
				if (delay > 0f) return false;
				dt = -delay;
			}
			if (!started)
			{
				start = getter();
				started = true;
			}
			elapsed += dt;
			float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
			setter(start + (end - start) * Eased(t));
			if (t < 1f) return false;
			if (onComplete != null) onComplete();
			return true;
		}

		float Eased(float t)
		{
			const float s = 1.70158f;
			switch (ease)
			{
				case Ease.InBack: return t * t * ((s + 1f) * t - s);
				case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
				default: return t * (2f - t);
			}
		}
	}

	public static class TweenShortcuts
	{
		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			return new Tweener(target, () => target.anchoredPosition.x,
				x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return new Tweener(target, () => target.anchoredPosition.y,
				y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, snapping ? Mathf.Round(y) : y), endValue, duration);
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			return new Tweener(target, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration);
		}
	}
}
