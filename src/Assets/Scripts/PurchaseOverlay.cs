/*
 * Draws the top bar over the game's screens with IMGUI: the title, the back or pause button, the
 * coin count and a button that opens the coin shop. ScreenResized builds every rectangle from the
 * screen size and stores each one's starting y in a matching array, and Update passes both arrays
 * to UpdateAnimation. Update also counts down the not-enough and highlight timers and drives the
 * title swap. NotEnough, called by GamePowerup.Callback when coins run short, makes the count
 * flash red and swaps the title for a no-coins message; Highlight makes the count flash and swell.
 */
using UnityEngine;

public class PurchaseOverlay : BaseOverlay
{	
	#region ATTRIBUTES
	/// <summary>
	/// A title longer than 5 characters gets its font scaled by 5/length, so a 10-character title
	/// is drawn at half size.
	/// </summary>
	private const int TITLE_LENGTH_THRESHOLD = 5;
	private const int NOTENOUGH_TIMER = 180;
	private const int HIGHLIGHT_TIMER = 50;
	/// <summary>
	/// A title change takes 60 calls to CheckTitle. The text is swapped at the midpoint, between
	/// two separate slide phases.
	/// </summary>
	private const float TITLE_ANIMATION_DURATION = 60f;
	
	public Texture2D BackIcon;
	public Texture2D BackIconPressed;
	public Texture2D TopBar;
	public GUISkin GuiSkin;
	
	private Texture m_addCoinsTexture;
	private Texture	m_moreCoinsTexture;
	private Texture2D m_topDividerTexture;
	
	private Persistent<Rect> backRect;
	private Persistent<Rect> titleRect;
	private Persistent<Rect> coinRect;
	private Persistent<Rect> coinIconRect;
	private Persistent<Rect> addCoinsRect;
	private Persistent<Rect> buyCoinsRect;
	private Persistent<Rect> topBarRect;
	private Persistent<Rect> moreRect;
	private Persistent<Rect> topDividerRect;

	private string m_strTitle = string.Empty;
	private string m_strNextTitle = string.Empty;
	
	/// <summary>
	/// Holds the starting y of each entry in m_arrRects, in the same order. Both arrays have to be
	/// kept in step.
	/// </summary>
	private float[] m_arrInitialOffsets;
	
	private Persistent<Rect>[] m_arrRects;
	
	private float m_nFontSize;
	private float m_nPadding;
	
	private Color m_backgroundColor;
	
	private bool m_bPauseButton;
	private bool m_bTutorialMode = true;
	private bool m_bQuitButton = true;
	private bool m_bCoinIcon;
	
	private int m_nChangeTitleTimer;
	private int m_nNotEnoughTimer;
	private int m_nHighlightTimer;
	
	private GUIStyle m_topStyle;
	private GUIStyle m_addCoinsStyle;
	private GUIStyle m_titleStyle;
	#endregion

	/// <summary>
	/// Loads the textures and colors first, then runs ScreenResized before base.Start so the
	/// rectangles and styles exist.
	/// </summary>
	public override void Start()
	{
        m_moreCoinsTexture = (Texture)Resources.Load("purchase/add_coins", typeof(Texture));
		m_addCoinsTexture = PurchaseManager.GetInstance().GetCoinTexture(CoinSize.Small);
		m_topDividerTexture = SkinManager.GetTexture("topDivider");
		m_backgroundColor = SkinManager.GetColor("ui", 0);
		
		ScreenResized();
		base.Start();
	}

