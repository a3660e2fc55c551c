// Stand-in for UnityEngine.Animator and AnimatorStateInfo: keeps parameters and triggers (plays no clips, so no layer is in a tagged state).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public bool IsTag(string tag) { return false; }
    }

    public class Animator : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [System.NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [System.NonSerialized] readonly Dictionary<string, int> integers = new Dictionary<string, int>();

        // Every SetTrigger call in order, for the host's part to read (the triggers themselves stay set until ResetTrigger or Rebind).
        [System.NonSerialized] public readonly List<string> triggerLog = new List<string>();

        public float speed { get; set; } = 1f;

        public bool applyRootMotion { get; set; }

        /// <summary>
        /// Any name is kept here; Unity keeps only parameters its controller defines and warns on
        /// others.
        /// </summary>
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }

        public void SetInteger(string name, int value) { integers[name] = value; }
        public int GetInteger(string name) { return integers.TryGetValue(name, out int v) ? v : 0; }

        // A trigger is a bool parameter that SetTrigger sets and ResetTrigger clears, as in Unity.
        public void SetTrigger(string name)
        {
            bools[name] = true;
            triggerLog.Add(name);
        }

        public void ResetTrigger(string name) { bools[name] = false; }

        // Puts the parameters back to their defaults.
        public void Rebind()
        {
            floats.Clear();
            bools.Clear();
            integers.Clear();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return default;
        }
    }
}
