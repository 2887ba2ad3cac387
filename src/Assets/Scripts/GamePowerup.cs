/*
 * Runs one powerup's on-screen lifecycle and its purchase button. Init puts the icon and name text
 * at an off-screen intro point, arms the animation counters and starts the main timer at the full
 * duration. Update runs once per frame: it slides the text and icon, counts the timer down, calls
 * Activate once when the timer drops below the activation duration, and calls Stop once when the
 * timer goes negative. A shrink index of zero or more makes the icon shrink into a slot while
 * active; a negative index makes it slide back out instead. DrawButton and Callback handle buying,
 * which charges coins, reruns Init and updates achievement counters.
 */
using UnityEngine;

public class GamePowerup
{
	#region ATTRIBUTES
	/// <summary>
	/// Frame count for each intro or outro slide. Update takes one off per call, or three off for
	/// the text in fast mode.
	/// </summary>
	private const int ANIMATION_DELAY = 50;
	/// <summary>
	/// Number of frames the buy button stays tinted red after a purchase fails for lack of coins.
	/// </summary>
	private const int BUY_TIMER = 150;
	private const float POWERUP_ICON_SCALE = 0.7f; 
	/// <summary>
	/// When the shrinking scale reaches this value the sprite is swapped for the small icon. It
	/// sits just above the 0.3 active scale, so the swap happens near the end of the shrink.
	/// </summary>
	private const float POWERUP_ICON_CHANGE_SCALE = 0.31f;
	private const float POWERUP_ICON_ACTIVE_SCALE = 0.3f;
	/// <summary>
	/// Each _F_ position mirrors its partner on x and is used when MainLogic.GetFlipped() is true.
	/// </summary>
	private static Vector3 POWERUP_TEXT_POSITION = new Vector3(1.55f, 2.3f, 50f);
	private static Vector3 POWERUP_ICON_POSITION = new Vector3(2f, 0.95f, 50f);
	private static Vector3 POWERUP_ICON_ACTIVE_POSITION = new Vector3(0.9f, 0.2f, 50f);
	private static Vector3 POWERUP_TEXT_F_POSITION = new Vector3(-1.55f, 2.3f, 50f);
	private static Vector3 POWERUP_ICON_F_POSITION = new Vector3(-2f, 0.95f, 50f);
	private static Vector3 POWERUP_ICON_F_ACTIVE_POSITION = new Vector3(-0.9f, 0.2f, 50f);
	private static Vector3 INTRO_POSITION = new Vector3(4f, 0.95f, 50f);
	private static Vector3 INTRO_F_POSITION = new Vector3(-4f, 0.95f, 50f);
	private static Vector3 INTRO_TEXT_POSITION = new Vector3(5f, 2.3f, 50f);
	private static Vector3 INTRO_TEXT_F_POSITION = new Vector3(-5f, 2.3f, 50f);
	private static Vector3 TEXT_FINAL_POSITION = new Vector3(1.55f, 4f, 50f);
	private static Vector3 TEXT_FINAL_F_POSITION = new Vector3(-1.55f, 4f, 50f);
	private int m_nIntroAnimationDelay;
	private int m_nOutroAnimationDelay;
	private int m_nIntroTextAnimationDelay;
	private int m_nOutroTextAnimationDelay;
	
	private int m_nButtonCanBuyTimer;
	/// <summary>
	/// Frames left before the button can be pressed again. IsPressable accepts any value of 0 or
	/// less, and Update counts down while the value is 0 or more, so it comes to rest at -1.
	/// </summary>
	private int m_nButtonDisabledTimer = -1;
	private int m_nButtonDisabledDuration;
	private int m_nButtonPrice;

    private int m_nScoreLimit;
	
	/// <summary>
	/// Counts down from m_nFullDuration in roughly frame-sized steps. For example, with 400 full
	/// and 200 activation, Activate fires after about 200 steps and Stop after about 200 more.
	/// </summary>
	private float m_fMainTimer = -1f;
	private int   m_nFullDuration = 400;
	private int   m_nActivationDuration = 200;
	
	private bool m_bInitiated;
	private bool m_bActivated;
	private bool m_bStopped;
	private bool m_bFast;
	private bool m_bSmallIcon;
	/// <summary>
	/// A negative value means the icon slides back out when activated. The values 0, 1, 3 and 4 add
	/// their own offset to the active position; any other non-negative value uses the active
	/// position unchanged.
	/// </summary>
	private int m_nShrink = -1;
	
	private PowerupManager.PowerupType m_powerupType;

