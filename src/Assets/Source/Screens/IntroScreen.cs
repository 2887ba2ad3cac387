/*
 * Runs the loading screen. It starts several asynchronous initializations, counts how many are
 * still outstanding, and changes scene once every one has reported back. Start raises
 * m_nActionCounter before each Init call, and each completion calls OnActionComplete to lower it.
 * The coin request is counted up front but only sent from Update, after the skin has loaded.
 * Meanwhile OnGUI draws a black overlay whose alpha Update counts down once loading is done.
 */
using UnityEngine;
using System.Collections;

public class IntroScreen : BaseScreen
{

    
    public SpinningLoad Spinner;

    public SpriteRenderer SplashLogo;

    public Texture2D BlackScreen;

    public TextMesh LoadingText;

    /// <summary>
    /// Steps still outstanding; OnActionComplete moves to the next scene when it reaches zero.
    /// </summary>
    private int m_nActionCounter;

    private bool m_bSplashSet = false;

    private bool m_bCoinsRetrieved = false;

    /// <summary>
    /// Frames of fade left: 1000 is a fully opaque black overlay and 0 is none.
    /// </summary>
    private int m_nFadeCounter = 0;

    public override void Awake()
    {
        m_strName = "Intro";
        base.Awake();

        Camera.main.backgroundColor = ConstantManager.BACK_COLORS[0];
    }

    public void Start()
    {
        // Taking this slot first keeps the counter above zero for all of Start. An Init that calls
        // back at once (Wyvern does when it loads its local file) drops the count only from 3 to
        // 2, because this slot is released later in Update.
        m_nActionCounter++; // the coin request, made once the skin is loaded

        // The id is read before the optional wipe and written back after it, so StartFresh clears
        // the other prefs but keeps the id; the generated id is used only when none is stored.
        string strId = PlayerPrefs.GetString("UNIQUE_ID", Util.GenerateUniqueId());

        if (DebugManager.Get<bool>("StartFresh"))
        {
            PlayerPrefs.DeleteAll();
        }

        PlayerPrefs.SetString("UNIQUE_ID", strId);

        var coins = DebugManager.Get<int>("Coins");

        if (coins > 0)
        {
            PlayerPrefs.SetInt("USER_UPGRADE_TOKENS", coins);
            PlayerPrefs.SetInt("USER_RESTORE_TOKENS", coins);
            PlayerPrefs.SetInt("COINS", coins);
        }      
        
        UserManager.ColorblindMode = PlayerPrefs.GetInt("COLORBLIND", 0) == 1;

        // With no stored name, a random one from Scroller0 to Scroller99 is published.
        UserManager.PublishUser(this, PlayerPrefs.GetString("ONLINE_NAME", "Scroller" + UnityEngine.Random.Range(0, 100)), string.Empty);



        Spinner.Init(ConstantManager.INTRO_TEXT_ID, ConstantManager.INTRO_TEXT_NO);
        
        AdBuddizBinding.SetAndroidPublisherKey("YOUR_ADBUDDIZ_PUBLISHER_KEY");
        AdBuddizBinding.CacheAds();
        
        if (ConnectionManager.HasConnection())
        {
            m_nActionCounter ++;
            FacebookManager.GetInstance().Init(new Util.GenericCallback(OnActionComplete));
        }

        if (ConnectionManager.HasConnection())
        {
            m_nActionCounter ++;
            Wyvern.GetInstance().Init(new Util.GenericCallback(OnActionComplete));
        }

        m_nActionCounter++;
        SkinManager.GetInstance().Init(new Util.GenericCallback(OnActionComplete));

        m_nActionCounter++;
        ThemeManager.GetInstance().Init(new Util.GenericCallback(OnActionComplete));

        if (PlayerPrefs.GetInt("PREMIUM") == 1)
        {
            // The flag is cleared and the 120000 coins granted only when the popup's button
            // callback runs.
            PopupManager.Show("TXT_TITLE_PREMIUM", "TXT_PREMIUM_REWARD", "OK", delegate()
                {
                    PlayerPrefs.SetInt("PREMIUM", 0);
                    UserManager.AddCoins(120000);

                });
        }

        

        SmartIAP.Instance().Initialize(SmartIAPStoreSelection.ANDROID, SkinManager.GetVar("GooglePlayPublicKey"), string.Empty, false, true,
            new string[]
            {
                "training.coinpacka",
                "training.coinpackb",
                "training.coinpackc",
                "training.coinpackd"
            },
            new string[0],
            new string[0],
            new string[0],
            false,
            false,
            string.Empty);
    }

    public void Update()
    {
        if (Spinner.TriggeredUpdate())
        {
            
        }

        if (SkinManager.GetInstance() != null && !m_bSplashSet && SkinManager.HasTexture("splash"))
        {
            SplashLogo.sprite = SkinManager.GetTexture("splash").ToSprite();
            m_bSplashSet = true;
        }

        if (!SkinManager.IsLoaded())
        {
            // Held at full opacity until the skin loads, then lowered by one per frame, so the
            // overlay fades over 1000 frames.
            m_nFadeCounter = 1000;
        }
        else
        {
            m_nFadeCounter = Mathf.Clamp(m_nFadeCounter - 1, 0, int.MaxValue);

            if (LoadingText != null)
            {
                LoadingText.color = ConstantManager.COLORS[0];
            }

            // Runs once. Offline, the coin slot reserved in Start is released straight away
            // instead of waiting on a request.
            if (!m_bCoinsRetrieved)
            {
                if (ConnectionManager.HasConnection())
                {
                    UserManager.RetrieveCoins(ConnectionManager.GetInstance(), new Util.GenericCallback(OnActionComplete));
                }
                else
                {
                    OnActionComplete();
                }

                m_bCoinsRetrieved = true;
            }
        }
    }

    public void OnGUI()
    {
        Color fontColor = Color.black;
        // Alpha is the fraction of fade left, e.g. 750 frames left gives 0.75; GUI.color tints the
        // black texture drawn next.
        fontColor.a = m_nFadeCounter / 1000f;
        GUI.color = fontColor;

        if (BlackScreen != null)
        {
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), BlackScreen);
        }
    }

    public void OnActionComplete()
    {
        m_nActionCounter--;
        // Only the last completion gets here; config values are applied before the scene change is
        // queued behind the interstitial.
        if (m_nActionCounter == 0)
        {
            this.SetMainVariables();
            MetaManager.GetInstance().Broadcast(MetaManager.MessageType.LoadingComplete);
            MarketingManager.GetInstance().WaitForInterstitial(new Util.GenericCallback(GoToGame));
        }
    }

    private IEnumerator WaitForLogin()
    {

        while (GoogleManager.GetInstance().LoggingIn())
        {
            yield return null;
        }

        GoToGame();
        yield break;
    }

    private void GoToGame()
    {
        
        ScreenManager.GetInstance().Go(ConstantManager.IntroScene);
    }

    private void SetMainVariables()
    {
        var wyvern = Wyvern.GetInstance(); 
        // ServerRequest is filled in only by Wyvern.Init, which Start calls only with a
        // connection, so offline the constants keep their built-in values.
        if (wyvern != null && wyvern.ServerRequest != string.Empty)
        {
            wyvern.SetStatics(typeof(ConstantManager));
        }
    }
}
