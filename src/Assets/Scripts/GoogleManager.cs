/*
 * A singleton that survives scene loads and handles sign-in through Unity's Social API.
 * CheckWithPopup offers a connect popup when the user is not authenticated. Login blocks
 * overlapping attempts with m_bLoggingIn. OnAuthenticated clears that flag and, on success, syncs
 * achievements, tracks the connect achievement and publishes the user name.
 */
using UnityEngine;


public class GoogleManager : MonoBehaviour {

	private static GoogleManager instance = null;
	/// <summary>
	/// True from Login until the authentication callback arrives.
	/// </summary>
	private bool m_bLoggingIn = false;


	public static GoogleManager GetInstance()
	{
		return GoogleManager.instance;
	}

	void Awake()
	{
		if(instance == null)
		{
			GoogleManager.instance = this;
			DontDestroyOnLoad(this);
		}
		else
		{
			DestroyImmediate(this);
		}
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
		// Buttons pair with callbacks by position: NO does nothing and OK starts Login.
		PopupManager.Show("TXT_TITLE_POPUP_NOT_CONNECTED", new object[] { PopupManager.IconType.ConnectLeftIcon, PopupManager.IconType.ConnectRightIcon, "TXT_POPUP_CONNECT_GOOGLE" }, new string[] { "NO", "OK" }, new PopupManager.PopupCallback[] { null, Login }, 1, PopupManager.PopupType.IMAGES_AND_TEXT);
		return false;
	}

	public void Login () {

		if (m_bLoggingIn)
		{
			return;
		}

		m_bLoggingIn = true;

		Social.localUser.Authenticate(OnAuthenticated);

		TrackingManager.GetInstance().Track (TrackingManager.TrackingType.Social, new string[] {"Google", "Login"});

	}

	private void OnAuthenticated(bool success)
	{
		// Cleared before the success check, so a failed attempt allows a new one.
		m_bLoggingIn = false;

		if (!success)
		{
			return;
		}

		AchievementManager.GetInstance().SyncAchievements(null);

		AchievementManager.GetInstance().Track("G+_CONNECT", 1, AchievementManager.TargetType.Overwrite);

		UserManager.PublishUser(this, Social.localUser.userName, string.Empty);
	}

	public void Leaderboard()
	{
		ScreenManager.GetInstance().Go("LeaderboardScreen");
	}

}