	private string m_sName;
	private Color m_color;	
	
	private TextMesh m_powerupText;
	private Sprite m_texImage;
	private Sprite m_texImageSmall;
	private GameObject m_object;
	
	private Sprite m_texButtonImage;
	private bool m_bBuyable;
	private string m_strTrackingCode = string.Empty;
	
	private SpriteRenderer m_toolButtonIcon;
	private Sprite m_toolBack;
	private MainLogic m_mainLogic;
	private GUIStyle m_toolStyle;
	private BaseScreen.ButtonCallback m_cbBuyable;
	#endregion


	/// <summary>
	/// Marks the powerup as buyable and sets its color, price, button cooldown and tracking code.
	/// </summary>
	public void SetBuyable(Texture2D button, BaseScreen.ButtonCallback callback, Color color, int price, int buttonDuration, string tracking)
	{
		m_bBuyable = true;
		m_cbBuyable = callback;
		m_strTrackingCode = tracking;
		m_color = color;
		m_nButtonPrice = price;
		// After each successful Callback, the button stays disabled for this many frames.
		m_nButtonDisabledDuration = buttonDuration;
		m_strTrackingCode = tracking;
	}

	/// <summary>
	/// Copies m_texButtonImage into the renderer at this moment, so SetButtonIcon has to be called
	/// before this.
	/// </summary>
	public void AssignButton(SpriteRenderer icon, Sprite background)
	{
		m_toolBack = background;
		m_toolButtonIcon = icon;
		
		m_toolButtonIcon.sprite = m_texButtonImage;
	}
	
	public GamePowerup(PowerupManager reference, PowerupManager.PowerupType powerup, Sprite image, string name, int shrinkIndex, int scoreLimit, int fullDuration, int activationDuration)
	{
		m_nShrink = shrinkIndex;
		m_powerupType = powerup;
		m_sName = name.L();
		m_texImage = image;
		m_nScoreLimit = scoreLimit;
		m_nFullDuration = fullDuration;
		m_nActivationDuration = activationDuration;
	}
	
	public void SetButtonIcon(Sprite icon)
	{
		m_texButtonImage = icon;
	}
	
	public void SetSmallIcon(Sprite icon)
	{
		m_texImageSmall = icon;
	}
	
	public void AssignGameObject(GameObject obj, TextMesh text)
	{
		m_object = obj;
		m_powerupText = text;
	}
	
	public bool IsVisible()
	{
		return m_bInitiated;
	}

	public bool IsPressable()
	{
		return m_nButtonDisabledTimer <= 0;
	}
	
	public bool IsBuyable()
	{
		return m_bBuyable;
	}
	
	/// <summary>
	/// Level2, LoseLife and MultiplayerLoseLife are never offered, and RandomColor is not offered
	/// while it is already running. In a challenge every other type is available; otherwise the
	/// score must be strictly above the limit, so a limit of 1000 needs 1001.
	/// </summary>
	public bool IsAvailable(int score)
	{
		if(m_powerupType == PowerupManager.PowerupType.Level2 || 
			m_powerupType == PowerupManager.PowerupType.LoseLife || 
			m_powerupType == PowerupManager.PowerupType.MultiplayerLoseLife)
		{
			return false;
		}

		if(m_powerupType == PowerupManager.PowerupType.RandomColor && m_bInitiated)
		{
			return false;
		}
		
		return MainLogic.ChallengeData == null ? m_nScoreLimit < score : true;
	}
	
	public Sprite GetSprite()
	{
		return m_texImage;
	}
	
	public string GetTargetString()
	{
		return m_strTrackingCode;
	}
	
	public int GetThreshold()
	{
		return m_nScoreLimit;
	}

