// A small working replacement of the Uween tween library: TweenXY / TweenSXY / TweenRZ move
// localPosition x,y / localScale x,y / rotation z to the target over the duration.
using System;
using UnityEngine;

namespace Uween
{
    /// <summary>
    /// Each tween moves one Vector3 property in Update, from its value when Add was called to the
    /// target over the duration, linearly or with OutBack easing, and then runs the Then callback
    /// once. Add reuses an existing component of the same type and restarts it, and PauseTweens
    /// stops every tween on the object.
    /// </summary>
    public abstract class Tween : MonoBehaviour
    {
        float duration;
        float elapsed;
        Vector3 from;
        Vector3 to;
        bool running;
        Action callback;
        internal bool easeOutBack;

        protected static T Add<T>(GameObject g, float duration, Vector3 to) where T : Tween
        {
            T tween = g.GetComponent<T>() ?? g.AddComponent<T>();
            tween.duration = duration;
            tween.elapsed = 0;
            tween.from = tween.Value;
            tween.to = to;
            tween.running = true;
            tween.callback = null;
            tween.easeOutBack = false;
            tween.enabled = true;
            return tween;
        }

        protected abstract Vector3 Value { get; set; }

        /// <summary>Runs the callback when the tween ends.</summary>
        public Tween Then(Action callback)
        {
            this.callback = callback;
            return this;
        }

        internal void Pause() { running = false; }

        void Update()
        {
            if (!running) return;
            elapsed += Time.deltaTime;
            float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            float e = easeOutBack ? Back.OutBack(t) : t;
            Value = from + new Vector3((to.x - from.x) * e, (to.y - from.y) * e, (to.z - from.z) * e);
            if (t >= 1)
            {
                running = false;
                Action done = callback;
                callback = null;
                if (done != null) done();
            }
        }
    }

    public class TweenXY : Tween
    {
        public static TweenXY Add(GameObject g, float duration, float x, float y)
        {
            return Add<TweenXY>(g, duration, new Vector3(x, y, g.transform.localPosition.z));
        }

        protected override Vector3 Value { get { return transform.localPosition; } set { transform.localPosition = value; } }
    }

    public class TweenSXY : Tween
    {
        public static TweenSXY Add(GameObject g, float duration, Vector2 xy) { return Add<TweenSXY>(g, duration, new Vector3(xy.x, xy.y, g.transform.localScale.z)); }

        public static TweenSXY Add(GameObject g, float duration, float xy) { return Add(g, duration, new Vector2(xy, xy)); }

        protected override Vector3 Value { get { return transform.localScale; } set { transform.localScale = value; } }
    }

    public class TweenRZ : Tween
    {
        public static TweenRZ Add(GameObject g, float duration, float z) { return Add<TweenRZ>(g, duration, new Vector3(0, 0, z)); }

        protected override Vector3 Value
        {
            get { return new Vector3(0, 0, transform.rotation.eulerAngles.z); }
            set { transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, value.z); }
        }
    }

    public static class Back
    {
        internal static float OutBack(float t)
        {
            const float s = 1.70158f;
            t -= 1;
            return t * t * ((s + 1) * t + s) + 1;
        }

        /// <summary>Gives the tween that easing and returns it.</summary>
        public static T EaseOutBack<T>(T tween) where T : Tween
        {
            tween.easeOutBack = true;
            return tween;
        }
    }

    public static class FluentSyntax
    {
        /// <summary>Stops the object's tweens.</summary>
        public static void PauseTweens(this GameObject g)
        {
            foreach (Tween tween in g.GetComponents<Tween>()) tween.Pause();
        }
    }
}
