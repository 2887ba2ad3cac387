/*
 * Draws an immediate-mode menu of buttons under a header icon and animates it with a MenuStyle
 * that AnimateIn creates. Subclasses register buttons through the AddButton overloads, which all
 * build a BaseButton and append it to the list. Every frame, OnGUI asks the MenuStyle for each
 * button's rectangle and alpha and sends clicks to HandlePress, which runs the button's callback
 * only when no animation or popup is active. Nothing is drawn until AnimateIn has run. AnimateOut
 * hands its callback to the MenuStyle only if the in animation has finished; otherwise it calls
 * the callback at once.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartLocalization;

public class BaseMenu : BaseScreen
{
    #region Subtypes

    /// <summary>
    /// One menu entry. Index picks its slot in the layout, and a negative Index means its list
    /// position is used instead. Inactive draws it at half alpha, and Callback runs when it is
    /// pressed.
    /// </summary>
    public class BaseButton
    {
        public enum ButtonMode
        {
            BigButton,
            NormalButton,
            SmallButtonLeft,
            SmallButtonRight
        }

        public ButtonMode Mode;
        public int Index;
        public BaseScreen.ButtonCallback Callback;
        public GUIContent Content;
        public bool Inactive = false;
        public bool AnimateOut = true;
    }

    #endregion // Subtypes

    #region Variables

    // Right now there's only one icon per menu, but we can have more...
    public Texture MenuIcon;

    /// <summary>
    /// Holds buttons in the order they were added; OnGUI walks the list back to front.
    /// </summary>
    protected List<BaseButton> m_arrButtons;

    private float FontSize;
    /// <summary>
    /// Measured in units of 60-fps frames, because OnGUI advances m_fTime by about one each frame.
    /// </summary>
    private float m_fAnimationDuration = 1.5f;
        
    /// <summary>
    /// m_objIconRectangle is the icon's resting place; m_objIconAnimRectangle is where it is
    /// actually drawn, and it moves during animation.
    /// </summary>
    private Rect m_objIconRectangle, m_objIconAnimRectangle;
    float m_nIconWidth;

    float m_fTime;

    MenuStyle m_objAnimStyle;

    /// <summary>
    /// Counts the buttons added through AddButton.
    /// </summary>
    int m_nItems = 0;
    bool m_bAnimatingIn = false, m_bAnimatingOut = false;

    ButtonCallback m_cbAnimateIn;

    GUIStyle m_HorizontalStyle, m_HorizontalSmallStyle;
    /// <summary>
    /// Stays true only when the skin supplies no button textures; tinted buttons then take the
    /// player's last chosen colour.
    /// </summary>
    bool m_bTintButtons = true;
    /// <summary>
    /// Set once the in animation completes; AnimateOut uses it to decide whether there is anything
    /// to animate out.
    /// </summary>
    bool m_bAnimatedIn;

    #endregion // Variables

    #region Methods

    // Use this for initialization
    public override void Awake()
    {
        m_arrButtons = new List<BaseButton>();
        // The font is 4% of screen height in portrait and 6% in landscape, for example 32 px on an
        // 800-high portrait screen; small buttons use half of that.
        FontSize = Screen.height * (Screen.height > Screen.width ? 0.04f : 0.06f);
        m_nItems = 0;
        m_fTime = 0;
        m_nIconWidth = Screen.height * 0.3f;
        // The icon is a square 30% of the screen height wide, centred horizontally, with its top
        // at 10% of the height.
        m_objIconAnimRectangle = m_objIconRectangle = new Rect((Screen.width - m_nIconWidth) * 0.5f, Screen.height * 0.1f, m_nIconWidth, m_nIconWidth);

        GUISkin skin = ScreenManager.GetInstance().GetDefaultSkin();
        m_HorizontalStyle = skin.GetStyle("Horizontal");
        m_HorizontalSmallStyle = skin.GetStyle("HorizontalSmall");

        m_HorizontalStyle.alignment = TextAnchor.MiddleCenter;
        m_HorizontalSmallStyle.alignment = TextAnchor.MiddleCenter;
        m_HorizontalSmallStyle.imagePosition = ImagePosition.ImageAbove;
        // Paddings scale from an 800x480 reference, so on a 1600-high screen the top padding is 20
        // px.
        m_HorizontalSmallStyle.padding.top = (10 * Screen.height) / 800;
        m_HorizontalSmallStyle.padding.bottom = (15 * Screen.height) / 800;
        m_HorizontalSmallStyle.padding.right = m_HorizontalSmallStyle.padding.left = (20 * Screen.width) / 480;

        // Skin "button_normal" textures take priority over "carousel_item_button" ones, and either
        // choice turns tinting off.
        if (SkinManager.HasTexture("button_normal"))
        {
            m_HorizontalStyle.normal.background = m_HorizontalSmallStyle.normal.background = SkinManager.GetTexture("button_normal");
            if (SkinManager.HasTexture("button_active"))
            {
                m_HorizontalStyle.active.background = m_HorizontalSmallStyle.active.background = SkinManager.GetTexture("button_active");
            }
            m_bTintButtons = false;
        }
        else if (SkinManager.HasTexture("carousel_item_button"))
        {
            m_HorizontalStyle.normal.background = m_HorizontalSmallStyle.normal.background = SkinManager.GetTexture("carousel_item_button");
            if (SkinManager.HasTexture("carousel_item_button_pressed"))
            {
                m_HorizontalStyle.active.background = m_HorizontalSmallStyle.active.background = SkinManager.GetTexture("carousel_item_button_pressed");
            }
            m_bTintButtons = false;
        }
        
        base.Awake();
    }

    public virtual void Start()
    {
    }

    protected void AddButton(int index, BaseMenu.BaseButton.ButtonMode mode, GUIContent content, ButtonCallback callback, bool animateOut)
    {
        BaseButton button = new BaseButton();
        button.Index = index;
        button.Content = content;
        button.Callback = callback;
        button.AnimateOut = animateOut;
        button.Mode = mode;
        m_arrButtons.Add(button);

        m_nItems++;
    }

    protected void AddButton(int index, BaseMenu.BaseButton.ButtonMode mode, string text, Texture2D image, ButtonCallback callback, bool animateOut)
    {
        // The text is localized with L() and prefixed with a space to separate it from the image.
        AddButton(index, mode, new GUIContent(" " + text.L(), image), callback, animateOut);
    }

    protected void AddButton(int index, string text, string sceneName)
    {
        // Scene-name overloads wrap navigation to that scene in a callback and animate out by
        // default.
        AddButton(index, new GUIContent(" " + text.L()), delegate() { ScreenManager.GetInstance().Go(sceneName); } );
    }

    protected void AddButton(int index, Texture image, string sceneName)
    {
        AddButton(index, new GUIContent(image), delegate () { ScreenManager.GetInstance().Go(sceneName); });
    }

    protected void AddButton(int index, BaseMenu.BaseButton.ButtonMode mode, string text, string image, string sceneName)
    {
        // Null or empty text makes an image-only button; the image is loaded from Resources by
        // path.
        GUIContent content = string.IsNullOrEmpty(text) ? new GUIContent((Texture)Resources.Load(image, typeof(Texture))) : new GUIContent(" " + text.L(), (Texture)Resources.Load(image, typeof(Texture)));
        AddButton(index, mode, content, delegate() { ScreenManager.GetInstance().Go(sceneName); }, true);
    }
	
	protected void AddButton(int index, BaseMenu.BaseButton.ButtonMode mode, string text, string image, ButtonCallback callback)
	{
		GUIContent content = string.IsNullOrEmpty(text) ? new GUIContent((Texture)Resources.Load(image, typeof(Texture))) : new GUIContent(" " + text.L(), (Texture)Resources.Load(image, typeof(Texture)));
		AddButton(index, mode, content, callback, true);
	}

    protected void AddButton(int index, BaseMenu.BaseButton.ButtonMode mode, string text, string image, ButtonCallback callback, bool animateOut)
    {
        GUIContent content = string.IsNullOrEmpty(text) ? new GUIContent((Texture)Resources.Load(image, typeof(Texture))) : new GUIContent(" " + text.L(), (Texture)Resources.Load(image, typeof(Texture)));
        AddButton(index, mode, content, callback, animateOut);
    }

    protected void AddButton(int index, BaseMenu.BaseButton.ButtonMode mode, GUIContent content, string sceneName)
    {
        AddButton(index, mode, content, delegate () { ScreenManager.GetInstance().Go(sceneName); }, true);
    }

    protected void AddButton(int index, GUIContent content, ButtonCallback callback, bool animateOut)
    {
        AddButton(index, BaseButton.ButtonMode.NormalButton, content, callback, animateOut);
    }

    protected void AddButton(int index, GUIContent content, ButtonCallback callback)
    {
        AddButton(index, BaseButton.ButtonMode.NormalButton, content, callback, true);
    }

    protected void AddButton(int index, GUIContent content, string sceneName)
    {
        AddButton(index, BaseButton.ButtonMode.NormalButton, content, delegate () { ScreenManager.GetInstance().Go(sceneName); }, true);
    }

    public virtual void OnGUI()
    {
        // m_objAnimStyle is created by AnimateIn, so until then the menu draws nothing and takes
        // no clicks.
        if (m_objAnimStyle == null)
        {
            return;
        }

        GUI.skin = ScreenManager.GetInstance().GetDefaultSkin();
        
        int index = m_arrButtons.Count - 1;
        for (int i = m_arrButtons.Count-1; i >= 0; i--, index--)
        {
            BaseButton button = m_arrButtons[i];
            // A button with a negative Index takes its list position as its layout slot, because
            // index counts down together with i.
            int aIndex = button.Index >= 0 ? button.Index : index;
            Rect    r = m_objAnimStyle.GetRect(aIndex, i, button.Mode);
            float   a = m_objAnimStyle.GetAlpha(aIndex, i);

            // LASTCOLOR defaults to 0, the first entry of the colour table.
            GUI.backgroundColor = m_bTintButtons ? ConstantManager.COLORS[PlayerPrefs.GetInt("LASTCOLOR", 0)] : Color.white;

            // Simulate disabled button
            GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, (button.Inactive ? 0.5f : 1.0f) * a);

            GUIStyle style;

            if (button.Mode == BaseButton.ButtonMode.SmallButtonLeft || button.Mode == BaseButton.ButtonMode.SmallButtonRight)
            {
                m_HorizontalSmallStyle.fontSize = (int)(FontSize * 0.5f);
                style = m_HorizontalSmallStyle;
            }
            else
            {
                m_HorizontalStyle.fontSize = (int)FontSize;
                style = m_HorizontalStyle;
            }

            if (GuiManager.ShadowButton(r, button.Content, style, GuiManager.ShadowType.Small))
            {
                SoundManager.GetInstance().PlaySound("button", false);
                // Passes the resolved slot index, not necessarily the list position.
                HandlePress(button, aIndex);
            }
        }

        GUI.color = ConstantManager.COLORS[0];
        GUI.Label(m_objIconAnimRectangle, new GUIContent(MenuIcon));
        
        // Adds about one unit per frame at 60 fps, capped at 1 so that a long frame cannot jump
        // past the animation.
        m_fTime += Mathf.Clamp01(Time.smoothDeltaTime * 60.0f);
        
        if (m_fTime <= m_fAnimationDuration) 
        {
            if (m_bAnimatingIn || m_bAnimatingOut)
            {
                // On the way in, the icon eases from one icon width above the screen down to its
                // resting y, since the start is -width and the change is y + width. On the way
                // out, it eases toward twice the icon width above the top, over half the duration.
                m_objIconAnimRectangle = new Rect(m_objIconRectangle.x, m_bAnimatingIn ? Util.EaseInOut(m_fTime, -m_nIconWidth, m_objIconRectangle.y + m_nIconWidth, m_fAnimationDuration) : Util.EaseInOut(m_fTime, m_objIconRectangle.y, (-m_nIconWidth * 2) - m_objIconRectangle.y, m_fAnimationDuration * 0.5f), m_objIconRectangle.width, m_objIconRectangle.height);
            }
        }

        if (m_fTime >= m_fAnimationDuration)
        {
            // Once the duration has passed, the stored callback fires only for an in animation,
            // and then both flags are cleared.
            if (m_bAnimatingIn)
            {
                if (m_cbAnimateIn != null)
                {
                    m_cbAnimateIn();
                }
                m_bAnimatedIn = true;
            }
            m_bAnimatingIn = m_bAnimatingOut = false;
        }
    }

    public virtual void Update()
    {
    }

    public void HandlePress(BaseButton button, int index)
    {
        if (m_objAnimStyle.m_callback == null) // Currently animating, make sure we can't press this or any other buttons
        {
            if(!PopupManager.IsShowing()) // A popup is currently visible, make sure it handles the buttons instead!
            {
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Button, new string[] { button.Content.text } );
                button.Callback();
                // bool.Parse throws unless the SHOW_HEARTS value reads as true or false.
                if(SkinManager.HasVar("SHOW_HEARTS") && bool.Parse(SkinManager.GetVar("SHOW_HEARTS")))
                {
                    // Hearts appear at the pointer position converted to world space.
                    EffectManager.GetInstance().Show("hearts", Camera.main.ScreenToWorldPoint(Input.mousePosition));
                }
            }
        }
    }

    public override void AnimateIn(ButtonCallback cbAnimateIn)
    {
        SoundManager.GetInstance().PlaySound("swoosh_in", false);
        // Builds a fresh MenuStyle each time, sized to the current screen.
        m_objAnimStyle = new MenuStyle(Screen.width, Screen.height);
        m_fTime = 0;
        m_bAnimatingIn = true;
        m_cbAnimateIn = cbAnimateIn;
    }
    
    public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        SoundManager.GetInstance().PlaySound("swoosh_out", false);
        m_fTime = 0;
        m_bAnimatingOut = true;

        // If the menu never finished animating in, the callback runs at once instead of waiting on
        // the MenuStyle.
        if (m_bAnimatedIn)
        {
            m_objAnimStyle.AnimateOut(-1, cbAnimateOut);
        }
        else
        {
            cbAnimateOut();
        }
    }
    
    public override void HandlePress(int buttonIndex)
    {
        // buttonIndex is used both as the list position and as the index passed on; m_objAnimStyle
        // must exist, so AnimateIn must have run first.
        HandlePress(m_arrButtons[buttonIndex], buttonIndex);
    }

    #endregion // Methods
}
