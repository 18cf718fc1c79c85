// Stand-in for DOTween (DG.Tweening): a small tween engine run on the frame clock by a hidden
// "[DOTween]" object. Only the shortcuts, settings and sequences the game's scripts use.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only two curves exist in this stub; DOTween's own Ease has many more.
    /// </summary>
    public enum Ease { Linear, InCubic }

    public enum LoopType { Restart, Yoyo }

    /// <summary>A running tween. The start value is read when it starts (after its delay).</summary>
    public class Tween
    {
        internal object target;
        internal bool killed, nested;
        float duration, delay, waited, elapsed;
        int loops = 1;
        LoopType loopType;
        Ease? ease; // null: DOTween's default ease, OutQuad
        bool started;
        Func<Action<float>> begin;
        Action<float> apply;

        internal Tween() { }

        internal Tween(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            DOTween.Add(this);
            // Because this step runs inside the constructor, a zero-duration tween is already
            // finished before SetDelay can be called, so its delay is ignored in this stub, unlike
            // DOTween, which waits the delay first.
            if (duration <= 0f) Step(0f); // a zero duration applies the end value at once
        }

        public Tween SetEase(Ease ease) { this.ease = ease; return this; }

        public Tween SetDelay(float delay) { this.delay = delay; return this; }

        /// <summary>loops -1 repeats for ever.</summary>
        public Tween SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops == 0 ? 1 : loops;
            this.loopType = loopType;
            return this;
        }

        public Tween Play() => this;

        internal bool Dead => killed || (target is UnityEngine.Object o && o == null);

        /// <summary>Advances by dt; returns the time left over once complete, else -1.</summary>
        internal virtual float Step(float dt)
        {
            if (!started)
            {
                waited += dt;
                if (waited < delay) return -1f;
                dt = waited - delay;
                started = true;
                apply = begin();
            }
            if (duration <= 0f) { Finish(); return dt; }
            elapsed += dt;
            int done = (int)(elapsed / duration);
            if (loops > 0 && done >= loops) { Finish(); return elapsed - loops * duration; }
            float t = (elapsed - done * duration) / duration;
            apply(Eval(loopType == LoopType.Yoyo && done % 2 == 1 ? 1f - t : t));
            return -1f;
        }

        internal void Finish()
        {
            if (!started) { started = true; apply = begin(); }
            apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
            killed = true;
        }

        float Eval(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InCubic: return t * t * t;
                default: return t * (2f - t);
            }
        }
    }

    /// <summary>Plays appended tweens one after another.</summary>
    public class Sequence : Tween
    {
        readonly List<Tween> items = new List<Tween>();
        int index;

        internal Sequence() { DOTween.Add(this); }

        public Sequence Append(Tween t)
        {
            t.nested = true;
            items.Add(t);
            return this;
        }

        /// <summary>
        /// This override skips the base delay, loop and ease logic, so SetDelay, SetLoops and
        /// SetEase on a Sequence have no effect in this stub, unlike DOTween, which applies them to
        /// the whole sequence.
        /// </summary>
        internal override float Step(float dt)
        {
            while (index < items.Count)
            {
                Tween t = items[index];
                float left = t.Dead ? dt : t.Step(dt);
                if (left < 0f) return -1f;
                dt = left;
                index++;
            }
            killed = true;
            return dt;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static TweenRunner runner;

        static DOTween()
        {
            EngineHost.OnReset += () => { tweens.Clear(); runner = null; };
        }

        public static Sequence Sequence() => new Sequence();

        internal static void Add(Tween t)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<TweenRunner>();
            }
            tweens.Add(t);
        }

        internal static void StepAll(float dt)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.nested && !t.Dead) t.Step(dt);
            }
            tweens.RemoveAll(t => t.nested || t.Dead);
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in tweens)
            {
                if (t.nested || t.killed || !ReferenceEquals(t.target, target)) continue;
                if (complete) t.Finish();
                t.killed = true;
                n++;
            }
            return n;
        }
    }

    /// <summary>The hidden object whose Update steps every tween.</summary>
    internal class TweenRunner : MonoBehaviour
    {
        void Update() { DOTween.StepAll(Time.deltaTime); }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Tweens the alpha only; r, g and b stay as they are at each step.</summary>
        public static Tween DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tween(target, duration, () =>
            {
                float from = target.color.a;
                return t => { Color c = target.color; c.a = from + (endValue - from) * t; target.color = c; };
            });
        }

        public static Tween DOColor(this Graphic target, Color endValue, float duration)
        {
            return new Tween(target, duration, () =>
            {
                Color from = target.color;
                return t => target.color = Color.Lerp(from, endValue, t);
            });
        }

        public static Tween DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tween(target, duration, () =>
            {
                float from = target.position.y;
                return t =>
                {
                    Vector3 p = target.position;
                    p.y = from + (endValue - from) * t;
                    if (snapping) p.y = Mathf.Round(p.y);
                    target.position = p;
                };
            });
        }

        public static Tween DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return new Tween(target, duration, () =>
            {
                float from = target.localPosition.x;
                return t => { Vector3 p = target.localPosition; p.x = from + (endValue - from) * t; target.localPosition = p; };
            });
        }

        public static Tween DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return new Tween(target, duration, () =>
            {
                float from = target.localPosition.y;
                return t => { Vector3 p = target.localPosition; p.y = from + (endValue - from) * t; target.localPosition = p; };
            });
        }

        /// <summary>Kills the tweens whose target is this object; complete first sets their end values.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
