// Stand-in for UnityEngine's animation types (Animator, AnimationCurve, StateMachineBehaviour): parameters are kept, nothing is animated; curves evaluate for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        /// <summary>The parameters the controller declares; none unless set.</summary>
        public AnimatorControllerParameter[] parameters { get; set; } = Array.Empty<AnimatorControllerParameter>();
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }

        public int nameHash => Animator.StringToHash(name);
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }

        public float normalizedTime { get; internal set; }
    }

    /// <summary>Keeps parameter values and the last played state; no state machine runs.</summary>
    public class Animator : Behaviour
    {
        Dictionary<int, object> values = new Dictionary<int, object>();
        AnimatorStateInfo currentState;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The parameters of the controller; empty without one.</summary>
        public AnimatorControllerParameter[] parameters =>
            runtimeAnimatorController != null ? runtimeAnimatorController.parameters : Array.Empty<AnimatorControllerParameter>();

        /// <summary>
        /// Root motion is always zero here.
        /// </summary>
        public Vector3 deltaPosition => Vector3.zero;

        public Quaternion deltaRotation => Quaternion.identity;

        /// <summary>FNV-1a hash of the name, stable across runs.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        internal override void AfterClone() => values = new Dictionary<int, object>(values);

        public void SetBool(int id, bool value) => values[id] = value;

        public void SetFloat(int id, float value) => values[id] = value;

        /// <summary>Moves the kept value toward <paramref name="value"/> by deltaTime / dampTime of the gap.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime) =>
            values[id] = dampTime > 0f && values.TryGetValue(id, out var current) && current is float from
                ? Mathf.Lerp(from, value, deltaTime / dampTime)
                : value;

        public void SetInteger(int id, int value) => values[id] = value;

        /// <summary>
        /// Stays true until ResetTrigger or Rebind, as no transition consumes it; in Unity a
        /// transition that uses the trigger resets it.
        /// </summary>
        public void SetTrigger(int id) => values[id] = true;

        public void ResetTrigger(int id) => values[id] = false;

        /// <summary>
        /// Gives the one kept state for any layer, default until Play; Unity keeps a separate state
        /// for each layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => currentState;

        /// <summary>
        /// Ignores the layer and replaces the one kept state; normalizedTime stays as given, as
        /// nothing advances it the way Unity playback does.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) =>
            currentState = new AnimatorStateInfo { shortNameHash = stateNameHash, normalizedTime = normalizedTime };

        public void Rebind()
        {
            values.Clear();
            currentState = default;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        /// <summary>
        /// Never called here, as no state machine runs; Unity calls these as states are entered and
        /// left.
        /// </summary>
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>Cubic Hermite curve through its keys, clamped to the first and last key outside their range.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public int length => keys?.Length ?? 0;

        public Keyframe this[int index] => keys[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            if (time >= keys[keys.Length - 1].time)
                return keys[keys.Length - 1].value;
            int i = 0;
            while (time > keys[i + 1].time)
                i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }
    }
}
