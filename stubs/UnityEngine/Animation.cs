// Stand-in for Unity's Animator: parameters are held and answered, Play records
// the current state name; nothing is animated and no animation events are raised.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>State info: IsName matches the state last played (by its full "Layer.State" name or its short name);
    /// normalizedTime is the Play's start time plus scaled seconds since, times speed (each state taken as 1 s long).</summary>
    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime;

        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(stateName) || name == null) return false;
            return name == stateName || name == ShortName(stateName) || ShortName(name) == stateName;
        }
        static string ShortName(string n) => n == null ? "" : n.Substring(n.LastIndexOf('.') + 1);
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;

        [NonSerialized] Dictionary<string, object> parameters;
        [NonSerialized] string state;
        [NonSerialized] float stateStart, startNormalized;

        Dictionary<string, object> Params => parameters ??= new Dictionary<string, object>();
        T Get<T>(string name) => Params.TryGetValue(name, out var v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => Params[name] = value;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetInteger(string name, int value) => Params[name] = value;
        public int GetInteger(string name) => Get<int>(name);
        public void SetFloat(string name, float value) => Params[name] = value;

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateStart = Time.time;
            startNormalized = normalizedTime > 0 ? normalizedTime : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { stateName = state, normalizedTime = state == null ? 0f : startNormalized + (Time.time - stateStart) * speed };
    }
}
