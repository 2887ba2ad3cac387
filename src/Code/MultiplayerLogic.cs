/*
 * Runs a two-player match on top of MainLogic, either over the network or against a local bot.
 * Update moves through four phases: the intro spinner until colours are set, the UI countdown, the
 * game itself, and the end, where it waits for the UI message and then opens EndGameScreen.
 * Network messages are taken from the static MessageQueue every frame, and the first message sent
 * after connecting carries the seed and own id that choose which side sends the colours. Both
 * scores are checked against MP_TARGET each frame, and EndGame records the result in UserManager
 * and PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;



public class MultiplayerLogic : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances. Start clears it and UpdateNetwork drains it every frame, so
    /// messages left over from an earlier match are dropped.
    /// </summary>
    public static List<MultiplayerMessage> MessageQueue = new List<MultiplayerMessage>();
    private static string s_strOpponentName;
    /// <summary>
    /// Read in Start, in every Update and in OnDestroy. PlayBot skips every network call.
    /// </summary>
    public static MultiplayerManager.MultiplayerMode Mode = MultiplayerManager.MultiplayerMode.QuickMatch;

    public SpinningLoad Spinner;
    public GameObject MainGame;
    public GameObject MultiplayerUi;
    public static string InvitationId = string.Empty;
    private bool m_bStarted = false;
    private bool m_bEnded = false;
    private int m_nOpponentScore;

    private MainLogic m_logic;
    private MultiplayerOpponent m_opponent;

    private bool m_bCanEnterGame = false;
    private int m_nWaitTime;
    private int m_nCounter;
    private int m_nSeed;

    private bool m_bIntroActive = true;

    /// <summary>
    /// Counts frames since the last received message. It only grows once the game has started, and
    /// StartGame resets it to 0.
    /// </summary>
    private int m_nPingCounter = int.MaxValue;

    private MultiplayerUi m_ui;
    private int m_nScore;
    private bool m_bDecideSent = false;
    /// <summary>
    /// Empty until SetColors runs, so the colour loop in UpdateGame does nothing before then.
    /// </summary>
    private int[] m_arrPresetColors = new int[0];
    private int[] m_arrColorRange = new int[0];
    private int m_nColorIndex;

    /// <summary>
    /// Counted in game frames: a ping goes out whenever m_nCounter is a multiple of 60.
    /// </summary>
    private const int PING_INTERVAL = 60;

    void Start()
    {
        m_logic = MainGame.GetComponent<MainLogic>();
        m_ui = MultiplayerUi.GetComponent<MultiplayerUi>();
        MultiplayerUi.SetActive(false);
        MessageQueue.Clear();
        m_logic.SetInput(false);
        // MainLogic greets an endless game with a popup; a match starts with the spinner instead
        if (PopupManager.IsShowing())
        {
            PopupManager.Hide();
        }

        string title = Mode == MultiplayerManager.MultiplayerMode.PlayBot ? "TXT_MENU_PRACTICE" : Mode == MultiplayerManager.MultiplayerMode.PlayFriend ? "TXT_MENU_PLAYFRIEND" : "TXT_MENU_QUICKMATCH";
        Spinner.Init(ConstantManager.MP_INTRO_TEXT_ID, ConstantManager.MP_INTRO_TEXT_NO, title.L());
        // Always non-negative. It is compared with the opponent's seed in IsLeader.
        m_nSeed = Random.Range(0, int.MaxValue);
        if (Mode != MultiplayerManager.MultiplayerMode.PlayBot)
        {
            MultiplayerManager.GetInstance().StartMatch(Mode);
        }
    }

    public static string GetPlayerName()
    {
        string name = PlayerPrefs.GetString("ONLINE_NAME", string.Empty);
        // An empty stored name falls back to the social platform's user name.
        return name != string.Empty ? name : Social.localUser.userName;
    }

    public static string GetOpponentName()
    {
        return s_strOpponentName;
    }

    void Update()
    {
        if (Mode != MultiplayerManager.MultiplayerMode.PlayBot)
        {
            UpdateNetwork();
        }

        // Online matches still drain messages above. Only the game and intro logic stop here.
        if (m_bEnded)
        {
            if (m_ui.IsMessageDone())
            {
                ScreenManager.GetInstance().Go("EndGameScreen");
                // Disabling the component stops further Update calls, so the screen change happens
                // once.
                enabled = false;
            }
            return;
        }

        if (m_bIntroActive)
        {
            UpdateIntro();
        }
        else if (!m_bStarted)
        {
            if (m_ui.IsCounterDone())
            {
                StartGame();
            }
        }
        else
        {
            UpdateGame();
        }
    }

    private void UpdateIntro()
    {
        // Bot mode counts intro frames, and after MP_WAIT_TIME frames it creates the bot once.
        if (!m_bCanEnterGame && Mode == MultiplayerManager.MultiplayerMode.PlayBot && ++m_nWaitTime >= ConstantManager.MP_WAIT_TIME)
        {
            FindBot();
        }

        if (m_bCanEnterGame && Spinner.TriggeredUpdate())
        {
            m_bIntroActive = false;
            Spinner.SetEnabled(false);
            Spinner.Title.enabled = false;
            MultiplayerUi.SetActive(true);
            m_ui.Init(GetPlayerName(), s_strOpponentName);
        }
    }

    private void FindBot()
    {
        List<ItemManager.Item> people = ItemManager.GetInstance().GetAllItems().FindAll(delegate(ItemManager.Item item) { return item.Group != "enemy"; });
        // The name comes from a random non-enemy item, or the fixed fallback if none exist.
        string name = people.Count > 0 ? people[Random.Range(0, people.Count)].Name : "Swipey";
        m_opponent = new MultiplayerOpponent();
        // Int Range excludes the maximum, so accuracy and speed each fall in 4..7.
        m_opponent.Init(Random.Range(4, 8), Random.Range(4, 8), name);
        s_strOpponentName = m_opponent.GetName();
        SetColors(MakeColors());
        m_bCanEnterGame = true;
    }

    // Who leads is decided by the higher seed (the id breaks a tie); the leader picks the colours for both.
    private void UpdateNetwork()
    {
        MultiplayerManager manager = MultiplayerManager.GetInstance();
        if (manager.IsConnected() && !m_bDecideSent)
        {
            // The flag is set before sending so each match sends exactly one seed message.
            m_bDecideSent = true;
            manager.Send(new MultiplayerMessage(GetPlayerName(), m_nSeed, manager.GetOwnId()));
        }

        // Iterating over a copy lets messages be removed from the list inside the loop.
        foreach (MultiplayerMessage message in MessageQueue.ToArray())
        {
            MessageQueue.Remove(message);
            // Any incoming message counts as a sign of life for the timeout.
            m_nPingCounter = 0;
            HandleMessage(message);
        }

        // HandleMessage may have ended the game, in which case no leave or timeout checks run.
        if (m_bEnded)
        {
            return;
        }
        // Leaving before the game starts returns to OnlineScreen with no result recorded.
        if (m_bIntroActive && manager.OpponentLeft())
        {
            manager.LeaveRoom();
            m_bEnded = true;
            ScreenManager.GetInstance().Go("OnlineScreen");
            enabled = false;
        }
        else if (m_bStarted)
        {
            // UpdateNetwork runs before UpdateGame, so the first ping goes out at counter 0 and
            // later ones every 60 frames.
            if (m_nCounter % PING_INTERVAL == 0)
            {
                manager.Send(new MultiplayerMessage(GetPlayerName(), m_nCounter) { Type = MultiplayerMessage.MessageType.Ping });
            }
            if (m_nPingCounter < int.MaxValue)
            {
                m_nPingCounter++;
            }
            // The opponent leaving, or silence longer than MP_MAX_PING frames, counts as a win.
            if (manager.OpponentLeft() || m_nPingCounter > ConstantManager.MP_MAX_PING)
            {
                EndGame(true);
            }
        }
    }

    private void HandleMessage(MultiplayerMessage message)
    {
        switch (message.Type)
        {
            case MultiplayerMessage.MessageType.Decide:
                s_strOpponentName = message.Name;
                // Only the leader generates colours and sends them. The other side waits for them
                // to arrive in the Init message.
                if (IsLeader(m_nSeed, MultiplayerManager.GetInstance().GetOwnId(), message.Value, message.Id))
                {
                    int[][] colors = MakeColors();
                    MultiplayerManager.GetInstance().Send(new MultiplayerMessage(GetPlayerName(), colors[0], colors[1]));
                    SetColors(colors);
                }
                break;
            case MultiplayerMessage.MessageType.Init:
                // Missing arrays become empty, so the match can start with no colour changes.
                SetColors(new int[][] { message.PresetColors ?? new int[0], message.ColorRange ?? new int[0] });
                break;
            case MultiplayerMessage.MessageType.Swipe:
                if (m_bStarted && !m_bEnded)
                {
                    // The message carries the opponent's total score, so only the difference is
                    // applied. For example, a known score of 10 and a received 12 give +2.
                    OpponentScored(message.Value - m_nOpponentScore);
                    m_ui.ShowPowerup(message.PowerupType);
                }
                break;
            case MultiplayerMessage.MessageType.End:
                if (m_bStarted && !m_bEnded)
                {
                    // The opponent reported reaching the target, so this side loses.
                    m_nOpponentScore = message.Value;
                    EndGame(false);
                }
                break;
            case MultiplayerMessage.MessageType.Pause:
                if (m_bStarted && !m_bEnded)
                {
                    // OnDestroy on the other side sends this when it leaves mid-match, so it
                    // counts as a win here.
                    EndGame(true);
                }
                break;
        }
    }

    public static bool IsLeader(int seed, string id, int otherSeed, string otherId)
    {
        // Seeds 5 and 3 make the first side lead. With equal seeds the ordinal id comparison
        // decides, so with different ids exactly one side leads.
        return seed > otherSeed || (seed == otherSeed && string.CompareOrdinal(id, otherId) > 0);
    }

    // PresetColors: the colours the own circle changes to, in turn; ColorRange: the scores at which it changes.
    private int[][] MakeColors()
    {
        List<int> choices = new List<int>();
        foreach (ItemManager.Item item in ItemManager.GetInstance().GetAllItems())
        {
            // Only indices valid for both the colour table and the circle options are used.
            if (item.Group != "enemy" && item.Index >= 0 && item.Index < ConstantManager.COLORS.Length && item.Index < CircleLogic.TotalOptions)
            {
                choices.Add(item.Index);
            }
        }
        int[] preset = new int[3];
        int[] range = new int[preset.Length];
        for (int i = 0; i < preset.Length; i++)
        {
            // With no valid items, colour 0 is used.
            preset[i] = choices.Count > 0 ? choices[Random.Range(0, choices.Count)] : 0;
            // The thresholds split the target into quarters with integer division. For example,
            // MP_TARGET 100 gives 25, 50 and 75.
            range[i] = ConstantManager.MP_TARGET * (i + 1) / (preset.Length + 1);
        }
        return new int[][] { preset, range };
    }

    private void SetColors(int[][] colors)
    {
        m_arrPresetColors = colors[0];
        m_arrColorRange = colors[1];
        m_nColorIndex = 0;
        // Setting this lets UpdateIntro leave the spinner.
        m_bCanEnterGame = true;
    }

    private void StartGame()
    {
        m_bStarted = true;
        m_nCounter = 0;
        m_nScore = 0;
        m_nOpponentScore = 0;
        // Restarting the silence count here keeps the timeout from firing on the first game frame.
        m_nPingCounter = 0;
        m_logic.SetScore(0);
        m_logic.SetState(MainLogic.GameState.MultiPlayer);
        m_logic.SetInput(true);
    }

    private void UpdateGame()
    {
        m_nCounter++;
        // Only bot mode creates m_opponent.
        if (m_opponent != null)
        {
            int total, correct;
            bool special;
            m_logic.GetCircleData(out total, out correct, out special);
            // The bot returns 0, +1 or -5 each frame.
            OpponentScored(m_opponent.Decide(total, correct, special, m_nCounter));
        }

        int score = m_logic.GetScore();
        // A score message goes out only when the score changes.
        if (score != m_nScore)
        {
            m_nScore = score;
            if (Mode != MultiplayerManager.MultiplayerMode.PlayBot)
            {
                MultiplayerManager.GetInstance().Send(new MultiplayerMessage(GetPlayerName(), score, CurrentPowerup()));
            }
            // The while loop applies every threshold passed at once. For example, a jump from 24
            // to 51 with thresholds 25 and 50 triggers two colour changes.
            while (m_nColorIndex < m_arrColorRange.Length && m_nColorIndex < m_arrPresetColors.Length && score >= m_arrColorRange[m_nColorIndex])
            {
                m_logic.SetNextColor(m_arrPresetColors[m_nColorIndex++]);
                m_logic.TriggerColorChange();
            }
        }
        m_ui.SetScores(m_nScore, m_nOpponentScore);

        // The own score is checked first, so if both reach the target on the same frame, this side
        // wins.
        if (m_nScore >= ConstantManager.MP_TARGET)
        {
            if (Mode != MultiplayerManager.MultiplayerMode.PlayBot)
            {
                // Sends the final score before ending.
                MultiplayerManager.GetInstance().Send(new MultiplayerMessage(GetPlayerName(), m_nScore));
            }
            EndGame(true);
        }
        else if (m_nOpponentScore >= ConstantManager.MP_TARGET)
        {
            EndGame(false);
        }
    }

    // The opponent took a circle (+) or a wrong one (-): the score moves and a circle goes their way.
    private void OpponentScored(int change)
    {
        // A zero change neither alters the score nor swipes a circle.
        if (change == 0)
        {
            return;
        }
        m_nOpponentScore += change;
        m_logic.SwipeCircle(change, true);
    }

    private PowerupManager.PowerupType CurrentPowerup()
    {
        GamePowerup[] powerups = PowerupManager.GetInstance().GetPowerups();
        // Scans from the highest index downward and reports the first visible powerup. Index 0 is
        // not checked and yields None.
        for (int i = powerups.Length - 1; i > 0; i--)
        {
            if (powerups[i] != null && powerups[i].IsVisible())
            {
                return (PowerupManager.PowerupType)i;
            }
        }
        return PowerupManager.PowerupType.None;
    }

    private void EndGame(bool win)
    {
        m_bEnded = true;
        m_logic.SetInput(false);
        m_ui.SetScores(m_nScore, m_nOpponentScore);
        m_ui.ShowEnd(win);

        UserManager.LastWin = win;
        // Clamped so the stored score agrees with the result. For example, with a target of 100, a
        // win at 40 by timeout records 100, and a loss at 120 records 99.
        UserManager.LastScore = win ? Mathf.Max(m_nScore, ConstantManager.MP_TARGET) : Mathf.Min(m_nScore, ConstantManager.MP_TARGET - 1);
        UserManager.LastOpponent = s_strOpponentName;
        UserManager.CoinsToAdd = true;
        if (win)
        {
            PlayerPrefs.SetInt("WINS", PlayerPrefs.GetInt("WINS", 0) + 1);
        }
        // the game's score store (MainLogic.OnDestroy) counts the MP_WINS achievements once they are let through
        AchievementManager.GetInstance().SuspendAchievements(false);
        // Bot matches never joined a room.
        if (Mode != MultiplayerManager.MultiplayerMode.PlayBot)
        {
            MultiplayerManager.GetInstance().LeaveRoom();
        }
    }

    void OnDestroy()
    {
        // Leaving the screen mid-match sends Pause, so the other side ends with a win.
        if (Mode != MultiplayerManager.MultiplayerMode.PlayBot && !m_bEnded)
        {
            MultiplayerManager.GetInstance().Send(new MultiplayerMessage(GetPlayerName(), m_nScore) { Type = MultiplayerMessage.MessageType.Pause });
            MultiplayerManager.GetInstance().LeaveRoom();
        }
    }
}
