/*
 * Keeps one persistent component that signs the local player into Game Center and reacts to the
 * result. Awake keeps the first instance for the static getter and discards later ones.
 * CheckWithPopup offers Login through a popup when the player is not authenticated. Login
 * registers its callbacks and then calls init, and the logging-in flag stays set until one of the
 * two authentication callbacks clears it.
 */
using UnityEngine;


public class AppleManager : MonoBehaviour {

	private static AppleManager instance = null;
	public bool WaitingForMatch = false;
	/// <summary>
	/// Set by Login and cleared by either authentication callback; exposed through LoggingIn.
	/// </summary>
	private bool m_bLoggingIn = false;

	private string m_strOpponentName;
	private string m_strUsername;


	public static AppleManager GetInstance()
	{
		return AppleManager.instance;
	}

	void Awake()
	{
		if(instance == null)
		{
			AppleManager.instance = this;
			DontDestroyOnLoad(this);
		}
		else
		{
			// Removes only this duplicate component, so the static reference keeps pointing at the
			// first one.
			DestroyImmediate(this);
		}
	}

	void Start () {
	}

	public bool LoggingIn()
	{
		return m_bLoggingIn;
	}

	public bool CheckWithPopup()
	{
		if (Social.localUser.authenticated)
		{
			return true;
		}
		// Callbacks pair with the button labels by position: "NO" does nothing, "OK" runs Login.
		PopupManager.Show("TXT_TITLE_POPUP_NOT_CONNECTED", new object[] { PopupManager.IconType.ConnectLeftIcon, PopupManager.IconType.ConnectRightIcon, "TXT_POPUP_CONNECT_APPLE" }, new string[] { "NO", "OK" }, new PopupManager.PopupCallback[] { null, Login }, 1, PopupManager.PopupType.IMAGES_AND_TEXT);
		return false;
	}

	public void Login () {

		m_bLoggingIn = true;

		// Listeners are attached before init so they are already in place when authentication
		// reports back.
		GameCenterManager.dispatcher.addEventListener("game_center_player_authenticated", OnPlayerAuthenticated);
		GameCenterManager.dispatcher.addEventListener("game_center_player_authentification_failed", OnPlayerAuthenticationFailed);

		GameCenterManager.init();

		GameCenterMultiplayer.instance.addEventListener("data_received", OnRealTimeMessageReceived);
		GameCenterMultiplayer.instance.addEventListener("match_started", OnRoomConnected);

		TrackingManager.GetInstance().Track (TrackingManager.TrackingType.Social, new string[] {"GameCenter", "Login"});

	}

	public void OnPlayerAuthenticationFailed(CEvent e)
	{
		m_bLoggingIn = false;
	}

	public void OnPlayerAuthenticated(CEvent e)
	{
		AchievementManager.GetInstance().SyncAchievements(null);

		AchievementManager.GetInstance().Track("GC_CONNECT", 1, AchievementManager.TargetType.Overwrite);

		UserManager.PublishUser(this, Social.localUser.userName, string.Empty);

		m_bLoggingIn = false;
	}

	public void OnRealTimeMessageReceived(CEvent e)
	{
	}

	public void LoadOpponentAvatar(string playerId)
	{
	}

	public void OnRoomConnected(CEvent e)
	{
	}

	public string GetOpponentName() {
		return m_strOpponentName;
	}

	public string GetUserName () {
		return m_strUsername;
	}

}