	/// <summary>
	/// Needs AssignGameObject to have run and a scene object named MainGame. It resets the
	/// placement and the timers, so calling it on a running powerup restarts that powerup.
	/// </summary>
	public void Init()
	{
		m_mainLogic = GameObject.Find("MainGame").GetComponent<MainLogic>();
		
		m_object.SetActive(false);
		m_powerupText.text = m_sName;
		m_powerupText.transform.position = m_mainLogic.GetFlipped() ? INTRO_TEXT_F_POSITION : INTRO_TEXT_POSITION;
		m_object.transform.position = m_mainLogic.GetFlipped() ? INTRO_F_POSITION : INTRO_POSITION;
		m_object.transform.localScale = Vector3.one * POWERUP_ICON_SCALE;
		m_object.GetComponent<SpriteRenderer>().sprite = m_texImage;
		m_bSmallIcon = false;
		
		if(!IsBuyable())
		{
			// A non-buyable powerup takes the current game color and stores it in m_color for the
			// text. A buyable one keeps the color set by SetBuyable.
			m_object.GetComponent<SpriteRenderer>().color = m_color = m_mainLogic.GetColor();
		}
			
		AnimateIn();
		
		m_fMainTimer = m_nFullDuration;
		m_bInitiated = true;
		m_bActivated = false;
		m_bStopped = false;
		m_bFast = false;
		
		if (m_mainLogic != null)
			m_mainLogic.InitPowerup(m_powerupType);
		
		#region TRACKING
		AchievementManager.GetInstance().Track("PW_COLLECTED", 1, AchievementManager.TargetType.Increment);
		AchievementManager.GetInstance().Track("PW_COLLECTED_GAME", 1, AchievementManager.TargetType.Increment);
		// Per-type counters are keyed by the tracking code; Callback reads the _COLLECTED_GAME
		// counter to decide PW_ALL.
		AchievementManager.GetInstance().Track("PW_" + m_strTrackingCode + "_COLLECTED", 1, AchievementManager.TargetType.Increment);
		AchievementManager.GetInstance().Track("PW_" + m_strTrackingCode + "_COLLECTED_GAME", 1, AchievementManager.TargetType.Increment);
		#endregion
	}
	
	/// <summary>
	/// Update calls this once, when the timer crosses the activation threshold. A non-shrinking
	/// icon starts sliding out here; a shrinking one stays and moves into its slot inside Update.
	/// The buy callback runs only if SetBuyable supplied one.
	/// </summary>
	public void Activate()
	{
		if(m_nShrink < 0)
			AnimateOut();
		
		if(m_mainLogic != null)
			m_mainLogic.ActivatePowerup(m_powerupType);
		if(m_mainLogic != null && m_cbBuyable != null)
			m_cbBuyable();
	}
	
	/// <summary>
	/// Hides the icon and text at once and clears m_bInitiated. After that, Update only moves the
	/// text and ticks the button timers.
	/// </summary>
	public void Stop()
	{
		if(m_nShrink >= 0)
			AnimateOut();

		m_bInitiated = false;
		m_bFast = false;
		
		m_object.SetActive(false);
		m_powerupText.GetComponent<Renderer>().enabled = false;
		
		if (m_mainLogic != null)
			m_mainLogic.StopPowerup(m_powerupType);
	}
	
	public void SetFast()
	{
		m_bFast = true;
		
		if(m_nShrink < 0)
			AnimateOut();
	}
	
	private void AnimateIn()
	{
		m_object.SetActive(true);
		m_powerupText.color = m_color;
		m_powerupText.GetComponent<Renderer>().enabled = true;
		
		m_nIntroAnimationDelay = ANIMATION_DELAY;
		m_nIntroTextAnimationDelay = ANIMATION_DELAY;
		
		if(m_nShrink < 0)
			m_nOutroAnimationDelay = ANIMATION_DELAY;
	}
	
	private void AnimateOut()
	{
		m_nOutroTextAnimationDelay = ANIMATION_DELAY;
		
		if(m_nShrink < 0)
			m_nOutroAnimationDelay = ANIMATION_DELAY;
	}
	
