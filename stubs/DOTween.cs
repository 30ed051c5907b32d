// Stand-in for DOTween (DG.Tweening): the shortcut extensions and Tweener settings the scripts call.
// A tween moves its value over game time after its delay, eased; loops of -1 run forever and Yoyo
// runs back and forth; DOKill stops a target's tweens without completing them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Unlike DOTween, which advances its tweens itself each frame by the measured frame time,
    /// these tweens move only when Engine.Step calls Tweener.UpdateAll with its fixed 1/60 s. That
    /// call comes after the frame's Update calls and coroutines.
    /// </summary>
    public delegate void TweenCallback();
    public enum LoopType { Restart, Yoyo }
    public enum Ease { OutQuad, InOutSine }

    public class Tweener
    {
        internal static readonly List<Tweener> all = new List<Tweener>();

        readonly UnityEngine.Object target;
        readonly float duration;
        readonly Action begin;
        readonly Action<float> apply;
        float elapsed, delay;
        int loops = 1;
        LoopType loopType;
        Ease ease;
        TweenCallback onComplete;
        bool begun;
        internal bool killed;

        internal Tweener(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            this.apply = apply;
            all.Add(this);
        }

        public Tweener SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tweener SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        internal static void UpdateAll(float deltaTime)
        {
            foreach (Tweener tween in all.ToArray()) tween.Update(deltaTime);
            all.RemoveAll(t => t.killed);
        }

        internal static void Kill(UnityEngine.Object target)
        {
            foreach (Tweener tween in all) tween.killed |= ReferenceEquals(tween.target, target);
        }

        void Update(float deltaTime)
        {
            if (killed) return;
            if (!target)
            {
                killed = true;
                return;
            }
            elapsed += deltaTime;
            float time = elapsed - delay;
            if (time < 0) return;
            if (!begun)
            {
                begun = true;
                begin();
            }
            float cycles = duration > 0 ? time / duration : float.PositiveInfinity;
            bool finished = loops >= 0 && cycles >= Math.Max(loops, 1);
            float cycle = finished ? Math.Max(loops, 1) - 1 : (float)Math.Floor(cycles);
            float t = finished ? 1 : cycles - cycle;
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) t = 1 - t;
            apply(Eased(t));
            if (finished)
            {
                killed = true;
                onComplete?.Invoke();
            }
        }

        float Eased(float t) => ease == Ease.InOutSine ? (float)(-(Math.Cos(Math.PI * t) - 1) / 2) : 1 - (1 - t) * (1 - t);
    }

    public static class ShortcutExtensions
    {
        /// <summary>A float tween: from the value read when it begins to endValue.</summary>
        static Tweener To(UnityEngine.Object target, float endValue, float duration, Func<float> get, Action<float> set)
        {
            float start = 0;
            return new Tweener(target, duration, () => start = get(), t => set(start + (endValue - start) * t));
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            To(target, endValue, duration, () => target.volume, v => target.volume = v);

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            To(target, endValue, duration, () => target.color.a, v =>
            {
                Color c = target.color;
                c.a = v;
                target.color = c;
            });

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = default;
            return new Tweener(target, duration, () => start = target.position, t => target.position = Vector3.LerpUnclamped(start, endValue, t));
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = default;
            return new Tweener(target, duration, () => start = target.rotation, t => target.rotation = Quaternion.Slerp(start, endValue, t));
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            target.DORotateQuaternion(Quaternion.Euler(endValue), duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion start = default, end = Quaternion.Euler(endValue);
            return new Tweener(target, duration, () => start = target.localRotation, t => target.localRotation = Quaternion.Slerp(start, end, t));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            To(target, endValue, duration, () => target.localPosition.y, v =>
            {
                Vector3 p = target.localPosition;
                p.y = v;
                target.localPosition = p;
            });

        /// <summary>Turns by the given angles in steps, so it adds to whatever else turns the target.</summary>
        public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration)
        {
            float applied = 0;
            return new Tweener(target, duration, () => { }, t =>
            {
                target.localRotation = target.localRotation * Quaternion.Euler(byValue * (t - applied));
                applied = t;
            });
        }

        /// <summary>Jitters the position by up to strength, fading out, and puts it back at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato)
        {
            Vector3 start = default;
            // Vibrato is ignored here. Each frame takes a fresh random offset within a sphere of
            // radius strength times the time left, whereas DOTween's shake uses vibrato to shape
            // how it shakes.
            return new Tweener(target, duration, () => start = target.localPosition, t =>
                target.localPosition = t >= 1 ? start : start + UnityEngine.Random.insideUnitSphere * strength * (1 - t));
        }

        public static void DOKill(this Transform target) => Tweener.Kill(target);
    }
}
