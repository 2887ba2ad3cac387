/*
 * Wraps the Facebook SDK in a singleton that survives scene loads, covering start-up, login, the
 * user's name and picture, invites, feed posts and achievement publishing. Init starts the SDK
 * plus a coroutine that checks once per frame and waits while the SDK is not initialized or a user
 * load is running. m_bLoadingUser is set by LoadUser and cleared when the user request fails or
 * when the picture request returns, so the Init callback waits for both requests. Invite and feed
 * calls made while logged out go through CallFBLogin with a callback that repeats the call after a
 * successful login.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;


public class FacebookManager : MonoBehaviour {

	/// <summary>
	/// Set by the first Awake; later copies remove themselves.
	/// </summary>
	private static FacebookManager instance = null;

	private string m_strUserName = string.Empty;
	private Texture2D m_profileImage;
	private bool m_bLoadingUser = false;
	private Util.GenericCallback m_cbLoggedIn;
	/// <summary>
	/// Skus already published, kept in memory only, so the list empties when the app restarts.
	/// </summary>
	private List<string> m_arrPublishedAchievements = new List<string>();


	public static FacebookManager GetInstance()
	{
		return FacebookManager.instance;
	}

	void Awake()
	{
		if(instance == null)
		{
			FacebookManager.instance = this;
			DontDestroyOnLoad(this);
		}
		else
		{
			// Passing this destroys only the duplicate component, not its GameObject.
			DestroyImmediate(this);
		}
	}

	public string UserName {
		get { return m_strUserName; }
	}

	// Null until the profile picture has arrived
	public Texture2D ProfileImage {
		get { return m_profileImage; }
	}

	// Initialize the SDK; the callback comes in a later frame, once the user's data (when logged in) has arrived
	public void Init(Util.GenericCallback callback)
	{
		FB.Init(OnInitComplete);
		StartCoroutine(WaitForInit(callback));
	}

	private IEnumerator WaitForInit(Util.GenericCallback callback)
	{
		// A do-while yields at least once, so the callback never runs in the same frame as Init,
		// and OnInitComplete can set m_bLoadingUser before the first check.
		do
		{
			yield return null;
		}
		while(!FB.IsInitialized || m_bLoadingUser);

		if(callback != null)
		{
			callback();
		}
	}

	private void OnInitComplete()
	{
		if(FB.IsLoggedIn)
		{
			LoadUser();
		}
	}

	public void CallFBLogin()
	{
		CallFBLogin(null);
	}

	// Log in (initializing first if needed); onLoggedIn is called once the login has succeeded
	public void CallFBLogin(Util.GenericCallback onLoggedIn)
	{
		// Only one pending callback is held, so a second call made before the first login finishes
		// replaces the earlier callback.
		m_cbLoggedIn = onLoggedIn;

		if(!FB.IsInitialized)
		{
			// On this path Init's own callback is the login request, so OnInitComplete does not
			// run and the user is loaded from OnLogin instead.
			FB.Init(delegate { FB.Login("public_profile,user_friends,publish_actions", OnLogin); });
		}
		else
		{
			FB.Login("public_profile,user_friends,publish_actions", OnLogin);
		}

		TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Social, new string[] {"Facebook", "Login"});
	}

	private void OnLogin(FBResult result)
	{
		// On failure the stored callback is not run. It stays until the next CallFBLogin replaces
		// it.
		if(result.Error != null || !FB.IsLoggedIn)
		{
			Debug.Log("Facebook login failed: " + result.Error);
			return;
		}

		LoadUser();

		// Overwrite with 1 keeps FB_CONNECT at 1 however many times the user logs in.
		AchievementManager.GetInstance().Track("FB_CONNECT", 1, AchievementManager.TargetType.Overwrite);

		// The field is cleared before the call, so a callback that registers a new login callback
		// does not have it erased afterwards.
		Util.GenericCallback callback = m_cbLoggedIn;
		m_cbLoggedIn = null;
		if(callback != null)
		{
			callback();
		}
	}

	// Name and picture of the logged in user
	private void LoadUser()
	{
		m_bLoadingUser = true;
		FB.API("/me?fields=id,first_name,name", Facebook.HttpMethod.GET, OnUserLoaded);
	}

	private void OnUserLoaded(FBResult result)
	{
		if(result.Error != null)
		{
			m_bLoadingUser = false;
			return;
		}

		// Only the "name" field of the /me response is read into UserName.
		m_strUserName = JSON.Parse(result.Text)["name"].Value;
		UserManager.PublishUser(this, m_strUserName, FB.UserId);

		// The picture request is chained here, so m_bLoadingUser stays true until OnPictureLoaded.
		FB.API("/me/picture?type=large&width=128&height=128", Facebook.HttpMethod.GET, OnPictureLoaded);
	}

	private void OnPictureLoaded(FBResult result)
	{
		// On error the previous image, or null, is kept.
		if(result.Error == null && result.Texture != null)
		{
			m_profileImage = result.Texture;
		}
		m_bLoadingUser = false;
	}

	public void InviteFriends()
	{
		if(!FB.IsLoggedIn)
		{
			// Retries itself once logged in. If the login fails, nothing further happens.
			CallFBLogin(InviteFriends);
			return;
		}

		string message = SkinManager.GetVar("ShareDescription") ?? "No description";
		string title = SkinManager.GetVar("AppName") ?? string.Empty;
		FB.AppRequest(message, null, "", null, null, "", title, OnInvite);

		TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Social, "Invite");
	}

	private void OnInvite(FBResult result)
	{
		if(result.Error == null)
		{
			AchievementManager.GetInstance().Track("FB_INVITE", 1, AchievementManager.TargetType.Increment);
		}
	}

	public void PostOnFeed(string name, string description, string link, string picture, string bundleId)
	{
		if(!FB.IsLoggedIn)
		{
			// The delegate captures the arguments, so the same post is retried after login.
			CallFBLogin(delegate { PostOnFeed(name, description, link, picture, bundleId); });
			return;
		}

		// Only an empty string falls back to the app name. A null name is passed on as null.
		string linkName = name != string.Empty ? name : (SkinManager.GetVar("AppName") ?? string.Empty);
		FB.Feed("", link, linkName, bundleId, description, picture, "", "", "", "", null, OnPosted);
	}

	private void OnPosted(FBResult result)
	{
		if(result.Error == null)
		{
			AchievementManager.GetInstance().Track("SHARE", 1, AchievementManager.TargetType.Increment);
		}
	}

	// Completed achievements go to the user's Facebook timeline, once each
	public void PublishAchievement(AchievementData achievement)
	{
		if(!FB.IsLoggedIn || !achievement.Completed || m_arrPublishedAchievements.Contains(achievement.Sku))
		{
			return;
		}

		// The sku is recorded before the request is sent, so a failed POST is not retried in this
		// session.
		m_arrPublishedAchievements.Add(achievement.Sku);

		Dictionary<string, string> data = new Dictionary<string, string>();
		data["achievement"] = ConstantManager.FACEBOOK_ACHIEVEMENTS_PUBLISH_PATH + "?sku=" + WWW.EscapeURL(achievement.Sku);
		FB.API("/me/achievements", Facebook.HttpMethod.POST, null, data);
	}

	// A picture of the game to share: the current theme's screenshot, if it has one
	public Texture2D GetScreenshot()
	{
		ThemeManager themes = ThemeManager.GetInstance();
		if(themes == null || !themes.IsInitiated())
		{
			return null;
		}

		// Returns the screenshot of the theme whose Id matches the active one, or null if that
		// theme has none.
		foreach(Theme theme in themes.GetThemes())
		{
			if(theme.Id == themes.Id && theme.ThumbShot != null)
			{
				return theme.ThumbShot.texture;
			}
		}
		return null;
	}

}
