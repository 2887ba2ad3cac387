/*
 * Draws a bobbing tutorial arrow with growing ripples and two localized text lines using
 * immediate-mode GUI. Init sets up the rectangles from screen width and the given position and
 * loads the styles, so it must run before OnGUI. Update advances the bob and ripple values, and
 * OnGUI offsets the stored rectangles by them when drawing.
 */
using UnityEngine;

public class NotificationArrow : MonoBehaviour
{
    public Texture2D Background;
    public Texture2D Foreground;
    public Texture2D Ripples;

    private string m_strMainText;
    private string m_strAdditionalText;
    private float m_fGrow;
    private float m_nOffset;
    private Vector2 m_vecInitialPosition;

    private Rect m_rect, m_rippleRect, m_textRect;
    private GUIStyle m_horizontalStyle, m_tapHereStyle;
    private float m_fUpDown = 0.03f;

    public void Init(bool reverse, Vector2 initialPosition)
    {
        Init(reverse, initialPosition, string.Empty);
    }

    public void Init(bool reverse, Vector2 initialPosition, string additionalText)
    {
        m_vecInitialPosition = initialPosition;
        // ar is the background texture's height over width; the arrow is 20% of screen width wide
        // and negative in height when reverse is set.
        float ar = (float)Background.height / (float)Background.width;
        m_rect = new Rect(m_vecInitialPosition.x, m_vecInitialPosition.y, Screen.width * 0.2f, (reverse ? -1 : 1) * Screen.width * 0.2f * ar);
        // The text box sits 0.25 screen widths below the start, or 0.4 (1.6*0.25) above it when
        // reversed.
        m_textRect = new Rect(m_vecInitialPosition.x - Screen.width * 0.05f,
            m_vecInitialPosition.y + (reverse ? -1.6f : 1f) * Screen.width * 0.25f, Screen.width * 0.3f, Screen.width * 0.18f);
        // The ripple starts as a 1x1 rect and is enlarged by m_fGrow on each side in OnGUI.
        m_rippleRect = new Rect(m_vecInitialPosition.x + Screen.width * 0.06f, 
            m_vecInitialPosition.y + (reverse ? 0f : 0f) * Screen.width * 0.1f * ar, 1, 1);
        // Padding around the text panel is 1.4% of screen width, truncated to a whole number.
        m_nOffset = (int)(Screen.width * 0.014f);

        m_horizontalStyle = ScreenManager.GetInstance().GetDefaultSkin().FindStyle("HorizontalSmall");
        m_tapHereStyle = ScreenManager.GetInstance().GetDefaultSkin().FindStyle("TapHere");
        m_tapHereStyle.fontSize = TextManager.ResizeText(40);
        m_strMainText = "TXT_INTROTUTORIAL_TAP".L();
        // An empty additionalText falls back to the localized default line.
        m_strAdditionalText = additionalText == string.Empty ? "TXT_INTROTUTORIAL_HERE".L() : additionalText;
    }

    public void Update()
    {
        // Bobs between 0 and 3% of screen height.
        m_fUpDown = Mathf.PingPong(Time.time*60f/Time.timeScale, 0.03f * Screen.height);
        // Grows by 0.1% of screen height per frame; at 1000 px that is 1 px a frame, wrapping to 0
        // after 141 frames.
        m_fGrow += 0.001f * Screen.height;
        if (m_fGrow > 0.14f * Screen.height)
        {
            m_fGrow = 0;
        }
    }

    public void OnGUI()
    {
        GUI.skin = ScreenManager.GetInstance().GetDefaultSkin();
        // A depth of -100 draws above GUI with a higher depth.
        GUI.depth = -100;

        Rect serpRect = new Rect(m_rect.xMin, m_rect.yMin + m_fUpDown, m_rect.width, m_rect.height);
        Rect textRect = new Rect(m_textRect.xMin, m_textRect.yMin + m_fUpDown, m_textRect.width, m_textRect.height);
        // The panel behind the text extends m_nOffset beyond it on every side.
        Rect textBackRect = new Rect(textRect.xMin - m_nOffset, textRect.yMin - m_nOffset, textRect.width + m_nOffset * 2, textRect.height + m_nOffset * 2);
        Rect rippleRect = new Rect(m_rippleRect.xMin - m_fGrow, m_rippleRect.yMin - m_fGrow, m_rippleRect.width + m_fGrow * 2, m_rippleRect.height + m_fGrow * 2);

        Rect rectTapHere = new Rect(textRect.xMin, textRect.yMin, textRect.width, textRect.height / 2);
        // The second line starts at 40% of the text height, so it overlaps the bottom tenth of the
        // first half-height line.
        Rect rectHere = new Rect(textRect.xMin, textRect.yMin + textRect.height * 0.4f, textRect.width, textRect.height / 2);


        // Draw order is the ripple tinted with COLORS[2], the white background and panels, the
        // foreground tinted with the theme's Sprite alternative color, then white labels.
        GUI.color = ConstantManager.COLORS[2];
        GUI.DrawTexture(rippleRect, Ripples);

        GUI.color = Color.white;
        GUI.DrawTexture(serpRect, Background);
        GUI.Label(textBackRect, string.Empty, m_horizontalStyle);
        GUI.color = ThemeManager.GetInstance().AlternativeColors[(int)ThemeManager.AltColor.Sprite];
        GUI.DrawTexture(serpRect, Foreground);
        GUI.Label(textRect, string.Empty, m_horizontalStyle);

        GUI.color = Color.white;
        GUI.Label(rectTapHere, m_strMainText, m_tapHereStyle);
        GUI.Label(rectHere, m_strAdditionalText, m_tapHereStyle);
    }
}
