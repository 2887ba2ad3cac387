/*
 * Base for overlay windows that slide vertically in and out. A subclass calls UpdateAnimation each
 * frame with its rectangles and their resting y offsets. AnimateIn and AnimateOut only set flags
 * and reset the timer, while SetVisible jumps straight to a state without animating.
 * m_fAnimationTarget is the distance from the resting position to the hidden one.
 */
using UnityEngine;
using SmartLocalization;

public class BaseOverlay : MonoBehaviour
{
    #region Vars

    protected bool            m_bAnimatingIn, m_bAnimatingOut, m_bVisible, m_bVisibleQuick;
    protected float           m_fAnimationTarget;

    protected PopupManager.PopupCallback m_cbAnimateOut;

    private float             m_fElapsedTime;
    private float             m_fAnimationDuration = 0.6f;

    // Properties
    protected string          m_strClassName = string.Empty;

    #endregion // Vars

    #region Methods

    public virtual void Start()
    {
        enabled = true;
        m_strClassName = string.Empty + this.GetType().Name;
    }

    /// <summary>
    /// rects and initialOffsets are read in parallel, and initialOffsets[i] is the resting y of
    /// rects[i].
    /// </summary>
    public virtual void UpdateAnimation(Persistent<Rect>[] rects, float[] initialOffsets)
    {
        float t = 0;

        // Animate our menu/window
        if (m_bAnimatingIn || m_bAnimatingOut)
        {
            m_fElapsedTime += Time.deltaTime;
            for(int i = 0; i < rects.Length; i++)
            {
                // Animating in, y eases from offset + target back to the offset; animating out, it
                // eases from the offset toward offset + target.
                t = m_bAnimatingIn ? Util.EaseInOut(m_fElapsedTime, initialOffsets[i] + m_fAnimationTarget, -m_fAnimationTarget, m_fAnimationDuration) : Util.EaseInOut(m_fElapsedTime, initialOffsets[i], m_fAnimationTarget, m_fAnimationDuration);
                rects[i].Value = new Rect(rects[i].Value.x, t, rects[i].Value.width, rects[i].Value.height);
            }
        }

        // Check for animation in completion
        if (m_bAnimatingIn && m_fElapsedTime > m_fAnimationDuration)
        {
            for(int i = 0; i < rects.Length; i++)
            {
                rects[i].Value = new Rect(rects[i].Value.x, initialOffsets[i], rects[i].Value.width, rects[i].Value.height);
            }
            m_bAnimatingIn = false;
            m_bVisible = true;
        }

        // Check for animation out completion
        if (m_bAnimatingOut && m_fElapsedTime > m_fAnimationDuration*0.5f)
        {
            for (int i = 0; i < rects.Length; i++)
            {
                rects[i].Value = new Rect(rects[i].Value.x, initialOffsets[i] + m_fAnimationTarget, rects[i].Value.width, rects[i].Value.height);
            }
            m_bAnimatingOut = false;
            if (m_cbAnimateOut != null)
            {
                m_cbAnimateOut();
                m_cbAnimateOut = null;
            }
        }
    }

	public virtual void AnimateIn() 
	{
        // No animation while animating
        if (m_bAnimatingIn || m_bVisible)
        {
            return;
        }

        // Animate this sucker
        m_bVisible = true;
        m_bAnimatingOut = false;
        m_bAnimatingIn = true;
        m_fElapsedTime = 0;

        // If AnimateIn interrupts an out animation, the out callback still runs, immediately.
        if (m_cbAnimateOut != null)
        {
            m_cbAnimateOut();
            m_cbAnimateOut = null;
        }
    }
	
	public virtual void AnimateOut()
	{
        AnimateOut(null);
    }

    public virtual void AnimateOut(PopupManager.PopupCallback callback)
    {
        // No animation while animating
        if (m_bAnimatingOut || !m_bVisible)
        {
            return;
        }

        // Animate this sucker
        m_bVisible = false;
        m_cbAnimateOut = callback;
        m_bAnimatingOut = true;
        m_bAnimatingIn = false;
        m_fElapsedTime = 0;
    }

    public virtual void ScreenResized()
    {
    }

    public bool IsVisible() 
	{
        return m_bVisible;
    }

    public void SetVisible(bool visible)
    {
        m_bVisible = visible;
        m_bVisibleQuick = true;
        // Cancels any running slide; UpdateAnimation then leaves the rects where they are.
        m_bAnimatingIn = m_bAnimatingOut = false;
    }

    public virtual void HandleSwipe(ScreenManager.SwipeDirection direction)
    {
        
    }

    #endregion // Methods
}
