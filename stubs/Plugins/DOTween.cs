// Stand-in for DOTween (DG.Tweening, the tween library): a small working tween engine stepped each frame by a hidden runner.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Linear }
    public enum LoopType { Restart, Yoyo }
    public delegate void TweenCallback();

    public class Tweener
    {
        internal readonly Component target;
        readonly float duration;
        readonly Action start;
        readonly Action<float> apply;
        int loops = 1;
        LoopType loopType;
        TweenCallback onComplete;
        float elapsed;
        bool started;
        internal bool killed;

        internal Tweener(Component target, float duration, Action start, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.start = start;
            this.apply = apply;
        }

        /// <summary>
        /// The ease is ignored and every tween here runs linearly, whereas DOTween shapes the
        /// progress with the chosen curve and by default uses an out-quad ease.
        /// </summary>
        public Tweener SetEase(Ease ease) { return this; }

        // -1 loops for ever.
        public Tweener SetLoops(int loops, LoopType loopType = LoopType.Restart)
        {
            this.loops = loops < 0 ? -1 : Math.Max(1, loops);
            this.loopType = loopType;
            return this;
        }

        public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

        // One frame; returns false once the tween is over (killed, target gone, or done).
        internal bool Step(float dt)
        {
            if (killed) return false;
            if (target == null) { killed = true; return false; }
            if (!started) { started = true; start(); }
            elapsed += dt;
            bool done = loops > 0 && (duration <= 0 || elapsed >= duration * loops);
            if (done)
            {
                bool backwards = loopType == LoopType.Yoyo && loops % 2 == 0;
                apply(backwards ? 0f : 1f);
                killed = true;
                if (onComplete != null) onComplete();
                return false;
            }
            if (duration <= 0) { apply(1f); return true; }
            int loop = (int)(elapsed / duration);
            float f = (elapsed - loop * duration) / duration;
            apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - f : f);
            return true;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform t, Vector3 to, float duration)
        {
            Vector3 from = Vector3.zero;
            return TweenRunner.Add(new Tweener(t, duration, () => from = t.localScale, f => t.localScale = from + (to - from) * f));
        }

        public static Tweener DOLocalMoveY(this Transform t, float to, float duration)
        {
            float from = 0;
            return TweenRunner.Add(new Tweener(t, duration, () => from = t.localPosition.y, f =>
            {
                Vector3 p = t.localPosition;
                p.y = from + (to - from) * f;
                t.localPosition = p;
            }));
        }

        public static Tweener DOFade(this Image image, float to, float duration)
        {
            float from = 0;
            return TweenRunner.Add(new Tweener(image, duration, () => from = image.color.a, f =>
            {
                Color c = image.color;
                c.a = from + (to - from) * f;
                image.color = c;
            }));
        }

        // Kills (without OnComplete) the tweens whose target is this component; returns how many.
        public static int DOKill(this Component target)
        {
            return TweenRunner.Kill(target);
        }
    }

    // The hidden runner: one GameObject made on demand and kept across loads.
    class TweenRunner : MonoBehaviour
    {
        static TweenRunner runner;
        static readonly List<Tweener> tweens = new List<Tweener>();

        internal static Tweener Add(Tweener t)
        {
            if (runner == null)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<TweenRunner>();
            }
            tweens.Add(t);
            return t;
        }

        internal static int Kill(Component target)
        {
            int n = 0;
            foreach (var t in tweens)
                if (!t.killed && ReferenceEquals(t.target, target)) { t.killed = true; n++; }
            return n;
        }

        void Update()
        {
            foreach (var t in tweens.ToArray())
                if (!t.Step(Time.deltaTime)) tweens.Remove(t);
        }
    }
}
