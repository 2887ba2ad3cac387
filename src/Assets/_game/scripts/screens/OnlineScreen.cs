/*
 * Online menu offering friend, quick-match and bot modes, plus a name change for players not
 * signed in through Social. Each mode button records the mode in MultiplayerLogic. It then opens
 * Multiplayer or ChangeNameScreen, or stays put when the sign-in check fails.
 */
using UnityEngine;

public class OnlineScreen : BaseMenu {

	public void Awake () {
		m_strLabel = "TXT_MENU_ONLINE".L ();
		m_strBackName = "MainScreen";
		base.Awake ();
		TextManager.ResizeTexts ();
	}
	
	public override void Start()
	{
		UserManager.NewGame = false;
		// Slots are numbered one after another, so the optional name button takes slot 3.
		int i = 0;
		AddButton (i++, BaseButton.ButtonMode.NormalButton, "TXT_MENU_PLAYFRIEND", "buttons/button_play_friend", delegate { GoToMultiplayer (MultiplayerManager.MultiplayerMode.PlayFriend); }, false);
		AddButton (i++, BaseButton.ButtonMode.NormalButton, "TXT_MENU_QUICKMATCH", "buttons/button_quick_match", delegate { GoToMultiplayer (MultiplayerManager.MultiplayerMode.QuickMatch); }, false);
		AddButton (i++, BaseButton.ButtonMode.NormalButton, "TXT_MENU_PRACTICE", "buttons/button_practice", delegate { GoToMultiplayer (MultiplayerManager.MultiplayerMode.PlayBot); }, false);
		if (!Social.localUser.authenticated) AddButton (i++, BaseButton.ButtonMode.NormalButton, "TXT_MENU_CHANGENAME", "buttons/button_change_name", ChangeName, false);

		OverlayManager.GetInstance().SetVisible(true);
		base.Start();
	}

	private void GoToMultiplayer(MultiplayerManager.MultiplayerMode mode) {
		MultiplayerLogic.Mode = mode;
		MainLogic.ChallengeData = null;
		// A stored ONLINE_NAME counts as a registered player. It also tells NameChangeScreen to
		// just save and go back.
		bool playerInDB = PlayerPrefs.GetString ("ONLINE_NAME", string.Empty) != string.Empty;
		NameChangeScreen.ChangeNameOnly = playerInDB;
		// Bot play needs a stored name or a signed-in user; otherwise the name screen comes first.
		// The other modes proceed only when the Google check returns true.
		if (mode == MultiplayerManager.MultiplayerMode.PlayBot) ScreenManager.GetInstance().Go(playerInDB || Social.localUser.authenticated ? "Multiplayer" : "ChangeNameScreen");
		else if (GoogleManager.GetInstance ().CheckWithPopup())	ScreenManager.GetInstance().Go("Multiplayer");
	}
	
	private void ChangeName () {
		NameChangeScreen.ChangeNameOnly = true;
		ScreenManager.GetInstance ().Go ("ChangeNameScreen");
	}
	
	public override void OnDestroy ()
	{
		// Clears the match-waiting flag when the screen is left.
		AppleManager.GetInstance ().WaitingForMatch = false;
		base.OnDestroy ();
	}
}