	/// <summary>
	/// The text movement and the button timers run even while the powerup is not initiated.
	/// Everything after them is skipped in that case.
	/// </summary>
	public void Update()
	{
		m_powerupText.text = m_sName;
		
		Vector3 textPosition = m_powerupText.transform.position;		
		bool flipped = false;

		if(m_mainLogic != null)
		{
			flipped = m_mainLogic.GetFlipped();
		}
		if(m_nIntroTextAnimationDelay > 0)
		{
			// Steps 0.5 units per frame, or 0.8 in fast mode. In fast mode the counter drops by 3,
			// so the 50-frame intro finishes in 17 calls.
			textPosition = Vector3.MoveTowards(m_powerupText.transform.position, flipped ? POWERUP_TEXT_F_POSITION : POWERUP_TEXT_POSITION, m_bFast ? 0.8f : 0.5f);
			m_nIntroTextAnimationDelay -= m_bFast ? 3 : 1;
			// The icon's outro counter is held at ANIMATION_DELAY during the text intro, so the
			// text only starts moving toward its final position once the intro counter runs out.
			m_nOutroAnimationDelay = ANIMATION_DELAY;
		}
		else if(m_nOutroAnimationDelay > 0)
		{
			textPosition = Vector3.MoveTowards(m_powerupText.transform.position, flipped ? TEXT_FINAL_F_POSITION : TEXT_FINAL_POSITION, m_bFast ? 0.8f : 0.5f);
			m_nOutroTextAnimationDelay -= m_bFast ? 3 : 1;
		}
		m_powerupText.transform.position = textPosition;

		if(m_nButtonDisabledTimer >= 0) m_nButtonDisabledTimer--;
		if(m_nButtonCanBuyTimer > 0) m_nButtonCanBuyTimer--;
		if(!m_bInitiated) return;

		// Multiplying the scaled smooth delta by 60/timeScale gives about one unit per frame at 60
		// fps. Clamp01 caps each step at 1, so at 30 fps the raw 2 becomes 1.
		m_fMainTimer -= Mathf.Clamp01(Time.smoothDeltaTime * (60f / Time.timeScale));

		if(m_fMainTimer < m_nActivationDuration && !m_bActivated)
		{
			m_bActivated = true;
			Activate();
		}

		Color colorStart = IsBuyable() ? m_color : m_mainLogic.GetColor();
		// Alpha is the timer divided by the activation duration. For example, 100 of 200 gives
		// alpha 0.5; before activation the ratio is above 1.
		if(m_nActivationDuration > 0 && m_fMainTimer > 0)
		{			
			colorStart = new Color(colorStart.r, colorStart.g, colorStart.b, m_fMainTimer/(m_nActivationDuration));
		}

		if(m_fMainTimer < 0f && !m_bStopped)
		{
			m_bStopped = true;
			Stop();
		}
		
		Vector3 iconPosition = m_object.transform.position;
		Vector3 scale = m_object.transform.localScale;
		
		// When fewer than 2 units remain, the icon is drawn fully transparent.
		m_object.GetComponent<SpriteRenderer>().color =  m_fMainTimer < 2f ? Color.clear : colorStart; 
		
		// This branch runs only for a non-negative shrink index, and only while the powerup is
		// active and not stopped, or while it is in fast mode.
		if(((m_bActivated && !m_bStopped) || m_bFast) && m_nShrink >= 0)
		{
			Vector3 newPosition = flipped ? POWERUP_ICON_F_ACTIVE_POSITION : POWERUP_ICON_ACTIVE_POSITION;
			
			switch(m_nShrink)
			{
			case 0:
				newPosition += new Vector3((flipped ? 1 : -1) * 0.29f, 1.1f, 0f);
			break;
			case 1:
				newPosition += new Vector3((flipped ? 1 : -1) * 0.25f, 0.52f, 0f);
			break;
			
			case 3:
				newPosition += new Vector3((flipped ? -1 : 1) * 0.4f, -0.42f, 0f);
			break;
			
			case 4:
				newPosition += new Vector3((flipped ? -1 : 1) * 0.91f, -0.69f, 0f);
			break;
			}			
			iconPosition = Vector3.MoveTowards(m_object.transform.position, newPosition, m_bFast ? 0.8f : 0.1f);
			scale = Vector3.MoveTowards(m_object.transform.localScale, Vector3.one * POWERUP_ICON_ACTIVE_SCALE, m_bFast ? 0.6f : 0.1f);
			
			if(scale.x <= POWERUP_ICON_CHANGE_SCALE && !m_bSmallIcon)
			{
				m_object.GetComponent<SpriteRenderer>().sprite = m_texImageSmall;
				m_bSmallIcon = true;
			}
			
			// Once the sprite has been swapped, the scale is set back to POWERUP_ICON_SCALE every
			// frame, so the small sprite is drawn at the normal icon scale instead of the shrunken
			// one.
			if(m_bSmallIcon)
				scale = Vector3.one * POWERUP_ICON_SCALE;
		}
		else if(m_bInitiated)
		{
			if(m_nIntroAnimationDelay > 0)
			{
				iconPosition = Vector3.MoveTowards(m_object.transform.position, flipped ? POWERUP_ICON_F_POSITION : POWERUP_ICON_POSITION, 0.3f);
				m_nIntroAnimationDelay--;
			}
			else if(m_nOutroAnimationDelay > 0 && m_nShrink < 0)
			{
				iconPosition = Vector3.MoveTowards(m_object.transform.position, flipped ? INTRO_F_POSITION : INTRO_POSITION, 0.3f);
				m_nOutroAnimationDelay--;
			}
		}
		
		m_object.transform.position =  iconPosition;
		m_object.transform.localScale = scale;

		// Fast mode hides the text on every frame. With a zero activation duration it also
		// deactivates the icon object.
		if(m_bFast)
		{
			m_powerupText.GetComponent<Renderer>().enabled = false;
			if(m_nActivationDuration == 0)
				m_object.SetActive(false);
		}
	}
	
