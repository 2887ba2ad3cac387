/*
 * Shows a hint sprite that fades in, slides sideways from a source object's position, fades out,
 * snaps back and then starts over, drawing a looping swipe. Init stores durations and distance,
 * makes the sprite transparent and sets its sorting order. Show chains three AnimationManager
 * animations through callbacks, each guarded by m_bActive so that Hide can break the loop. Update
 * copies the current alpha animation's Opacity into the renderer and pins the vertical position to
 * the source object.
 */
using UnityEngine;

public class SlidingFinger : MonoBehaviour
{
    public GameObject SourceObject;

    float m_fAlphaDuration;
    float m_fMoveDuration;
    float m_fMoveDistance;

    bool m_bActive;

    /// <summary>
    /// The point the finger returns to after each cycle; while SourceObject is set, Update
    /// refreshes it every frame.
    /// </summary>
    Vector3 m_vecOriginalPosition;

    SpriteRenderer m_renderer;

    AnimationManager.AnimationData m_currentAnimation;
    AnimationManager.AnimationData m_currentMoveAnimation;

    public void Awake()
    {
        m_renderer = GetComponent<SpriteRenderer>();
    }

    public void Init(int sortingOrder, GameObject sourceObject, Sprite sprite, float moveDistance = 3f, float alphaDuration = 12, float moveDuration = 30)
    {
        m_fAlphaDuration = alphaDuration;
        m_fMoveDuration = moveDuration;
        m_fMoveDistance = moveDistance;
        
        m_vecOriginalPosition = transform.position;
        // Starts fully transparent, so nothing shows before Show.
        m_renderer.color = Color.clear;
        m_renderer.sortingOrder = sortingOrder;

        if (sprite != null)
        {
            m_renderer.sprite = sprite;
        }

        SourceObject = sourceObject;
    }

    public void Update()
    {
        if (m_currentAnimation != null)
        {
            // Only alpha comes from the animation; the color itself is forced to white.
            m_renderer.color = new UnityEngine.Color(1f, 1f, 1f, m_currentAnimation.Opacity);
        }

        if (SourceObject != null)
        {
            // Only y follows the source, leaving x free for the move animation.
            transform.position = new Vector3(transform.position.x, SourceObject.transform.position.y, transform.position.z);
            m_vecOriginalPosition = SourceObject.transform.position;
        }
        else
        {
            transform.position = new Vector3(transform.position.x, m_vecOriginalPosition.y, transform.position.z);
        }
    }

    public void Show(int direction)
    {
        StopAnimations();

        m_bActive = true;
        // A direction of -1 mirrors the sprite horizontally, so one sprite points either way.
        gameObject.transform.localScale = new Vector2(1f * direction, 1f);
        AnimationManager.AnimationData animAlpha = AnimationManager.GetInstance().StartAnimation(gameObject, 0f, 1f, m_fAlphaDuration);
            animAlpha.Callback = () =>
            {
                if (m_bActive)
                {
                    // With direction -1 and distance 3, the target is 3 units left of the source
                    // position.
                    Vector3 vecMoveTo = (SourceObject != null ? SourceObject.transform.position : m_vecOriginalPosition) + new Vector3(direction * m_fMoveDistance, 0f);
                    AnimationManager.AnimationData animMove = AnimationManager.GetInstance().StartAnimation(gameObject, vecMoveTo, m_fMoveDuration);
                    m_currentMoveAnimation = animMove;

                    animMove.Callback = () =>
                    {
                        if (m_bActive)
                        {
                            AnimationManager.AnimationData animAlpha2 = AnimationManager.GetInstance().StartAnimation(gameObject, 1f, 0f, m_fAlphaDuration);
                            m_currentAnimation = animAlpha2;
                            // Opacity is set to 1 right away, so Update keeps the finger fully
                            // opaque as the fade-out begins.
                            m_currentAnimation.Opacity = 1f;
                            animAlpha2.Callback = () =>
                            {
                                // Snaps back to the start; Show is called again only if still
                                // active, and it stops any leftover animations first.
                                gameObject.transform.position = m_vecOriginalPosition;
                                if (m_bActive) { Show(direction); }
                            };
                        }
                    };
            };
        };

        // Stored so that StopAnimations can cancel the first fade.
        m_currentAnimation = animAlpha;
    }

    private void StopAnimations()
    {
        if (m_currentAnimation != null)
        {
            AnimationManager.GetInstance().StopAnimation(m_currentAnimation);
            m_currentAnimation = null;
        }

        if (m_currentMoveAnimation != null)
        {
            AnimationManager.GetInstance().StopAnimation(m_currentMoveAnimation);
            m_currentMoveAnimation = null;
        }
    }

    public void Hide()
    {
        StopAnimations();

        // Clearing the source fixes y at the last stored position, and the cleared flag stops
        // pending callbacks from starting another step.
        SourceObject = null;
        m_bActive = false;
        // Fades from the current alpha, so a half-visible finger fades out from where it is, in
        // half the usual time.
        m_currentAnimation = AnimationManager.GetInstance().StartAnimation(gameObject, m_renderer.color.a, 0f, m_fAlphaDuration * 0.5f);
    }
}
