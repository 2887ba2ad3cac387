/*
 * End-of-game menu that picks its buttons from the game mode and whether a reward is pending. It
 * fades a win or lose icon in with a tip text, eases the score container into place, and counts
 * pending coins into the player's balance a few at a time. Awake sets the back target and the
 * intro timer, Start builds the buttons and calls InitComponents, and Update runs the per-frame
 * fades, slides and coin counting. AnimateOut reverses the animations and fires its stored
 * callback once the fade reaches zero. OnDestroy credits any coins not yet counted.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EndGameScreen : BaseMenu {
	/// <summary>
	/// Measured in Update calls, since each timer drops by one per frame.
	/// </summary>
	private const int ANIMATION_DURATION = 200;
	private const int BOUNCE_DURATION = 30;
	public TextMesh TauntText;
	public TextMesh TauntTextTitle;
	public GUIText ScoreText;
	public GUITexture CoinTexture;
	public GUITexture ScoreBackground;
	public GameObject ScoreContainer;
	
	/// <summary>
	/// Frames to wait between coin increments, clamped to 1..6 in InitComponents.
	/// </summary>
	private int m_nStep;
	/// <summary>
	/// Above 0 means coins are still to count, 0 means counting just finished and CoinsToZero is
	/// due, and -1 means idle.
	/// </summary>
	private int m_nCoinsToAdd;
	private int m_nCoinTimer;
	private int m_nBounceTimer;
	private int m_nAnimateTimer;
	private float m_fTauntPosition = 0.635f;
	private float m_fLogoPosition;
	private bool m_bAnimatingOut;
	private bool m_bTextEnabled;
	private SpriteRenderer m_centerIconRenderer;
	private ButtonCallback m_cbAnimateOut;
	
	public static int LastIndex = 0;
	public static List<int> CircleList = new List<int>();

	public override void Awake () {
		m_strLabel = "Game Over";
		// The back target follows the mode: the online screen for multiplayer, the challenge
		// carousel when a challenge is set, otherwise the main screen.
		m_strBackName = MainLogic.CurrentState == MainLogic.GameState.MultiPlayer ? "OnlineScreen" : MainLogic.ChallengeData != null ? "ChallengeCarousel" : "MainScreen";
		CoinTexture.texture = PurchaseManager.GetInstance ().GetCoinTexture(CoinSize.Small);
		base.Awake ();
		m_nAnimateTimer = ANIMATION_DURATION;
		m_bAnimatingOut = false;
	}
	
	public override void Start () {
		PlayerPrefs.SetInt("FTUE_DONE",1);
		if (MainLogic.CurrentState == MainLogic.GameState.SinglePlayer && MainLogic.ChallengeData != null) {
			if (UserManager.CoinsToAdd) {
				// On the last challenge in the list, a sellsheet popup is shown and the button
				// leads back to the carousel instead of a next level.
				if (MainLogic.ChallengeData.Index == ChallengeManager.GetInstance().GetChallenges().Count -1) {
					PopupManager.Show(string.Empty, new object[] { SkinManager.GetTexture("sellsheet_challenge") }, new string[] { "OK, I CAN'T WAIT!".NL() }, new PopupManager.PopupCallback[1], 0, PopupManager.PopupType.SELLSHEET);
					AddButton(2, BaseButton.ButtonMode.BigButton, "TXT_MENU_CHALLENGES", "buttons/button_just_play", "ChallengeCarousel");
				} else {
					AddButton(2, BaseButton.ButtonMode.BigButton, "TXT_MENU_NEXTLEVEL", "buttons/button_just_play", "ChallengeCarousel");
				}
				AddButton (3, BaseButton.ButtonMode.SmallButtonLeft, "", "buttons/button_Rate", UserManager.Rate, false);
				AddButton (3, BaseButton.ButtonMode.SmallButtonRight, "", "buttons/button_Share", Share, false);
			} else {
				AddButton(2, BaseButton.ButtonMode.BigButton, "TXT_MENU_TRYAGAIN", "buttons/button_try_again", "InfiniteLevel");
				AddButton(3, BaseButton.ButtonMode.BigButton, "TXT_MENU_CHALLENGES", "buttons/button_just_play", "ChallengeCarousel");
			}
		} else {
			AddButton(2, BaseButton.ButtonMode.BigButton, MainLogic.CurrentState == MainLogic.GameState.MultiPlayer ? "TXT_MENU_ONLINE" : "TXT_MENU_TRYAGAIN", MainLogic.CurrentState == MainLogic.GameState.MultiPlayer ? "buttons/button_online_challenge" : "buttons/button_try_again", MainLogic.CurrentState == MainLogic.GameState.MultiPlayer ? "OnlineScreen" : "InfiniteLevel");
			AddButton(3, BaseButton.ButtonMode.BigButton, "RATE", "buttons/button_Rate", UserManager.Rate, false);
		}

		TextManager.ResizeTexts();
		InitComponents();

		bool practice = MainLogic.ChallengeData == null;
		bool fromSource = !practice && !UserManager.CoinsToAdd;
		bool canRateApp = !practice && MainLogic.ChallengeData.Index > 5;

		OverlayManager.GetInstance().SetVisible(true);
		MainLogic.ResetScore = true;

		AchievementManager.GetInstance().Track ("GAMES_PLAYED",1,AchievementManager.TargetType.Increment);
		base.Start ();
	}

	private void Share () {
		if (ConnectionManager.HasConnection())
			UserManager.Share (UserManager.LastTaunt.Text);
	}
	
	private void InitComponents () {
		m_fLogoPosition = 3.1f;
		Color c = SkinManager.GetColor ("ui", 0);
		TauntManager.Taunt t = UserManager.LastTaunt;
		if (UserManager.NewGame) {
			t = MainLogic.CurrentState == MainLogic.GameState.SinglePlayer ? TauntManager.GetInstance ().GetTaunt() : TauntManager.GetInstance ().GetTaunt(UserManager.LastScore >= ConstantManager.MP_TARGET ? "win" : "lose");
			UserManager.LastTaunt = t;
			UserManager.NewGame = false;
		}
		
		TauntText.text = TauntTextTitle.text = "";

		if (UserManager.CoinsToAdd) {
			m_bTextEnabled = true;
			
			m_nCoinsToAdd = MainLogic.ChallengeData != null ? UserManager.LastReward : UserManager.LastScore;
			// Fewer coins count more slowly. 20 coins gives 100/20 = 5 frames per step, 10 coins
			// gives 10, clamped to 6, and 200 coins gives 0.5, clamped to 1.
			m_nStep = (int)Mathf.Clamp(100f/m_nCoinsToAdd, 1, 6 );
			// Holds off counting for 100 frames after the screen opens.
			m_nCoinTimer = 100;
			// The coin is placed from the score text as it is at this point, before that text is
			// cleared further down.
			SetCoinPosition(ScoreText.text.Length);

			TauntTextTitle.text = "Training Tip #" +t.Index;
			TauntTextTitle.color = SkinManager.GetColor("ui", 0);
			TauntText.text = t.Text;
			TauntText.color = SkinManager.GetColor("ui", 0);
		} else if (MainLogic.ChallengeData != null) {
			// -1 keeps Update from counting coins or calling CoinsToZero for a challenge that gave
			// no reward.
			m_nCoinsToAdd = -1;
			CoinTexture.enabled = false;
		}
		
		CircleList.Clear ();
		
		ScoreBackground.color = c;
		ScoreText.color = c;
		OverlayManager.GetInstance ().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().ChangeColor(c);
		ScoreText.text = "";
		
		GameObject winIcon = new GameObject("WinIcon");
		winIcon.transform.position = new Vector3(0,1f,0);
		m_centerIconRenderer = winIcon.AddComponent<SpriteRenderer>();
		m_centerIconRenderer.sprite = SkinManager.GetTexture(UserManager.CoinsToAdd ? "icon_win" : "icon_lose").ToSprite();
		TauntTextTitle.renderer.sortingOrder = m_centerIconRenderer.sortingOrder+1;
		TauntTextTitle.transform.position = winIcon.transform.position - new Vector3(-0.15f, -2f, 0);
		// The icon and title start fully transparent, and Update fades them in.
		TauntTextTitle.color = m_centerIconRenderer.color = new Color(1,1,1,0);

		TauntText.renderer.sortingOrder = m_centerIconRenderer.sortingOrder+1;
		TauntText.transform.position = winIcon.transform.position - new Vector3(0, -0.25f, 0);
		TauntText.color = TauntTextTitle.color;
	}
	
	public override void OnDestroy() {
		// Coins still uncounted when the screen closes are credited at once, so leaving early
		// loses nothing.
		if (m_nCoinsToAdd > 0) {
			UserManager.AddCoins (m_nCoinsToAdd);
			m_nCoinsToAdd = 0;
			UserManager.CoinsToAdd = false;
		}
		UserManager.LastReward = 0;
	}

	public override void AnimateOut(ButtonCallback cbAnimateOut)
	{
		// Restarts the slide timer so Update plays the exit easing from the start.
		m_nAnimateTimer = ANIMATION_DURATION;
		m_bAnimatingOut = true;
		base.AnimateOut(
			delegate(){
				m_cbAnimateOut = cbAnimateOut;
			}
		);
	}

	public override void Update () {
		if (PopupManager.IsShowing()) {
			return;
		}

		if(Input.GetButtonDown("Fire2") && m_bTextEnabled) {
			TauntText.text = TauntManager.GetInstance ().GetTaunt(1).Text;
		}

		if(m_centerIconRenderer != null) {
			// Alpha moves 0.02 per frame, so a full fade in or out takes about 50 frames.
			if(m_centerIconRenderer.color.a > 0 && m_bAnimatingOut) {
				m_centerIconRenderer.color -= new Color(0, 0, 0, 0.02f);
				TauntTextTitle.color -= new Color(0, 0, 0, 0.02f);
				TauntText.color -= new Color(0, 0, 0, 0.02f);
			} else if(m_centerIconRenderer.color.a < 1 && !m_bAnimatingOut) {
				m_centerIconRenderer.color += new Color(0, 0, 0, 0.02f);
				TauntTextTitle.color += new Color(0, 0, 0, 0.02f);
				TauntText.color += new Color(0, 0, 0, 0.02f);
			} else if(m_centerIconRenderer.color.a <= 0 && m_bAnimatingOut && m_cbAnimateOut != null) {
				m_cbAnimateOut();
				m_cbAnimateOut = null;
			}
		}

		if (m_nAnimateTimer > 0) {
			m_nAnimateTimer--;

			// Elapsed time runs from 0 up to ANIMATION_DURATION. The exit eases 0.4 upward over
			// 100 frames, and the entry drops 0.4 down to m_fLogoPosition over 200.
			float logox = m_bAnimatingOut ? Util.BounceEaseOut(ANIMATION_DURATION - m_nAnimateTimer, m_fLogoPosition, 0.4f, 100) : Util.BounceEaseOut(ANIMATION_DURATION - m_nAnimateTimer, m_fLogoPosition+0.4f, -0.4f, 200);
			ScoreContainer.transform.position = new Vector3(ScoreContainer.transform.position.x, logox, ScoreContainer.transform.position.z);
			float tauntpos = m_bAnimatingOut ? Util.ElasticEaseOut(ANIMATION_DURATION - m_nAnimateTimer, m_fTauntPosition, 1f, 100) : Util.ElasticEaseOut(ANIMATION_DURATION - m_nAnimateTimer, 1f+m_fTauntPosition, -1f, 200);
		}
		
		if (m_nBounceTimer > 0) {
			m_nBounceTimer--;
			// With BOUNCE_DURATION 30, timer values 29 down to 16 feed elapsed 1..14 into an
			// ease-in that rises 0.02. From 15 down to 0 an ease-out brings the container back to
			// m_fLogoPosition.
			float logox = m_nBounceTimer > BOUNCE_DURATION /2 ? Util.ElasticEaseIn(BOUNCE_DURATION/2 - (m_nBounceTimer - BOUNCE_DURATION/2), m_fLogoPosition, 0.02f, BOUNCE_DURATION/2) : Util.ElasticEaseOut(BOUNCE_DURATION/2 - m_nBounceTimer, m_fLogoPosition+0.02f, -0.02f, BOUNCE_DURATION/2);
			ScoreContainer.transform.position = new Vector3(ScoreContainer.transform.position.x, logox, ScoreContainer.transform.position.z);
		}
		
		if (PopupManager.IsShowing()) {
			return;
		}

		// Coin counting waits here, which spaces increments by m_nStep frames.
		if (m_nCoinTimer > 0) {
			m_nCoinTimer-- ;
			return;
		}

		if (m_nCoinsToAdd > 0) {
			m_nCoinTimer = m_nStep;
			// Bigger balances count in bigger chunks. With 730 pending, each step adds 50, and the
			// chunk drops to 10 once 500 or fewer remain.
			int add = m_nCoinsToAdd > 1000 ? 100 : m_nCoinsToAdd > 500 ? 50 : m_nCoinsToAdd > 100 ? 10 : m_nCoinsToAdd > 50 ? 5 : 1;
			m_nCoinsToAdd -= add ;
			UserManager.AddCoins( add );
			SetCoinPosition(ScoreText.text.Length);
		} else if (m_nCoinsToAdd == 0) {
			// Runs once, because CoinsToZero sets the counter to -1.
			CoinsToZero ();
		}
		
	}
	
	private void CoinsToZero () {
		CoinTexture.enabled = false;
		UserManager.CoinsToAdd = false;
		// Only challenge results get the score bounce.
		m_nBounceTimer = MainLogic.ChallengeData == null ? 0 : BOUNCE_DURATION;
		m_nCoinsToAdd = -1;
	}
	
	private void SetCoinPosition(int length) {
		// Moves the coin left of the score text, further for longer text. At length 4 the offset
		// is -0.037*4*100 = -14.8 on x.
		CoinTexture.transform.position = ScoreText.transform.position + 100*new Vector3(length < 2 ? -0.07f : length < 3 ? -0.045f*length : -0.037f*length, 0,0);	
	}
}
