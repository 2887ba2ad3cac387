/*
 * Multiplayer HUD driven by frame counts. Init places both sides and shows a countdown of 60
 * frames per step. Once IsCounterDone returns true, Update slides the panel to its game position
 * and later moves the target label off screen. ShowPowerup plays a short icon pulse, and ShowEnd
 * freezes all of that while a result message counts down toward IsMessageDone.
 */
using UnityEngine;

public class MultiplayerUi : MonoBehaviour {
	private const int WAIT_FOR_MESSAGE = 200;
	private const float LEFT_X = -2.1f;
	private const float RIGHT_X = 2.1f;
	
	public TextMesh Counter;
	public TextMesh Target;
	public GameObject MessageBackground;
	
	public TextMesh OpponentName;
	public TextMesh OpponentScore;
	public GameObject OpponentAvatar;
	
	public TextMesh PlayerName;
	public TextMesh PlayerScore;
	public GameObject PlayerAvatar;
	public GameObject PowerupIcon;
	
	private int m_nPowerupAnimation;
	private bool m_bOpponentAvatarSet;
	private bool m_bAvatarSet;
	private bool m_bColorSet;
	private bool m_bGameEnded;
	private int m_nCounter;
	private int m_nWaitCounter;
	/// <summary>
	/// Countdown steps left. At 60 frames each, 5 steps take 300 frames.
	/// </summary>
	private int m_nCounterText = 5;
	/// <summary>
	/// Frames the target label stays after the countdown before it slides out.
	/// </summary>
	private int m_nTargetCounter = 300;
	
	private static Vector3 s_initialPosition = new Vector3(0,-1,0);
	private static Vector3 s_gamePosition = new Vector3(0,1,0);
	private static Vector3 s_targetPosition = new Vector3(0,2.8f,0);
	private static Vector3 s_targetOutPosition = new Vector3(0,7.5f,0);
	/// <summary>
	/// Length of the powerup pulse in frames.
	/// </summary>
	private static int POWERUP_ANIMATION = 100;

	// Names and scores of both sides (own on the right, beside the own circle), then the countdown.
	public void Init(string playerName, string opponentName) {
		transform.position = s_initialPosition;
		PlayerName.text = playerName;
		OpponentName.text = opponentName;
		PlaceSide(PlayerName, PlayerScore, PlayerAvatar, RIGHT_X);
		PlaceSide(OpponentName, OpponentScore, OpponentAvatar, LEFT_X);
		PowerupIcon.transform.localPosition = new Vector3(LEFT_X, 0.5f, 0);
		PowerupIcon.SetActive(false);
		SetScores(0, 0);
		Target.text = "Target: " + ConstantManager.MP_TARGET;
		Target.transform.position = s_targetPosition;
		m_nCounter = 60;
		Counter.text = m_nCounterText.ToString();
		MessageBackground.SetActive(true);
		m_bGameEnded = false;
	}

	private void PlaceSide(TextMesh name, TextMesh score, GameObject avatar, float x) {
		avatar.transform.localPosition = new Vector3(x, 2.4f, 0);
		name.transform.localPosition = new Vector3(x, 1.8f, 0);
		score.transform.localPosition = new Vector3(x, 1.3f, 0);
	}

	public void SetScores(int player, int opponent) {
		PlayerScore.text = player.ToString();
		OpponentScore.text = opponent.ToString();
	}

	public bool IsCounterDone() {
		return m_nCounterText <= 0;
	}

	public void ShowPowerup(PowerupManager.PowerupType type) {
		if (type == PowerupManager.PowerupType.None) {
			return;
		}
		// The powerup list is indexed by the enum's integer value.
		PowerupIcon.GetComponent<SpriteRenderer>().sprite = PowerupManager.GetInstance().GetPowerups()[(int)type].GetSprite();
		PowerupIcon.SetActive(true);
		m_nPowerupAnimation = POWERUP_ANIMATION;
	}

	public void ShowEnd(bool win) {
		m_bGameEnded = true;
		Counter.text = win ? "YOU WIN!" : "YOU LOSE";
		MessageBackground.SetActive(true);
		m_nWaitCounter = WAIT_FOR_MESSAGE;
	}

	public bool IsMessageDone() {
		return m_bGameEnded && m_nWaitCounter <= 0;
	}

	void Update() {
		// One-time styling: the texts take the skin's ui colour 0, then the avatars are tinted.
		// The player avatar sprite is set only once UserManager.Avatar exists, which may be
		// several frames later.
		if (!m_bColorSet) {
			Color color = SkinManager.GetColor("ui", 0);
			Counter.color = Target.color = PlayerName.color = PlayerScore.color = OpponentName.color = OpponentScore.color = color;
			m_bColorSet = true;
		}
		if (!m_bAvatarSet && UserManager.Avatar != null) {
			PlayerAvatar.GetComponent<SpriteRenderer>().sprite = UserManager.Avatar.ToSprite();
			m_bAvatarSet = true;
		}
		if (!m_bOpponentAvatarSet) {
			PlayerAvatar.GetComponent<SpriteRenderer>().color = Color.white;
			OpponentAvatar.GetComponent<SpriteRenderer>().color = SkinManager.GetColor("ui", 1);
			m_bOpponentAvatarSet = true;
		}

		if (m_bGameEnded) {
			// After ShowEnd only the wait counter runs; the countdown, movement and powerup pulse
			// stop.
			m_nWaitCounter--;
			return;
		}

		if (m_nCounterText > 0) {
			if (--m_nCounter <= 0) {
				m_nCounter = 60;
				m_nCounterText--;
				// On the last step the text empties, the background hides, and IsCounterDone
				// becomes true.
				Counter.text = m_nCounterText > 0 ? m_nCounterText.ToString() : string.Empty;
				MessageBackground.SetActive(m_nCounterText > 0);
			}
			return;
		}

		// At 0.05 units per frame, moving from y -1 to 1 takes 40 frames.
		transform.position = Vector3.MoveTowards(transform.position, s_gamePosition, 0.05f);
		if (m_nTargetCounter > 0) {
			m_nTargetCounter--;
		} else {
			Target.transform.position = Vector3.MoveTowards(Target.transform.position, s_targetOutPosition, 0.1f);
		}

		if (m_nPowerupAnimation > 0) {
			m_nPowerupAnimation--;
			// Scale swings between 0.4 and 0.8 as the counter drops, and the icon hides when the
			// counter reaches zero.
			PowerupIcon.transform.localScale = Vector3.one * (0.6f + 0.2f * Mathf.Sin(m_nPowerupAnimation * 0.2f));
			PowerupIcon.SetActive(m_nPowerupAnimation > 0);
		}
	}
}
