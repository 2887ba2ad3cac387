/*
 * Lets the player type an online name. Start loads the stored name or the localized prompt, styles
 * the default skin's text field, and adds Cancel and Accept. OnGUI draws the pulsing field and
 * caps its length. When the calling screen has set ChangeNameOnly, Accept saves and goes back;
 * otherwise it saves and opens Multiplayer.
 */
using UnityEngine;

public class NameChangeScreen : BaseMenu{
	public static bool FromMultiplayer = false;
	public static bool FromMainMenu;
	public static bool ChangeNameOnly;
	public Texture2D AcceptTexture;
	public Texture2D BackTexture;
	private Rect m_nameRect;
	private string m_strUserName;

	private Color m_color;
	private float m_fAlpha = 1, m_fInc = 0.008f;

	public override void Awake ()
	{
		m_strName = "ChangeNameScreen";
		base.Awake ();
	}
	
	public override void Start(){
		m_nameRect = new Rect (Screen.width * 0.1f, Screen.height * 0.4f, Screen.width * 0.8f, Screen.height * 0.1f);
		m_strUserName = PlayerPrefs.GetString ("ONLINE_NAME", "TXT_CHANGENAME_PROMPT".L ());

		AddButton (2, BaseButton.ButtonMode.SmallButtonLeft, "CANCEL", "buttons/button_cancel", delegate {GoBack(false);}, false);
		AddButton (2, BaseButton.ButtonMode.SmallButtonRight, "ACCEPT", "buttons/button_ok", delegate {
			if (ChangeNameOnly) {
				GoBack(true);
			} else {
				SaveName();
				ScreenManager.GetInstance ().Go ("Multiplayer");
			}
		}, false);

		m_color = ConstantManager.COLORS[0];
		GUISkin defaultSkin = ScreenManager.GetInstance ().GetDefaultSkin ();
		// The font scales with screen height: 40 at 800 pixels, 54 at 1080.
		defaultSkin.textField.fontSize = (int)((Screen.height / 800.0f) * 40);
		defaultSkin.textField.normal.textColor = defaultSkin.textField.active.textColor = defaultSkin.textField.hover.textColor = m_color;
		// The focused field uses the colour brightened by 0.2 per channel.
		defaultSkin.textField.focused.textColor = new Color(m_color.r+0.2f, m_color.g+0.2f,m_color.b+0.2f);
		defaultSkin.textField.alignment = TextAnchor.MiddleCenter;
		defaultSkin.settings.cursorColor = Color.black;
		defaultSkin.settings.selectionColor = ConstantManager.COLORS[2];
	}

	private void SaveName () {
		// Empty or whitespace-only text, or the untouched prompt, falls back to a default name.
		// Spaces and tabs are then stripped before the name is stored under ONLINE_NAME and
		// published with FB.UserId.
		if (m_strUserName == null || m_strUserName.Trim() == string.Empty || m_strUserName == "TXT_CHANGENAME_PROMPT".L()) m_strUserName = "SwipeyPlayer";
		m_strUserName = m_strUserName.Replace (" ", string.Empty).Replace ("\t",string.Empty);
		PlayerPrefs.SetString("ONLINE_NAME", m_strUserName);
		UserManager.PublishUser (this, m_strUserName, FB.UserId);
	}

	private void GoBack (bool save) {
		// Failures from the interstitial are swallowed so the return to the previous screen still
		// happens.
		try {
			Util.ShowInterstitial();
		} catch {
		}
		if (save) SaveName ();
		// Resetting the flag makes a later visit default to the save-and-continue path.
		ChangeNameOnly = false;
		ScreenManager.GetInstance ().GoBack ();
	}
	
	public override void OnGUI()
	{
		base.OnGUI ();
		GUI.color = m_color;
		// Alpha moves by 0.008 per OnGUI call, and the step flips sign once alpha leaves 0.8 to 1,
		// giving a pulse. OnGUI can run several times a frame, so the speed varies.
		m_fAlpha+=m_fInc;
		if (m_fAlpha > 1 || m_fAlpha < 0.8f) m_fInc = - m_fInc;
		GUI.color = new Color(1f,1,1,m_fAlpha);
		m_strUserName = GUI.TextField (m_nameRect, m_strUserName);
		// Truncating to MP_NAMELENGTH on every pass drops extra typed characters at once.
		m_strUserName = m_strUserName.Substring (0, Mathf.Min (m_strUserName.Length, ConstantManager.MP_NAMELENGTH));
	}
}
