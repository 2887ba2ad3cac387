/*
 * Runs a horizontal carousel of cards cloned from ItemTemplate. Subclasses call AddItem during
 * setup, then Start clamps the starting index and slides every card into its slot, and each swipe
 * moves the selected index and animates again. A card's x position is its distance from the
 * selected index times the card spacing; the selected card is drawn large and the rest small.
 * Animation handles sit in a list kept index-aligned with the cards, so a swipe during an
 * animation can retarget the running animation instead of starting another. AnimateOut slides all
 * cards off to the left and fades out an optional web indicator sprite.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartLocalization;

public class BaseCarousel : BaseScreen
{
    #region Variables

    public GameObject ItemTemplate;

    private const float ANIMATION_SPEED = 0.2f;
    /// <summary>
    /// -3 is a placeholder; Start clamps it into the range of real cards.
    /// </summary>
    protected int m_nIndex = -3;

    private List<GameObject> m_arrItems;
    private List<AnimationManager.AnimationData> m_arrAnimations;
    private Rect m_textRect;
    private GUIStyle m_labelStyle;

    protected float m_fSmallScale;
    protected float m_fLargeScale;
    protected float m_fDistanceBetweenCards;

    float m_fAlpha;
    float m_fPingPongAlpha;

    /// <summary>
    /// Counts down once per Update; while it is above zero, swipes are ignored.
    /// </summary>
    int m_nInputTimer;

    bool m_bAnimatingOut;

    SpriteRenderer m_webIndicator;

    #endregion // Variables

    #region Methods

    // Use this for initialization
    public override void Awake()
    {
        m_arrItems = new List<GameObject>();
        m_textRect = new Rect(Screen.width * 0.2f, Screen.height * 0.75f, Screen.width * 0.6f, Screen.height * 0.2f);
        
        m_fLargeScale = ConstantManager.LARGE_CAROUSEL_ITEM_SCALE;
        m_fSmallScale = ConstantManager.SMALL_CAROUSEL_ITEM_SCALE;
        m_fDistanceBetweenCards = ConstantManager.DISTANCE_BETWEEN_CARDS;

        m_arrAnimations = new List<AnimationManager.AnimationData>();

        // The indicator sprite exists only if the skin provides a "carouselWeb" texture, which is
        // why Update checks it for null.
        if (SkinManager.HasTexture("carouselWeb"))
        {
            GameObject go = new GameObject();
            m_webIndicator = go.AddComponent<SpriteRenderer>();
            m_webIndicator.sprite = SkinManager.GetTexture("carouselWeb").ToSprite();
            m_webIndicator.transform.position = new Vector3(0, -3.7f, 0);
            m_webIndicator.sortingLayerID = 5000;
            // Starts fully transparent so that Update can fade it in.
            m_webIndicator.color = new Color(1, 1, 1, 0);
        }

        base.Awake();
    }

    protected GameObject AddItem(string name, object data)
    {
        GameObject obj = Instantiate(ItemTemplate) as GameObject;
        
        // New cards start off to the right, 5 units apart for each card already added, and MoveAll
        // slides them into place from there.
        obj.transform.position = new Vector3(5 * (m_arrItems.Count + 1), 0, 0);
        obj.transform.localScale = Vector3.one * m_fSmallScale;
        // Passes data to whatever component on the template handles an "Init" message.
        obj.SendMessage("Init", data);

        m_arrItems.Add(obj);
        // Adds a null slot so that m_arrAnimations[i] always belongs to m_arrItems[i]; MoveAll
        // relies on this pairing.
        m_arrAnimations.Add(null);

        return obj;
    }

    public virtual void Start()
    {
        // For example, with 4 cards the placeholder -3 becomes 0, so the first card is selected.
        m_nIndex = Mathf.Clamp(m_nIndex, 0, m_arrItems.Count - 1);
        MoveAll();
        SoundManager.GetInstance().PlaySound("swoosh_in", false);
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if(m_webIndicator != null)
        {
            if(m_fAlpha < 1.0f && !m_bAnimatingOut)
            {
                // Fades in by 0.01 per frame, about 100 frames to full, and fades out twice as
                // fast once animating out.
                m_fAlpha += 0.01f;
            }
            else if(m_fAlpha > 0.0f && m_bAnimatingOut)
            {
                m_fAlpha -= 0.02f;
            }

            m_fPingPongAlpha = Mathf.PingPong(Time.time, 1.0f);

            // The ping-pong term runs 0 to 1 and back each second, so the fade alpha is pulsed by
            // a factor between 0.4 and 1.4.
            m_webIndicator.color = new Color(1, 1, 1, m_fAlpha * (0.4f + m_fPingPongAlpha));
        }

        m_nInputTimer--;

        int i = 0;
        foreach (var obj in m_arrItems)
        {
            var ci = m_arrItems[i].GetComponent<CarouselItem>();

            // Only the card at m_nIndex is marked selected; during AnimateOut the index is -10, so
            // no card is.
            ci.Selected = (i == m_nIndex ? true : false);
            
            i++;
        }
    }

    public virtual void MoveAll(Util.GenericCallback callback = null)
    {
        int i = 0;
        foreach (var obj in m_arrItems)
        {
            if (obj == null)
            {
                continue;
            }

            // Example: with spacing 3 and index 2, card 4 goes to x = 3 * (4 - 2) = 6, while the
            // selected card sits at 0.
            Vector3 vPos = new Vector3(m_fDistanceBetweenCards * (i - m_nIndex), 0, 0);
            Vector3 vScale = (i == m_nIndex ? Vector3.one * m_fLargeScale : Vector3.one * m_fSmallScale);
            // A running animation is retargeted from the card's current position and scale, and
            // its duration shrinks by 20% on each retarget, so rapid swipes keep moving smoothly.
            if (m_arrAnimations[i] != null && !m_arrAnimations[i].Stopped)
            {
                m_arrAnimations[i].Duration *= 0.8f;
                m_arrAnimations[i].Timer = 0;
                m_arrAnimations[i].InitialPosition = m_arrAnimations[i].AnimObject.transform.position;
                m_arrAnimations[i].InitialScale = m_arrAnimations[i].AnimObject.transform.localScale;
                m_arrAnimations[i].DeltaPosition = vPos - m_arrAnimations[i].InitialPosition;
                m_arrAnimations[i].DeltaScale = vScale - m_arrAnimations[i].InitialScale;
                m_arrAnimations[i].AnimType = AnimationManager.AnimationType.EaseO;
            }
            else
            {
                // Only card 0's new animation carries the callback, so it fires once for the whole
                // group.
                AnimationManager.AnimationData data = AnimationManager.GetInstance().StartAnimation(obj, vPos, vScale, Quaternion.identity, 30, AnimationManager.AnimationType.EaseIO, (i == 0 ? callback : null));
                m_arrAnimations[i] = data;
            }
            i++;
        }        
    }

    public virtual void OnGUI()
    {
     
    }

    public override void HandlePress(int index)
    {
        // Always acts on the selected card, whatever index is passed in.
        m_arrItems[m_nIndex].GetComponent<CarouselItem>().Select();
    }

    public override void HandleSwipe(ScreenManager.SwipeDirection dir)
    {
        if (m_nInputTimer > 0)
        {
            return;
        }

        foreach(var obj in m_arrItems)
        {
            CarouselItem item = obj.GetComponent<CarouselItem>();
            // Every card is told its position changed before the index moves.
            item.PositionChanged();
        }

        if (dir == ScreenManager.SwipeDirection.Left)
        {
            // A left swipe selects the next card and blocks further input for 15 frames.
            m_nInputTimer = 15;
            m_nIndex++;
        }
        if (dir == ScreenManager.SwipeDirection.Right)
        {
            m_nInputTimer = 15;
            m_nIndex--;
        }

        // Keeps the index on a real card at either end, so a swipe past the last card only replays
        // the slide.
        m_nIndex = Mathf.Clamp(m_nIndex, 0, m_arrItems.Count - 1);

        SoundManager.GetInstance().PlaySound("swipe", false);

        MoveAll();
    }

    public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        SoundManager.GetInstance().PlaySound("swoosh_out", false);
        m_bAnimatingOut = true;
        // -10 lies outside any card range, so Update deselects every card while they leave.
        m_nIndex = -10;
        AnimateAllItems(delegate ()
        {
            cbAnimateOut();
        });
    }

    private void AnimateAllItems(Util.GenericCallback callback)
    {
        int i = 0;
        foreach(var obj in m_arrItems)
        {
            // Slides each card to x = -20, keeping its y and z; the completion callback is
            // attached to card 0 only.
            AnimationManager.AnimationData data = AnimationManager.GetInstance().StartAnimation(obj, new Vector3(-20, obj.transform.position.y, obj.transform.position.z), 40.0f);
            if(i == 0)
            {
                data.Callback = callback;
            }
            i++;
        }
    }
    #endregion // Methods
}
