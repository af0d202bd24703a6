// Stand-in for DOTween (DG.Tweening), written for this project with only what the scripts call.
// Tweens really run: one hidden MonoBehaviour, made by the first tween, advances them every frame
// with Time.deltaTime, never inside the call that made them; at its end a tween sets its end value
// and calls its completion. Every ease is linear.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum Ease
	{
		Unset,
		Linear
	}

	public class Tweener
	{
		public TweenCallback onComplete;

		internal UnityEngine.Object target;
		internal bool paused;
		private readonly float duration;
		private readonly Func<Action<float>> begin;
		private Action<float> apply;
		private float delay;
		private int loops = 1;
		private LoopType loopType;
		private float elapsed;

		internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
		{
			this.target = target;
			this.duration = duration;
			this.begin = begin;
			TweenRunner.Add(this);
		}

		public Tweener OnComplete(TweenCallback action)
		{
			onComplete = action;
			return this;
		}

		/// <summary>-1 loops for ever.</summary>
		public Tweener SetLoops(int loops, LoopType loopType = LoopType.Restart)
		{
			this.loops = loops;
			this.loopType = loopType;
			return this;
		}

		public Tweener SetDelay(float delay)
		{
			this.delay = delay;
			return this;
		}

		/// <summary>
		/// The ease argument is ignored here. DOTween applies the chosen ease, and when none is set
		/// it uses its default ease, OutQuad, which is not linear.
		/// </summary>
		public Tweener SetEase(Ease ease)
		{
			return this;
		}

		/// <summary>Moves the tween on; true once it has ended.</summary>
		internal bool Advance(float deltaTime)
		{
			if (target == null)
				return true;
			if (paused)
				return false;
			elapsed += deltaTime;
			if (elapsed < delay)
				return false;
			if (apply == null)
				apply = begin();
			float position = elapsed - delay;
			int cycle = duration > 0 ? (int)(position / duration) : int.MaxValue;
			if (loops >= 0 && cycle >= loops || duration <= 0)
			{
				apply(loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0 ? 0f : 1f);
				onComplete?.Invoke();
				return true;
			}
			float t = (position - cycle * duration) / duration;
			apply(loopType == LoopType.Yoyo && cycle % 2 == 1 ? 1 - t : t);
			return false;
		}
	}

	internal class TweenRunner : MonoBehaviour
	{
		private static TweenRunner runner;
		private static readonly List<Tweener> tweens = new List<Tweener>();

		internal static IEnumerable<Tweener> All
		{
			get { return tweens; }
		}

		internal static void Add(Tweener tween)
		{
			if (runner == null)
			{
				tweens.Clear();
				GameObject go = new GameObject("[DOTween]");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<TweenRunner>();
			}
			tweens.Add(tween);
		}

		private void Update()
		{
			foreach (Tweener tween in tweens.ToArray())
			{
				bool ended;
				try
				{
					ended = tween.Advance(Time.deltaTime);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					ended = true;
				}
				if (ended)
					tweens.Remove(tween);
			}
		}
	}

	public static class ShortcutExtensions
	{
		private static float Lerp(float from, float to, float t)
		{
			return from + (to - from) * t;
		}

		private static Vector3 Lerp(Vector3 from, Vector3 to, float t)
		{
			return from + (to - from) * t;
		}

		public static Tweener DOValue(this Slider target, float endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				float from = target.value;
				return t => target.value = Lerp(from, endValue, t);
			});
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				float from = target.localPosition.x;
				return t => target.localPosition = new Vector3(Lerp(from, endValue, t), target.localPosition.y, target.localPosition.z);
			});
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				float from = target.localPosition.y;
				return t => target.localPosition = new Vector3(target.localPosition.x, Lerp(from, endValue, t), target.localPosition.z);
			});
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				Vector3 from = target.localScale;
				return t => target.localScale = Lerp(from, new Vector3(endValue, endValue, endValue), t);
			});
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				Vector3 from = target.localEulerAngles;
				// Local Euler angles are lerped component by component, so 350 to 10 degrees turns
				// 340 degrees back through 180 at t = 0.5. DOTween's DORotate tweens the world
				// rotation, and by default it takes the shorter 20-degree way.
				return t => target.localEulerAngles = Lerp(from, endValue, t);
			});
		}

		/// <summary>Pauses the tweens of this target; gives how many.</summary>
		public static int DOPause(this Transform target)
		{
			int count = 0;
			foreach (Tweener tween in TweenRunner.All)
			{
				if (ReferenceEquals(tween.target, target) && !tween.paused)
				{
					tween.paused = true;
					count++;
				}
			}
			return count;
		}

		public static Tweener DOFade(this Image target, float endValue, float duration)
		{
			return Fade(target, endValue, duration);
		}

		public static Tweener DOFade(this Text target, float endValue, float duration)
		{
			return Fade(target, endValue, duration);
		}

		private static Tweener Fade(Graphic target, float endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				float from = target.color.a;
				return t =>
				{
					Color c = target.color;
					c.a = Lerp(from, endValue, t);
					target.color = c;
				};
			});
		}
	}
}