	public override void ScreenResized()
	{
		// All sizes follow the screen height. For example, a height of 1000 gives a font size of
		// 50 and padding of 10, and the add-coins rect is 250 by 160, starting 300 pixels left of
		// the right edge.
		m_nFontSize = Screen.height * 0.05f;
		m_nPadding = Screen.height * 0.01f;
		
		topDividerRect = new Persistent<Rect>(new Rect(0f, 0f, Screen.width, Screen.height * 0.1f));
		topBarRect = new Persistent<Rect>(new Rect(Screen.width - Screen.width * 0.45f, Screen.height * 0.01f, Screen.width * 0.44f, Screen.height * 0.07f));
		backRect = new Persistent<Rect>(new Rect(m_nPadding, m_nPadding * 0.5f, Screen.height * 0.1f, Screen.height * 0.1f));
		addCoinsRect = new Persistent<Rect>(new Rect(Screen.width - 30f * m_nPadding, -m_nPadding * 0.5f, 25f * m_nPadding, 16f * m_nPadding));
		buyCoinsRect = new Persistent<Rect>(new Rect(Screen.width - 30f * m_nPadding, -m_nPadding * 0.5f, 30f * m_nPadding, 16f * m_nPadding));
		coinRect = new Persistent<Rect>(new Rect(Screen.width - 6f * m_nPadding, m_nPadding * 0.25f, 5f * m_nPadding, 5f * m_nPadding));
		// coinIconRect depends on coinRect, and moreRect and titleRect depend on addCoinsRect and
		// backRect, so these lines must run in this order.
		coinIconRect = new Persistent<Rect>(new Rect(coinRect.Value.x - Screen.width * 0.07f, 2, Screen.width * 0.055f, Screen.height * 0.045f));
		moreRect = new Persistent<Rect>(new Rect(addCoinsRect.Value.x, m_nPadding + addCoinsRect.Value.size.y * 0.32f, addCoinsRect.Value.width, addCoinsRect.Value.height * 0.2f));
		// The title fills the space between the back button's right edge and the add-coins rect.
		titleRect = new Persistent<Rect>(new Rect(m_nPadding + backRect.Value.width, m_nPadding, addCoinsRect.Value.x - backRect.Value.xMax, 8f * m_nPadding));

		m_arrRects = new Persistent<Rect>[]{backRect, titleRect, coinRect, coinIconRect, addCoinsRect, topBarRect, moreRect, topDividerRect, buyCoinsRect};
		
		m_arrInitialOffsets = new float[]{backRect.Value.min.y,
										   titleRect.Value.min.y,
										   coinRect.Value.min.y,
										   coinIconRect.Value.min.y,
										   addCoinsRect.Value.min.y,
										   topBarRect.Value.min.y,
										   moreRect.Value.min.y,
										   topDividerRect.Value.min.y,
										   buyCoinsRect.Value.min.y};
		
		// The styles are fetched from GuiSkin and changed in place, which is why they are set up
		// again on every resize.
		m_topStyle = GuiSkin.GetStyle("TopBar");
		m_topStyle.fontSize = (int)m_nFontSize;
		m_topStyle.normal.background = m_topStyle.active.background = BackIcon;
		m_topStyle.hover.background = m_topStyle.focused.background = BackIconPressed;
		
		m_titleStyle = GuiSkin.GetStyle("Title");
	
		m_addCoinsStyle = GuiSkin.GetStyle("AddCoins");
		m_addCoinsStyle.fontSize = (int)(m_nFontSize * 1f);
		m_addCoinsStyle.padding.top = (int)m_nPadding;
		m_addCoinsStyle.padding.bottom = (int)(m_nPadding * 4.15f);
		m_addCoinsStyle.padding.left = (int)m_nPadding;
		m_addCoinsStyle.padding.right = (int)m_nPadding;
		m_addCoinsStyle.alignment = TextAnchor.UpperRight;
		
		// Set to a fifth of the screen height in the negative direction, for example -200 on a
		// 1000-pixel-high screen.
		m_fAnimationTarget = -0.2f * Screen.height;
	}

	/// <summary>
	/// The slide animation keeps running while a popup is open, but the timers and the title stay
	/// frozen until it closes.
	/// </summary>
	public void Update()
	{
		UpdateAnimation(m_arrRects, m_arrInitialOffsets);
		
		if(PopupManager.IsShowing())
		{
			return;
		} 
		
		if(m_nNotEnoughTimer >= 0) m_nNotEnoughTimer--;
		if(m_nHighlightTimer >= 0) m_nHighlightTimer--;
		CheckTitle();
	}
	
