/*
 * Runs one modal popup at a time on Unity's immediate-mode GUI, shared through a static singleton.
 * Show picks rectangles for the chosen PopupType, and SetMessage sorts the message into strings
 * and icons and sizes the fonts. OnGUI then slides the popup in, draws the dimmer, panel, text,
 * icons and buttons, and slides it out after Hide. Button clicks, keys and a timed expiry all go
 * through Execute or Hide, which queue one callback; OutroTween runs it once the popup is gone.
 * Layout, timers and flags are static fields shared by every call.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PopupManager : MonoBehaviour
{
	/// <summary>
	/// Tween length in OnGUI calls, not seconds: each intro or outro step subtracts at most 1, so a
	/// full slide takes at least 40 calls.
	/// </summary>
	private const float ANIMATION_DURATION = 40;
	public delegate void PopupCallback();
	/// <summary>
	/// Each entry's name is joined to "popup_icons/" to load its texture, and its position indexes
	/// the icon cache, so renaming or reordering entries changes which resource is loaded.
	/// </summary>
	public enum IconType
	{
		AchievementIcon,
		ButtonCoinIcon,
		MessageCoinIcon,
		CoinIcon,
		CongratsIcon,
		DiplomaIcon,
		InviteLeftIcon,
		InviteRightIcon,
		InviteIcon,
		ConnectLeftIcon,
		ConnectRightIcon,
		PauseLeftIcon,
		PauseRightIcon,
		ForfeitLeftIcon,
		ForfeitRightIcon,
		ThemeIcon,
		RArrowIcon,
		CartIcon,
		StoreIcon,
		LikeIcon,
		RateIcon,
		ShareIcon,
		FunnyIcon,
		DieIcon,
		ChangeIcon,
		TimerIcon,
		CustomIcon
	}
	/// <summary>
	/// Chooses the per-type layout in Show; TIMED, SPECIAL_BUY, SELLSHEET, ACHIEVEMENT,
	/// TEXT_AND_PRICE and a few others also change drawing, colors or font sizes later.
	/// </summary>
	public enum PopupType
	{
		FACEBOOK_INVITE,
		PUSH_NOTIFICATION,
		ACHIEVEMENT,
		IMAGE_AND_TEXT,
		IMAGE_AND_TEXT_UNCOLORED,
		IMAGES_AND_TEXT,
		IMAGE_AND_PRICE,
		TEXT_AND_PRICE,
		ONLY_IMAGE,
		ONLY_TEXT,
		FUNNY_TEXTS,
		THEME_POPUP,
		TIMED,
		SPECIAL_BUY,
		SPECIAL_BUY2,
		SELLSHEET,
		YES_NO,
		YES_NO_COINS,
		WITH_VIDEO,
		BIG_IMAGE_WITH_TEXT,
		DEFAULT
	}
	#region Static variables
	/// <summary>
	/// Sized to the number of IconType entries, so it has one slot per icon.
	/// </summary>
	public Texture2D[] Icons = new Texture2D[Enum.GetNames(typeof(IconType)).Length];

	// Singleton
	private static PopupManager instance;

	// Resources
	public Texture2D PopupBackground;
	public Texture2D ButtonMain;
	public Texture2D ButtonMainPressed;
	public Texture2D ButtonSecondary;
	public Texture2D ButtonSecondaryPressed;
	public Texture2D ButtonLarge;
	public Texture2D ButtonLargePressed;
	public Texture2D TimerContour;
	public RotatableGuiItem DiskLeft;
	public RotatableGuiItem DiskRight;
	public Texture2D ButtonCoinIcon;
	public Texture2D MessageCoinIcon;
	public Texture2D CustomIcon;
	public Texture2D Dimmer;
	public Font MessageFont;
	public Font TitleFont;

	// Properties
	private static PopupType s_objType;
	/// <summary>
	/// Top of the area below the title; each layout in Show and ScreenResized places its message
	/// rects relative to it.
	/// </summary>
	private static float s_nStartingY;
	private static Rect s_popupRect;
	private static Rect s_messageRect;
	private static Rect s_titleRect;
	private static Rect s_fixedTitleRect;
	private static Rect s_dimmerRect;

	private static Rect s_firstRect;
	private static Rect s_secondRect;
	private static Rect s_singleRect;

	/// <summary>
	/// Rects actually drawn this frame; the tween methods move them between their resting rects and
	/// off-screen positions.
	/// </summary>
	private static Rect s_transitPopupRect;
	private static Rect s_transitMessageRect;
	private static Rect s_transitTitleRect;
	private static Rect s_transitFirstRect;
	private static Rect s_transitSecondRect;
	private static Rect s_transitSingleRect;

	private static Rect s_messageFullRect;
	private static Rect s_messageRightRect;
	private static Rect s_messageLeftRect;
	private static Rect s_transitMessageRightRect;
	private static Rect s_transitMessageLeftRect;

	private static Rect s_pointRect;

	/// <summary>
	/// Resting message rects built by SetMessage in the order left, right, main; the tween methods
	/// read them by those indices.
	/// </summary>
	private static Rect[] s_arrOffsetRects;

	private static int s_nMessageFontSize;
	private static int s_nHalfMessageFontSize;
	private static int s_nTitleFontSize;
	private static int s_nSmallButtonFontSize;
	private static int s_nLargeButtonFontSize;
	private static int s_nFixedTitleFontSize;
	private static float s_nTextOffset;

	/// <summary>
	/// Popup height minus twice the border, the unit most message rects are sized in.
	/// </summary>
	private static float s_nPopupRectHeightPadded;

	/// <summary>
	/// True from Show until the outro ends; it stays true while the popup slides out.
	/// </summary>
	private static bool s_bIsShowing;
	private static bool s_bIsHiding;
	private static bool s_bShowButtons = true;
	/// <summary>
	/// Set by ShowAssert and cleared by Show and Hide; while set, Show calls are ignored and
	/// GetFontSize returns a fixed size.
	/// </summary>
	private static bool s_bAssert;
	private static bool s_bShowCoinIcon;
	private static bool s_bShowLabelCoinIcon;
	private static bool s_bShowButtonCoinIcon;
	private static bool s_bAdjustPriceSize;
    /// <summary>
    /// Button index run by Y or Return; N runs 1 minus this index.
    /// </summary>
    private static int s_nDefaultIndex = 0;

	/// <summary>
	/// Both count down from ANIMATION_DURATION; at most one is above zero, and that one chooses the
	/// tween OnGUI runs.
	/// </summary>
	private static float s_fIntroTimer;
	private static float s_fOutroTimer;
	
	/// <summary>
	/// Remaining time for TIMED popups, lowered in Update by about 60 per second; at zero
	/// s_cbExpiration is queued and the popup hides.
	/// </summary>
	private static float s_fExpirationTimer;
	private static PopupCallback s_cbExpiration;
	private static bool s_bShowPieTimer;
    /// <summary>
    /// Set when the single button or the expiry fires, so a later click or expiry on the same popup
    /// does nothing; Show clears it.
    /// </summary>
    private static bool s_bButtonPressed = false;
	#endregion
	#region Instance variables
	// Text variables
	private string m_strTitle;
	/// <summary>
	/// Message strings and icons in the order they were passed; DrawMessage picks rects by how many
	/// of each there are.
	/// </summary>
	private List<string> m_arrMessage;
	private List<Texture2D> m_arrMessageIcons;
	private Texture2D[] m_arrPopupPictures;
	private string[] m_arrButtonStrings;

	// Callbacks
	private PopupCallback[] m_arrPopupCallbacks;
	/// <summary>
	/// Callback chosen by a button, key or expiry, run by OutroTween only after the popup is fully
	/// hidden.
	/// </summary>
	private PopupCallback m_cbQueued;

	// Styles
	private GUIStyle m_titleStyle;
	private GUIStyle m_messageStyle;
	private GUIStyle m_leftButtonStyle;
	private GUIStyle m_rightButtonStyle;
	private GUIStyle m_centerButtonStyle;
	private GUIStyle m_halfMessageStyle;
	private GUIStyle m_backgroundStyle;

	/// <summary>
	/// Last SetMessage arguments, kept so a screen resize can rebuild the text and styles.
	/// </summary>
	private object[] m_arrSetMessageParams;
	#endregion

	/// <summary>
	/// Null until a PopupManager has run Awake; the static Show and Hide methods go through this
	/// instance.
	/// </summary>
	public static PopupManager GetInstance()
	{
		return instance;
	}
	/// <summary>
	/// Sets up the singleton, loads the coin texture and builds the layout for the current screen;
	/// PurchaseManager.GetInstance() must already return an instance here.
	/// </summary>
	private void Awake()
	{
		// A second PopupManager destroys this component and leaves the first one in place.
		if (instance != null)
		{
			DestroyImmediate(this);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this);
		// Both coin icons share one texture from PurchaseManager, replacing any set in the
		// inspector.
		ButtonCoinIcon = MessageCoinIcon = PurchaseManager.GetInstance().GetCoinTexture(CoinSize.Small);
		// Per-icon cache filled on demand by TextureFromEnum, one slot per IconType entry.
		m_arrPopupPictures = new Texture2D[Enum.GetNames(typeof(IconType)).Length];
		ScreenResized(Screen.width, Screen.height);
	}
	public void Start()
	{
	}
	/// <summary>
	/// Builds a SPECIAL_BUY popup whose second button opens a SPECIAL_BUY2 popup.
	/// </summary>
	private void DebugPopups()
	{
		Show("", new object[] {IconType.CoinIcon, ("TXT_POPUP_BUYPACK1".L()+4000+"TXT_POPUP_BUYPACK2".L()+"$0.99?").NL(), ("TXT_POPUP_NEED".L()+750).NL()},
		new string[] {"CANCEL", "TXT_POPUP_BUY"},
		new PopupCallback[] {null,delegate {
			Show("Title".NL(), new object[] {IconType.CoinIcon,"","TXT_POPUP_WANT_COINSTORE"}, new string[] {"NO","YES"},new PopupCallback[2],1,PopupType.SPECIAL_BUY2);}},0,
			PopupType.SPECIAL_BUY);
	}
	/// <summary>
	/// Rebuilds every resting rect, GUIStyle and base font size from the screen size. Because the
	/// styles are new objects, the fonts sized by SetMessage are lost, so a visible popup is
	/// rebuilt at the end.
	/// </summary>
	public void ScreenResized( float screenWidth, float screenHeight )
	{
		// Constants dependent on the current screen size
		const float PADDING = 0.1f;
		// Border shrinks as the screen widens: 6000 / 1280 is about 4.69 pixels.
		float borderSize = 6000 / screenWidth;


		// Collapsed rect twice the screen height down, used as the start position before the first
		// tween step.
		s_pointRect = new Rect( screenWidth * 0.4f, 2 * screenHeight, screenWidth * 0.2f, screenHeight * 0.2f );

		// Full-width panel 0.55 of the screen high, starting at 0.1 of the height; on 1280x800
		// that gives y 80 and height 440.
		s_popupRect = new Rect( screenWidth * 0.0f, screenHeight * (0.2f - PADDING), screenWidth * 1f, screenHeight * 0.55f );

		// Buttons sit below the panel, offset by a fraction of its width; on 1280x800 the first is
		// at y 520 + 153.6 = 673.6, 614.4 wide and 79.2 high.
		s_firstRect =  new Rect( s_popupRect.x , s_popupRect.yMax + 0.12f * s_popupRect.width, s_popupRect.width * 0.48f, s_popupRect.height * 0.18f);
		s_secondRect = new Rect( s_firstRect.xMax + 0.02f * s_popupRect.width, s_popupRect.yMax + 0.12f * s_popupRect.width, s_popupRect.width * 0.51f, s_popupRect.height * 0.18f);
		s_singleRect = new Rect( s_popupRect.x, s_popupRect.yMax + 0.14f * s_popupRect.width, s_popupRect.width, s_popupRect.height * 0.18f);
		s_dimmerRect = new Rect( -10, -10, screenWidth + 20, screenHeight + 20);

		// On 1280x800 this is 440 - 2 × 4.69 ≈ 430.6.
		s_nPopupRectHeightPadded = s_popupRect.height - 2 * borderSize;
		// Title starts 3% down the panel, and the fixed copy lets Show restore the title rect for
		// each new popup.
		s_titleRect = s_fixedTitleRect = new Rect(s_popupRect.x + borderSize, s_popupRect.y + 0.03f * s_popupRect.height, s_popupRect.width - 2 * borderSize, s_popupRect.height * 0.25f - 2 * borderSize);
		// Message area starts just below the title, 1% of the padded height lower.
		s_nStartingY = s_titleRect.yMax + 0.01f * s_nPopupRectHeightPadded;
		s_messageRect = new Rect(s_titleRect.x, s_nStartingY, s_popupRect.width - 2 * borderSize, 0.5f * (s_nPopupRectHeightPadded));
		s_messageFullRect = new Rect( s_titleRect.x, s_nStartingY, s_popupRect.width - 2 * borderSize, 0.9f * s_nPopupRectHeightPadded);
		s_messageRightRect = new Rect(s_popupRect.center.x, s_nStartingY, 0.5f * s_nPopupRectHeightPadded, 0.4f * s_nPopupRectHeightPadded);
		s_messageLeftRect = new Rect(s_popupRect.center.x - 0.5f * s_nPopupRectHeightPadded, s_nStartingY, 0.5f * s_nPopupRectHeightPadded, 0.4f * s_nPopupRectHeightPadded);

		// Fresh styles on each resize; fonts, colors, borders and sizes below are set again on
		// them.
		m_messageStyle = new GUIStyle();
		m_titleStyle = new GUIStyle();
		m_leftButtonStyle = new GUIStyle();
		m_rightButtonStyle = new GUIStyle();
		m_centerButtonStyle = new GUIStyle();
		m_halfMessageStyle = new GUIStyle();
		m_backgroundStyle = new GUIStyle();

		// Font sizes
		float factor = screenHeight / 800f;
		// Base sizes scale with height from an 800 pixel reference: at 1080 high the factor is
		// 1.35 and the message size is (int)74.25 = 74.
		s_nMessageFontSize = (int) (55 * factor);
		s_nHalfMessageFontSize = (int) (35 * factor);
		s_nTitleFontSize = (int) (75 * factor);
		s_nFixedTitleFontSize = s_nTitleFontSize;
		s_nSmallButtonFontSize = (int) (60 * factor);
		s_nLargeButtonFontSize = (int) (70 * factor);

		// Fonts
		m_messageStyle.font = MessageFont;
		m_halfMessageStyle.font = m_centerButtonStyle.font = m_rightButtonStyle.font = m_leftButtonStyle.font = m_titleStyle.font = TitleFont;

		// Alignments
		m_messageStyle.alignment = m_titleStyle.alignment = m_halfMessageStyle.alignment = m_centerButtonStyle.alignment = m_rightButtonStyle.alignment = m_leftButtonStyle.alignment = TextAnchor.MiddleCenter;

		// Word wraps
		m_messageStyle.wordWrap = m_titleStyle.wordWrap = m_halfMessageStyle.wordWrap = m_centerButtonStyle.wordWrap = m_rightButtonStyle.wordWrap = m_leftButtonStyle.wordWrap = true;

		// Text colors
		m_messageStyle.normal.textColor = m_titleStyle.normal.textColor = m_leftButtonStyle.normal.textColor = m_rightButtonStyle.normal.textColor = m_halfMessageStyle.normal.textColor = m_centerButtonStyle.normal.textColor = Color.white;
		m_rightButtonStyle.hover.textColor = m_rightButtonStyle.active.textColor = Color.white;
		m_leftButtonStyle.hover.textColor = m_leftButtonStyle.active.textColor = Color.white;
		m_centerButtonStyle.hover.textColor = m_centerButtonStyle.active.textColor = Color.white;

		// Backgrounds
		float pixels = 10f*screenHeight/800;
		// Border slices also scale with height: 10 pixels at 800 high, 13 at 1080.
		m_backgroundStyle.border.left = m_backgroundStyle.border.right = m_backgroundStyle.border.top = m_backgroundStyle.border.bottom = (int) (pixels);
		
		// Left
		m_leftButtonStyle.normal.background = ButtonSecondary;
		m_leftButtonStyle.active.background = m_leftButtonStyle.hover.background = ButtonSecondaryPressed;
		pixels = 5f*screenHeight/800;
		m_leftButtonStyle.border.top = m_leftButtonStyle.border.right = m_leftButtonStyle.border.bottom = m_leftButtonStyle.border.left = (int) (pixels);
		
		// Center
		m_centerButtonStyle.normal.background = ButtonLarge;
		m_centerButtonStyle.active.background = m_centerButtonStyle.hover.background = ButtonLargePressed;
		pixels = 5f*screenHeight/800;
		m_centerButtonStyle.border.left = m_centerButtonStyle.border.top = m_centerButtonStyle.border.bottom = m_centerButtonStyle.border.right = (int) (pixels);
		pixels = 5f*screenHeight/800;
		m_centerButtonStyle.padding.left = m_centerButtonStyle.padding.top = m_centerButtonStyle.padding.bottom = m_centerButtonStyle.padding.right = (int) (pixels);

		// Right
		m_rightButtonStyle.normal.background = ButtonMain;
		m_rightButtonStyle.active.background = m_rightButtonStyle.hover.background = ButtonMainPressed;
		pixels = 5f*screenHeight/800;
		m_rightButtonStyle.border.left = m_rightButtonStyle.border.top = m_rightButtonStyle.border.right = m_rightButtonStyle.border.bottom = (int) (pixels);

		// Scaling fonts
		factor = 40f * screenHeight / 800;
		// Button text is 40 at 800 high and 54 at 1080, and it applies to all three button styles.
		m_centerButtonStyle.fontSize = m_rightButtonStyle.fontSize = m_leftButtonStyle.fontSize = (int) (factor);

		// Reapplies the saved text so font sizes and offset rects match the new styles.
		if (s_bIsShowing)
			SetMessage();
	}


	/// <summary>
	/// Per frame while showing: advances the TIMED countdown and handles the Y, Return and N keys.
	/// </summary>
	private void Update()
	{
		if (s_bIsShowing)
		{
			// The countdown only runs while the pie timer is visible, so a hidden timer also
			// freezes expiry.
			if(s_fExpirationTimer > 0 && s_bShowPieTimer)
			{
				// Passes elapsed time, the full delay minus what remains, which SetPieTimer turns
				// into disk angles.
				SetPieTimer(ConstantManager.POPUP_EXPIRATION_DELAY - s_fExpirationTimer);
				// Scaled so one second lowers the timer by about 60 whatever the frame rate.
				s_fExpirationTimer -= Time.smoothDeltaTime*60f;

				if(s_fExpirationTimer <= 0)
				{
					HidePieTimer();
					// Expiry only queues its callback if no button has fired yet, and
					// s_cbExpiration is cleared so it can fire once.
					if(s_cbExpiration != null && !s_bButtonPressed)
					{
                        s_bButtonPressed = true;
						m_cbQueued = s_cbExpiration;
						s_cbExpiration = null;
						Hide();
					}
				}
			}
			// Keys go through Execute, which ignores them once hiding has begun; they work for
			// every popup, asserts included.
			if( Input.GetKeyDown( KeyCode.Y ) || Input.GetKeyDown( KeyCode.Return ) )
			{
				Execute(s_nDefaultIndex);
			}
			// With default index 1 this runs button 0, and with default 0 it runs button 1.
			if( Input.GetKeyDown( KeyCode.N ) )
			{
				Execute(1-s_nDefaultIndex);
			}
		}
	}

	/// <summary>
	/// Draws the popup at popup depth each GUI pass; the timer state decides whether this pass
	/// slides in, slides out or uses resting rects.
	/// </summary>
	private void OnGUI()
	{
		if (s_bIsShowing)
		{
			Color fade = Color.clear;
			Color dimmerColor = new Color(0, 0, 0, 0.75f);
			GUI.depth = (int)ConstantManager.GUIDepth.POPUP;
			// Dimmer alpha follows the tween: with the intro timer at 20 of 40 it is (1 - 0.5) ×
			// 0.75 = 0.375, and the outro reverses it.
			if (s_fIntroTimer > 0)
			{
				IntroTween();
				dimmerColor.a = (1 - s_fIntroTimer/ANIMATION_DURATION) * 0.75f;
			}
			else if (s_fOutroTimer > 0)
			{
				OutroTween();
				dimmerColor.a = s_fOutroTimer/ANIMATION_DURATION * 0.75f;
			}
			else
			{
				// fade stays clear during either tween and becomes white once the popup rests.
				fade = Color.white;
				NoTween();
			}
			
			// Input blocker
			GUI.color = dimmerColor;
			// Drawn slightly larger than the screen behind the panel.
			GUI.DrawTexture(s_dimmerRect, Dimmer);
			
			// Background
			Color tempColor = ConstantManager.BK_COLORS[0];
			// Panel tint takes the first background color with alpha forced to 1.
			GUI.color = new Color(tempColor.r, tempColor.g, tempColor.b, 1f);
			
			GuiManager.ShadowTexture(s_transitPopupRect, PopupBackground, GuiManager.ShadowType.Big, ScaleMode.ScaleToFit);
			GUI.color = fade;
			
			// Message
			DrawMessage();
			
			// Button colors
			if(s_bShowButtons)
				DrawButtons(fade);

			// Timer sits at the left message rect moved up by 7% of the screen height; the disks
			// are moved to its center every pass, so they follow the tween.
			if(s_bShowPieTimer)
			{
				Rect timerRect = s_transitMessageLeftRect.Move(new Vector2(0, -Screen.height*0.07f));
				GUI.color = SkinManager.GetColor("ui",0);
				GuiManager.ShadowTexture(timerRect, TimerContour, GuiManager.ShadowType.Small, ScaleMode.ScaleToFit);
				DiskLeft.transform.position = DiskRight.transform.position = timerRect.center;
			}
		}
	}
	/// <summary>
	/// Eases each of xMin, yMin, width and height from rect toward target. Elapsed time is
	/// ANIMATION_DURATION minus timer, so a timer of 40 gives 0 elapsed and a timer of 0 gives 40.
	/// </summary>
	private Rect TweenRect(Rect rect, Rect target, float timer, bool animateOut)
	{
        Util.AnimationFunction func = !animateOut ? Util.EaseInOut : Util.EaseInOut;

        // Arguments go in the order elapsed, start value, change, total duration.
        return new Rect(
            func(ANIMATION_DURATION - timer, rect.xMin, target.xMin - rect.xMin, ANIMATION_DURATION),
            func(ANIMATION_DURATION - timer, rect.yMin, target.yMin - rect.yMin, ANIMATION_DURATION),
            func(ANIMATION_DURATION - timer, rect.width, target.width - rect.width, ANIMATION_DURATION),
            func(ANIMATION_DURATION - timer, rect.height, target.height - rect.height, ANIMATION_DURATION)
            );
	}
	/// <summary>
	/// Slides every drawn rect from its resting rect moved by -Screen.width on x back to rest.
	/// </summary>
	private void IntroTween()
	{
		s_transitFirstRect = TweenRect(s_firstRect.Move(new Vector2(-Screen.width, 0)), s_firstRect, s_fIntroTimer, false);
		s_transitSecondRect = TweenRect(s_secondRect.Move(new Vector2(-Screen.width, 0)), s_secondRect, s_fIntroTimer, false);
		s_transitSingleRect = TweenRect(s_singleRect.Move(new Vector2(-Screen.width, 0)), s_singleRect, s_fIntroTimer, false);

		s_transitPopupRect = TweenRect(s_popupRect.Move(new Vector2(-Screen.width, 0)), s_popupRect, s_fIntroTimer, false);
		s_transitTitleRect = TweenRect(s_titleRect.Move(new Vector2(-Screen.width, 0)), s_titleRect, s_fIntroTimer, false);
		// Offset rects exist only after SetMessage has run, hence the null check.
		if (s_arrOffsetRects != null)
		{
			s_transitMessageLeftRect = TweenRect(s_arrOffsetRects[0].Move(new Vector2(-Screen.width, 0)), s_arrOffsetRects[0], s_fIntroTimer, false);
			s_transitMessageRightRect = TweenRect(s_arrOffsetRects[1].Move(new Vector2(-Screen.width, 0)), s_arrOffsetRects[1], s_fIntroTimer, false);
			s_transitMessageRect = TweenRect(s_arrOffsetRects[2].Move(new Vector2(-Screen.width, 0)), s_arrOffsetRects[2], s_fIntroTimer, false);
		}
		// At a steady frame rate the ratio is about 60 and clamps to 1, so the intro lasts about
		// 40 OnGUI calls; a falling smoothed delta makes steps smaller.
		s_fIntroTimer -= Mathf.Clamp01(60f*Time.smoothDeltaTime / Time.deltaTime);
	}
	/// <summary>
	/// Slides every rect from rest toward rest moved by +Screen.width on x, then tears the popup
	/// down when the timer runs out.
	/// </summary>
	private void OutroTween()
	{
		s_transitFirstRect = TweenRect(s_firstRect, s_firstRect.Move(new Vector2(Screen.width, 0)), s_fOutroTimer, true);
		s_transitSecondRect = TweenRect(s_secondRect, s_secondRect.Move(new Vector2(Screen.width, 0)), s_fOutroTimer, true);
		s_transitSingleRect = TweenRect(s_singleRect, s_singleRect.Move(new Vector2(Screen.width, 0)), s_fOutroTimer, true);

		s_transitPopupRect = TweenRect(s_popupRect, s_popupRect.Move(new Vector2(Screen.width, 0)), s_fOutroTimer, true);
		s_transitTitleRect = TweenRect(s_titleRect, s_titleRect.Move(new Vector2(Screen.width, 0)), s_fOutroTimer, true);
		if (s_arrOffsetRects != null)
		{
			s_transitMessageLeftRect = TweenRect(s_arrOffsetRects[0], s_arrOffsetRects[0].Move(new Vector2(Screen.width, 0)), s_fOutroTimer, false);
			s_transitMessageRightRect = TweenRect(s_arrOffsetRects[1], s_arrOffsetRects[1].Move(new Vector2(Screen.width, 0)), s_fOutroTimer, false);
			s_transitMessageRect = TweenRect(s_arrOffsetRects[2], s_arrOffsetRects[2].Move(new Vector2(Screen.width, 0)), s_fOutroTimer, false);
		}
		s_fOutroTimer -= Mathf.Clamp01(60f*Time.smoothDeltaTime / Time.deltaTime);
		// Flags are cleared and the object deactivated before the callback runs, so a callback
		// that calls Show starts a fresh popup that isn't undone here.
		if (s_fOutroTimer <= 0f)
		{
			s_bIsShowing = false;
			s_bIsHiding = false;
			s_bShowButtons = false;
			instance.gameObject.SetActive(false);
			// The callback runs before the field is cleared, so one it sets during its own run is
			// cleared too.
			if (m_cbQueued != null)
			{
				m_cbQueued();
				m_cbQueued = null;
			}
		}
	}
	/// <summary>
	/// Resting layout once no tween runs; a popup that is not showing collapses to the off-screen
	/// point.
	/// </summary>
	private void NoTween()
	{
		s_transitFirstRect = s_bIsShowing ? s_firstRect : s_pointRect;
		s_transitSecondRect = s_bIsShowing ? s_secondRect : s_pointRect;
		s_transitSingleRect = s_bIsShowing ? s_singleRect : s_pointRect;
		s_transitPopupRect = s_bIsShowing ? s_popupRect : s_pointRect;
		s_transitTitleRect = s_bIsShowing ? s_titleRect : s_pointRect;
		if (s_arrOffsetRects != null)
		{
			s_transitMessageLeftRect = s_bIsShowing ? s_arrOffsetRects[0] : s_pointRect;
			s_transitMessageRightRect = s_bIsShowing ? s_arrOffsetRects[1] : s_pointRect;
			s_transitMessageRect = s_bIsShowing ? s_arrOffsetRects[2] : s_pointRect;
		}
	}
	/// <summary>
	/// Draws the title, then the message strings and icons; where each goes depends on the icon
	/// count, the string count and the popup type.
	/// </summary>
	private void DrawMessage()
	{
		// Nothing at all, not even the title, is drawn when there are neither strings nor icons.
		if ((m_arrMessage == null || m_arrMessage.Count == 0) && (m_arrMessageIcons == null || m_arrMessageIcons.Count == 0))
			return;

		// Save color for later
		Color oldColor = GUI.color;
		// Setup colors
		Color mainColor = SkinManager.GetColor("ui",0);
		// Secondary color falls back to white when the skin has no third ui color.
		Color secondaryColor = SkinManager.HasColor("ui",2)? SkinManager.GetColor("ui",2) : Color.white;
		
		GUI.color = Color.white;

		// Title
		GUI.Label(s_transitTitleRect, new GUIContent(m_strTitle), m_titleStyle);
		
		// Labels
		if (s_objType == PopupType.TIMED)
		{
			// TIMED popups draw only the title; the color set here stays in effect until
			// DrawButtons resets it to white.
			GUI.color = SkinManager.GetColor("ui",1);
			return;
		}
		else
		{
			GUI.color = secondaryColor;
			// && binds tighter than ||, so this text-only branch runs when icons are null, or when
			// there are none and the type is not ACHIEVEMENT; an icon-less ACHIEVEMENT takes the
			// icon branch and draws only text.
			if (m_arrMessageIcons == null || m_arrMessageIcons.Count == 0 && s_objType != PopupType.ACHIEVEMENT)
			{
				// Text only: one string goes in the main rect, two split into left and main, three
				// into left, right and main; four or more draw nothing.
				switch (m_arrMessage.Count)
				{
				case 0:
					break;
				case 1:
					GUI.Label(s_transitMessageRect, new GUIContent(m_arrMessage[0]), m_messageStyle);
					break;
				// The first string goes in the left half rect, with the coin icon when any string
				// had the coin prefix.
				case 2:
					GUI.Label(s_transitMessageRect, new GUIContent(m_arrMessage[1]), m_messageStyle);
					GUI.color = s_bShowLabelCoinIcon? mainColor : secondaryColor;
					GUI.Label(s_transitMessageLeftRect, s_bShowLabelCoinIcon? new GUIContent(m_arrMessage[0], MessageCoinIcon) : new GUIContent(m_arrMessage[0]), m_halfMessageStyle); 
					break;
				// The middle string is the one shown with the coin icon, in the right rect.
				case 3:
					GUI.Label(s_transitMessageLeftRect, new GUIContent(m_arrMessage[0]), m_halfMessageStyle);
					GUI.Label(s_transitMessageRect, new GUIContent(m_arrMessage[2]), m_messageStyle);
					GUI.color = s_bShowLabelCoinIcon? mainColor : secondaryColor;
					GUI.Label(s_transitMessageRightRect, s_bShowLabelCoinIcon? new GUIContent(m_arrMessage[1], MessageCoinIcon) : new GUIContent(m_arrMessage[1]), m_halfMessageStyle); 
					break;
				default:
					break;
				}

			}
			else
			{
				// Icons keep their own colors for these types and are tinted with the skin color
				// for the rest.
				GUI.color = ((s_objType == PopupType.SELLSHEET || s_objType == PopupType.IMAGE_AND_TEXT_UNCOLORED || s_objType == PopupType.SPECIAL_BUY || s_objType == PopupType.SPECIAL_BUY2 || s_objType == PopupType.ACHIEVEMENT)? Color.white : mainColor);
				switch(m_arrMessageIcons.Count)
				{
				// A lone icon takes the main rect when there is no text, otherwise the left rect
				// beside it.
				case 1:
					if (m_arrMessage.Count == 0)
					{
						GuiManager.ShadowTexture(s_transitMessageRect, m_arrMessageIcons[0], GuiManager.ShadowType.Small, ScaleMode.ScaleToFit);
					}
					else
					{
						GuiManager.ShadowTexture(s_transitMessageLeftRect, m_arrMessageIcons[0], GuiManager.ShadowType.Small, ScaleMode.ScaleToFit);	
					}
					break;
				// Three or more icons draw none.
				case 2:
					GuiManager.ShadowTexture(s_transitMessageLeftRect, m_arrMessageIcons[0], GuiManager.ShadowType.Small, ScaleMode.ScaleToFit);
					GuiManager.ShadowTexture(s_transitMessageRightRect, m_arrMessageIcons[1], GuiManager.ShadowType.Small, ScaleMode.ScaleToFit);
					break;
				default:
						break;
				}
				
				GUI.color = secondaryColor;
				switch(m_arrMessage.Count)
				{
				case 0:
					break;
				case 1:
					GUI.Label(s_transitMessageRect, new GUIContent(m_arrMessage[0]), m_messageStyle);
					break;
				// The first string is drawn as a price in the right rect at a size set by its
				// length, and the second in the main rect.
				case 2:
					SetMessagePriceFontsize();
					if (s_bShowLabelCoinIcon)
					{
						Color temp = GUI.color;
						GUI.color = Color.white;
						// Coin icon is nudged left by 10% of the rect width and drawn untinted.
						GUI.Label(s_transitMessageRightRect.Move(new Vector2(-s_transitMessageRightRect.width * 0.1f, 0)), MessageCoinIcon, m_halfMessageStyle);
						GUI.color = temp;
					}
					GUI.Label(s_transitMessageRightRect, m_arrMessage[0], m_halfMessageStyle);
					GUI.Label(s_transitMessageRect, new GUIContent(m_arrMessage[1]), m_messageStyle);
					break;
				default:
						break;
				}
			}
		}

		// Restore old color
		GUI.color = oldColor;

		// Two extra coin icons at positions worked out from the resting panel, not the tween
		// rects, so they don't slide. This needs at least two strings, both non-empty, since their
		// lengths are divisors.
		if (s_objType == PopupType.SPECIAL_BUY)
		{
			// Screen.width / 320 is integer division: at 1280 wide it is 4, giving -15; with a
			// 16-character second string the last term is 0, so x = 0 + 704 - 15 = 689.
			GUI.DrawTexture(new Rect(s_popupRect.x + s_popupRect.width*0.55f - (Screen.width / 320 - 1) * 5f + (16.0f/m_arrMessage[1].Length - 1)*60f,
			                         s_popupRect.y + Screen.height*0.15f - (1f - Screen.height / 910f)*25f, 
			                         s_popupRect.width*0.047f,
			                         s_popupRect.width*0.047f),MessageCoinIcon);
			GUI.DrawTexture(new Rect(s_popupRect.x + s_popupRect.width*0.64f - (Screen.width / 320 - 1) * 10f + (33.0f/m_arrMessage[0].Length - 1)*190f,
			                         s_popupRect.y + Screen.height*0.422f - (1f - Screen.height / 910f)*10f, 
			                         s_popupRect.width*0.06f,
			                         s_popupRect.width*0.06f),MessageCoinIcon);
		}


	}
	/// <summary>
	/// Draws one or two buttons from m_arrButtonStrings; other counts draw none. The button is
	/// drawn before the pressed flag is checked, so it stays visible after a press.
	/// </summary>
	private void DrawButtons(Color fade)
	{
		if (m_arrButtonStrings == null)
			return;
		
		GUI.color = Color.white;
		// A single button fills the single rect; it is the only path here that hides the pie timer
		// and sets s_bButtonPressed.
		if (m_arrButtonStrings.Length == 1)
		{
			GUI.backgroundColor = ConstantManager.COLORS[0];
			// Coin icon appears only when the last button string carried the coin prefix.
			if (GUI.Button(s_transitSingleRect, s_bShowButtonCoinIcon? new GUIContent(m_arrButtonStrings[0], ButtonCoinIcon) : new GUIContent(m_arrButtonStrings[0]), m_leftButtonStyle) && !s_bButtonPressed)
			{
				HidePieTimer();
                s_bButtonPressed = true;
				Execute(0);
			}
		}
		else if (m_arrButtonStrings.Length == 2)
		{
			// TIMED shows only the second button, centered in the single rect with the large
			// style.
			bool alone = s_objType == PopupType.TIMED;
			if (!alone)
			{
				GUI.backgroundColor = ConstantManager.COLORS[0];
				if (GuiManager.ShadowButton(s_transitFirstRect, new GUIContent(m_arrButtonStrings[0]), m_leftButtonStyle, GuiManager.ShadowType.Big) && !s_bButtonPressed)
					Execute(0);
			}
			GUI.backgroundColor = ConstantManager.COLORS[0];
			if (GuiManager.ShadowButton(alone? s_transitSingleRect : s_transitSecondRect, s_bShowButtonCoinIcon? new GUIContent(m_arrButtonStrings[1], ButtonCoinIcon) : new GUIContent(m_arrButtonStrings[1]), alone? m_centerButtonStyle : m_rightButtonStyle, GuiManager.ShadowType.Big) && !s_bButtonPressed)
				Execute(1);
		}
	}
	/// <summary>
	/// Runs the default button as if Y or Return were pressed; needs an existing instance.
	/// </summary>
	public static void ExecuteDefault()
	{
		instance.Execute( s_nDefaultIndex );
	}
	/// <summary>
	/// Starts hiding and queues the callback at index, if there is one; once hiding has begun,
	/// later calls do nothing, so each popup runs at most one button callback.
	/// </summary>
	private void Execute(int index)
	{
		if (s_bIsHiding)
			return;
		Hide();
		// A missing or null callback just hides the popup, so Show with fewer callbacks than
		// buttons is allowed.
		if (m_arrPopupCallbacks != null && m_arrPopupCallbacks.Length > index && m_arrPopupCallbacks[index] != null)
			m_cbQueued = m_arrPopupCallbacks[index];
	}
	/// <summary>
	/// Sets title, one message line, buttons and callbacks without formatting or layout.
	/// </summary>
	private void SetAssertTexts(string title, string message, string[] buttons, PopupCallback[] callbacks)
	{
		m_strTitle = title;
		m_arrPopupCallbacks = callbacks;
		m_arrMessage = new List<string>();
		m_arrMessage.Add(message);
		m_arrButtonStrings = buttons;
	}
	/// <summary>
	/// Replays the last SetMessage call, used after a resize; does nothing before the first popup.
	/// </summary>
	private void SetMessage()
	{
		if (m_arrSetMessageParams != null)
			SetMessage((string)m_arrSetMessageParams[0], (object[])m_arrSetMessageParams[1], (string[])m_arrSetMessageParams[2], (PopupCallback[])m_arrSetMessageParams[3]);
	}
	/// <summary>
	/// Sorts message items into strings and icons, formats them, rebuilds the offset rects from the
	/// current layout and sizes the fonts. Strings go through L() and FormatText; enums become
	/// cached icons, textures are kept, other objects are dropped.
	/// </summary>
	private void SetMessage(string title, object[] message, string[] buttons, PopupCallback[] callbacks)
	{
		// The raw arguments are stored before formatting so a replay formats them again from
		// scratch.
		m_arrSetMessageParams = new object[4] {title, message, buttons, callbacks};
		// Coin flags start false and are set again below by each string and button.
		s_bShowButtonCoinIcon = s_bShowLabelCoinIcon = false;
		m_strTitle = title.L();
		m_arrPopupCallbacks = callbacks;
		m_arrMessage = new List<string>();
		m_arrMessageIcons = new List<Texture2D>();
		// message and buttons must be non-null; the loops read their Length.
		for (int i = 0; i < message.Length; i++)
		{
			if (message[i] is string)
			{
				string messageStr = message[i] as string;
				messageStr = FormatText(messageStr.L());
				// Once a string has the coin prefix the label flag stays true: for "abc", "c|100",
				// "xyz" it goes false, true, true.
				if (m_arrMessage.Count == 0 || !s_bShowLabelCoinIcon)
					s_bShowLabelCoinIcon = s_bShowCoinIcon;
				m_arrMessage.Add(messageStr);
			}
			else if (message[i] is Enum)
			{
				// Any Enum is cast to IconType and loaded through the icon cache.
				m_arrMessageIcons.Add(TextureFromEnum((IconType) message[i]));
			}
			else if (message[i] as Texture2D != null)
			{
				// The test uses Unity's overloaded null check, so destroyed textures are skipped
				// as well as non-textures.
				m_arrMessageIcons.Add(message[i] as Texture2D);
			}
		}
		int newlineCount = m_arrMessage.Count > 0 ? m_arrMessage[m_arrMessage.Count - 1].Split('\n').Length : 0;
		s_nTextOffset = 0;
		s_arrOffsetRects = new Rect[] {
			new Rect(s_messageLeftRect.x, s_messageLeftRect.y + s_nTextOffset * 0.2f, s_messageLeftRect.width, s_messageLeftRect.height),
			new Rect(s_messageRightRect.x, s_messageRightRect.y + s_nTextOffset * 0.2f, s_messageRightRect.width, s_messageRightRect.height),
			new Rect(s_messageRect.x, s_messageRect.y + s_nTextOffset * 0.4f, s_messageRect.width, s_messageRect.height)};

		// The main style is sized by the last string and the half style by the first, which are
		// the same string when there is one.
		if (m_arrMessage.Count > 0)
		{
			m_messageStyle.fontSize = GetFontSize(m_arrMessage[m_arrMessage.Count - 1], s_nMessageFontSize, null);
			m_halfMessageStyle.fontSize = GetFontSize(m_arrMessage[0], s_nHalfMessageFontSize, null);
		}

		m_titleStyle.fontSize = GetFontSize(m_strTitle, s_nTitleFontSize, null);

		// Buttons are formatted the same way, and the button coin flag follows the last one: "NO",
		// "c|100" turns it on, while "c|100", "NO" leaves it off.
		m_arrButtonStrings = new string[buttons.Length];
		for (int i = 0; i < buttons.Length; i++)
        {
            m_arrButtonStrings[i] = FormatText(buttons[i].L());
            s_bShowButtonCoinIcon = s_bShowCoinIcon;
        }

		m_messageStyle.padding.top = m_messageStyle.padding.bottom = 0;
		// Half-size text gets vertical padding when fewer than two icons were passed: 30 at 800
		// high, 30*1080/800 = 40 in integer math at 1080.
		m_halfMessageStyle.padding.top = m_halfMessageStyle.padding.bottom = (s_bAdjustPriceSize && s_objType != PopupType.ACHIEVEMENT) ? 30*Screen.height/800 : 0;
        
	}
	/// <summary>
	/// Returns the icon for type, loading it once and caching it; an index past the cache gives
	/// null.
	/// </summary>
	private Texture2D TextureFromEnum(IconType type)
	{	
		if ((int)type < m_arrPopupPictures.Length)
		{
			if (m_arrPopupPictures[(int)type] == null)
			{
				// The timer icon reuses the assigned TimerContour instead of loading a resource.
				if (type == IconType.TimerIcon)
				{
					m_arrPopupPictures[(int)type] = TimerContour;
				}
				else
				{
					// For CoinIcon this loads "popup_icons/CoinIcon"; a failed load caches null,
					// so it is tried again next time.
					string iconName = "popup_icons/" + Enum.GetName(typeof(IconType), type);
					m_arrPopupPictures[(int)type] = Resources.Load<Texture2D>(iconName);
				}
			}
			return m_arrPopupPictures[(int)type];
		}
		return null;
	}
	/// <summary>
	/// Shows a message at once, with no intro, and only when nothing else is showing. Until Hide it
	/// blocks Show, keeps the previous layout type and uses the fixed font size from GetFontSize.
	/// </summary>
	public static void ShowAssert(string title, string message, string[] buttons, PopupCallback[] callbacks)
	{
		if (s_bIsShowing)
		{
			return;
		}
		s_fIntroTimer = 0;
		s_fOutroTimer = 0;
		s_bShowButtons = true;
		s_bIsShowing = true;
		s_bAssert = true;
		instance.gameObject.SetActive(true);
		instance.SetMessage(title.NL(), new object[] {message.NL()}, buttons, callbacks);
	}
	/// <summary>
	/// No buttons: only the keys, ExecuteDefault or Hide can dismiss it.
	/// </summary>
	public static void Show(string title, string message)
	{
		Show(title, message, new string[0], new PopupCallback[0]);
	}
	public static void Show(string title, string message, string button, PopupCallback callback)
	{
		Show(title, message, new string[] {button}, new PopupCallback[] {callback});
	}
	/// <summary>
	/// These shorter overloads pass default index 1, so Y or Return runs the second button.
	/// </summary>
	public static void Show(string title, string message, string[] buttons, PopupCallback[] callbacks)
	{
		Show(title, new object[] {message}, buttons, callbacks, 1);
	}
	public static void Show(string title, object[] message, string[] buttons, PopupCallback[] callbacks)
	{
		Show(title, message, buttons, callbacks, 1);
	}
    public static void Show(string title, object[] message, string[] buttons, PopupCallback[] callbacks, int defaultIndex)
    {
        Show(title, message, buttons, callbacks, defaultIndex, PopupType.DEFAULT);
    }
    /// <summary>
    /// Main entry: picks the layout for type, resets timers and flags, formats the content and
    /// starts the intro. Calls made while an assert is up are ignored after the sound plays.
    /// </summary>
    public static void Show(string title, object[] message, string[] buttons, PopupCallback[] callbacks, int defaultIndex = 0, PopupType type = PopupType.DEFAULT)
	{
        if (SoundManager.GetInstance() != null)
        {
            SoundManager.GetInstance().PlaySound("swoosh_in");
        }
		// Only asserts block Show; a popup already showing is replaced in place.
		if(s_bAssert)
			return;

		s_fExpirationTimer = 0;
		s_cbExpiration = null;
        s_bButtonPressed = false;

		float popupBorder = s_popupRect.width * 0.01f;
		instance.HidePieTimer();
		// FUNNY_TEXTS and TIMED scale the title font, so the base size is restored for every
		// popup.
		s_titleRect = s_fixedTitleRect;
		s_nTitleFontSize = s_nFixedTitleFontSize;

        // Counts enum and texture items, which the price layouts and the half-text padding check
        // against 2.
        int iconsInText = 0;
        for (int i = 0; i < message.Length; i++)
        {
            if (message[i] is Enum || message[i] as Texture2D != null)
            {
                iconsInText++;
            }
        }
        s_bAdjustPriceSize = iconsInText < 2;
		
		s_objType = type;
		// Each case rewrites the static message rects, and they keep those values until the next
		// Show or resize.
		switch (s_objType)
		{
		case PopupType.SELLSHEET:
			// SELLSHEET stretches all three message rects over the whole screen.
			s_messageRightRect = s_messageLeftRect = s_messageRect = new Rect(0, 0, Screen.width, Screen.height);
			break;
		case PopupType.FACEBOOK_INVITE:
			s_messageLeftRect = new Rect(s_popupRect.x + s_nPopupRectHeightPadded * 0.1f, s_nStartingY + s_messageFullRect.height * 0.2f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f);
			s_messageRightRect = new Rect(s_messageLeftRect.xMax + s_nPopupRectHeightPadded * 0.05f, s_messageLeftRect.y, s_messageFullRect.xMax - (s_messageLeftRect.xMax + s_nPopupRectHeightPadded * 0.05f), s_messageLeftRect.height);
			float maxY = Mathf.Max(s_messageLeftRect.yMax, s_messageRightRect.yMax);
			s_messageRect = new Rect(s_popupRect.x + popupBorder, maxY, s_popupRect.width - 2 * popupBorder, s_messageFullRect.yMax - maxY);
			break;
		case PopupType.PUSH_NOTIFICATION:
			s_messageLeftRect = new Rect(s_popupRect.x + popupBorder, s_nStartingY + s_nPopupRectHeightPadded * 0.1f, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded * 0.1f);
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_messageLeftRect.yMax + 0.05f * s_nPopupRectHeightPadded, s_popupRect.width - 2 * popupBorder, s_messageFullRect.yMax - (s_messageLeftRect.yMax + s_nPopupRectHeightPadded * 0.05f));
			s_messageRightRect = new Rect();
			break;
		case PopupType.ACHIEVEMENT:
			s_messageLeftRect = new Rect(s_popupRect.center.x - s_nPopupRectHeightPadded * 0.175f, s_nStartingY + s_nPopupRectHeightPadded * 0.01f, s_nPopupRectHeightPadded * 0.35f, s_nPopupRectHeightPadded * 0.35f);
			s_messageRightRect = new Rect(s_popupRect.x + popupBorder, s_messageLeftRect.yMax + s_nPopupRectHeightPadded * 0.01f, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded * 0.12f);
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_messageRightRect.yMax, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded * 0.4f);
			break;
		case PopupType.IMAGE_AND_TEXT:
		case PopupType.IMAGE_AND_TEXT_UNCOLORED:
			s_messageLeftRect = new Rect(s_popupRect.center.x - s_popupRect.width *0.5f, s_popupRect.center.y - s_popupRect.height * 0.28f, s_popupRect.width, s_popupRect.height * 0.5f);
			s_messageRect = new Rect(s_popupRect.center.x - s_popupRect.width * 0.5f, s_popupRect.center.y + s_popupRect.height * 0.2f, s_popupRect.width, s_popupRect.height * 0.28f );
			s_messageRightRect = new Rect();
			break;
		case PopupType.BIG_IMAGE_WITH_TEXT:
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_nStartingY + 0.47f*s_nPopupRectHeightPadded, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded*0.35f);
			s_messageRightRect = new Rect(s_popupRect.center.x + s_nPopupRectHeightPadded * 0.02f, s_nStartingY, s_nPopupRectHeightPadded * 0.45f, s_nPopupRectHeightPadded * 0.45f);
			// With fewer than two icons the left image spans the panel width; with two it shrinks
			// to a square beside the right one.
			s_messageLeftRect = iconsInText < 2 ? new Rect(s_popupRect.x + popupBorder, s_nStartingY, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded * 0.45f) : new Rect(s_popupRect.center.x - s_nPopupRectHeightPadded * 0.47f, s_nStartingY, s_nPopupRectHeightPadded * 0.45f, s_nPopupRectHeightPadded * 0.45f);
			break;
		case PopupType.IMAGES_AND_TEXT:
		case PopupType.WITH_VIDEO:
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_nStartingY + 0.35f*s_nPopupRectHeightPadded, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded*0.6f);
			s_messageRightRect = new Rect(s_popupRect.center.x + s_nPopupRectHeightPadded * 0.04f, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f);
			s_messageLeftRect = new Rect(s_popupRect.center.x - s_nPopupRectHeightPadded * 0.34f, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f);
			break;
		case PopupType.IMAGE_AND_PRICE:
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_nStartingY + 0.35f*s_nPopupRectHeightPadded, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded*0.6f);
			s_messageRightRect = s_bAdjustPriceSize? 
				new Rect(s_popupRect.center.x, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.4f, s_nPopupRectHeightPadded * 0.3f):
				new Rect(s_popupRect.center.x + s_nPopupRectHeightPadded * 0.04f, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f);
			s_messageLeftRect = s_bAdjustPriceSize?
				new Rect(s_popupRect.center.x - s_nPopupRectHeightPadded * 0.4f, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f):
			  	new Rect(s_popupRect.center.x - s_nPopupRectHeightPadded * 0.34f, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f);
			break;
		case PopupType.TEXT_AND_PRICE:
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_nStartingY + 0.25f*s_nPopupRectHeightPadded, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded*0.6f);
			s_messageRightRect = s_bAdjustPriceSize? 
				new Rect(s_popupRect.center.x - 0.3f * s_nPopupRectHeightPadded, s_nStartingY + s_nPopupRectHeightPadded * 0.06f, s_nPopupRectHeightPadded * 0.6f, s_nPopupRectHeightPadded * 0.3f):
				new Rect(s_popupRect.center.x - 0.3f * s_nPopupRectHeightPadded, s_nStartingY + s_nPopupRectHeightPadded * 0.06f, s_nPopupRectHeightPadded * 0.6f, s_nPopupRectHeightPadded * 0.3f);
			s_messageLeftRect = s_bAdjustPriceSize?
				new Rect(s_popupRect.center.x - 0.20f * s_nPopupRectHeightPadded * 0.4f, s_nStartingY + s_nPopupRectHeightPadded * 0.12f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f):
				new Rect(s_popupRect.center.x - 0.2f * s_nPopupRectHeightPadded * 0.4f, s_nStartingY + s_nPopupRectHeightPadded * 0.12f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f);
			break;
		case PopupType.ONLY_IMAGE:
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_nStartingY, s_popupRect.width - 2 * popupBorder, s_messageFullRect.yMax - s_nStartingY);
			s_messageRightRect = s_messageLeftRect = new Rect(default(Rect));
			break;
		case PopupType.ONLY_TEXT:
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_nStartingY + 0.1f*s_nPopupRectHeightPadded, s_popupRect.width - 2 * popupBorder, s_messageFullRect.yMax - s_nStartingY);
			s_messageRightRect = s_messageLeftRect = new Rect(default(Rect));
			break;
		case PopupType.FUNNY_TEXTS:
			// At 800 high the title base goes from 75 to 112.
			s_nTitleFontSize = (int)(1.5f*s_nTitleFontSize);
			s_messageLeftRect = new Rect(s_popupRect.center.x - s_nPopupRectHeightPadded * 0.3f, s_nStartingY , s_nPopupRectHeightPadded * 0.6f, s_nPopupRectHeightPadded * 0.6f);
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_messageLeftRect.yMax - s_nPopupRectHeightPadded * 0.05f, s_popupRect.width - 2 * popupBorder, s_popupRect.yMax - s_messageLeftRect.yMax);
			s_messageRightRect = new Rect(default(Rect));
			break;
		case PopupType.THEME_POPUP:
			s_messageLeftRect = new Rect(s_popupRect.center.x - s_nPopupRectHeightPadded * 0.25f, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.5f, s_nPopupRectHeightPadded * 0.5f);
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_messageLeftRect.yMax + s_nPopupRectHeightPadded * 0.05f, s_popupRect.width - 2 * popupBorder, s_messageFullRect.yMax - (s_messageLeftRect.yMax + s_nPopupRectHeightPadded * 0.05f));
			s_messageRightRect = new Rect(default(Rect));
			break;
		case PopupType.YES_NO: case PopupType.YES_NO_COINS:
		case PopupType.DEFAULT:
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_nStartingY + 0.35f*s_nPopupRectHeightPadded, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded*0.6f);
            s_messageRightRect = new Rect(s_popupRect.center.x, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f);
            s_messageLeftRect = new Rect(s_popupRect.center.x - s_nPopupRectHeightPadded * 0.3f, s_nStartingY + s_nPopupRectHeightPadded * 0.05f, s_nPopupRectHeightPadded * 0.3f, s_nPopupRectHeightPadded * 0.3f);
			break;
		case PopupType.TIMED:
			// Title base doubles to 150 at 800 high, and GetFontSize then scales it by 0.8.
			s_nTitleFontSize = 2*s_nTitleFontSize;
			float y0 = (s_singleRect.y - s_titleRect.yMax)*0.8f;
			s_messageLeftRect = new Rect(s_popupRect.center.x - s_popupRect.width * 0.25f, s_popupRect.center.y - s_popupRect.height*0.1f, s_popupRect.width*0.5f, s_popupRect.height*0.5f);
			s_messageRightRect = s_messageRect = new Rect(default(Rect));
			s_fExpirationTimer = ConstantManager.POPUP_EXPIRATION_DELAY;
			// The first callback runs on expiry, so a TIMED popup needs a callbacks array with at
			// least one entry.
			s_cbExpiration = callbacks[0];
			instance.InitPieTimer();
			break;
		case PopupType.SPECIAL_BUY:
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_popupRect.center.y - s_popupRect.height * 0.3f, s_popupRect.width - 2 * popupBorder, s_titleRect.height );
			s_messageLeftRect = new Rect( s_messageRect.center.x - s_nPopupRectHeightPadded*0.2f,  s_popupRect.center.y - s_popupRect.height * 0.16f, s_nPopupRectHeightPadded * 0.4f, s_nPopupRectHeightPadded * 0.4f);
			s_messageRightRect = new Rect(s_popupRect.x + popupBorder, s_popupRect.center.y + s_popupRect.height * 0.2f, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded * 0.3f );
			break;
		case PopupType.SPECIAL_BUY2:
			s_messageLeftRect = new Rect( s_popupRect.center.x - s_nPopupRectHeightPadded*0.2f,  s_nStartingY + s_nPopupRectHeightPadded * 0.01f, s_nPopupRectHeightPadded * 0.4f, s_nPopupRectHeightPadded * 0.4f);
			s_messageRightRect = new Rect();
			s_messageRect = new Rect(s_popupRect.x + popupBorder, s_popupRect.center.y + s_popupRect.height * 0.2f, s_popupRect.width - 2 * popupBorder, s_nPopupRectHeightPadded * 0.3f );
			break;
		default:
			break;
		}
		// The object is activated before the flags so Update and OnGUI run from the next frame.
		instance.gameObject.SetActive(true);
		s_bIsShowing = true;
		s_bIsHiding = false;
		s_bShowButtons = true;
		s_bAssert = false;
        s_nDefaultIndex = defaultIndex;
		instance.SetMessage(title, message, buttons, callbacks);
		// Starts the intro; the transit rects sit at the off-screen point until the first
		// IntroTween call replaces them.
		s_fIntroTimer = ANIMATION_DURATION;
		s_fOutroTimer = 0;
		// Start the tween from a point offscreen
		s_transitMessageLeftRect = s_transitMessageRightRect = s_transitTitleRect = s_transitSingleRect = s_transitSecondRect = s_transitPopupRect = s_transitMessageRect = s_transitFirstRect = s_pointRect;
	}
	/// <summary>
	/// Starts the outro from the resting rects and clears the pie timer; the popup stays showing
	/// until OutroTween finishes.
	/// </summary>
	public static void Hide()
	{
		SoundManager.GetInstance().PlaySound("swoosh_out");
		s_bAssert = false;
		// Clearing the assert flag comes first, so even a repeat call made while hiding releases
		// an assert lock.
		if (s_bIsHiding)
			return;
		
		s_bIsHiding = true;
		s_fIntroTimer = 0;
		s_fOutroTimer = ANIMATION_DURATION;
		// End the tween from the current point
		s_transitFirstRect = s_firstRect;
		s_transitMessageRect = s_messageRect;
		s_transitPopupRect = s_popupRect;
		s_transitSecondRect = s_secondRect;
		s_transitSingleRect = s_singleRect;
		s_transitTitleRect = s_titleRect;
		s_transitMessageLeftRect = s_messageLeftRect;
		s_transitMessageRightRect = s_messageRightRect;
		instance.HidePieTimer();
	}
	/// <summary>
	/// Also true during the slide-out animation after Hide.
	/// </summary>
	public static bool IsShowing()
	{
		return s_bIsShowing;
	}
	/// <summary>
	/// Shrinks normalSize as the longest line grows. A non-null style also gets its content shifted
	/// up by 5% of the result.
	/// </summary>
	private int GetFontSize(string message, float normalSize, GUIStyle style)
	{	
		// Assert popups use a fixed size of 20 whatever the text.
		if (s_bAssert)
			return 20;

		
		string[] lines = message.Split(new[] {'\n'});
		
		float maxTextLength = 0;
		foreach (string line in lines)
		{
			if (line.Length > maxTextLength)
			{
				maxTextLength = line.Length;
			}
		}

        // A single line counts its length clamped to 1..8, and several lines count as 8, so only
        // one-line text of under 8 characters gets larger.
        maxTextLength = lines.Length == 1? Mathf.Clamp(maxTextLength, 1, 8) : 8;
        float coeff = 0.44f;
        // With coeff 0.44 this is normalSize × (8.88 - 0.56 × length) / 6: at normalSize 55, one
        // character gives 60, four give 44 and eight give 24.
        float result = (normalSize) * ( maxTextLength * (coeff - 1) - 2 * coeff + 8) / 6;
		if (style != null)
		   style.contentOffset = new Vector2(0, (int)(-0.05f*result));
		// Type-specific scaling after the formula: TEXT_AND_PRICE makes text larger and TIMED
		// smaller.
		if (s_objType == PopupType.TEXT_AND_PRICE)
		{
			result *= 1.3f;
		}
		if (s_objType == PopupType.TIMED)
		{
			result *= 0.8f;
		}
		return (int) result;
	}
	/// <summary>
	/// Strips a "c|" or "C|" prefix and flags that a coin icon is wanted. The flag is reset on
	/// every call, so callers must read it straight after.
	/// </summary>
	private string FormatText(string text)
	{
		s_bShowCoinIcon = false;
		// "c|100" returns "100"; "c|a|b" returns only "a"; "x|y" keeps the whole text.
		string[] strings = text.Split('|');
		if (strings.Length > 1)
		{
			if (strings[0].Equals("c") || strings[0].Equals("C"))
			{
				s_bShowCoinIcon = true;
				return strings[1];
			}
		}
		return text;
	}
	/// <summary>
	/// Sizes the price label so long prices fit, using the first string when there are at most two
	/// and the second otherwise.
	/// </summary>
	private void SetMessagePriceFontsize()
	{
		if (s_bShowLabelCoinIcon)
		{
			int length = m_arrMessage.Count <= 2? m_arrMessage[0].Length : m_arrMessage[1].Length;

			// Up to 4 characters keep the base size; an 8-character price at 800 high gets 4/8 ×
			// 35 = 17.
			m_halfMessageStyle.fontSize = (int) ((length > 4? 4.0f/ length : 1f) * s_nHalfMessageFontSize);	
		}
		else
		{
			m_halfMessageStyle.fontSize = s_nHalfMessageFontSize;
		}
	}
	/// <summary>
	/// Same scaling for the second button's price against the large button size; needs at least two
	/// buttons when the coin flag is set.
	/// </summary>
	private void SetButtonPriceFontsize()
	{
		if (s_bShowButtonCoinIcon)
		{
			int length = m_arrButtonStrings[1].Length;

			m_rightButtonStyle.fontSize = (int) ((length > 4? 4.0f/length : 1f) * s_nLargeButtonFontSize);
		}
		else
		{
			m_rightButtonStyle.fontSize = s_nLargeButtonFontSize;
		}
	}
	/// <summary>
	/// Maps elapsed time to the two disks' angles: the right disk turns during the first half and
	/// the left during the second.
	/// </summary>
	private void SetPieTimer(float timer)
	{
		float timerMax = ConstantManager.POPUP_EXPIRATION_DELAY;
		// With a delay of 100, elapsed 25 puts the right disk at 270, and elapsed 75 puts the left
		// at 450 with the right held at 180.
		if(timer < timerMax * 0.5f)
		{
			DiskRight.angle = 180 + 360f*timer / timerMax;
		}
		else
		{
			// From the half-way point the right disk takes the background color and sits just
			// under the left disk.
			DiskRight.angle = 180;
			DiskRight.color = ConstantManager.BK_COLORS[0];
			DiskRight.depth = DiskLeft.depth - 1;
			DiskLeft.angle =   180 + 360f*timer / timerMax;
		}
	}
	/// <summary>
	/// Resets both disks to their starting colors, angles and depth, sized and placed from the left
	/// message rect; Show calls it only after setting that rect for TIMED.
	/// </summary>
	private void InitPieTimer()
	{
		s_bShowPieTimer = true;
		DiskRight.color = DiskLeft.color = ConstantManager.COLORS[0];
		DiskRight.angle = 180;
		DiskLeft.angle = 0;
		DiskRight.depth = DiskLeft.depth = (int)ConstantManager.GUIDepth.POPUP_TIMER;
		// These small offsets last only until the first OnGUI pass, which moves both disks to the
		// timer center.
		DiskRight.transform.position = s_messageLeftRect.center + new Vector2(s_messageLeftRect.height*0.005f,s_messageLeftRect.height*0.005f);
		DiskLeft.transform.position = s_messageLeftRect.center + new Vector2(-s_messageLeftRect.height*0.007f,s_messageLeftRect.height*0.007f);
		DiskLeft.size = DiskRight.size = new Vector2(s_messageLeftRect.width *0.71f,s_messageLeftRect.width *0.71f);
	}
	/// <summary>
	/// Hides both disks by clearing their color and stops the countdown in Update.
	/// </summary>
	private void HidePieTimer()
	{
		DiskLeft.color = DiskRight.color = Color.clear;
		s_bShowPieTimer = false;
	}
}
