// Stand-in for Unity's UnityEngine: immediate-mode GUI (GUI, GUIUtility, GUIContent, GUIStyle, GUIStyleState, RectOffset, GUISkin, GUISettings, ScriptableObject, enums), recording what it would draw.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIContent
    {
        public string text { get; set; }
        public Texture image { get; set; }

        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { text = ""; this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public class GUIStyle
    {
        public string name = "";
        public int fontSize;
        public Font font;
        public TextAnchor alignment;
        public bool wordWrap;
        public ImagePosition imagePosition;
        public Vector2 contentOffset;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();
        public RectOffset border = new RectOffset();
        public RectOffset padding = new RectOffset();
    }

    public sealed class GUISettings
    {
        public Color cursorColor = Color.white;
        public Color selectionColor = new Color(0.5f, 0.5f, 1f);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Only the constructor runs here, where Unity's CreateInstance also calls the new
            // object's Awake and OnEnable.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public class GUISkin : ScriptableObject
    {
        // Unity finds styles by name ignoring case; a style the skin lacks is made here, as the player's skin holds only what it sets.
        Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);
        GUIStyle m_textField;
        public GUISettings settings = new GUISettings();

        public GUISkin()
        {
            textField = new GUIStyle();
            textField.name = "textfield";
        }

        public GUIStyle textField
        {
            get { return m_textField; }
            set { m_textField = value; m_styles[value.name] = value; }
        }

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle style;
            if (!m_styles.TryGetValue(styleName, out style))
            {
                style = new GUIStyle();
                style.name = styleName;
                m_styles[styleName] = style;
            }
            return style;
        }

        /// <summary>
        /// A missing style is created here just as GetStyle does, unlike Unity, where FindStyle
        /// gives null for a style the skin lacks.
        /// </summary>
        public GUIStyle FindStyle(string styleName) { return GetStyle(styleName); }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Internal here, where Unity makes it public, so game code cannot reach it; it holds only
        /// a string in memory.
        /// </summary>
        internal static string systemCopyBuffer { get; set; }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 point = new Vector3(pivotPoint.x + GUI.s_offset.x, pivotPoint.y + GUI.s_offset.y, 0f);
            Matrix4x4 rotate = Matrix4x4.TRS(point, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-point, Quaternion.identity, Vector3.one);
            GUI.matrix = rotate * GUI.matrix;
        }
    }

    public static class GUI
    {
        class Group { public Vector2 offset; public Rect clip; public bool clipped; }

        static GUISkin s_defaultSkin;
        static GUISkin s_skin;
        static Matrix4x4 s_matrix = Matrix4x4.identity;
        internal static Vector2 s_offset;
        static Rect s_clip;
        static bool s_clipped;
        static Stack<Group> s_groups = new Stack<Group>();

        static List<GuiRecord> s_records = new List<GuiRecord>();
        static int s_nextId;                    // controls that take input, counted in call order each frame
        static int s_hot = -1;                  // the control that got the touch down (Unity's hotControl)
        static bool s_releaseHot;
        static int s_focus = -1;                // the text field with keyboard focus
        static List<int[]> s_candidates = new List<int[]>();   // {id, depth} of controls under this frame's touch down

        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static bool enabled = true;
        public static int depth;

        public static GUISkin skin
        {
            get
            {
                if (s_skin == null)
                {
                    if (s_defaultSkin == null) s_defaultSkin = new GUISkin();
                    s_skin = s_defaultSkin;
                }
                return s_skin;
            }
            set { s_skin = value; }
        }

        public static Matrix4x4 matrix { get { return s_matrix; } set { s_matrix = value; } }

        public static void Label(Rect position, string text) { Record("Label", position, text, null, null); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, text, null, style); }
        public static void Label(Rect position, GUIContent content) { Record("Label", position, content.text, content.image, null); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Record("Label", position, content.text, content.image, style); }
        public static void Label(Rect position, Texture image, GUIStyle style) { Record("Label", position, null, image, style); }

        public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(position, text, null, style); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return DoButton(position, content.text, content.image, style); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return DoButton(position, null, image, style); }

        public static bool RepeatButton(Rect position, GUIContent content)
        {
            Record("RepeatButton", position, content.text, content.image, null);
            int id = s_nextId++;
            if (!enabled || !Input.s_mouseHeld) return false;
            bool downHere = TakeDown(id, position);
            return (downHere || s_hot == id) && Hit(position, Input.mousePosition);
        }

        public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            if (image == null) return;
            // ScaleAndCrop is recorded with the full rectangle, as StretchToFill is, where Unity
            // crops the image to keep its aspect.
            if (scaleMode == ScaleMode.ScaleToFit && image.width > 0 && image.height > 0)
            {
                float aspect = (float)image.width / image.height;
                if (position.width / position.height > aspect)
                    position = new Rect(position.x + (position.width - position.height * aspect) / 2f, position.y, position.height * aspect, position.height);
                else
                    position = new Rect(position.x, position.y + (position.height - position.width / aspect) / 2f, position.width, position.width / aspect);
            }
            Record("DrawTexture", position, null, image, null);
        }

        public static string TextField(Rect position, string text)
        {
            if (text == null) text = "";
            int id = s_nextId++;
            if (enabled && Input.s_mouseDown && Hit(position, Input.mousePosition)) s_focus = id;
            if (enabled && s_focus == id)
            {
                // Editing works only at the end of the text: Backspace drops the last character
                // and typed text is appended, as there is no cursor or selection, unlike Unity's
                // field.
                if (Input.GetKeyDown(KeyCode.Backspace) && text.Length > 0) text = text.Substring(0, text.Length - 1);
                text += Input.s_frameText;
                Input.s_frameText = "";
            }
            Record("TextField", position, text, null, skin.textField);
            return text;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            PushGroup(position, new Vector2(-scrollPosition.x - viewRect.x, -scrollPosition.y - viewRect.y));
            // The position comes back unchanged and no scrollbars are drawn or handled, so the
            // view scrolls only when the caller changes the value, unlike Unity's scroll view.
            return scrollPosition;
        }

        public static void EndScrollView() { PopGroup(); }

        static void PushGroup(Rect position, Vector2 scroll)
        {
            Group saved = new Group();
            saved.offset = s_offset;
            saved.clip = s_clip;
            saved.clipped = s_clipped;
            s_groups.Push(saved);
            Rect abs = new Rect(position.x + s_offset.x, position.y + s_offset.y, position.width, position.height);
            if (s_clipped)
            {
                float x = Math.Max(abs.xMin, s_clip.xMin), y = Math.Max(abs.yMin, s_clip.yMin);
                abs = new Rect(x, y, Math.Max(0f, Math.Min(abs.xMax, s_clip.xMax) - x), Math.Max(0f, Math.Min(abs.yMax, s_clip.yMax) - y));
            }
            s_clip = abs;
            s_clipped = true;
            s_offset = new Vector2(position.x + s_offset.x + scroll.x, position.y + s_offset.y + scroll.y);
        }

        static void PopGroup()
        {
            if (s_groups.Count == 0) return;
            Group g = s_groups.Pop();
            s_offset = g.offset;
            s_clip = g.clip;
            s_clipped = g.clipped;
        }

        static bool DoButton(Rect position, string text, Texture image, GUIStyle style)
        {
            Record("Button", position, text, image, style);
            int id = s_nextId++;
            if (!enabled) return false;
            TakeDown(id, position);
            return Input.s_mouseUp && s_hot == id && Hit(position, Input.mousePosition);
        }

        // Under this frame's touch down the control becomes a candidate; the one with the lowest depth wins next frame, as Unity
        // hands events to the scripts with the lowest GUI.depth first.
        static bool TakeDown(int id, Rect position)
        {
            if (!Input.s_mouseDown || !Hit(position, Input.mousePosition)) return false;
            s_candidates.Add(new int[] { id, depth });
            return true;
        }

        // The touch is in Unity screen space (origin bottom left); GUI space has its origin top left and is mapped to the
        // screen by GUI.matrix.
        static bool Hit(Rect position, Vector3 mouse)
        {
            Vector3 p = s_matrix.inverse.MultiplyPoint(new Vector3(mouse.x, Screen.height - mouse.y, 0f));
            Vector2 point = new Vector2(p.x, p.y);
            if (s_clipped && !s_clip.Contains(point)) return false;
            return new Rect(position.x + s_offset.x, position.y + s_offset.y, position.width, position.height).Contains(point);
        }

        /// <summary>
        /// Nothing is drawn: each call stores the control's screen bounding box after GUI.matrix,
        /// its text, texture name and colour, where Unity renders the control.
        /// </summary>
        static void Record(string kind, Rect position, string text, Texture image, GUIStyle style)
        {
            Rect r = new Rect(position.x + s_offset.x, position.y + s_offset.y, position.width, position.height);
            Vector3 a = s_matrix.MultiplyPoint(new Vector3(r.xMin, r.yMin, 0f));
            Vector3 b = s_matrix.MultiplyPoint(new Vector3(r.xMax, r.yMin, 0f));
            Vector3 c = s_matrix.MultiplyPoint(new Vector3(r.xMin, r.yMax, 0f));
            Vector3 d = s_matrix.MultiplyPoint(new Vector3(r.xMax, r.yMax, 0f));
            float minX = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), maxX = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
            float minY = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)), maxY = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));

            if (image == null && style != null) image = style.normal.background;
            GuiRecord record = new GuiRecord();
            record.Kind = kind;
            record.Rect = new Rect(minX, minY, maxX - minX, maxY - minY);
            record.Text = text;
            record.TextureName = image != null ? image.name : null;
            record.Color = color;
            s_records.Add(record);
        }

        // Unity starts each OnGUI call with the default skin, identity matrix, white colours and the script's depth at 0.
        internal static void BeginOnGUI()
        {
            s_skin = null;
            s_matrix = Matrix4x4.identity;
            color = backgroundColor = Color.white;
            enabled = true;
            depth = 0;
            s_offset = Vector2.zero;
            s_clipped = false;
            s_groups.Clear();
        }

        internal static void NewFrame()
        {
            if (s_releaseHot)
            {
                s_hot = -1;
                s_releaseHot = false;
            }
            if (s_candidates.Count > 0)
            {
                int[] best = s_candidates[0];
                foreach (int[] c in s_candidates)
                    if (c[1] < best[1]) best = c;
                s_hot = best[0];
                s_candidates.Clear();
            }
            if (Input.s_mouseUp) s_releaseHot = true;

            s_records = new List<GuiRecord>();
            Engine.LastGui = s_records;
            s_nextId = 0;
            BeginOnGUI();
        }

        internal static void Reset()
        {
            s_hot = s_focus = -1;
            s_releaseHot = false;
            s_candidates.Clear();
            s_records = new List<GuiRecord>();
            s_skin = s_defaultSkin = null;
            BeginOnGUI();
        }
    }
}
