using UnityEngine;

public class SettingsScreen : BaseMenu
{
    /// <summary>
    /// Seconds since Awake or since AnimateOut; Update compares it with m_nAnimationDuration to
    /// decide whether the slide is still running.
    /// </summary>
    float m_nTime = 0;

    GUIStyle m_dataStyle;

    GUIStyle m_labelStyle;

    Rect m_userLabelRect;
    Rect m_userRect;
    Rect m_langLabelRect;
    Rect m_langRect;

    Rect m_labelIdRect;
    Rect m_dataIdRect;
    Rect m_labelLangRect;
    Rect m_dataLangRect;

    string m_strTimePlayed;
    string m_strUserId;

    string m_strId;
    string m_strTime;

    bool m_bAnimateOut = false;

    float m_nAnimationDuration = 1f;

    // Use this for initialization
    new public void Awake ()
    {
        m_nTime = 0;
        m_strLabel = "TXT_MENU_SETTINGS".L();
        base.Awake();
    }

    public override void Start()
    {
        int nIndex = 0;

        // Button order matters: index 0 must be the sound button, because HighlightButton reads
        // and rewrites m_arrButtons[0].
        AddButton(nIndex ++, BaseButton.ButtonMode.NormalButton, "TXT_MAIN_SOUND", "buttons/button_sound", SetMute, false);
        AddButton(nIndex ++, BaseButton.ButtonMode.NormalButton, "CHANGE PROFILE".NL(), "buttons/button_tutorial", GoToGenderScreen);
        AddButton(nIndex ++, new GUIContent(" Copyright"), GoToCopyright, true);

        // Positions are fractions of the screen; on a 1000 by 800 screen the user label sits at x
        // 150, y 560 and is 300 by 80.
        m_userLabelRect = new Rect(Screen.width * 0.15f, Screen.height * .7f, Screen.width * 0.3f, Screen.height * 0.1f);
        m_userRect = new Rect(Screen.width * 0.15f, Screen.height * .74f, Screen.width * 0.3f, Screen.height * 0.1f);
        m_langLabelRect = new Rect(Screen.width * 0.15f, Screen.height * .8f, Screen.width * 0.35f, Screen.height * 0.1f);
        m_langRect = new Rect(Screen.width * 0.15f, Screen.height * .84f, Screen.width * 0.3f, Screen.height * 0.1f);
        m_strTimePlayed = Util.ToTimeInterval(DebugManager.TotalTimeInSeconds);
        // Shows "N/A" when no unique ID has been stored.
        m_strUserId = PlayerPrefs.GetString("UNIQUE_ID", "N/A");
        OverlayManager.GetInstance().SetVisible(true);
        // Runs only after the buttons exist, since it indexes the first one.
        HighlightButton();

        m_dataStyle = ScreenManager.GetInstance().GetDefaultSkin().FindStyle("SettingsData");
        m_labelStyle = ScreenManager.GetInstance().GetDefaultSkin().FindStyle("SettingsLabel");

        // Data text uses a base size of 28 and labels 20, both passed through
        // TextManager.ResizeText.
        m_dataStyle.fontSize = TextManager.ResizeText(28);
        m_labelStyle.fontSize = TextManager.ResizeText(20);

        m_strId = "Unique ID";
        m_strTime = "TXT_SETTINGS_TIME".L();

        base.Start();
    }

    void SetMute()
    {
        SoundManager.GetInstance().SetMute(!SoundManager.GetInstance().IsMuted());
        HighlightButton();
    }

    void SetColorblind()
    {
        UserManager.SwitchColorblind();
        HighlightButton();
    }

    void HighlightButton()
    {
        // Muted state marks the sound button inactive, and its text switches between the localized
        // sound-off and sound-on labels.
        m_arrButtons[0].Inactive = SoundManager.GetInstance().IsMuted();
        m_arrButtons[0].Content.text = " " + ((m_arrButtons[0].Inactive) ? "TXT_MAIN_SOUNDOFF".L() : "TXT_MAIN_SOUNDON".L());
    }

    void GoToGenderScreen() 
    {
        GenderScreen.FromSettings = true;
        ScreenManager.GetInstance().Go("GenderScreen");
    }

    void GoToCopyright() { ScreenManager.GetInstance().Go("CopyrightScreen"); }

    // Update is called once per frame
    public override void Update ()
    {
        m_nTime += Time.deltaTime;

        // Outside this window the rectangles keep whatever values they last had.
        if (m_nTime < m_nAnimationDuration)
        {
            // On a 1000-wide screen with x 150, sliding in passes -1000 and 1150, and sliding out
            // passes 150 and 1000, for each of the four rectangles alike.
            m_labelIdRect = new Rect(
                Util.EaseInOut(
                    m_nTime,
                    m_bAnimateOut ? m_userLabelRect.x : -Screen.width,
                    m_bAnimateOut ? Screen.width : m_userLabelRect.x + Screen.width,
                    m_nAnimationDuration
                ),
                m_userLabelRect.y,
                m_userLabelRect.width,
                m_userLabelRect.height
            );

            m_dataIdRect = new Rect(
                Util.EaseInOut(
                    m_nTime,
                    m_bAnimateOut ? m_userRect.x : -Screen.width,
                    m_bAnimateOut ? Screen.width : m_userRect.x + Screen.width,
                    m_nAnimationDuration
                ),
                m_userRect.y,
                m_userRect.width,
                m_userRect.height
            );

            m_labelLangRect = new Rect(
                Util.EaseInOut(
                    m_nTime,
                    m_bAnimateOut ? m_langLabelRect.x : -Screen.width,
                    m_bAnimateOut ? Screen.width : m_langLabelRect.x + Screen.width,
                    m_nAnimationDuration
                ),
                m_langLabelRect.y,
                m_langLabelRect.width,
                m_langLabelRect.height
            );

            m_dataLangRect = new Rect(
                Util.EaseInOut(
                    m_nTime,
                    m_bAnimateOut ? m_langRect.x : -Screen.width,
                    m_bAnimateOut ? Screen.width : m_langRect.x + Screen.width,
                    m_nAnimationDuration
                ),
                m_langRect.y,
                m_langRect.width,
                m_langRect.height
            );
        }

        base.Update();
    }

    // Animate Out
    public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        // Resetting the clock restarts the slide in Update using the outgoing values.
        m_bAnimateOut = true;
        m_nTime = 0;
        base.AnimateOut(cbAnimateOut);
    }

    public override void OnGUI()
    {
        base.OnGUI();
    }
}
