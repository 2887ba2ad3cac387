/*
 * Lets the player choose which genders to be shown (men, women or both) by toggling two icon
 * buttons that slide in from opposite screen edges. Awake lays out the rectangles and starts the
 * slide-in animations. Start adds the OK button leading to CharacterCarousel and makes the title
 * fully transparent. OnGUI runs on every GUI pass to fade the text, ease selected buttons sideways
 * and handle clicks, and each toggle writes both choices to PlayerPrefs. Base OnGUI is only
 * reached after the first selection, and turning both options off calls the base animate-out.
 */
using UnityEngine;

public class GenderScreen : BaseMenu
{
	static public bool FromSettings;

	private Rect m_rectInterested;
	private Rect m_rectChange;

    private Rect m_rectMen;
	private Rect m_rectWomen;
	private Rect m_rectOk;

    private GUIStyle m_buttonStyle;
    private GUIStyle m_textStyle;
    private GUIStyle m_debugStyle;

	private bool m_bSomethingWasSelected;
	private bool m_bMenSelected;
	private bool m_bWomenSelected;

	private bool m_bAnimatingOut;

	private Texture2D m_texMan;
	private Texture2D m_texWoman;

    private AnimationManager.AnimationData m_animationMen;
    private AnimationManager.AnimationData m_animationWomen;

    private Color m_clrSelected;
    private Color m_clrText;
    private Color m_clrUnselected;

	private float m_menOffset;
	private float m_womenOffset;
	private float m_fAnimationInc = 0.01f;

	private int m_nAnimationCounter;

	private BaseScreen.ButtonCallback m_cbAnimateOut;

	public override void Awake()
	{
		m_strBackName = "MainScreen";

		// Each option button is a square 40% of the screen width, with its top at 30% of the
		// screen height.
		float fSize = Screen.width * 0.4f;
		float fOffset = Screen.height * 0.3f;

		// Initialize gender intro
		m_rectInterested	= new Rect(Screen.width * 0.1f, Screen.height * 0.1f, Screen.width * 0.8f, Screen.height * 0.28f);

        // Initialize mode selection
		m_rectMen	= new Rect(-Screen.width, fOffset, fSize, fSize);
        // The men button starts one screen width off the left edge and slides to x = (width -
        // 2*size)/3, the spare width split into three gaps; with width 1000 and size 400 it lands
        // at about 66.7.
        m_animationMen = AnimationManager.GetInstance().StartAnimation(m_rectMen, new Vector3((Screen.width - (fSize * 2)) / 3, fOffset, 0), 30);

		m_rectWomen	= new Rect(Screen.width * 2, fOffset, fSize, fSize);
        // The women button starts off the right edge and lands one size plus two gaps in, about
        // 533.3 for the same numbers, so the gaps at both edges and between the buttons are equal.
        m_animationWomen = AnimationManager.GetInstance().StartAnimation(m_rectWomen, new Vector3(fSize + (2 * (Screen.width - (fSize * 2)) / 3), fOffset, 0), 30);

		// Initialize modes
		m_rectOk            = new Rect(Screen.width * 0.3f, Screen.height * 0.7f, Screen.width * 0.4f, Screen.height * 0.1f);
		m_rectChange        = new Rect(Screen.width * 0.1f, Screen.height * 0.9f, Screen.width * 0.9f, Screen.height * 0.1f);

		// Get interested textures
		m_texMan = SkinManager.GetTexture("icon_man");
		m_texWoman = SkinManager.GetTexture("icon_woman");

        // Create styles
        GUISkin skin    = ScreenManager.GetInstance().GetDefaultSkin();
        m_textStyle     = skin.GetStyle("InfoText");
        m_buttonStyle   = skin.GetStyle("InfoText");
        m_debugStyle    = skin.GetStyle("InfoTextSmall");

        m_textStyle.fontSize = TextManager.ResizeText(43);
        m_debugStyle.fontSize = TextManager.ResizeText(20);

		CircleLogic.ResetItems();

		// The back target and layout are already set by the time base.Awake runs.
		base.Awake();
    }
	
    public void Start()
    {
		// Hide unity overlay
		OverlayManager.GetInstance().SetVisible(false);

		AddButton(3, BaseMenu.BaseButton.ButtonMode.NormalButton, new GUIContent("OK"), "CharacterCarousel");

        m_clrSelected = SkinManager.GetColor("ui", 0);
        m_clrText = SkinManager.GetColor("ui", 0);
        m_clrUnselected = SkinManager.GetColor("ui", 4);

        // Title and hint start fully transparent. OnGUI raises alpha by m_fAnimationInc per call,
        // so 0.01 steps take 100 OnGUI calls to reach 1, and Unity can call OnGUI more than once
        // per frame.
        m_clrText.a = 0;

        // Play animation in
        base.Start();
    }
	