	private void OnGUI()
	{
		// Draws nothing unless the overlay is visible or animating in or out.
		if(!m_bVisible && !m_bAnimatingIn && !m_bAnimatingOut)
			return;
		GUI.skin = GuiSkin;
		
		if(m_strTitle.Length > TITLE_LENGTH_THRESHOLD)
		{
			m_titleStyle.fontSize = (int)(m_nFontSize * TITLE_LENGTH_THRESHOLD / m_strTitle.Length);
		}
		else
		{
			m_titleStyle.fontSize = (int)m_nFontSize;
		}

		GUI.color = Color.white;
		GuiManager.ShadowTexture(topDividerRect.Value, m_topDividerTexture, 
				GuiManager.ShadowType.Small, ScaleMode.ScaleAndCrop);

		GUI.color = SkinManager.GetColor("ui", 0);
		GUI.Label(titleRect.Value, m_strTitle, m_titleStyle);

		GUI.backgroundColor = m_backgroundColor;
		GUI.color = SkinManager.GetColor("ui", 0);
		
		// GUI.Button comes last in the condition, so the back button is not drawn at all before
		// FTUE_DONE or when the quit button is turned off.
		if(m_bQuitButton && PlayerPrefs.GetInt("FTUE_DONE", 0) == 1 &&
			GUI.Button(backRect.Value, string.Empty, m_topStyle))
		{
			BackButton();
		}

		Color countColor = SkinManager.GetColor("ui", 1);
		if(m_nNotEnoughTimer > 0 || m_nHighlightTimer > 0)
		{
			// PingPong moves green and blue back and forth between 0 and 1, so the count pulses
			// between red and white.
			float alpha = Mathf.PingPong (Time.time, 1.0f);
			countColor = new Color(1f, alpha, alpha, 1f);
		}
		
		if(m_nHighlightTimer > 0)
		{
			// The timer ratio falls from 1 to 0, and the triangle shape of the formula peaks at
			// 0.25 halfway. At timer 25 the font is 1.125 times the normal size.
			float multiplier = (float)m_nHighlightTimer / HIGHLIGHT_TIMER;
			multiplier = (0.5f - Mathf.Abs(multiplier - 0.5f)) * 0.5f;
			
			m_addCoinsStyle.fontSize = (int)(m_nFontSize * (1f + (multiplier) * 0.5f));
		}
		else
		{
			m_addCoinsStyle.fontSize = (int)(m_nFontSize * 1f);
		}
		
		GUI.color = Color.white;
		GUI.DrawTexture(coinRect.Value, m_addCoinsTexture);
		GUI.color = countColor;
		GUI.Label(addCoinsRect.Value, new GUIContent(UserManager.GetCoins().ToString()), m_addCoinsStyle); 
		
		// The button is drawn before the other checks run, so it always shows. A press only opens
		// the shop after FTUE_DONE and while there is a connection.
		if(GUI.Button(buyCoinsRect.Value, string.Empty, m_addCoinsStyle) && UnityEngine.PlayerPrefs.GetInt("FTUE_DONE", 0) == 1 && ConnectionManager.HasConnection())
		{
			CoinCarouselScreen();
		}
		
		m_titleStyle.fontSize = (int)(m_nFontSize * 0.3f);
		GUI.color -= new Color(0f, 0f, 0f, 0.5f);
	}

	/// <summary>
	/// Ignored while a popup is open or before FTUE_DONE. Outside pause mode it goes back a screen;
	/// in pause mode it opens a pause popup instead.
	/// </summary>
	public void BackButton()
	{
		if(PopupManager.IsShowing())
		{
			return;
		}
		if(UnityEngine.PlayerPrefs.GetInt("FTUE_DONE", 0) == 0)
		{
			return;
		}
		
		if(!m_bPauseButton)
		{
			ScreenManager.GetInstance().GoBack();
		}
		else
		{
			// In a challenge the popup's menu button goes to ChallengeCarousel; otherwise it goes
			// back. Resume has no callback.
			bool isChallenge = MainLogic.ChallengeData != null;
			PopupManager.PopupCallback challengeMenuCallback = delegate()
			{
				ScreenManager.GetInstance().Go("ChallengeCarousel");
			};
			PopupManager.PopupCallback quitCallback = new PopupManager.PopupCallback(ScreenManager.GetInstance().GoBack);

			PopupManager.Show("TXT_TITLE_POPUP_PAUSED", new object[]{PopupManager.IconType.PauseLeftIcon, PopupManager.IconType.PauseRightIcon, "TXT_POPUP_ZZZ"}, new []{isChallenge ? "CHALLENGE_MENU" : "MAIN_MENU", "TXT_POPUP_RESUME"}, new []{isChallenge ? challengeMenuCallback : quitCallback, null}, 1, PopupManager.PopupType.IMAGES_AND_TEXT);
		}
	}

