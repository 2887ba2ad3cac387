/*
 * Shows up to eight leaderboard rows for a chosen period, for either single-player or multiplayer
 * scores. Start shows a spinner, lays out the tab rectangles, picks a background color and asks
 * MultiplayerManager for scores. Update then polls until the data is ready and runs Init exactly
 * once, which builds the rows and swaps the spinner for the board. OnGUI draws the period and mode
 * tabs. A click sets the static CurrentPeriod or MultiplayerMode and reloads this screen through
 * ScreenManager, so the choice survives the reload and the new request uses it.
 */
using System;
using UnityEngine;

public class LeaderboardScreen : BaseScreen
{
	public static string FailedMessage = string.Empty;
	public static string EncryptedMessage = string.Empty;

    public GameObject RowTemplate;
    public GameObject SpinningLoad;
    public GameObject Leaderboard;
    public GUISkin GuiSkin;
    public GUIText ScoreText;
    public GUIText NameText;

    public Texture2D BackTexture;
    public Texture2D ShareTexture;

    public Texture2D SingleTexture;
    public Texture2D MultiTexture;

    /// <summary>
    /// Upper bound on the rows built in Init, whatever the data length.
    /// </summary>
    int m_nTotalRows = 8;

    int m_nColorIndex;
    /// <summary>
    /// Set once the data has been read, so Update stops polling and Init runs only once.
    /// </summary>
    bool m_bInitialized;

    public Texture2D NameTexture;

    private Rect m_singleRect;
    private Rect m_multiRect;

    private Rect m_dayRect;
    private Rect m_weekRect;
    private Rect m_allRect;

    public enum LeaderboardPeriod
    {
        Day,
        Week,
        AllTime
    }

    /// <summary>
    /// Static so the selected tab survives the screen reload that each tab click triggers.
    /// </summary>
    public static LeaderboardPeriod CurrentPeriod;
    public static bool MultiplayerMode;
    public static bool FromMultiplayer;

    public override void Awake()
    {
        m_strLabel = "Score";
        base.Awake();
    }

    // Use this for initialization
    public void Start()
    {
        Leaderboard.SetActive(false);
        SpinningLoad.SetActive(true);

        SpinningLoad.GetComponent<SpinningLoad>().Init("", 0);

        // Get sizes
        m_dayRect 			= new Rect(Screen.width * 0.01f, Screen.height * 0.1f, Screen.width * 0.32f, Screen.height * 0.07f);
        m_weekRect 			= new Rect(Screen.width * 0.34f, Screen.height * 0.1f, Screen.width * 0.32f, Screen.height * 0.07f);
        m_allRect 			= new Rect(Screen.width * 0.67f, Screen.height * 0.1f, Screen.width * 0.32f, Screen.height * 0.07f);

        // Mode tabs sit under the period tabs with a gap of 1% of the width; the two halves are
        // 48% and 49% wide.
        m_singleRect 		= new Rect(Screen.width * 0.01f, Screen.height * 0.17f + Screen.width * 0.01f, Screen.width * 0.48f, Screen.height * 0.07f);
        m_multiRect 		= new Rect(Screen.width * 0.5f, Screen.height * 0.17f + Screen.width * 0.01f, Screen.width * 0.49f, Screen.height * 0.07f);

        // Create random color
        m_nColorIndex = UnityEngine.Random.Range(0, ThemeManager.GetInstance().Colors.Length);
        Camera.main.backgroundColor = ConstantManager.BK_COLORS[m_nColorIndex];

        // The period is sent as its enum name, such as "Week".
        MultiplayerManager.GetInstance().TriggerGetScore(MultiplayerMode, "" + CurrentPeriod);
    }

    public void Update()
    {
        if (m_bInitialized)
        {
            return;
        }

        bool bReady = false;
		
		try
		{
			// An exception from IsDataReady counts as not ready and is retried on the next Update.
			bReady = MultiplayerManager.GetInstance().IsDataReady();
		} 
		catch
		{
			
		}

        if (!m_bInitialized && bReady)
        {
            m_bInitialized = true;

            Init();
        }
    }

