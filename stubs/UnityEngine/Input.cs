// Stand-in for Unity's UnityEngine: Input (touches queued by the player, mouse simulated from touches as Unity does), Touch, TouchPhase, KeyCode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Menu = 319
    }

    public struct Touch
    {
        internal int m_fingerId;
        internal Vector2 m_position;
        internal TouchPhase m_phase;

        public int fingerId { get { return m_fingerId; } }
        public Vector2 position { get { return m_position; } }
        public TouchPhase phase { get { return m_phase; } }
    }

    public static class Input
    {
        // Pointer steps queued by the player, one per frame, in Unity screen space.
        internal static Queue<Touch> s_steps = new Queue<Touch>();
        internal static List<KeyCode> s_keyQueue = new List<KeyCode>();
        internal static string s_pendingText = "";

        static Touch[] s_touches = new Touch[0];
        static Vector3 s_mousePosition;
        internal static bool s_mouseDown, s_mouseHeld, s_mouseUp;
        static HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
        internal static string s_frameText = "";

        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }

        public static Vector3 mousePosition { get { return s_mousePosition; } }

        public static bool GetMouseButton(int button) { return button == 0 && s_mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouseDown; }

        /// <summary>
        /// GetKey is true only on the single frame a queued key is pressed, the same as GetKeyDown;
        /// Unity's GetKey stays true on every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return s_keysDown.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }

        // Unity's default input manager: Fire1 = mouse 0 or left ctrl, Fire2 = mouse 1 or left alt, Fire3 = mouse 2 or left cmd.
        static void ButtonKeys(string buttonName, out int mouse, out KeyCode key)
        {
            switch (buttonName)
            {
                case "Fire1": mouse = 0; key = KeyCode.LeftControl; return;
                case "Fire2": mouse = 1; key = KeyCode.LeftAlt; return;
                case "Fire3": mouse = 2; key = KeyCode.None; return;
            }
            throw new ArgumentException("Input Button " + buttonName + " is not setup.\n To change the input settings use: Edit -> Project Settings -> Input");
        }

        public static bool GetButton(string buttonName)
        {
            int mouse; KeyCode key;
            ButtonKeys(buttonName, out mouse, out key);
            return GetMouseButton(mouse) || GetKey(key);
        }

        public static bool GetButtonDown(string buttonName)
        {
            int mouse; KeyCode key;
            ButtonKeys(buttonName, out mouse, out key);
            return GetMouseButtonDown(mouse) || GetKeyDown(key);
        }

        internal static void NewFrame()
        {
            s_mouseDown = s_mouseUp = false;
            // On a frame with no queued step, touches is empty while the simulated mouse stays
            // held, whereas Unity keeps reporting a finger that is still down on every frame, as
            // Stationary or Moved.
            s_touches = new Touch[0];
            if (s_steps.Count > 0)
            {
                Touch t = s_steps.Dequeue();
                s_touches = new Touch[] { t };
                s_mousePosition = new Vector3(t.m_position.x, t.m_position.y, 0f);
                s_mouseDown = t.m_phase == TouchPhase.Began;
                s_mouseUp = t.m_phase == TouchPhase.Ended;
                s_mouseHeld = !s_mouseUp;
            }

            // A key is down for one frame and up the next; a key queued again waits until it is up.
            s_keysUp = s_keysDown;
            s_keysDown = new HashSet<KeyCode>();
            for (int i = 0; i < s_keyQueue.Count; i++)
            {
                if (s_keysUp.Contains(s_keyQueue[i]) || s_keysDown.Contains(s_keyQueue[i])) continue;
                s_keysDown.Add(s_keyQueue[i]);
                s_keyQueue.RemoveAt(i--);
            }

            s_frameText = s_pendingText;
            s_pendingText = "";
        }

        internal static void QueueStep(TouchPhase phase, float x, float y)
        {
            Touch t = new Touch();
            t.m_phase = phase;
            t.m_position = new Vector2(x, y);
            s_steps.Enqueue(t);
        }

        internal static void Reset()
        {
            s_steps.Clear();
            s_keyQueue.Clear();
            s_pendingText = s_frameText = "";
            s_touches = new Touch[0];
            s_mousePosition = Vector3.zero;
            s_mouseDown = s_mouseHeld = s_mouseUp = false;
            s_keysDown = new HashSet<KeyCode>();
            s_keysUp = new HashSet<KeyCode>();
        }
    }
}
