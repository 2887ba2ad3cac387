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
	private int m_nCounterText = 5;
	private int m_nTargetCounter = 300;
	
	private static Vector3 s_initialPosition = new Vector3(0,-1,0);
	private static Vector3 s_gamePosition = new Vector3(0,1,0);
	private static Vector3 s_targetPosition = new Vector3(0,2.8f,0);
	private static Vector3 s_targetOutPosition = new Vector3(0,7.5f,0);
	private static int POWERUP_ANIMATION = 100;
}