	public void OnGUI()
	{		
		// Base drawing is skipped until either option has been selected once;
		// m_bSomethingWasSelected is never cleared here, so it stays on after a later deselect.
		if(m_bSomethingWasSelected)
		{
            base.OnGUI();
		}
		
		// Holds the selection state from before this pass's clicks, so the checks below can detect
		// a change from nothing selected to selected, and back, within one call.
		bool bSomethingSelected = false;
		if(m_bMenSelected || m_bWomenSelected)
		{
			bSomethingSelected = true;
			m_bSomethingWasSelected = bSomethingSelected;	
		}
		
		// Animate button offset
		if(m_menOffset < 1 && m_bMenSelected)
		{
			// Eases toward 1 by a tenth of the remaining distance, at least 0.01 per step: from 0
			// it goes 0.1, 0.19, 0.271; near 1 the minimum step can carry it just past 1, which
			// ends the easing.
			m_menOffset += Mathf.Clamp((1 - m_menOffset) * 0.1f, 0.01f, 1);
		}
		if(m_menOffset > 0 && !m_bMenSelected)
		{
			// Same easing back toward 0 when deselected, and it can likewise end slightly below 0.
			m_menOffset -= Mathf.Clamp((m_menOffset - 0.0f) * 0.1f, 0.01f, 1.0f);
		}
		if(m_womenOffset < 1 && m_bWomenSelected)
		{
			m_womenOffset += Mathf.Clamp((1 - m_womenOffset) * 0.1f, 0.01f, 1);
		}
		if(m_womenOffset > 0 && !m_bWomenSelected)
		{
			m_womenOffset -= Mathf.Clamp((m_womenOffset - 0) * 0.1f, 0.01f, 1);
		}
		
		// Animate out
		if(m_bAnimatingOut && m_clrText.a > 0)
        {
            m_clrText.a -= m_fAnimationInc;
        }
        else if(!m_bAnimatingOut && m_clrText.a < 1)
        {
            m_clrText.a += m_fAnimationInc;
        }
        else if(m_bAnimatingOut && m_clrText.a <= 0 && m_nAnimationCounter <= 0)
        {
            // Hide panels if necessary
            if(m_cbAnimateOut != null)
			{
                m_cbAnimateOut();
			}
        }

		// Render title
        GUI.color = m_clrText;
		GUI.Label(m_rectInterested, "show me", m_textStyle);

        // The hint is drawn at 70% of the title's current alpha, so it fades along with the title.
        GUI.color = new Color(m_clrText.r, m_clrText.g, m_clrText.b, m_clrText.a * 0.7f);
        GUI.Label(m_rectChange, "*you can change this later.", m_debugStyle);
		
		// Render men
        GUI.color = m_bMenSelected ? m_clrSelected : m_clrUnselected;
        // The offset runs from 0 to about 1, so a selected button is pushed by up to 10% of the
        // screen width.
        if (GuiManager.ShadowButton(m_animationMen.Rectangle.Push(m_menOffset * 0.1f * Screen.width), new GUIContent("men", m_texMan), m_buttonStyle, GuiManager.ShadowType.Tiny))
		{
			TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Button, "Men");
			m_bMenSelected = !m_bMenSelected;
			// Both flags are written on each toggle so the stored pair matches what is shown, and
			// SELECT_GENDER records that a choice has been made.
			PlayerPrefs.SetInt("SELECT_MEN", m_bMenSelected ? 1 : 0);
			PlayerPrefs.SetInt("SELECT_WOMEN", m_bWomenSelected ? 1 : 0);
			PlayerPrefs.SetInt("SELECT_GENDER", 1);
			
			// Show heart effect
			if(m_bMenSelected)
			{
				// Hearts appear on the men's side (x = -3) at sorting order 10, only when the
				// option is turned on.
				Transform heart = EffectManager.GetInstance().Show("hearts", new Vector3(-3.0f, 0.8f, 0)).transform;
				heart.renderer.sortingOrder = 10;
				
				// Animate in
				if(!bSomethingSelected)
				{
					// AnimateIn runs only when nothing was selected before this click, so
					// selecting the second option does not replay it.
					AnimateIn(null);
				}
			}
		}
		
		// Render women
        GUI.color = m_bWomenSelected ? m_clrSelected : m_clrUnselected;
        if (GuiManager.ShadowButton(m_animationWomen.Rectangle.Push(m_womenOffset * 0.1f * Screen.width), new GUIContent("women", m_texWoman), m_buttonStyle, GuiManager.ShadowType.Tiny))
		{
			TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Button, "Women");
			m_bWomenSelected = !m_bWomenSelected;
			PlayerPrefs.SetInt("SELECT_MEN", m_bMenSelected ? 1 : 0);
			PlayerPrefs.SetInt("SELECT_WOMEN", m_bWomenSelected ? 1 : 0);
			PlayerPrefs.SetInt("SELECT_GENDER", 1);
			
			// Show heart effect
			if(m_bWomenSelected)
			{
				Transform heart = EffectManager.GetInstance().Show("hearts", new Vector3(3.0f, 0.8f, 0)).transform;
				heart.renderer.sortingOrder = 10;
				
				// Animate in
				if(!bSomethingSelected)
				{
					AnimateIn(null);
				}
			}
		}
		
		// Animate out
		if(!m_bWomenSelected && !m_bMenSelected && bSomethingSelected)
		{
			// Calls the base version directly rather than this class's override, so the option
			// buttons stay in place and no callback or counter is set.
			base.AnimateOut(null);
		}
	}

	public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        // Slides both buttons from their current rectangles back to the off-screen x they started
        // from, keeping the original top.
        m_animationMen = AnimationManager.GetInstance().StartAnimation(m_animationMen.Rectangle, new Vector3(-Screen.width, m_rectMen.yMin, 0), 30);
        m_animationWomen = AnimationManager.GetInstance().StartAnimation(m_animationWomen.Rectangle, new Vector3(Screen.width * 2, m_rectWomen.yMin, 0), 30);

        m_bAnimatingOut = true;
        m_cbAnimateOut = cbAnimateOut;
        // The counter is raised here and lowered in the callback handed to base.AnimateOut; OnGUI
        // waits for it to reach 0 before running cbAnimateOut.
        m_nAnimationCounter++;
		
		base.AnimateOut(new ButtonCallback(delegate()
	    {
	        m_nAnimationCounter--;
	    }));
    }
}
