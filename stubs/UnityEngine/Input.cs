// Stand-in for UnityEngine's legacy Input and KeyCode: answers what the host's part pressed (Press/Release/PressButton/ReleaseButton); every axis reads 0.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Comma = 44,
        Period = 46,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54,
        C = 99,
        P = 112, U = 117, V = 118, X = 120, Z = 122,
        F1 = 282, F2 = 283, F3 = 284
    }

    public static class Input
    {
        // For each key or button: the frame it went down and the frame it came up (the frame after the host's call).
        class State
        {
            public int downFrame = -1;
            public int upFrame = -1;
        }

        static readonly Dictionary<KeyCode, State> keys = new Dictionary<KeyCode, State>();
        static readonly Dictionary<string, State> buttons = new Dictionary<string, State>();
        static int resetFrame = -1;

        // ---- the host's part ----

        public static void Press(KeyCode key) { Down(Get(keys, key)); }

        public static void Release(KeyCode key) { Up(Get(keys, key)); }

        public static void PressButton(string buttonName) { Down(Get(buttons, buttonName)); }

        public static void ReleaseButton(string buttonName) { Up(Get(buttons, buttonName)); }

        // ---- what the game reads ----

        public static bool GetKeyDown(KeyCode key) { return WentDown(Find(keys, key)); }

        /// <summary>
        /// A button name the host never pressed gives false here; Unity throws for one not set up
        /// in the Input Manager.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return WentDown(Find(buttons, buttonName)); }

        /// <summary>
        /// Every axis reads 0 here; Unity returns the axis's value and throws for a name not set up
        /// in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }

        public static void ResetInputAxes() { resetFrame = Time.frameCount; }

        internal static void Reset()
        {
            keys.Clear();
            buttons.Clear();
            resetFrame = -1;
        }

        static State Get<K>(Dictionary<K, State> states, K id)
        {
            if (!states.TryGetValue(id, out State s)) states[id] = s = new State();
            return s;
        }

        static State Find<K>(Dictionary<K, State> states, K id)
        {
            states.TryGetValue(id, out State s);
            return s;
        }

        static bool IsDown(State s, int frame) { return s.downFrame >= 0 && s.downFrame <= frame && (s.upFrame < s.downFrame || frame < s.upFrame); }

        static void Down(State s)
        {
            if (IsDown(s, Time.frameCount + 1)) return;
            s.downFrame = Time.frameCount + 1;
        }

        static void Up(State s)
        {
            if (!IsDown(s, Time.frameCount + 1)) return;
            s.upFrame = Time.frameCount + 1;
        }

        static bool WentDown(State s) { return s != null && resetFrame != Time.frameCount && s.downFrame == Time.frameCount; }
    }
}