    void Init()
    {
        MultiplayerManager.LeaderboardData[] data = MultiplayerManager.GetInstance().GetScore().ToArray();

        RowElement own = null;

        // Rows are capped at m_nTotalRows. Null entries are skipped but still use up their slot,
        // since positions follow i, so they leave a gap.
        for (int i = 0; i < Mathf.Min(m_nTotalRows, data.Length); i++)
        {
            if (data[i] == null)
            {
                continue;
            }

            // Rows step down 0.07 per index from 0.67, so the eighth row (i = 7) sits at 0.18.
            GameObject element = Instantiate(RowTemplate, new Vector3(0.5f, 0.67f - i * 0.07f, 0.0f), Quaternion.identity) as GameObject;
            RowElement row = element.GetComponent<RowElement>();

            if (data[i].OwnPlayer)
            {
                own = row;

                // The name is replaced before row.Init, so the row shows the stored online name in
                // multiplayer mode and the TXT_LD_YOU text otherwise.
                data[i].Name = MultiplayerMode ? PlayerPrefs.GetString("ONLINE_NAME") : "TXT_LD_YOU".L();
            }

            row.Init(data[i]);

            if (data[i].Index < 0 || data[i].Score < 0)
            {
                // Entries with a negative Index or Score are still built and then passed to Skip.
                row.Skip();
            }
        }

        Leaderboard.SetActive(true);
        SpinningLoad.SetActive(false);

        TextManager.ResizeTexts();

        if (own != null)
        {
            // Highlight is applied after TextManager.ResizeTexts; if several rows are the own
            // player, only the last one found is kept in own.
            own.Highlight();
        }

        // Set skin and color
        ScoreText.color = NameText.color = ThemeManager.GetInstance().Colors[1];

        // Localize
        ScoreText.text = (MultiplayerMode ? "TXT_WINS" : "TXT_HIGHSCORE").L();
    }

    public void OnGUI()
    {
        GUI.skin = GuiSkin;

        // Day and week
        ShowDayWeekButtons();

        // Draw single and multi
        ShowSingleMultiButtons();
    }

    void ShowDayWeekButtons()
    {
        Color color = Color.white;

        // The selected tab is drawn at full alpha over Colors[1], the others at half alpha over
        // Colors[2].
        GUI.color = new Color(color.r, color.g, color.b, CurrentPeriod != LeaderboardPeriod.Day ? 0.5f : 1.0f);
        GUI.backgroundColor = CurrentPeriod == LeaderboardPeriod.Day ? ThemeManager.GetInstance().Colors[1] : ThemeManager.GetInstance().Colors[2];

        // Any tab click, including the current tab, reloads the screen, which requests the scores
        // again.
        if(GUI.Button(m_dayRect, "TXT_TODAY".L(), GUI.skin.GetStyle("LeaderboardStyle")))
        {
            CurrentPeriod = LeaderboardPeriod.Day;
            ScreenManager.GetInstance().Go("LeaderboardScreen");
        }

        GUI.color = new Color(color.r, color.g, color.b, CurrentPeriod != LeaderboardPeriod.Week ? 0.5f : 1.0f);
        GUI.backgroundColor = CurrentPeriod == LeaderboardPeriod.Week ? ThemeManager.GetInstance().Colors[1] : ThemeManager.GetInstance().Colors[2];

        if (GUI.Button(m_weekRect, "TXT_WEEK".L(), GUI.skin.GetStyle("LeaderboardStyle")))
        {
            CurrentPeriod = LeaderboardPeriod.Week;
            ScreenManager.GetInstance().Go("LeaderboardScreen");
        }

        GUI.color = new Color(color.r, color.g, color.b, CurrentPeriod != LeaderboardPeriod.AllTime ? 0.5f : 1.0f);
        GUI.backgroundColor = CurrentPeriod == LeaderboardPeriod.AllTime ? ThemeManager.GetInstance().Colors[1] : ThemeManager.GetInstance().Colors[2];

        if (GUI.Button(m_allRect, "TXT_ALLTIME".L(), GUI.skin.GetStyle("LeaderboardStyle")))
        {
            CurrentPeriod = LeaderboardPeriod.AllTime;
            ScreenManager.GetInstance().Go("LeaderboardScreen");
        }
    }

    void ShowSingleMultiButtons()
    {
        Color color = Color.white;

        // Same scheme for the mode tabs, driven by MultiplayerMode instead of CurrentPeriod.
        GUI.color = new Color(color.r, color.g, color.b, MultiplayerMode ? 0.5f : 1.0f);
        GUI.backgroundColor = !MultiplayerMode ? ThemeManager.GetInstance().Colors[1] : ThemeManager.GetInstance().Colors[2];

        if(GUI.Button(m_singleRect, SingleTexture, GUI.skin.GetStyle("LeaderboardStyle")))
        {
            MultiplayerMode = false;
            ScreenManager.GetInstance().Go("LeaderboardScreen");
        }

        GUI.color = new Color(color.r, color.g, color.b, MultiplayerMode ? 1.0f : 0.5f);
        GUI.backgroundColor = MultiplayerMode ? ThemeManager.GetInstance().Colors[1] : ThemeManager.GetInstance().Colors[2];

        if(GUI.Button(m_multiRect, MultiTexture, GUI.skin.GetStyle("LeaderboardStyle")))
        {
            MultiplayerMode = true;
            ScreenManager.GetInstance().Go("LeaderboardScreen");
        }
    }
}
