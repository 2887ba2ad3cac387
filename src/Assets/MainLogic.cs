/*
 * Runs one play session of a swipe game. Circles spawn at a fixed point, drift vertically past the
 * player's circle, and are tapped and then swiped either toward the player circle (a match is
 * wanted) or away from it. Update drives each frame in this order: challenge timer and win check,
 * spawning, movement, input, the lives slide, the background flash, and the flight of swiped
 * circles, which is where scoring and removal happen. Score, speed, lives, timer and spawn
 * direction are static so that Start can either reset them or resume them when the screen is
 * reloaded, for example after a trip to the store from the save-me popup. Powerup effects come in
 * through InitPowerup, ActivatePowerup and StopPowerup, which only flip flags and values that
 * MoveCircles, HandleSwipe and AnimateMovingCircles read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public class MainLogic : BaseScreen
{
    /// <summary>
    /// When true, Start resets the static score, speed, lives and colour range. The store callback
    /// in WrongSwipeSaved clears it so the next Start resumes the run, and Start sets it back to
    /// true for the load after that.
    /// </summary>
    public static bool ResetScore = true;
    /// <summary>
    /// Set by the store callback (outside the tutorial). A resuming Start then calls
    /// WrongSwipe(false) again, which reopens the game-over flow once the flying circles have
    /// settled.
    /// </summary>
    public static bool ShowSaveMe = false;
    public static int PlayCount = 0;
    public static bool Flipped = false;
    public static Challenge ChallengeData = null;
    /// <summary>
    /// Chooses between the YES_NO and YES_NO_COINS game-over popups. WrongSwipeSaved and
    /// WrongSwipeFailed both clear it.
    /// </summary>
    public static bool WaitingForPayment = false;
    /// <summary>
    /// Counted in frames, not seconds. FlashBackgroundColor subtracts one per Update call.
    /// </summary>
    private const int COLOR_FLASH_DURATION = 51;
    /// <summary>
    /// Spawn point for new circles. Flip mirrors its x, s_fSpawnDirection multiplies its y, and the
    /// player circle is placed at the mirrored x, so circles travel on the side opposite the
    /// player.
    /// </summary>
    public static Vector3 s_vecOriginalPosition = new Vector3(-1.4f, 6.5f, 0f );
    /// <summary>
    /// Pool used by GetRandomColor. It needs at least two distinct values, because GetRandomColor
    /// redraws until the pick differs from the previous one.
    /// </summary>
    private static List<int> s_arrColorRange = new List<int> { ConstantManager.STARTING_COLOR_1, ConstantManager.STARTING_COLOR_2 } ;
    private static float s_fSpeed = ConstantManager.GAME_INITIAL_SPEED;
    /// <summary>
    /// Either 1 or -1. The Rewind powerup negates it, which moves the spawn point to the other end
    /// of the screen and reverses vertical movement.
    /// </summary>
    private static float s_fSpawnDirection = 1f;
    private static int s_nScore = 0;
    /// <summary>
    /// Seconds left in a ReachScoreInTime challenge. UpdateChallenge lowers it by Time.deltaTime
    /// each frame.
    /// </summary>
    private static float s_nTimer = 0;
    /// <summary>
    /// Written from the live life circles in AnimateOut, then rebuilt into life circles by AddLife
    /// calls in the next Start.
    /// </summary>
    private static int s_nLivesLeft = 0;
    private static int s_nFirstColor = 0;
    public enum GameState { Tutorial, SinglePlayer, MultiPlayer, Menu, None }
    public GameState DefaultState = GameState.SinglePlayer;
    public static GameState CurrentState;
    public GameObject CircleTemplate;
    public GameObject MainCircle;
    public GameObject OpponentCircle;
    public ScoreOverlay Score;
    public TutorialScript IntroTutorial;
    public bool TutorialRun = false;
    /// <summary>
    /// Previous result of GetRandomColor. It starts at -1 so the very first draw is always
    /// accepted.
    /// </summary>
    private int oldColor = -1;    

    /// <summary>
    /// Circles still drifting and not yet swiped. SpawnCircles appends at the end, so the last
    /// entry is the most recent spawn.
    /// </summary>
    private List<GameObject> m_arrCircles;
    private List<GameObject> m_arrLives;
    /// <summary>
    /// Swiped circles flying either into the player circle or off screen. AnimateMovingCircles
    /// resolves and removes them.
    /// </summary>
    private List<GameObject> m_arrAnimatingCircles;
    /// <summary>
    /// Circles that drifted off screen. SpawnCircles reuses them, taking from the front, before it
    /// instantiates new ones.
    /// </summary>
    private List<GameObject> m_arrAvailableCircles;
    /// <summary>
    /// The circle the player last tapped, set by HandleInput. HandleSwipe acts on it and then
    /// clears it.
    /// </summary>
    private GameObject m_objCurrentCircle;
    /// <summary>
    /// Circle created by TriggerColorChange. While it exists, further RandomColor powerups and the
    /// Grow step on hits are skipped.
    /// </summary>
    private GameObject m_objGrowingCircle;
    private GameObject m_objFirstCircle;
    /// <summary>
    /// Base movement per frame before the speed, frame-rate and slow-down multipliers in
    /// MoveCircles; the y sign is applied through s_fSpawnDirection.
    /// </summary>
    private Vector3 m_vecSpeed = new Vector3(0f, -0.1f, 0f);
    private int m_nRangeOffset = 0;
    private Color m_objFlashColor;
    /// <summary>
    /// Powerup and state flags. m_bReverse sends every flying circle off screen without scoring,
    /// m_bWildcard scores any hit, m_bCircleSplitting (multiplayer) makes StartAnimating split
    /// circles, and m_bFirePressed records a press so HandleInput reacts only on the press edge.
    /// </summary>
    private bool m_bSwipeRight = true, m_bSwitchingLives = false, m_bReverse = false, m_bRewind = false, m_bSpeedSlow = false, m_bSpeedFast = false, m_bMagnet = false, m_bMonochrome = false, m_bWildcard = false, m_bCircleSplitting = false, m_bFirePressed = false;
    private PowerupManager.PowerupType m_lastChange = PowerupManager.PowerupType.None;
    private bool m_bChallengeMode = false;
    private int m_nNextColor = 0;
    private int m_nBackgroundColorCounter = 0;
    private bool m_bWrongDirection = false;
    private bool m_bInputEnabled = true;
    private bool m_bStarted = false;
    private bool m_bDying;
    private string[] m_arrPresetColors;
    private int m_nPresetColorIndex;
    /// <summary>
    /// Powerup types never returned by GetRandomPowerup. Multiplayer and challenges extend it in
    /// Start and InitChallenge.
    /// </summary>
    private PowerupManager.PowerupType[] m_arrPowerupExceptionList = new PowerupManager.PowerupType[] { };
    private int m_nMainInitialCircles = ConstantManager.MAIN_INITIAL_CIRCLES;
    /// <summary>
    /// Speed multiplier from 0 to 1. StartAnimating drops it to 0 when a challenge slow-down ends,
    /// and MoveCircles ramps it back up.
    /// </summary>
    private float m_fSlowDown = 1f;
    private GameState m_gameState;
    private bool m_bAnimatingOut;
    #pragma warning disable 0414
    private ButtonCallback m_cbOut;
    #pragma warning restore 0414
    private bool m_bSlowingDown;
    /// <summary>
    /// Running number given to each spawned circle. ChallengeData.StopOn and SwipeCircle match
    /// circles against it.
    /// </summary>
    private int m_nCircleSpawnIndex;
    #pragma warning disable 0414
    private SlidingFinger m_objSlidingFinger;
    #pragma warning restore 0414
    /// <summary>
    /// Most recent spawn colours. GetNextColor avoids them and caps the list at half of
    /// CircleLogic.TotalOptions.
    /// </summary>
    private List<int> m_arrColorBuffer = new List<int>();

    public override void Awake()
    {
        m_strName = "InfiniteLevel";
        // Back navigation goes to the online screen in multiplayer and to the main screen
        // otherwise.
        m_strBackName = DefaultState == GameState.MultiPlayer ? "OnlineScreen" : "MainScreen";
        UserManager.LastWin = false;
        base.Awake();
    }

    void Start()
    {        
        m_bStarted = true;
        // A fresh run resets the statics; the else branch resumes a run interrupted by the store
        // trip.
        if(ResetScore)
        {            
            s_fSpeed = ConstantManager.GAME_INITIAL_SPEED;
            s_nLivesLeft = 0;
            s_nScore = 0;
            // The tutorial always starts from colour 0 and a two-colour range of 0 and 1.
            s_nFirstColor = 
                TutorialRun ?
                0 :
                ConstantManager.STARTING_COLOR_1;
            if (DefaultState != GameState.MultiPlayer)
            {
                s_arrColorRange = 
                    TutorialRun ?
                    new List<int> { 0, 1 } :
                    new List<int> { ConstantManager.STARTING_COLOR_1, ConstantManager.STARTING_COLOR_2 };
            }   
            // m_gameState has not been assigned yet, so it holds the enum default, Tutorial. A
            // fresh run therefore starts in Tutorial state until the first correct swipe in
            // HandleSwipe switches to DefaultState, unless InitChallenge sets SinglePlayer first.
            SetState(m_gameState);
        }               
        else
        {
            SetState(DefaultState);
            if (ShowSaveMe)
            {
                // Reopens the save-me flow that was interrupted, using the restored score and
                // lives.
                WrongSwipe(false);
                ShowSaveMe = false;
            }

            m_bInGame = true;
            ScreenManager.GetInstance().LoadBackground();
        }

        m_bSwipeRight = true;
        Flipped = !m_bSwipeRight;
        CircleLogic.ColorBlind = CircleLogic.ReversePsychology = false;
        PowerupManager.ForcePowerups = false;
        m_arrCircles = new List<GameObject>();
        m_arrAnimatingCircles = new List<GameObject>();
        m_arrAvailableCircles = new List<GameObject>();
        s_fSpawnDirection = 1f;
        // Spawn x is reset to -1.4, undoing any flip from a previous run, or set to 0 in
        // multiplayer.
        s_vecOriginalPosition.x = DefaultState == GameState.MultiPlayer ? 0f : -1.4f;
        Vector3 objectPosition = new Vector3(DefaultState == GameState.MultiPlayer ? ConstantManager.MAIN_MP_CENTER_MAX_X : ConstantManager.MAIN_CENTER_MAX_X, s_fSpawnDirection * ConstantManager.MAIN_CIRCLE_Y_POS, ConstantManager.MAIN_CIRCLE_Z_POS);
        // The player circle starts off screen at x 4.2 and is animated to its centre position.
        MainCircle.transform.position = new Vector3(4.2f, objectPosition.y, objectPosition.z);
        AnimationManager.GetInstance().StartAnimation(MainCircle, objectPosition, 40f);
        MainCircle.GetComponent<SpriteRenderer>().sortingOrder = 20;
        MainCircle.GetComponent<CircleLogic>().Init();
        MainCircle.GetComponent<CircleLogic>().SetColor(UserManager.Avatar); 
        // Label is the first word of the logged-in user's name, or "You".
        MainCircle.GetComponent<CircleLogic>().SetDescription(FB.IsLoggedIn ? FacebookManager.GetInstance().UserName.Split(' ', '\n')[0] : "You");
        OpponentCircle.transform.position = new Vector3(ConstantManager.MAIN_CENTER_MIN_X, s_fSpawnDirection * ConstantManager.MAIN_CIRCLE_Y_POS, ConstantManager.MAIN_CIRCLE_Z_POS);
        OpponentCircle.SetActive(DefaultState == GameState.MultiPlayer);
        foreach (GameObject circle in m_arrCircles)
        {
            circle.transform.position = new Vector3(-1.4f, circle.transform.position.y, 0f);
        }

        m_bSwitchingLives = false;
        m_arrLives = new List<GameObject>();

        // Recreates the life circles saved by AnimateOut, or none on a fresh run because
        // s_nLivesLeft was set to 0 above.
        for (int i = 0; i < s_nLivesLeft; i++)
        {
            AddLife();
        }
        // InitChallenge runs before InitTexts so that m_bChallengeMode is already set when the
        // score visibility is chosen.
        InitChallenge();
        InitTexts();
        if (TutorialRun)
        {
            Score.enabled = false;
            IntroTutorial.Init(this);
            // The tutorial uses its own starting circle count instead of MAIN_INITIAL_CIRCLES.
            m_nMainInitialCircles = ConstantManager.TUTORIAL_INITIAL_CIRCLES;            
        }
        else if (IntroTutorial != null)
        {
            IntroTutorial.Key.transform.position = new Vector3(0f, -4f, 0f);
            IntroTutorial.TextIntro.enabled = false;
        }

        OverlayManager.GetInstance().SetVisible(!m_bChallengeMode || ChallengeData.AllowPurchases, "ToolOverlay");

        if (DefaultState == GameState.MultiPlayer)
        {
            // Multiplayer turns on circle splitting in StartAnimating, hides the score, and pauses
            // achievements.
            m_bCircleSplitting = true;
            Score.enabled = false;
            s_nScore = 0;           
            AchievementManager.GetInstance().SuspendAchievements(true);   
            OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
            // These powerup types are never rolled in multiplayer.
            m_arrPowerupExceptionList = new[] { PowerupManager.PowerupType.Flip, PowerupManager.PowerupType.Life, PowerupManager.PowerupType.MoreColors, PowerupManager.PowerupType.Level2, PowerupManager.PowerupType.Wildcard, PowerupManager.PowerupType.Magnet };
        }

        if (DefaultState != GameState.MultiPlayer)
        {
            AchievementManager.GetInstance().NewGame();
        }
        PowerupManager.GetInstance().NewGame();
        UserManager.NewGame = true;
        // Restored so that later loads reset unless the store callback clears it again.
        ResetScore = true;
        // PlayCount is static, so it counts every Start in this session. Endless mode sends it as
        // the tracking label.
        PlayCount++;
        TrackingManager.GetInstance().Track(m_bChallengeMode ? TrackingManager.TrackingType.ChallengesPlayed : TrackingManager.TrackingType.Endless, "Started:" + (m_bChallengeMode ? ChallengeData.Id : PlayCount.ToString()));

        // Looks up a skin texture by challenge index (0 for endless). If the skin has none, it
        // falls back to the challenge's own image.
        var tutorialImage = SkinManager.GetTexture("tutorial" + (m_bChallengeMode ? ChallengeData.Index : 0)) ?? (ChallengeData != null ? ChallengeData.Image : null);
        if (m_bChallengeMode)
        {
            // The purchase overlay is shown only after the intro popup is dismissed.
            PopupManager.Show(ChallengeData.Title.Convert().NL(), new object[] {  tutorialImage, ChallengeData.Popup.NL() },
                new[] { "OK" }, new[] { (PopupManager.PopupCallback)(() => OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay")) },
                type: PopupManager.PopupType.IMAGE_AND_TEXT_UNCOLORED);
        }
        else
        {
            PopupManager.Show("Endless".NL(), new object[] { tutorialImage, "Endless mode!|Pick anything you want!|Avoid the convict!".Convert().NL() },
                new[] { "OK" }, new[] { (PopupManager.PopupCallback)(() => OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay")) },
                type: PopupManager.PopupType.IMAGE_AND_TEXT_UNCOLORED);
        }
    }    

    public bool IsStarted()
    {
        return m_bStarted;
    }

    private void InitTexts()
    {
        // Hidden only while in Tutorial state outside a challenge.
        ShowScore(m_gameState != GameState.Tutorial || m_bChallengeMode);
        Score.UpdateScore(s_nScore);
    }

    private void InitChallenge()
    {        
        // Endless runs and tutorial runs have no challenge setup.
        if (ChallengeData == null || TutorialRun)
        {
            return;
        }
        
        AchievementManager.GetInstance().SuspendAchievements(true);
        m_bChallengeMode = true;        

        #region GUI Stuff
        // The background is reloaded only when the anchor setting differs from the current one.
        if(m_bInGame != ChallengeData.ShowAnchor)
        {
            m_bInGame = ChallengeData.ShowAnchor;            
            ScreenManager.GetInstance().LoadBackground();
        }
        #endregion

        #region Individual Challenge Options
        // Challenges skip the Tutorial state, so m_gameState is SinglePlayer from the start.
        SetState(GameState.SinglePlayer);
        CircleLogic.ReversePsychology = ChallengeData.ReversePsychology;       
        PowerupManager.ForcePowerups = ChallengeData.ForcePowerups; 
        foreach (var powerup in ChallengeData.ForcedPowerups)
        {
            // A forced Life powerup is granted only on a fresh start. A resumed run already has
            // its lives rebuilt from s_nLivesLeft, so it would otherwise gain an extra life.
            if (powerup != PowerupManager.PowerupType.Life || ResetScore)
            {
                PowerupManager.GetInstance().InitPowerup(powerup);
            }
        }
        // Forced and disabled powerups are excluded from random rolls, and so are Level2 and both
        // life-loss types.
        m_arrPowerupExceptionList = 
            m_arrPowerupExceptionList.
            Concat(ChallengeData.ForcedPowerups).
            Concat(ChallengeData.DisabledPowerups).ToArray();
		m_arrPowerupExceptionList = m_arrPowerupExceptionList.Concat(new[] { PowerupManager.PowerupType.Level2, PowerupManager.PowerupType.LoseLife, PowerupManager.PowerupType.MultiplayerLoseLife }).ToArray();
        // An empty Range leaves m_arrPresetColors null, so GetNextColor uses no preset range.
        if(ChallengeData.Range.Length > 0)
        {
            SetPresetColors(ChallengeData.Range);
        }
        // A negative challenge speed keeps the default starting speed.
        if(ChallengeData.Speed >= 0)
        {
            s_fSpeed = ChallengeData.Speed;
        }
        if(ResetScore)
        {
            // In challenges the score counts down from the target. IncreaseScore subtracts, and
            // reaching 0 or below is the win condition.
            s_nScore = ChallengeData.ScoreTarget;
            s_nTimer = ChallengeData.TimeTarget;
        }
        
        #endregion

        ShowScore(true);        
        OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
        OverlayManager.GetInstance().SetVisible(!m_bChallengeMode || (m_bChallengeMode && ChallengeData.AllowPurchases), "ToolOverlay");
    }

    public void WinGame()
    {
    }

    public void UpdateChallenge()
    {        
        if(!m_bChallengeMode)
        {
            return;
        }

        if (ChallengeData.Type == ChallengeType.ReachScoreInTime)
        {
            // The timer is drawn before it is decreased, truncated to whole seconds.
            Score.UpdateTime((int)s_nTimer);
            s_nTimer -= Time.deltaTime;
        }

        var winLogic = false;
        switch(ChallengeData.Type)
        {
            case ChallengeType.ReachScoreInTime:
                // A timed challenge ends when time runs out or the target is reached, whichever
                // comes first. Which one happened is decided from s_nScore below.
                winLogic = s_nTimer <= 0 || s_nScore <= 0;
                break;
            
            case ChallengeType.ReachScore:
                winLogic = s_nScore <= 0;
                break;
        
        }

        if(winLogic)
        {            
            // Input stops so no further swipes change the score after the end.
            m_bInputEnabled = false;
            // Read before Complete so ReturnToChallenges can pay the first-time reward or the
            // repeat reward depending on the earlier status.
            var completed = ChallengeData.Completed;
            if (s_nScore <= 0)
            {
                ChallengeData.Complete(this);
            }

            // Points actually earned. For example, a target of 20 with 5 left records 15.
            UserManager.LastScore = ChallengeData.ScoreTarget - s_nScore;
            // Both popups are skipped once AnimateOut has started. The popup also pauses Update,
            // so the check does not repeat while it is open.
            if(s_nScore <= 0 && !m_bAnimatingOut)
            {
                SoundManager.GetInstance().PlaySound("applause", false);
                PopupManager.Show("TXT_TITLE_CHALLENGE_WIN", new object[] { ChallengeData.Image, ChallengeData.Title.Convert().NL() }, new[] { "OK" },
                    new[] { (PopupManager.PopupCallback)(() => ReturnToChallenges(completed)) }, type: PopupManager.PopupType.IMAGE_AND_TEXT_UNCOLORED);
            }
            else if(!m_bAnimatingOut)
            {
                
                SoundManager.GetInstance().PlaySound("failed", false);
                PopupManager.Show("TXT_TITLE_CHALLENGE_LOSE", new object[] { ChallengeData.Image, "TXT_CHALLENGE_NOTIME" }, new[] { "OK" },
                    new[] { (PopupManager.PopupCallback)(() => { UserManager.CoinsToAdd = false; ScreenManager.GetInstance().Go("EndGameScreen"); }) }, type: PopupManager.PopupType.IMAGE_AND_TEXT_UNCOLORED);
            }                    
        }        
    }

    private void ReturnToChallenges(bool completed)
    {
        // The normal Reward is paid on the first completion and CompletedReward on repeats.
        // LastWin marks whether the target was met.
        UserManager.LastReward = !completed ? ChallengeData.Reward : ChallengeData.CompletedReward;
        UserManager.CoinsToAdd = true;
        UserManager.LastWin = s_nScore <= 0;                
        ScreenManager.GetInstance().Go("EndGameScreen");
    }    

    public override void AnimateOut(ButtonCallback callback)
    {
        // Remembers the current life count so a resumed Start can rebuild it.
        s_nLivesLeft = m_arrLives.Count;
        m_bInputEnabled = false;
        m_bAnimatingOut = true;        
        // The player circle slides 10 units right. The caller's callback runs when that animation
        // finishes.
        var animation = AnimationManager.GetInstance().StartAnimation(MainCircle, MainCircle.transform.position + new Vector3(10f, 0f, 0f), 100f);
        animation.Callback = () => callback();
        Score.AnimateOut();
        if(m_objSlidingFinger != null)
        {
            m_objSlidingFinger.Hide();
        }
        m_cbOut = callback;
    }

    public void SetPresetColors(string[] presetRange)
    {
        // Restarts the cycle at the first entry. GetNextColor walks the array in order and wraps
        // around.
        m_nPresetColorIndex = 0;
        m_arrPresetColors = presetRange;
    }

    public int GetRandomColor()
    {            
        int newColor = oldColor;
        // Redraws until the colour differs from the previous result, so two draws in a row are
        // never the same.
        while (newColor == oldColor)
        {
            newColor = s_arrColorRange[Random.Range(0, s_arrColorRange.Count)];
        }            
        oldColor = newColor;

        return newColor;
    }

    public void SetRandomColor(int newColor)
    {
        CircleLogic main = MainCircle.GetComponent<CircleLogic>();
        if (main != null)
        {
            main.SetColor(newColor);
        }            
    }

    public void SetRandomColor()
    {
        SetRandomColor(GetRandomColor());
    }

    private void Update()
    {
        // An open popup freezes the whole single-player frame. Multiplayer keeps running so it
        // stays in step with the other side.
        if(PopupManager.IsShowing() && DefaultState != GameState.MultiPlayer)
        {
            return;
        }       

        if (!m_bAnimatingOut)
        {
            if (DefaultState != GameState.MultiPlayer)
            {
                // The challenge timer and win check run only outside multiplayer.
                UpdateChallenge();
            }
            SpawnCircles();
        }
        // Movement keeps running during AnimateOut, which MoveCircles speeds up, and while the
        // tutorial is frozen.
        MoveCircles();

        // A frozen tutorial stops input, the lives slide, the flash and the circle flights, but
        // not spawning or movement.
        if (IntroTutorial != null && IntroTutorial.IsFrozen())
        {
            return;
        }

        if (!m_bAnimatingOut)
        {
            HandleInput();
            AnimateLives();
            FlashBackgroundColor();
        }
        // Flights keep resolving during AnimateOut so that swiped circles still land.
        AnimateMovingCircles();
    }

    private void FlashBackgroundColor()
    {
        if(m_nBackgroundColorCounter > 0)
        {
            m_nBackgroundColorCounter--;
            // Each channel is pushed from the flash colour toward 1 by sin(0.3 × counter). For
            // example, with r 0.2 at counter 5, sin(1.5) is about 0.997, giving r of about 0.998.
            // From counter 11 upward the sine is negative, so that channel dips below the flash
            // colour. Counters above 20 turn the sine positive again, so the long 251-frame
            // wildcard flash swings back and forth.
            var newColor = new Color(m_objFlashColor.r + Mathf.Sin(0.3f * m_nBackgroundColorCounter) * (1f - m_objFlashColor.r), m_objFlashColor.g + Mathf.Sin(0.3f * m_nBackgroundColorCounter) * (1f - m_objFlashColor.g), m_objFlashColor.b + Mathf.Sin(0.3f * m_nBackgroundColorCounter) * (1f - m_objFlashColor.b));
            // On the last frame the background is set back to plain white.
            Background.GetComponent<SpriteRenderer>().color = m_nBackgroundColorCounter == 0 ? Color.white : newColor;
        }
    }

    private void AnimateLives()
    {
        if (m_bSwitchingLives)
        {
            // The promoted life circle slides to the player position, which is mirrored from the
            // spawn x, and shrinks to 0.95 scale. LayoutLives keeps the remaining lives trailing
            // behind it.
            var newPosition = new Vector3(-s_vecOriginalPosition.x, ConstantManager.MAIN_CIRCLE_Y_POS, ConstantManager.MAIN_CIRCLE_Z_POS);
            var newScale = Vector3.one * 0.95f;

            if (Vector3.Distance(MainCircle.transform.position, newPosition) > ConstantManager.MAIN_DISTANCE_EPS)
            {
                MainCircle.transform.position = Vector3.MoveTowards(MainCircle.transform.position, newPosition, ConstantManager.MAIN_ANIM_SPEED * Time.deltaTime * 0.3f);
                MainCircle.transform.localScale = Vector3.MoveTowards(MainCircle.transform.localScale, newScale, ConstantManager.MAIN_ANIM_SPEED * Time.deltaTime * 0.3f);
                LayoutLives();                    
            }
            else
            {
                // Once within MAIN_DISTANCE_EPS the circle snaps into place. Clearing the flag
                // lets HandleSwipe and IncreaseScore work again.
                m_bSwitchingLives = false;
                MainCircle.transform.position = newPosition;
            }
        }
    }

    private void LayoutLives()
    {
        if(m_arrLives == null)
        {
            return;
        }
        int nIndex = 0;
        foreach (var circle in m_arrLives)
        {                
            // Life n (counting from 1) is scaled by (1 − n × MAIN_LIFE_SCALE_OFFSET) of the player
            // circle and placed at n × MAIN_LIFE_OFFSET from it. nIndex is increased inside the
            // position expression, so the first life gets offset 1, not 0.
            circle.transform.localScale = MainCircle.transform.localScale * (1f - (nIndex + 1) * ConstantManager.MAIN_LIFE_SCALE_OFFSET);
            circle.transform.position = MainCircle.transform.position + ConstantManager.MAIN_LIFE_OFFSET * (nIndex += 1);
            circle.SendMessage("SetHalfHalo", true);
            circle.SendMessage("SetColor", UserManager.Avatar);
        }
    }

    private void AnimateMovingCircles()
    {
        var reachedEnd = true;

        // The game-over popup waits until every flying circle has landed, so the last wrong swipe
        // is seen first.
        if(m_arrAnimatingCircles.Count == 0)
        {
            if (m_bDying)
            {
                m_bDying = false;      
                OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
                // The two versions differ only in the NO action. Endless runs go to
                // WrongSwipeFailed, while challenges go straight to the end screen without coins.
                if (ChallengeData == null)
                {
                    PopupManager.Show("TXT_TITLE_POPUP_GAME_OVER", new object[] { string.Empty, ("$c|" + ConstantManager.COINS_SAVEME).NL(), "TXT_POPUP_CONTINUE" },
                    new[] { "NO", ("$c|" + ConstantManager.COINS_SAVEME).NL() },
                    new[] { (PopupManager.PopupCallback)WrongSwipeFailed, WrongSwipeSaved }, 
                    type: WaitingForPayment ? PopupManager.PopupType.YES_NO : PopupManager.PopupType.YES_NO_COINS);
                }
                else
                {
                    PopupManager.Show("TXT_TITLE_POPUP_GAME_OVER", new object[] { string.Empty, ("$c|" + ConstantManager.COINS_SAVEME).NL(), "TXT_POPUP_CONTINUE" },
                    new[] { "NO", ("$c|" + ConstantManager.COINS_SAVEME).NL() },
                    new PopupManager.PopupCallback[] { () => { UserManager.CoinsToAdd = false; ScreenManager.GetInstance().Go("EndGameScreen"); }, WrongSwipeSaved }, 
                    type: WaitingForPayment ? PopupManager.PopupType.YES_NO : PopupManager.PopupType.YES_NO_COINS);
                }
            }
            return;
        }

        var arrToRemove = new List<GameObject>();
        foreach (var circle in m_arrAnimatingCircles)
        {
            if(circle == null)
            {
                continue;
            }

            var circleLogic = circle.GetComponent<CircleLogic>();            
            var newScale = new Vector3(0.01f, 0.01f, 1f);
            // Circles that are marked (swiped away), and all circles while m_bReverse is set, fly
            // to x −5 or 5, away from the player side. Other circles fly into the player circle.
            var newPosition = new Vector3((m_bReverse || circleLogic.Marked ? m_bSwipeRight ? -5f : 5f : MainCircle.transform.position.x), MainCircle.transform.position.y);            
            var difference = Vector3.Distance(circle.transform.position, newPosition);

            if (difference > ConstantManager.MAIN_DISTANCE_EPS)
            {
                // While dying, flights move at a tenth of their speed, and the tumble direction
                // follows the flip state.
                circle.transform.position = Vector3.MoveTowards(circle.transform.position, newPosition, Time.deltaTime * ConstantManager.MAIN_ANIM_SPEED * (m_bDying ? 0.1f : 1f));
                circle.transform.Rotate(new Vector3(0, 0, 5 * (Flipped ? 1 : -1)));
                if (m_bWildcard)
                {
                    circle.transform.localScale = Vector3.MoveTowards(circle.transform.localScale, newScale, 0.07f);
                }                
            }
            else if(!m_bReverse)
            {
                // Two cases count as correct: a matching colour brought in unmarked, or a
                // different colour that was marked (swiped away). The first shows hearts and the
                // second broken hearts, and the wildcard scores anything.
                var swipedInCorrectDirection = MainCircle.GetComponent<CircleLogic>().SameColor(circleLogic) && !circleLogic.Marked;
                var swipedInCorrectDirection2 = !MainCircle.GetComponent<CircleLogic>().SameColor(circleLogic) && circleLogic.Marked == reachedEnd;
                var didThings = swipedInCorrectDirection || swipedInCorrectDirection2;

                if (didThings || m_bWildcard)
                {
                    EffectManager.GetInstance().Show(swipedInCorrectDirection ? "hearts" : "brokenhearts", MainCircle.transform.position).renderer.sortingOrder = 10;
                    IncreaseScore(circleLogic.Index);                    
                }

                SoundManager.GetInstance().PlaySound("collision", false);
                // An unmarked hit makes the player circle grow unless a colour-change circle is
                // already growing.
                if(m_objGrowingCircle == null && !circleLogic.Marked)
                {
                    MainCircle.SendMessage("Grow");
                }
                arrToRemove.Add(circle);
            }            
        }

        // Entries destroyed elsewhere are dropped before the landed circles are removed from both
        // lists and destroyed.
        m_arrAnimatingCircles.RemoveAll(obj => obj == null);
        foreach (var circle in arrToRemove)
        {
            m_arrAnimatingCircles.Remove(circle);
            m_arrCircles.Remove(circle);
            DestroyObject(circle);
        }
    }

    private void SpawnCircles()
    {
        var newPosition = new Vector3(s_vecOriginalPosition.x, s_fSpawnDirection * s_vecOriginalPosition.y, s_vecOriginalPosition.z);
        // The spacing between spawns comes from the skin variable OBJECT_DISTANCE when it is set,
        // parsed with invariant culture so a dot is always the decimal separator. Otherwise it is
        // 2.65.
        var spawnDistance = SkinManager.HasVar("OBJECT_DISTANCE") ? float.Parse(SkinManager.GetVar("OBJECT_DISTANCE"), System.Globalization.CultureInfo.InvariantCulture) : 2.65f;
        // At most one circle spawns per frame, and only when the list is empty or the newest
        // circle has moved more than the spacing away from the spawn point.
        if (m_arrCircles.Count == 0 || (Vector3.Distance(newPosition, m_arrCircles[m_arrCircles.Count - 1].transform.position) > spawnDistance))
        {                
            GameObject newCircle = null;
            if(m_arrAvailableCircles.Count == 0)
            {
                newCircle = Instantiate(CircleTemplate, newPosition, Quaternion.identity) as GameObject;
            }
            else
            {
                // Pooled circles are reused from the front of the list and moved back to the spawn
                // point.
                newCircle = m_arrAvailableCircles[0];
                newCircle.SetActive(true);
                newCircle.transform.position = newPosition;
                m_arrAvailableCircles.Remove(newCircle);
            }
            m_arrCircles.Add(newCircle);

            var nextColor = GetNextColor();
            if(m_arrCircles.Count == 0 && ChallengeData == null)
            {
                nextColor = 0;
            }

            CircleLogic logic = newCircle.GetComponent<CircleLogic>();
            logic.Init();
            // Init runs before the index and colour are set, then the arrow is turned on when the
            // colour matches the player circle.
            logic.Index = m_nCircleSpawnIndex++;
            logic.SetColor(nextColor);
            logic.SetArrow(logic.SameColor(MainCircle.GetComponent<CircleLogic>()));
            logic.SetFlipped(!m_bSwipeRight);

            if(m_objFirstCircle == null)
            {
                m_objFirstCircle = newCircle;
            }            
        }
    }

    private void MoveCircles()
    {
        var arrToRemove = new List<GameObject>();
        var arrToStart = new List<GameObject>();

        float checkPoint;
        // Without a slide-finger prompt the checkpoint is 1, so slowDownAmount is 0.3. With one,
        // it is the vertical gap between the prompt's source circle and the player circle; for
        // example a gap of 2 gives 0.6.
        if(m_objSlidingFinger == null || m_objSlidingFinger.SourceObject == null)
        {
            checkPoint = 1f;
        }
        else
        {                       
            checkPoint = -MainCircle.transform.position.y + (m_objSlidingFinger.SourceObject.transform.position.y);
        }        
        var slowDownAmount = checkPoint * 0.3f;

        foreach (var circle in m_arrCircles)
        {
            var deltaTime = 1f * (m_bDying ? 0.1f : 1f);
            // This is 1 at 60 fps or faster and is clamped there, so below 60 fps circles move
            // less per second. For example, at 30 fps, 60 × 0.033 = 2 is clamped to 1.
            var gameSpeed = Mathf.Clamp01(60f * Time.smoothDeltaTime);
            if (m_bSpeedSlow)
            {
                gameSpeed *= ConstantManager.GAME_SLOWDOWN_MULT;
            }
            if (m_bSpeedFast)
            {                
                gameSpeed *= ConstantManager.GAME_FASTFORWARD_MULT;
            }
            if(m_bAnimatingOut)
            {
                gameSpeed *= ConstantManager.GAME_FASTFORWARD_MULT * 2f;
            }
            // During a challenge slow-down the speed is replaced by slowDownAmount. Circles slow
            // down as the source circle approaches the player line.
            if (!m_bAnimatingOut && m_bSlowingDown)
            {
                gameSpeed = slowDownAmount;
            }
            // After a slow-down ends, m_fSlowDown climbs from 0 by slowDownAmount for each circle
            // moved, clamped to 1. With 4 circles and no prompt it reaches 1 within the first
            // frame (0.3, 0.6, 0.9, 1).
            if(!m_bAnimatingOut && !m_bSlowingDown && m_fSlowDown <= 1f)
            {
                gameSpeed *= m_fSlowDown = Mathf.Clamp(m_fSlowDown + slowDownAmount, 0f, 1f);
            }
          
            var delta = m_vecSpeed * s_fSpeed * gameSpeed *
                deltaTime;
            delta.y *= s_fSpawnDirection;
			circle.transform.position += delta;

            // The circle currently held by the player keeps moving but skips the stop and
            // off-screen checks.
            if (m_objCurrentCircle == circle)
            {                
                // The circle currently held by the player keeps moving but is not checked.
            }
            else
            {
                // Stop band: y between −1 and −0.3 normally, or between −3.5 and −2 while
                // rewinding.
                if ((!m_bRewind && (circle.transform.position.y > -1f && circle.transform.position.y < -0.3f)) || (m_bRewind && circle.transform.position.y > -3.5f && circle.transform.position.y < -2f ))
                {       
                    var cLogic = circle.GetComponent<CircleLogic>();
                    // At most one slow-down runs at a time. It starts when a circle whose index is
                    // listed in the challenge's StopOn enters the band.
                    if (!m_bSlowingDown && cLogic != null &&  ChallengeData != null && ChallengeData.StopOn != null && ChallengeData.StopOn.Contains(cLogic.Index))
                    {
                        m_bSlowingDown = true;                        
                        if(m_objSlidingFinger != null)
                        {
                            m_objSlidingFinger.Hide();
                        }
                        var sliderInit = Instantiate(Resources.Load("prefabs/SlidingFinger", typeof(GameObject))) as GameObject;
                        m_objSlidingFinger = sliderInit.GetComponent<SlidingFinger>();
                        
                        #region ConstantVars
                        var targetDistance = 3f;                               
                        #endregion
        
                        m_objSlidingFinger.transform.position = new Vector3(cLogic.transform.position.x, 0f);
                        m_objSlidingFinger.Init(s_nScore, circle, SkinManager.GetTexture("fingerIcon").ToSprite(), targetDistance, ConstantManager.GAME_SPEED_INC, ConstantManager.GAME_MAX_SPEED);                                                
                        // The prompt points 1 for a matching colour and −1 otherwise, telling
                        // which way to swipe.
                        m_objSlidingFinger.Show(cLogic.SameColor(MainCircle.GetComponent<CircleLogic>()) ? 1 : -1);
                    }
                }

                // Past MAIN_MIN_Y normally, or MAIN_MAX_Y while rewinding, a circle is off screen
                // and returns to the pool.
                if (((!m_bRewind && (circle.transform.position.y < ConstantManager.MAIN_MIN_Y)) || (m_bRewind && circle.transform.position.y > ConstantManager.MAIN_MAX_Y )))                
                {
                    arrToRemove.Add(circle);
                }
            }            
        }

        foreach (var circle in arrToRemove)
        {
            if(m_arrAnimatingCircles.Contains(circle))
            {
                m_arrAnimatingCircles.Remove(circle);
            }
            m_arrCircles.Remove(circle);
            // The Contains check keeps the pool free of duplicates.
            if(!m_arrAvailableCircles.Contains(circle))
            {
                m_arrAvailableCircles.Add(circle);
            }
        }

        foreach (var circle in arrToStart)
        {
            StartAnimating(circle, true);
        }
    }    

    private int GetNextColor()
    {        
        var range = string.Empty;
        if (m_arrPresetColors != null)
        {            
            // The preset range tag advances on every spawn and wraps to 0 after the last entry.
            range = m_arrPresetColors[m_nPresetColorIndex];
            m_nPresetColorIndex++;
            if(m_nPresetColorIndex == m_arrPresetColors.Length)
            {
                m_nPresetColorIndex = 0;
            }
        }
        var attempts = 0;
        var nextColor = m_arrColorBuffer.Count == 0 ? 
            Random.Range(0, CircleLogic.TotalOptions) :
            m_arrColorBuffer[0];
        var arrAllItems = ItemManager.GetInstance().GetAllItems();
        var searching = true;
        // Each pass draws a random colour and accepts it only if its item's attributes contain the
        // range tag, or the tag is "random". A recently used colour is rejected until more than 30
        // attempts have been made.
        while(searching)
        {
            nextColor = Random.Range(0, CircleLogic.TotalOptions);
            ++attempts;
            var goodRange = false;
            var isEnemy = false;
            foreach(var item in arrAllItems)
            {
                if(item.Index == nextColor)
                {
                    goodRange = item.Attributes.Contains(range) || range == "random";
                    isEnemy = item.Group == "enemy";
                    break;
                }
            }
            var sameAsRecent = m_arrColorBuffer.Contains(nextColor);
            var shutUpAndTakeMyColor = (attempts > 30);
            var returnValue = goodRange && !(sameAsRecent && !shutUpAndTakeMyColor);
            // Enemy-group items are never accepted in endless runs or in the challenge with index
            // 0, however many attempts are made.
            if(returnValue && isEnemy)
            {
                if(ChallengeData == null || (ChallengeData != null && ChallengeData.Index == 0))
                {
                    returnValue = false;
                }
            }
            searching = !returnValue;
        }

        m_arrColorBuffer.Add(nextColor);
        // The buffer holds TotalOptions / 2 entries. For example, with 10 options the last 5
        // colours are avoided.
        if (m_arrColorBuffer.Count > CircleLogic.TotalOptions / 2)
        {
            m_arrColorBuffer.RemoveAt(0);
        }        

        return nextColor;
    }

    public override void HandleSwipe(ScreenManager.SwipeDirection dir)
    {        
        if(!m_bInputEnabled)
        {
            return;
        }
        if(m_gameState == GameState.Tutorial && DefaultState == GameState.MultiPlayer)
        {
            return;
        }
        // When a soak run is active and nothing is held, the oldest drifting circle is swiped
        // automatically.
        if(m_objCurrentCircle == null && m_arrCircles.Count > 0 && SoakManager.GetInstance() != null && SoakManager.GetInstance().IsRunning())
            m_objCurrentCircle = m_arrCircles[0];

        // Swipes are ignored while a life is being swapped in or when no circle is held.
        if(m_bSwitchingLives || m_objCurrentCircle == null)
        {
            return;
        }

        // A swipe toward the player circle's side: right while m_bSwipeRight is set, left after a
        // flip.
        if ((dir == ScreenManager.SwipeDirection.Left && !m_bSwipeRight) || (dir == ScreenManager.SwipeDirection.Right && m_bSwipeRight))
        {
            var otherLogic = m_objCurrentCircle.GetComponent<CircleLogic>();
            var mainLogic = MainCircle.GetComponent<CircleLogic>();
            var correctChoice = otherLogic.SameColor(mainLogic);
            // In Tutorial state a wrong swipe toward the player is ignored instead of being
            // punished.
            if (m_gameState == GameState.Tutorial && correctChoice == false)
            {
                return;
            }

            // The first correct swipe ends Tutorial state and switches to DefaultState.
            if(m_gameState == GameState.Tutorial)
            {
                PlayerPrefs.SetInt("LIVES", s_nLivesLeft);
                SetState(DefaultState);                
                if (!TutorialRun)
                {
                    m_bInGame = true;
                    ScreenManager.GetInstance().LoadBackground();
                }
            }

            EndGameScreen.CircleList.Add(otherLogic.ColorIndex);
            StartAnimating(m_objCurrentCircle, true);
            m_objCurrentCircle = null;
            // A wildcard makes every swipe toward the player count as correct.
            var wrongSwipe = !correctChoice && !m_bWildcard && true;
            
            if(wrongSwipe)
            {
                EffectManager.GetInstance().Show("skulls", MainCircle.transform.position).renderer.sortingOrder = 10;                
            }

            if(wrongSwipe && m_arrLives.Count == 0)
            {
                EndGameScreen.LastIndex = otherLogic.ColorIndex;
                WrongSwipe(false);
            }
            else if(wrongSwipe)
            {
                // A wrong swipe with lives left destroys the player circle and promotes the first
                // life in its place. Magnet or wildcard visuals carry over if their powerup is
                // showing, and m_bSwitchingLives lets AnimateLives slide it into position.
                m_bSwitchingLives = true;
                Destroy(MainCircle);
                MainCircle = m_arrLives[0];
                m_arrLives.Remove(MainCircle);
                var logic = MainCircle.GetComponent<CircleLogic>();
                logic.SetDescription(FB.IsLoggedIn ? FacebookManager.GetInstance().UserName.Split(' ', '\n')[0] : "You");
                if(m_arrLives.Count == 0)
                {
                    logic.SetHalfHalo(false);
                }
                if(PowerupManager.GetInstance().GetPowerups()[(int)PowerupManager.PowerupType.Magnet].IsVisible())
                {
                    logic.SetMagnet(true);
                }
                else if(PowerupManager.GetInstance().GetPowerups()[(int)PowerupManager.PowerupType.Wildcard].IsVisible())
                {
                    logic.SetWildcard(true);
                }
                logic.SetFlipped(!m_bSwipeRight);
                LoseLife();
            }
            else if(m_bMagnet)
            {
                // With the magnet active, a correct swipe also pulls in every drifting circle of
                // the player's colour.
                var arrToStart = new List<GameObject>();
                foreach (var circle in m_arrCircles)
                {
                    var circleLogic = circle.GetComponent<CircleLogic>();
                    if(circleLogic.SameColor(mainLogic))
                    {
                        arrToStart.Add(circle);
                    }
                }

                foreach (var circle in arrToStart)
                {
                    StartAnimating(circle, true);
                }
            }
        }
        else if ((dir == ScreenManager.SwipeDirection.Left && m_bSwipeRight) || (dir == ScreenManager.SwipeDirection.Right && !m_bSwipeRight))
        {
            var otherLogic = m_objCurrentCircle.GetComponent<CircleLogic>();

            #region Challenge Unique Logic
            var mainLogic = MainCircle.GetComponent<CircleLogic>();
            var correctChoice = otherLogic.SameColor(mainLogic);
            if (correctChoice && ChallengeData != null)
            {
                #region Challenges that use this Swipe Mechanic
                // Challenges with a Mask or AgeBracket treat swiping a matching circle away as a
                // wrong swipe.
                if((ChallengeData.Mask != null && ChallengeData.Mask.Length > 0) || (ChallengeData.AgeBracket != null && ChallengeData.AgeBracket.Length > 0))
				{
                    EndGameScreen.LastIndex = otherLogic.ColorIndex;
                    WrongSwipe(true);
                }
                #endregion
            }
            #endregion

            StartAnimating(m_objCurrentCircle, true);
            // Set after StartAnimating, whose plain branch sets Marked to !localSwipe, which is
            // false. Setting it here makes AnimateMovingCircles send the circle off screen.
            otherLogic.Marked = true;
            m_objCurrentCircle = null;
        }
    }

    // Returns whether it ran;
    private bool StartAnimating(GameObject obj, bool localSwipe)
    {
        SoundManager.GetInstance().PlaySound("swipe", false);

        // Any swipe ends a challenge slow-down. Speed then ramps back up from 0 in MoveCircles.
        if(m_bSlowingDown)
        {
            m_fSlowDown = 0f;
            m_bSlowingDown = false;
            if(m_objSlidingFinger != null)
            {
                m_objSlidingFinger.Hide();
            }
        }
        
        var logic = obj.GetComponent<CircleLogic>();
        // A circle without CircleLogic counts as unmarked, broken and balanced.
        var marked = logic != null ? logic.Marked : false;
        var brokenCircle = logic != null ? logic.IsBroken() : true;
        var balancedCircle = logic != null ? logic.IsRight() : true;

        // In splitting mode an unbroken circle is cloned. The clone keeps the marked state and
        // flies, while the original stays in play, broken on the opposite half, with its mark
        // cleared.
        if(!brokenCircle && m_bCircleSplitting)
        {            
            var newObj = Instantiate(CircleTemplate, obj.transform.position, Quaternion.identity) as GameObject;
            var newLogic = newObj.GetComponent<CircleLogic>();            
            newLogic.SetColor(logic.ColorIndex);
            newLogic.Marked = marked;
            newLogic.SetBroken(marked);
            logic.SetBroken(!marked);
            logic.Marked = false;
            m_arrAnimatingCircles.Add(newObj);
        }
        else if(localSwipe && balancedCircle || (!balancedCircle && !localSwipe || !m_bCircleSplitting))
        {
            logic.Marked = !localSwipe;
            m_arrAnimatingCircles.Add(obj);
            m_arrCircles.Remove(obj);
        }
        else
        {
            return false;
        }
        return true;
    }

    private void WrongSwipe(bool wrongDirection)
    {
        // Remembered for WrongSwipeFailed, which sends the held circle off screen when the mistake
        // was a swipe in the wrong direction.
        m_bWrongDirection = wrongDirection;
        SoundManager.GetInstance().PlaySound("boo", false);

        Handheld.Vibrate();
        // In the tutorial the tutorial handles the mistake and the run continues.
        if (TutorialRun && !ShowSaveMe)
        {
            IntroTutorial.WrongSwipe();
            return;
        } 
        else if(DefaultState == GameState.MultiPlayer)
        {
            // Multiplayer skips the popup and applies the score penalty immediately.
            WrongSwipeFailed();
        }
        else
        {            
            // Dying freezes input and slows flights. AnimateMovingCircles shows the game-over
            // popup once all flights have landed.
            m_bInputEnabled = false;            
            m_bDying = true;
            if(m_objGrowingCircle != null)
            {
                m_objGrowingCircle.GetComponent<CircleLogic>().PauseGrowing(true);
            }
        }       

        if(DefaultState == GameState.SinglePlayer)
        {
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Endless, "Ended", m_lastChange.ToString());                        
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "Score", s_nScore.ToString());            
        }

        OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
    }

    private void WrongSwipeSaved()
    {     
        m_bInputEnabled = true;        
        // Going to the store pauses the run: ResetScore false keeps the statics, and ShowSaveMe
        // makes the next Start reopen this flow.
        PopupManager.PopupCallback goStore = () => { m_bDying = false; ResetScore = false; ShowSaveMe = !TutorialRun; ScreenManager.GetInstance().Go("CoinCarousel"); };
        // The purchase runs only when the check passes. Failing it routes to WrongSwipeFailed or
        // to the store callback.
        if (UserManager.CheckCanBuyWithPopup(ConstantManager.COINS_SAVEME, WrongSwipeFailed, goStore, true))
        {
            UserManager.Buy(ConstantManager.COINS_SAVEME);
            AchievementManager.GetInstance().Track("SAVE_ME", 1, AchievementManager.TargetType.Increment);
            OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
            m_bDying = false;
            if (m_objGrowingCircle != null)
            {
                // A half-grown colour-change circle is dropped so the run resumes with the current
                // colour.
                DestroyImmediate(m_objGrowingCircle);
                m_objGrowingCircle = null;
            }
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "Saved", s_nScore.ToString());
        }
        WaitingForPayment = false;        
    }

    private void WrongSwipeFailed()
    {
        m_bInputEnabled = true;
        if (m_gameState == GameState.SinglePlayer)
        {
            if (m_bWrongDirection && !TutorialRun)
            {
                // The held circle flies off screen, and m_bReverse sends all flights off screen
                // with no scoring.
                m_arrCircles.Remove(m_objCurrentCircle);
                m_arrAnimatingCircles.Add(m_objCurrentCircle);
                m_objCurrentCircle = null;
                m_bReverse = true;
            }
            UserManager.LastScore = s_nScore;
            if (!TutorialRun)
            {
                // Endless runs earn coins on the end screen; challenges do not.
                UserManager.CoinsToAdd = !m_bChallengeMode;
                ScreenManager.GetInstance().Go("EndGameScreen");
            }
        }
        else
        {            
            // Multiplayer has no game over. Each miss costs MP_SCORE_DECREASE points and triggers
            // the MultiplayerLoseLife powerup.
            s_nScore -= ConstantManager.MP_SCORE_DECREASE;
            Score.UpdateScore(s_nScore);
            PowerupManager.GetInstance().InitPowerup(PowerupManager.PowerupType.MultiplayerLoseLife);
        }
        WaitingForPayment = false;
    }

    public GameState GetState()
    {
        return m_gameState;
    }

    public void SetState(GameState nextState)
    {
        m_gameState = nextState;

        // The tutorial script manages its own UI, so only the stored state changes.
        if (IntroTutorial == null || TutorialRun)
        {
            return;
        }
        switch (nextState)
        {
            // Tutorial returns before CurrentState and NewGame are updated.
            case GameState.Tutorial:
                ShowScore(m_bChallengeMode);
                IntroTutorial.SetEnabled(true);
                return;
            case GameState.SinglePlayer:                
                ShowScore(true);
                IntroTutorial.SetEnabled(false);                
                break;
            case GameState.MultiPlayer:
                ShowScore(false);
                IntroTutorial.SetEnabled(false);
                break;
        }
        // CurrentState records only the kind of game, never Tutorial.
        CurrentState = DefaultState == GameState.MultiPlayer ? GameState.MultiPlayer : GameState.SinglePlayer;
        UserManager.NewGame = true;
    }

    public void SetInput(bool enabled)
    {
        m_bInputEnabled = enabled;
    }

    public bool IsInputEnabled()
    {
        return m_bInputEnabled;
    }

    private void HandleInput()
    {
        if(!m_bInputEnabled)
        {
            return;
        }
        // Taps in the band above Screen.height × UpperMargin are ignored.
        var inputY = Input.mousePosition.y;
        var margin = Screen.height * ScreenManager.UpperMargin;
        // The press is handled once; m_bFirePressed blocks repeats until the button is released.
        if (Input.GetButton("Fire1") && !m_bFirePressed && inputY < margin)
        {
            m_bFirePressed = true;
            // A zero-length 2D raycast at the tapped world point finds the circle under the
            // finger.
            var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            if (hit.collider != null)
            {
                // The player and opponent circles can never be held.
                if (hit.collider.gameObject != MainCircle && hit.collider.gameObject != OpponentCircle)
                {
                    m_objCurrentCircle = hit.collider.gameObject;
                }
            }
        }
        if(!Input.GetButton("Fire1") && m_bFirePressed)
        {
            m_bFirePressed = false;
        }
    }

    public void ShowScore(bool score)
    {
        this.Score.enabled = score;
    }

    private void IncreaseScore(int circleIndex)
    {        
        // No points while a life is being swapped in.
        if(m_bSwitchingLives)
        {
            return;
        }
        // Challenges with a type subtract points toward the target; all other games add them.
        s_nScore += ConstantManager.SCORE_MULTIPLIER * ((m_bChallengeMode && ChallengeData.Type != ChallengeType.None) ? -1 : 1);
        Score.UpdateScore(s_nScore);
        // The tutorial reports correct swipes and never rolls powerups.
        if (TutorialRun)
        {
            if (!m_bWildcard)
            {
                IntroTutorial.CorrectSwipe(this);
            }
            return;
        }
        if(m_bWildcard)
        {
            return;
        }

        if (MainCircle == null)
        {
            return;
        }
        var logic = MainCircle.gameObject.GetComponent<CircleLogic>();
        if (logic == null)
        {
            return;
        }
        
        // Every other non-wildcard hit can roll a powerup, weighted by the current score, skipping
        // the exception list.
        var change = PowerupManager.GetInstance().GetRandomPowerup(s_nScore, m_arrPowerupExceptionList);

        if(change == PowerupManager.PowerupType.None)
        {
            return;
        }

        // A colour change is skipped while a previous one is still growing.
        if (change == PowerupManager.PowerupType.RandomColor && m_objGrowingCircle != null)
        {
            return;
        }
        m_lastChange = change;
        PowerupManager.GetInstance().InitPowerup(change);
    }

    public  void InitPowerup(PowerupManager.PowerupType change)
    {
        // Only Speed (a sound) and Magnet (its flag and visuals) do anything here.
        switch (change)
        {
            case PowerupManager.PowerupType.Speed:
                SoundManager.GetInstance().PlaySound("speed", false);
                break;
            case PowerupManager.PowerupType.Magnet:
                Magnet();
                break;
        }
    }

    public void ActivatePowerup(PowerupManager.PowerupType change)
    {
        switch(change)
        {
            case PowerupManager.PowerupType.Speed:		
                // The increase scales with score / 30, clamped to 1 through 5, and the total is
                // capped at GAME_MAX_SPEED. For example, a score of 60 adds 2 × GAME_SPEED_INC,
                // while 10 or less adds 1 × and 150 or more adds 5 ×.
                s_fSpeed += ConstantManager.GAME_SPEED_INC * Mathf.Clamp(s_nScore / 30f, 1f, 5f);
                s_fSpeed = Mathf.Clamp(s_fSpeed, 0f, ConstantManager.GAME_MAX_SPEED);		
                break;
			case PowerupManager.PowerupType.Rewind:
				SoundManager.GetInstance().PlaySound("rewind", false);	
				// Reversing the list keeps its last entry as the circle nearest the new spawn end,
				// which SpawnCircles measures spacing against.
				m_bRewind = !m_bRewind;
				s_fSpawnDirection = -s_fSpawnDirection;
				m_arrCircles.Reverse();
				break;
            case PowerupManager.PowerupType.Slow:                
                SoundManager.GetInstance().PlaySound("slow", false);
                Slowdown(false);
                break;
            case PowerupManager.PowerupType.Fast:
                SoundManager.GetInstance().PlaySound("speed", false);
                Fastforward();
                break;
            case PowerupManager.PowerupType.Level2:
                Slowdown(false);
                break;
            case PowerupManager.PowerupType.Magnet:
                SoundManager.GetInstance().PlaySound("magnet", false);
                break;
            case PowerupManager.PowerupType.Flip:
                Flip(true);
                break;
            case PowerupManager.PowerupType.RandomColor:
                TriggerColorChange();
                break;
        }
    }

    public void StopPowerup(PowerupManager.PowerupType change)
    {        
        // Forced challenge powerups are never switched off.
        if (m_bChallengeMode)
        {
            if (ChallengeData.ForcedPowerups.Contains(change))
            {
                return;
            }
        }
        switch (change)
        {
            // Slow, Level2 and LoseLife all share the slow flag, so ending any one of them clears
            // it.
            case PowerupManager.PowerupType.Slow:
            case PowerupManager.PowerupType.Level2:
            case PowerupManager.PowerupType.LoseLife:
                m_bSpeedSlow = false;
                break;
            case PowerupManager.PowerupType.Fast:
                m_bSpeedFast = false;
                break;
            case PowerupManager.PowerupType.Monochrome:
                m_bMonochrome = false;
                // Ending Monochrome restores the player's avatar colour.
                CircleLogic.ColorBlind = false;
                MainCircle.GetComponent<CircleLogic>().SetColor(UserManager.Avatar);
                break;
            case PowerupManager.PowerupType.Wildcard:
                m_bWildcard = false;
                MainCircle.GetComponent<CircleLogic>().SetWildcard(false);
                break;
            case PowerupManager.PowerupType.Magnet:
                m_bMagnet = false;
                MainCircle.GetComponent<CircleLogic>().SetMagnet(false);
                break;
        }
    }

    public void TriggerColorChange()
    {
        // The growing circle sits 0.6 in front of the player circle, or behind it while the
        // wildcard is active.
        var newPoint = new Vector3(0f, 0f, m_bWildcard ? 0.6f : -0.6f);
        m_objGrowingCircle = Instantiate(CircleTemplate, MainCircle.transform.position + newPoint, Quaternion.identity) as GameObject;
        m_objGrowingCircle.transform.localScale = Vector3.one * 0.2f;
        m_objGrowingCircle.GetComponent<CircleLogic>().GrowToMax();
        // Online multiplayer takes the colour supplied by SetNextColor so both sides match. Bot
        // games and solo games draw a random one.
        m_objGrowingCircle.GetComponent<CircleLogic>().SetColor(DefaultState == GameState.MultiPlayer && MultiplayerLogic.Mode != MultiplayerManager.MultiplayerMode.PlayBot ? m_nNextColor : GetRandomColor());
        // The background flashes toward the new colour for COLOR_FLASH_DURATION frames.
        m_objFlashColor = ConstantManager.COLORS[m_objGrowingCircle.GetComponent<CircleLogic>().ColorIndex];
        SetFlashing();
    }

    public void SetFlashing()
    {
        m_nBackgroundColorCounter = COLOR_FLASH_DURATION;
    }

    public void SetNextColor(int nextColor)
    {
        this.m_nNextColor = nextColor;
    }

    public void AddLife()
    {
        // No lives are added while dying.
        if(!m_bDying)
        {
            var newCircle = Instantiate(CircleTemplate) as GameObject;
            m_arrLives.Add(newCircle);
            MainCircle.GetComponent<CircleLogic>().SetHalfHalo(true);
            LayoutLives();
        }        
    }

    public void LoseLife()
    {
        SoundManager.GetInstance().PlaySound("failed", false);
        // Losing a life also triggers a Slow powerup.
        PowerupManager.GetInstance().InitPowerup(PowerupManager.PowerupType.LoseLife);
		PowerupManager.GetInstance().InitPowerup(PowerupManager.PowerupType.Slow);
        AchievementManager.GetInstance().Track("LOSE_LIFE", 1, AchievementManager.TargetType.Increment);
        AchievementManager.GetInstance().Track("LOSE_LIFE_GAME", 1, AchievementManager.TargetType.Increment);
        if (TutorialRun)
        {
            IntroTutorial.Powerup(PowerupManager.PowerupType.LoseLife);
        }       
        Handheld.Vibrate();
    }

    public void SwitchColorblind()
    {        
        var mainCircle = MainCircle.GetComponent<CircleLogic>();        
        foreach (var circle in m_arrCircles)
        {
            var circleLogic = circle.GetComponent<CircleLogic>();
            // Arrows show only on matching circles and only in colourblind mode.
            circleLogic.SetArrow(circleLogic.SameColor(mainCircle) && UserManager.ColorblindMode);
        }
    }

    public void Slowdown(bool showIcon)
    {
        // Slow and fast are mutually exclusive; enabling one clears the other.
        m_bSpeedSlow = true;
        m_bSpeedFast = false;
    }

    public void Flip(bool showIcon)
    {
        // Flip mirrors the spawn x and moves the player circle, opponent, growing circle, drifting
        // circles and lives to the mirrored sides.
        m_bSwipeRight = !m_bSwipeRight;
        Flipped = !m_bSwipeRight;
        s_vecOriginalPosition.x = -s_vecOriginalPosition.x;        
        MainCircle.transform.position = new Vector3(-s_vecOriginalPosition.x, ConstantManager.MAIN_CIRCLE_Y_POS, ConstantManager.MAIN_CIRCLE_Z_POS);
        OpponentCircle.transform.position = new Vector3(s_vecOriginalPosition.x, ConstantManager.MAIN_CIRCLE_Y_POS, ConstantManager.MAIN_CIRCLE_Z_POS);
        if (m_objGrowingCircle != null)
        {
            m_objGrowingCircle.transform.position = new Vector3(-s_vecOriginalPosition.x, ConstantManager.MAIN_CIRCLE_Y_POS, 0f);
        }
        foreach (var circle in m_arrCircles)
        {
            circle.transform.position = new Vector3(s_vecOriginalPosition.x, circle.transform.position.y, 0f);
            circle.GetComponent<CircleLogic>().SetFlipped(!m_bSwipeRight);
        }
        MainCircle.GetComponent<CircleLogic>().SetFlipped(!m_bSwipeRight);
        OpponentCircle.GetComponent<CircleLogic>().SetFlipped(!m_bSwipeRight);
        LayoutLives();
        // The background's x scale toggles between 1 and −1.
        if (ScreenManager.GetInstance().Background.transform.localScale.x == 1f)
        {
            ScreenManager.GetInstance().Background.transform.localScale = new Vector3(-1f, 1, 1f);
        }
        else
        {
            ScreenManager.GetInstance().Background.transform.localScale = new Vector3(1, 1, 1f);
        }
        Score.Flip();
        if (IntroTutorial != null)
        {
            IntroTutorial.Flip();
        }
    }

    public void Fastforward()
    {
        m_bSpeedFast = true;
        m_bSpeedSlow = false;
    }

    public void Magnet()
    {
        m_bMagnet = true;
        MainCircle.GetComponent<CircleLogic>().SetMagnet(true);
    }

    public void Wildcard()
    {        
        m_bWildcard = true;
        MainCircle.GetComponent<CircleLogic>().SetWildcard(true);
        m_objFlashColor = new Color(0.1f, 0.1f, 0.1f);
        // The wildcard uses a long 251-frame flash from near-black.
        m_nBackgroundColorCounter = 251;        
    }

    public Color GetColor()
    {
        int colorIndex;
        // If the player circle or its CircleLogic is missing, colour index 0 is used.
        try
        {
            colorIndex = MainCircle.GetComponent<CircleLogic>().ColorIndex;
        }
        catch
        {
            colorIndex = 0;
        }

        return CircleLogic.ColorBlind ? ConstantManager.MC_COLORS[colorIndex] : ConstantManager.COLORS[colorIndex];
    }

    public bool GetFlipped()
    {
        return !m_bSwipeRight;
    }

    public int GetScore()
    {
        // Reports 0 until Start has run.
        if(!m_bStarted)
        {
            return 0;
        }
        return s_nScore;
    }

    public void SetScore(int score)
    {
        s_nScore = score;
    }

    public void GetCircleData(out int total, out int correct, out bool special)
    {
        if(m_arrCircles == null)
        {
            total = correct = 0;
            special = false;
            return;
        }
        
        // Special is set while monochrome or reverse is active.
        special = (m_bMonochrome || m_bReverse);
        total = m_arrCircles.Count;
        correct = 0;
        var mainLogic = MainCircle.GetComponent<CircleLogic>();
        foreach (var circle in m_arrCircles)
        {
            // Only circles within MP_CIRCLE_RANGE of y = 0 are counted as correct; total counts
            // all of them.
            if (Mathf.Abs(circle.transform.position.y) > ConstantManager.MP_CIRCLE_RANGE)
            {
                continue;
            }
            var circleLogic = circle.GetComponent<CircleLogic>();
            if (!circleLogic.Marked && circleLogic.SameColor(mainLogic))
            {
                correct++;
            }
        }        
    }

    public override void OnDestroy()
    {            
        // The score is stored and achievements resume whenever the screen is destroyed.
        Score.StoreScore();
        AchievementManager.GetInstance().SuspendAchievements(false);
        base.OnDestroy();
    }

    /**
     * Used by tutorial to swipe a specific circle, if 'random' is set, swipe anything with the number's sign 
     */
    public bool SwipeCircle(int number, bool random)
    {
        var mainCircle = MainCircle.GetComponent<CircleLogic>();
        foreach (var circle in m_arrCircles)
        {
            // In random mode the first unmarked circle whose match state fits the sign of number
            // is swiped away. A non-negative number means matching and a negative one means not
            // matching. If splitting refuses it, the search continues with the next circle.
            if (random)
            {
                var circleLogic = circle.GetComponent<CircleLogic>();
                if (circleLogic == null)
                {
                    continue;
                }
                if ((circleLogic.SameColor(mainCircle) && number >= 0) || (!circleLogic.SameColor(mainCircle) && number < 0))
                {
                    if (!circleLogic.Marked)
                    {
                        circleLogic.Marked = true;
                        if (StartAnimating(circle, false))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // Otherwise the circle with that spawn index is swiped away, and StartAnimating's
                // result is returned.
                if (circle.GetComponent<CircleLogic>().Index == number)
                {
                    circle.GetComponent<CircleLogic>().Marked = true;
                    return StartAnimating(circle, false);
                }
            }
        }

        return false;
    }

    public override float GetSwipeSensitivity()
    {
        // A fixed sensitivity value for this screen.
        return 4f;
    }
}
