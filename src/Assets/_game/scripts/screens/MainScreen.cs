/*
 * Main menu. Start can swap in a skinned logo, registers its buttons by slot index before calling
 * base.Start, sets QuitScreen as the back target, and begins an asynchronous load of a saved
 * avatar if none is held. Update fades the logo in, and AnimateOut reverses the fade while the
 * base class animates out.
 */
using UnityEngine;

public class MainScreen : BaseMenu {

	private const float LOGO_ANIMATION_DURATION = 40f;
	public GameObject Logo;
	
	private bool m_bAnimatingOut;
	private float m_fLogoTimer;
	private SpriteRenderer m_logoRenderer;

	public override void Start () {
		if(SkinManager.HasTexture("logo")) {
			m_logoRenderer = Logo.GetComponent<SpriteRenderer>();
			m_logoRenderer.sprite = SkinManager.GetTexture("logo").ToSprite();
			// The logo starts fully transparent; Update raises its alpha.
			m_logoRenderer.color = new Color(1f,1,1,0);
		}

		m_fLogoTimer = 0;
		UserManager.NewGame = false;

		bool smallpadding = false;

		AddButton (1, BaseButton.ButtonMode.BigButton, "TXT_MENU_CHALLENGE", "buttons/button_just_play", Challenge);
		AddButton (2, BaseButton.ButtonMode.NormalButton, "TXT_MENU_JUSTPLAY", "buttons/button_challenge",JustPlay);
		// Store and online entries appear only when their flags are set. The two small buttons
		// share slot 3, one on the left and one on the right.
		if (ConstantManager.ShowStore) AddButton (0, BaseButton.ButtonMode.NormalButton, "TXT_MENU_EXTRAS", "buttons/button_get_coins", "PurchaseScreen");
		if (ConstantManager.ShowOnline) AddButton (4, BaseButton.ButtonMode.NormalButton, "TXT_MENU_ONLINE", "buttons/button_online_challenge", "OnlineScreen");
		AddButton (3, BaseButton.ButtonMode.SmallButtonLeft, null, "buttons/button_score", UserManager.LeaderboardScreenCallback, smallpadding);
		AddButton (3, BaseButton.ButtonMode.SmallButtonRight, null, "buttons/button_achievements", AchievementManager.AchievementScreenCallback, smallpadding);
		
		SetBackName ("QuitScreen");
		
		OverlayManager.GetInstance ().GetOverlay ("PurchaseOverlay").GetComponent<PurchaseOverlay> ().SetTutorial (false,true,true);
		OverlayManager.GetInstance ().SetVisible(true);

		base.Start ();
		
		if (UserManager.Avatar == null) {
			string url = Application.persistentDataPath +"/Resources/avatar.png";
			// The avatar is assigned only when the callback receives a texture, so a missing file
			// leaves it null.
			ConnectionManager.GetInstance ().GetFile ("file:///"+url, delegate(WWW target) {
				if (target != null && target.texture != null) {
					UserManager.Avatar = target.texture;
				}
			});
		}

	}

	void OnDestroy () {
	}
	
	private void JustPlay () {
		// Clearing challenge data makes the level run without a challenge.
		MainLogic.ChallengeData = null;
		ScreenManager.GetInstance ().Go ("InfiniteLevel");
	}

	private void Challenge () {
		// Only the first challenge is checked. It is played directly only when present, unfinished
		// and the DisableTutorial debug flag is on; otherwise the carousel opens.
		Challenge c = ChallengeManager.GetInstance ().GetChallenges ()[0] as Challenge;
		if (c != null && !c.Completed && DebugManager.Get<bool>("DisableTutorial")) {
			c.Play ();
		} else {
			ScreenManager.GetInstance ().Go ("ChallengeCarousel");
		}
	}
	
	public override void Update()
	{
		// The timer advances by at most 1 per frame, about 1 at 60 fps. While the timer stays at
		// or below 40, each frame shifts alpha by 1/40, so a fade takes roughly 40 frames.
		m_fLogoTimer += Mathf.Clamp01(Time.smoothDeltaTime*60);
		if(m_fLogoTimer <= LOGO_ANIMATION_DURATION && m_logoRenderer != null) {
			Color color = m_logoRenderer.color;
			color.a += (m_bAnimatingOut ? -1f : 1f)/LOGO_ANIMATION_DURATION;
			m_logoRenderer.color = color;
		}
	}
	
	public override void AnimateOut (ButtonCallback cbAnimateOut)
	{
		// Restarting the timer lets Update run the fade again, now downward.
		m_fLogoTimer =0;
		m_bAnimatingOut = true;
		base.AnimateOut(cbAnimateOut);
	}
	
}
