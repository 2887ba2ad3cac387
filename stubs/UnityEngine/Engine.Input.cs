// Stand-in for Unity's UnityEngine: the host side of input, screen size and GUI records (the player drives these).
using System.Collections.Generic;

namespace UnityEngine
{
    public class GuiRecord
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public string TextureName;
        public Color Color;
    }

    public static partial class Engine
    {
        public static List<GuiRecord> LastGui = new List<GuiRecord>();

        public static void SetScreen(int width, int height)
        {
            Screen.s_width = width;
            Screen.s_height = height;
        }

        // The player gives screen pixels with the origin at the top left; Unity's screen space has it at the bottom left.
        public static void QueueTap(float x, float y)
        {
            Input.QueueStep(TouchPhase.Began, x, Screen.height - y);
            Input.QueueStep(TouchPhase.Ended, x, Screen.height - y);
        }

        public static void QueueSwipe(float x1, float y1, float x2, float y2, int frames = 6)
        {
            if (frames < 2) frames = 2;
            Input.QueueStep(TouchPhase.Began, x1, Screen.height - y1);
            for (int i = 1; i < frames; i++)
            {
                float t = (float)i / (frames - 1);
                Input.QueueStep(TouchPhase.Moved, x1 + (x2 - x1) * t, Screen.height - (y1 + (y2 - y1) * t));
            }
            Input.QueueStep(TouchPhase.Ended, x2, Screen.height - y2);
        }

        public static void QueueKey(KeyCode key)
        {
            Input.s_keyQueue.Add(key);
        }

        public static void QueueText(string text)
        {
            Input.s_pendingText += text;
        }

        internal static void ResetInput()
        {
            Input.Reset();
            GUI.Reset();
            SetScreen(480, 800);
            LastGui = new List<GuiRecord>();
        }
    }
}
