/*
 * Works out each frame where every menu button sits and how opaque it is, from the time since
 * construction or since AnimateOut. GetRect also records the button count, which times the
 * animate-out and its callback, so a call to AnimateOut before any GetRect finishes at once.
 */
using UnityEngine;

// Places BaseMenu's buttons in slots below the menu icon, slides them in from the right and out to the left
public class MenuStyle
{
    private const float FIRST_SLOT = 0.42f;
    private const float SLOT_STEP = 0.11f;
    /// <summary>
    /// Both are in frames at 60 per second: each button moves over 20 frames, and each next one by
    /// order starts 4 frames later.
    /// </summary>
    private const float DURATION = 20f;
    private const float DELAY = 4f;

    public BaseScreen.ButtonCallback m_callback;

    private int m_nWidth;
    private int m_nHeight;
    private float m_fInStart;
    private float m_fOutStart;
    private bool m_bAnimatingOut;
    private int m_nOutIndex;
    private int m_nButtons;

    public MenuStyle(int screenWidth, int screenHeight)
    {
        m_nWidth = screenWidth;
        m_nHeight = screenHeight;
        m_fInStart = Time.time;
    }

    public Rect GetRect(int index, int order, BaseMenu.BaseButton.ButtonMode mode)
    {
        // Grows to the highest order seen plus one.
        m_nButtons = Mathf.Max(m_nButtons, order + 1);

        float x = 0.15f, width = 0.7f, height = 0.09f;
        switch (mode)
        {
            case BaseMenu.BaseButton.ButtonMode.BigButton:
                x = 0.1f;
                width = 0.8f;
                height = 0.1f;
                break;
            case BaseMenu.BaseButton.ButtonMode.SmallButtonLeft:
                width = 0.34f;
                break;
            case BaseMenu.BaseButton.ButtonMode.SmallButtonRight:
                x = 0.51f;
                width = 0.34f;
                break;
        }

        // The slot index sets the row: index 2 sits at 0.42 + 0.22 = 0.64 of the screen height;
        // the offset shifts x by whole screen widths.
        return new Rect((x + GetOffset(index, order)) * m_nWidth, (FIRST_SLOT + SLOT_STEP * index) * m_nHeight, width * m_nWidth, height * m_nHeight);
    }

    public float GetAlpha(int index, int order)
    {
        // Fully opaque in place, transparent a full screen width away either side.
        return 1f - Mathf.Abs(GetOffset(index, order));
    }

    // index -1: all the buttons
    public void AnimateOut(int index, BaseScreen.ButtonCallback onDone)
    {
        m_callback = onDone;
        m_nOutIndex = index;
        m_fOutStart = Time.time;
        m_bAnimatingOut = true;

        if (m_nButtons == 0)
        {
            Finish();
        }
    }

    // In screen widths: 1 before the animate-in, 0 in place, -1 after the animate-out; buttons follow each other by order
    private float GetOffset(int index, int order)
    {
        // Only the button with the given index leaves, or all of them for -1; the rest keep their
        // animate-in position.
        if (m_bAnimatingOut && (m_nOutIndex < 0 || m_nOutIndex == index))
        {
            float frames = (Time.time - m_fOutStart) * 60f;
            // The end is when the last button by order is done: with 3 buttons, 20 + 4 × 2 = 28
            // frames, about 0.47 seconds.
            if (frames >= DURATION + DELAY * (m_nButtons - 1))
            {
                Finish();
            }
            // Moves from 0 to -1, delayed by order.
            return Util.EaseInOut(frames - DELAY * order, 0f, -1f, DURATION);
        }

        return Util.EaseInOut((Time.time - m_fInStart) * 60f - DELAY * order, 1f, -1f, DURATION);
    }

    private void Finish()
    {
        // Cleared before the call, so the callback runs once although Finish is reached on every
        // draw after the animation ends.
        BaseScreen.ButtonCallback callback = m_callback;
        m_callback = null;
        if (callback != null)
        {
            callback();
        }
    }
}
