// Stand-in for Unity's legacy Animation, AnimationClip and AnimationCurve: while a clip plays, its
// curves drive the named localPosition fields (a plain stand-in). As in Unity, only a clip marked
// legacy plays on an Animation component.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        float time0, value0, time1, value1;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { time0 = timeStart, value0 = valueStart, time1 = timeEnd, value1 = valueEnd };
        }

        /// <summary>
        /// This is the end time of the curve here, while in Unity AnimationCurve.length is its
        /// number of keys, 2 for a Linear curve.
        /// </summary>
        public float length { get { return time1; } }

        public float Evaluate(float time)
        {
            float t = Math.Clamp((time - time0) / (time1 - time0), 0f, 1f);
            return value0 + (value1 - value0) * t;
        }
    }

    public class AnimationClip : Object
    {
        internal List<KeyValuePair<string, AnimationCurve>> curves = new List<KeyValuePair<string, AnimationCurve>>();

        public bool legacy;

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            // relativePath and type are ignored, so a curve meant for a child path moves this
            // object, while Unity applies it to the child found by the path.
            curves.Add(new KeyValuePair<string, AnimationCurve>(propertyName, curve));
        }

        internal float length
        {
            get
            {
                float l = 0;
                foreach (KeyValuePair<string, AnimationCurve> c in curves) l = Math.Max(l, c.Value.length);
                return l;
            }
        }
    }

    public class AnimationState
    {
        public float speed = 1f;
        public float time;
        internal AnimationClip clip;
        internal bool playing;
    }

    public class Animation : MonoBehaviour
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] { get { return states[name]; } }

        public void AddClip(AnimationClip clip, string newName) { states[newName] = new AnimationState { clip = clip }; }

        public void RemoveClip(string clipName) { states.Remove(clipName); }

        public bool IsPlaying(string name)
        {
            AnimationState s;
            return states.TryGetValue(name, out s) && s.playing;
        }

        public bool Play(string animation)
        {
            AnimationState s = states[animation];
            if (!s.clip.legacy)
            {
                Debug.LogError("The AnimationClip '" + animation + "' used by the Animation component must be marked as Legacy.");
                return false;
            }
            s.time = 0;
            // Other playing states keep running here, while Unity's Play by default stops the
            // other animations in the same layer.
            s.playing = true;
            Apply(s);
            return true;
        }

        /// <summary>Applies the playing clips at their current time.</summary>
        public void Sample()
        {
            foreach (AnimationState s in states.Values)
            {
                if (s.playing) Apply(s);
            }
        }

        void Update()
        {
            foreach (AnimationState s in states.Values)
            {
                if (!s.playing) continue;
                s.time += Time.deltaTime * s.speed;
                Apply(s);
                if (s.time >= s.clip.length) s.playing = false;
            }
        }

        void Apply(AnimationState s)
        {
            Vector3 p = transform.localPosition;
            foreach (KeyValuePair<string, AnimationCurve> c in s.clip.curves)
            {
                float v = c.Value.Evaluate(s.time);
                if (c.Key == "localPosition.x") p.x = v;
                else if (c.Key == "localPosition.y") p.y = v;
                else if (c.Key == "localPosition.z") p.z = v;
            }
            transform.localPosition = p;
        }
    }
}