	/// <summary>
	/// Does nothing during a new multiplayer game or while a popup is open. It tells Score the
	/// button was pressed before going to the shop.
	/// </summary>
	public void CoinCarouselScreen()
	{
		if(MainLogic.CurrentState == MainLogic.GameState.MultiPlayer && UserManager.NewGame)
			return;
		
		if(PopupManager.IsShowing())
		{
			return;
		}
		
		MainLogic main = GameObject.FindObjectOfType<MainLogic>();

		if(main != null)
		{
			main.Score.SetMoreCoinsButtonPressed();
		}
		
		ScreenManager.GetInstance().Go("CoinCarousel");
	}
	
	/// <summary>
	/// While the timer runs, the first half of the countdown (above 30) and the second half use
	/// different easing ranges. The text changes exactly when the timer reaches 30.
	/// </summary>
	public void CheckTitle()
	{
		if(m_nChangeTitleTimer > 0)
		{
			m_nChangeTitleTimer--;
			
			if(m_nChangeTitleTimer == TITLE_ANIMATION_DURATION/2)
			{
				m_strTitle = m_strNextTitle;
			}
			
			bool first = m_nChangeTitleTimer > TITLE_ANIMATION_DURATION/2;
			
			float pos = (first) ? Util.EaseInOut(m_nChangeTitleTimer - TITLE_ANIMATION_DURATION/2, Screen.width * 0.6f, - Screen.width * 0.2f, TITLE_ANIMATION_DURATION/2) :
					Util.EaseInOut(m_nChangeTitleTimer, Screen.width * 0.2f, Screen.width * 0.2f, TITLE_ANIMATION_DURATION/2);
			
			titleRect.Value = new Rect(pos, titleRect.Value.y, titleRect.Value.width, titleRect.Value.height);
		}
		else
		{
			// When no change is running, the next title is the no-coins message while NotEnough's
			// timer is active, and the screen label otherwise. A change starts only if it differs
			// from the current title.
			m_strNextTitle = m_nNotEnoughTimer > 0 ? "TXT_NOCOINS".L() : ScreenManager.GetInstance().GetScreenLabel();
			
			if(m_strNextTitle != m_strTitle)
			{
				m_nChangeTitleTimer = (int)TITLE_ANIMATION_DURATION;
			}
		}
	}
	
	public void NotEnough()
	{
		m_nNotEnoughTimer = NOTENOUGH_TIMER;
	}
	
	public void Highlight()
	{
		m_nHighlightTimer = HIGHLIGHT_TIMER;
	}
	
	public void ChangeColor(Color color)
	{
		m_backgroundColor = color;	
	}
	
	public void SetTutorial(bool show, bool quitButton, bool coinIcon)
	{
		m_bTutorialMode = show;
		m_bQuitButton = quitButton;
		m_bCoinIcon = coinIcon;
	}
	
	public void SetPauseButton(bool pause)
	{
		m_bPauseButton = pause;
	}

	/// <summary>
	/// After each scene load, pause mode turns on when a MainLogic or MultiplayerLogic exists, and
	/// the quit button is hidden when a QuitScreen is present.
	/// </summary>
	public void OnLevelWasLoaded(int level)
	{
		m_bPauseButton = GameObject.FindObjectOfType<MainLogic>() != null || 
										GameObject.FindObjectOfType<MultiplayerLogic>();
		m_bQuitButton = GameObject.FindObjectOfType<QuitScreen>() == null;
	}
}
