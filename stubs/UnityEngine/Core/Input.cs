// Stand-in for UnityEngine.Input: keys, mouse buttons, pointer and scroll set by the host (player/tests) through the setters below.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Queued keys and clicks are down from BeginFrame until EndFrame clears them, so unlike Unity,
    /// GetKey is true only in the frame a key goes down, not while it is held.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> queuedKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> downKeys = new HashSet<KeyCode>();
        private static readonly HashSet<int> queuedClicks = new HashSet<int>();
        private static readonly HashSet<int> downButtons = new HashSet<int>();
        private static readonly HashSet<int> upButtons = new HashSet<int>();
        private static readonly HashSet<int> heldButtons = new HashSet<int>();
        private static readonly HashSet<int> queuedReleases = new HashSet<int>();

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        public static void PressKey(KeyCode key) => queuedKeys.Add(key);

        public static void ClickMouse(int button) => queuedClicks.Add(button);

        // Host helpers for a drag: the button goes down next frame and stays held until released (up the frame after).
        public static void HoldMouse(int button)
        {
            queuedClicks.Add(button);
            heldButtons.Add(button);
        }

        public static void ReleaseMouse(int button)
        {
            if (heldButtons.Remove(button)) queuedReleases.Add(button);
        }

        public static bool GetKeyDown(KeyCode key) => downKeys.Contains(key);

        public static bool GetKey(KeyCode key) => downKeys.Contains(key);

        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode key) && GetKeyDown(key);

        public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode key) && GetKey(key);

        public static bool GetMouseButtonDown(int button) => downButtons.Contains(button);

        public static bool GetMouseButtonUp(int button) => upButtons.Contains(button);

        public static float GetAxisRaw(string axisName)
        {
            // Unlike Unity's Input Manager axes, only Horizontal and Vertical exist here, fixed to
            // the arrow keys and WASD, and any other name gives 0 where Unity throws.
            if (axisName == "Horizontal") return Axis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
            if (axisName == "Vertical") return Axis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
            return 0f;
        }

        private static float Axis(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt) => (GetKey(plus) || GetKey(plusAlt) ? 1f : 0f) - (GetKey(minus) || GetKey(minusAlt) ? 1f : 0f);

        public static bool anyKeyDown => downKeys.Count > 0 || downButtons.Count > 0;

        internal static void BeginFrame()
        {
            foreach (KeyCode key in queuedKeys) downKeys.Add(key);
            queuedKeys.Clear();
            foreach (int button in queuedClicks)
            {
                downButtons.Add(button);
                downKeys.Add(KeyCode.Mouse0 + button);
            }
            queuedClicks.Clear();
            upButtons.UnionWith(queuedReleases);
            queuedReleases.Clear();
        }

        internal static void EndFrame()
        {
            upButtons.Clear();
            foreach (int button in downButtons)
            {
                if (!heldButtons.Contains(button)) upButtons.Add(button);
            }
            downButtons.Clear();
            downKeys.Clear();
            mouseScrollDelta = default;
        }

        internal static void Reset()
        {
            queuedKeys.Clear();
            downKeys.Clear();
            queuedClicks.Clear();
            downButtons.Clear();
            upButtons.Clear();
            heldButtons.Clear();
            queuedReleases.Clear();
            mousePosition = default;
            mouseScrollDelta = default;
        }
    }
}
