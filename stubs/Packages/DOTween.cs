// A small working replacement for the DOTween calls the game makes: float tweens moved by the
// engine's frames (DOTween's default OutQuad ease), OnComplete, and DOKill on a target.
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal object target;
        internal TweenCallback onComplete;
        internal float elapsed, duration, from, to;
        internal DOSetter<float> setter;

        internal void Complete()
        {
            setter(to);
            DOTween.Tweens.Remove(this);
            onComplete?.Invoke();
        }
    }

    public sealed class Tweener : Tween
    {
        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var tween = new Tweener { setter = setter, from = getter(), to = endValue, duration = duration };
            Tweens.Add(tween);
            return tween;
        }

        /// <summary>
        /// Real DOTween advances tweens from its own behaviour each frame. Here nothing moves them
        /// unless Engine.Frame calls this, once per frame with the scaled delta.
        /// </summary>
        internal static void Step(float deltaTime)
        {
            foreach (var tween in Tweens.ToArray())
            {
                tween.elapsed += deltaTime;
                var t = Mathf.Clamp01(tween.elapsed / tween.duration);
                if (t >= 1f)
                {
                    tween.Complete();
                    continue;
                }
                tween.setter(tween.from + (tween.to - tween.from) * t * (2f - t));
            }
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens of this target, completing them first when asked; gives how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            var killed = DOTween.Tweens.Where(t => ReferenceEquals(t.target, target)).ToArray();
            foreach (var tween in killed)
            {
                if (complete) tween.Complete();
                DOTween.Tweens.Remove(tween);
            }
            return killed.Length;
        }
    }
}
