/*
 * Fades a full-screen black overlay, with an optional loading icon, in or out, and calls Callback
 * once the fade passes its end.
 */
using UnityEngine;

public class Dimmer : MonoBehaviour
{
    public Util.GenericCallback Callback;

    Rect m_fullScreen;
    Rect m_loadingRect;
    float m_fAlpha;
    Texture2D m_texDimmer, m_texIcon;
    bool m_bShowIcon = true;

    float m_fAlphaInc = 0.02f;

    // Use this for initialization
    public void Awake()
    {
        m_fullScreen = new Rect(0, 0, Screen.width, Screen.height);
        m_loadingRect = new Rect(Screen.width * 0.4f, Screen.height * 0.4f, Screen.width * 0.2f, Screen.height * 0.2f);
        m_texDimmer = Resources.Load<Texture2D>("rect");
        m_texIcon = Resources.Load<Texture2D>("ui/gears");
    }

    // Update is called once per frame
    public void Update()
    {
        // Fade
        m_fAlpha += m_fAlphaInc;
    }

    public void Init(bool animateIn, bool showIcon = true)
    {
        // When animateIn is true, the overlay starts opaque and fades out by 0.02 per frame; when
        // false, it starts clear and fades in.
        m_fAlpha = animateIn ? 1.0f : 0.0f;
        m_fAlphaInc = animateIn ? -0.02f : 0.02f;
        m_bShowIcon = showIcon;
    }

    public void OnGUI()
    {
        // Paint the screen
        GUI.depth = -1000;
        // Alpha is clamped only for the dim layer; the icon uses the raw value.
        GUI.color = new Color(0, 0, 0, Mathf.Clamp01(m_fAlpha));
        GUI.DrawTexture(m_fullScreen, m_texDimmer);

        // Show icon if necessary
        if (m_bShowIcon)
        {
            GUI.color = new Color(1, 1, 1, m_fAlpha);
            GUI.DrawTexture(m_loadingRect, m_texIcon, ScaleMode.ScaleToFit);
        }

        // Check for callback
        if (m_fAlpha > 1.1f || m_fAlpha < -0.1f)
        {
            if (Callback != null)
            {
                Callback();
                Callback = null;
            }
        }
    }
}