	/// <summary>
	/// Needs scene objects named PurchaseOverlay and Tutorial. The purchase goes ahead when the
	/// user can pay or when payForPurchase is false. Otherwise it starts the red tint and asks the
	/// overlay to show its not-enough state.
	/// </summary>
	public void Callback(bool payForPurchase)
	{		
		PurchaseOverlay purchase = GameObject.Find("PurchaseOverlay").GetComponent<PurchaseOverlay>();
		
		if(purchase == null) return;
		
		if(UserManager.CanBuy(m_nButtonPrice) || !payForPurchase)
		{
			// Starts the cooldown that DrawButton shows as a number of seconds.
			m_nButtonDisabledTimer = m_nButtonDisabledDuration;
			GameObject.Find("Tutorial").GetComponent<TutorialScript>().Powerup(m_powerupType);
			Init();
			
			if(payForPurchase)
			{
				UserManager.Buy(m_nButtonPrice);
				AchievementManager.GetInstance().Track("PW_" + m_strTrackingCode + "_BOUGHT", 1, AchievementManager.TargetType.Increment);
				AchievementManager.GetInstance().Track("PW_BOUGHT", 1, AchievementManager.TargetType.Increment);
				AchievementManager.GetInstance().Track("PW_BOUGHT_GAME", 1, AchievementManager.TargetType.Increment);
				// Init above has already added one to this counter, so a bought powerup leaves it
				// at zero.
				AchievementManager.GetInstance().Track("PW_COLLECTED_GAME", 0, AchievementManager.TargetType.Overwrite);
				int others = 0;
				int all = 0;

				// PW_ALL is set when every buyable powerup has a per-game collected count of at
				// least 1. If no powerup is buyable, both counts are 0 and PW_ALL is still set.
				foreach(GamePowerup p in PowerupManager.GetInstance().GetPowerups())
				{
					if(p != null && p.IsBuyable())
					{
						all++;
						
						if(AchievementManager.GetInstance().Get("PW_" + p.GetTargetString() + "_COLLECTED_GAME") >= 1)
						{
							others++;
						}
					}
				}
				
				if(all == others)
					AchievementManager.GetInstance().Track("PW_ALL", 1, AchievementManager.TargetType.Overwrite);
				#region TRACKING

				TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[]{"Powerup", m_powerupType.ToString()});
				#endregion
				
			}
		}
		else
		{
			m_nButtonCanBuyTimer = BUY_TIMER;
			purchase.NotEnough();
		}
	}
	
	/// <summary>
	/// Needs AssignButton and SetButtonIcon to have run first. The GUIStyle is created lazily on
	/// the first draw. The background is drawn at 40% alpha during the cooldown, and a click during
	/// the cooldown is ignored.
	/// </summary>
	public void DrawButton(Rect rect, bool payForPurchase, float alpha)
	{
		if(m_toolStyle == null)
		{
			m_toolStyle = new GUIStyle();
			m_toolStyle.alignment = TextAnchor.LowerCenter;
			m_toolStyle.normal.textColor = Color.white;
		}
		// The background turns red while BUY_TIMER is running, after a purchase failed for lack of
		// coins.
		Color color = m_nButtonCanBuyTimer > 0 ? new Color(1f, 0f, 0f) : m_color;
		GUI.color = new Color(color.r, color.g, color.b, IsPressable() ? alpha : alpha * 0.4f);
		GUI.DrawTexture(rect, m_toolBack.texture);
		GUI.color = new Color(1f, 1f, 1f, alpha);
		GUI.DrawTexture(rect, m_texButtonImage.texture);
		// During the cooldown the label shows whole seconds at 60 frames each: 125 frames gives
		// 125/60+1 = 3, shown as "3s". Otherwise it shows the price when paying, and nothing when
		// the use is free.
		string label = !IsPressable() ? (m_nButtonDisabledTimer / 60 + 1) + "s" : payForPurchase ? m_nButtonPrice.ToString() : string.Empty;
		if(GUI.Button(rect, label, m_toolStyle) && IsPressable())
			Callback(payForPurchase);
	}
	
	/// <summary>
	/// Clears the cooldown and parks the text out of view at y -10.
	/// </summary>
	public void Reset()
	{
		m_nButtonDisabledTimer = 0;
		m_powerupText.transform.position = new Vector3(0f, -10, 50f);
	}
}
