/*
 * Plays online matches through MainScreen's Online button. Practice games against the bot are won
 * or lost against ConstantManager.MP_TARGET, and taking the convict costs points. A match can be
 * left from the pause menu, and the leader rule is checked on its own. In a quick match the test
 * acts as the second player over the local server's realtime relay. StartMatch waits for the
 * Multiplayer level and its countdown before it returns the running MainLogic, and Send and
 * Receive carry MultiplayerMessage bytes as base64 through the relay's send and poll requests.
 */
using System;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class MultiplayerTests
{
    /// <summary>
    /// Skips first-time setup and gives the online name that is shown on the player's side of the
    /// match.
    /// </summary>
    const string Alice = "i SELECT_MEN 1\ni SELECT_WOMEN 0\ni SELECT_GENDER 1\ni FTUE_DONE 1\ns ONLINE_NAME Alice\n";

    // From MainScreen's Online button to the Multiplayer level in the given mode, until the countdown is over.
    static MainLogic StartMatch(string button)
    {
        Play.ToLevel("MainScreen");
        Play.Tap("Online");
        Play.ToLevel("OnlineScreen");
        Play.Tap(button);
        Play.Until(() => Application.loadedLevelName == "Multiplayer");
        // The countdown text can be empty for a while after the level loads, so the wait needs
        // both the object and a non-empty text.
        Play.Until(() => GameObject.Find("Counter") != null && Text("Counter") != "", 2000);
        Assert.Equal("5", Text("Counter"));   // the countdown's first second
        Play.Until(() => UnityEngine.Object.FindObjectOfType<MainLogic>().GetState() == MainLogic.GameState.MultiPlayer, 2000);
        return UnityEngine.Object.FindObjectOfType<MainLogic>();
    }

    static string Text(string name)
    {
        return GameObject.Find(name).GetComponent<TextMesh>().text;
    }

    [Fact]
    public void PracticeAgainstTheBotIsWonByTakingCirclesToTheTarget()
    {
        Play.Start(Alice);
        // MP_TARGET is static, so the target score is set before the match starts.
        ConstantManager.MP_TARGET = 5;
        StartMatch("Practice");
        Assert.Equal("Alice", Text("PlayerName"));
        // Each swipe runs from x 240 to x 450, and the loop stops when the level changes or after
        // 100 swipes.
        for (int i = 0; i < 100 && Application.loadedLevelName == "Multiplayer"; i++)
        {
            Engine.QueueSwipe(240, 400, 450, 400);
            Play.Frames(20);
        }
        Play.ToLevel("EndGameScreen");
        Assert.True(UserManager.LastWin);
        Assert.Equal(1, PlayerPrefs.GetInt("WINS"));
        Assert.Matches("won|Victory|beat", UserManager.LastTaunt.Text);
        // Up to three popups can follow on the end screen, and each one is given 120 frames to
        // appear.
        for (int i = 0; i < 3; i++)
        {
            Play.Frames(120);
            if (PopupManager.IsShowing())
                Play.Tap("OK");   // achievements, when the server has them
        }
        Play.Tap("Online");
        Play.ToLevel("OnlineScreen");
    }

    [Fact]
    public void TheBotReachingTheTargetFirstIsALoss()
    {
        Play.Start(Alice);
        ConstantManager.MP_TARGET = 1;
        StartMatch("Practice");
        // With a target of 1 the bot's first point ends the match, and the wait for the end screen
        // is raised to 3000.
        Play.ToLevel("EndGameScreen", 3000);
        Assert.False(UserManager.LastWin);
        Assert.Equal(0, UserManager.LastScore);
        Assert.Equal(0, PlayerPrefs.GetInt("WINS"));
    }

    [Fact]
    public void TakingTheConvictCostsFivePoints()
    {
        Play.Start(Alice);
        MainLogic logic = StartMatch("Practice");
        logic.SetScore(7);
        // Picks the circle in the centre column nearest y 1, leaving out both players' own
        // circles.
        CircleLogic circle = UnityEngine.Object.FindObjectsOfType(typeof(CircleLogic)).Cast<CircleLogic>()
            .Where(c => c.gameObject != logic.MainCircle && c.gameObject != logic.OpponentCircle && Mathf.Abs(c.transform.position.x) < 0.1f)
            .OrderBy(c => Mathf.Abs(c.transform.position.y - 1f)).First();
        circle.SetColor(0);
        Vector3 p = Camera.main.WorldToScreenPoint(circle.transform.position);
        Engine.QueueSwipe(p.x, Screen.height - p.y, 450, Screen.height - p.y, 2);
        Play.Frames(4);
        // 7 less the convict's 5 points leaves 2, and the match goes on.
        Assert.Equal(2, logic.GetScore());
        Assert.Equal("Multiplayer", Application.loadedLevelName);
    }

    [Fact]
    public void AMatchLeftFromThePauseReturnsToTheMenusWithoutTheGamesButtons()
    {
        Play.Start(Alice);
        Play.ToLevel("MainScreen");
        Play.Tap("Online");
        Play.ToLevel("OnlineScreen");
        Play.Tap("Practice");
        Play.Until(() => GameObject.Find("Counter") != null && Text("Counter") != "", 2000);
        int coins = UserManager.GetCoins();
        Play.Tap("500");   // the extra life's button buys nothing before the match starts
        Assert.Equal(coins, UserManager.GetCoins());
        // A tap near the top-left corner brings up the pause menu with its Main menu button.
        Engine.QueueTap(48, 44);
        Play.Until(() => Play.Control("Main menu") != null);
        Play.Frames(60);
        Play.Tap("Main menu");
        Play.ToLevel("OnlineScreen");
        Play.Frames(60);
        Assert.Null(Play.Control("500"));
        Engine.QueueTap(360, 60);   // the top bar's coins open the store, and its Back comes back here
        Play.ToLevel("CoinCarousel");
        Play.Frames(150);
        Engine.QueueTap(48, 44);
        Play.ToLevel("OnlineScreen");
    }

    [Fact]
    public void DecideMakesExactlyOneLeader()
    {
        // The higher number leads, and with equal numbers the names decide, so swapping the sides
        // flips the answer.
        Assert.True(MultiplayerLogic.IsLeader(5, "a", 3, "b"));
        Assert.False(MultiplayerLogic.IsLeader(3, "b", 5, "a"));
        Assert.NotEqual(MultiplayerLogic.IsLeader(4, "a", 4, "b"), MultiplayerLogic.IsLeader(4, "b", 4, "a"));
    }

    // The test plays the second player over the relay's own requests: the game's Decide and Init arrive, a score sent
    // back shows on the game's screen, and an End makes the game lose.
    [Fact]
    public void AQuickMatchRelaysMessagesBothWays()
    {
        Server.Start();
        Play.Start(Alice);
        Social.localUser.Authenticate(null);
        Play.ToLevel("MainScreen");
        Play.Tap("Online");
        Play.ToLevel("OnlineScreen");
        Play.Tap("Quick match");
        // The room id from the create reply is used for every later send and poll as player
        // tester.
        string room = JsonDocument.Parse(Server.Get("/realtime/create?player=tester&name=Bob&invite=0")).RootElement.GetProperty("room").GetString();
        string me = "/realtime/poll?room=" + room + "&player=tester";

        MultiplayerMessage decide = Receive(me, MultiplayerMessage.MessageType.Decide);
        Assert.Equal("Alice", decide.Name);
        // With int.MinValue, Bob's number cannot exceed the game's, so by the rule above the game
        // leads and sends Init.
        Send(room, new MultiplayerMessage("Bob", int.MinValue, "tester"));
        Assert.Equal(3, Receive(me, MultiplayerMessage.MessageType.Init).PresetColors.Length);

        Play.Until(() => UnityEngine.Object.FindObjectOfType<MainLogic>().GetState() == MainLogic.GameState.MultiPlayer, 1000);
        Send(room, new MultiplayerMessage("Bob", 7, PowerupManager.PowerupType.Speed));
        // The message carries a score of 7 and a powerup, and the opponent's score text must show
        // 7 within 60.
        Play.Until(() => Text("OpponentScore") == "7", 60);
        Assert.Equal("Bob", Text("OpponentName"));
        // A score of MP_TARGET from Bob ends the match as the game's loss.
        Send(room, new MultiplayerMessage("Bob", ConstantManager.MP_TARGET));
        Play.ToLevel("EndGameScreen", 400);
        Assert.False(UserManager.LastWin);
    }

    static void Send(string room, MultiplayerMessage message)
    {
        // The bytes go as base64 and are escaped, because base64 can contain +, / and =.
        Server.Get("/realtime/send?room=" + room + "&player=tester&data=" + Uri.EscapeDataString(Convert.ToBase64String(message.ToByteArray())));
    }

    // Runs frames until a message of the type reaches the tester.
    static MultiplayerMessage Receive(string poll, MultiplayerMessage.MessageType type)
    {
        // Polls up to 300 times, one frame apart, and passes over messages of other types.
        for (int i = 0; i < 300; i++)
        {
            foreach (JsonElement m in JsonDocument.Parse(Server.Get(poll)).RootElement.GetProperty("messages").EnumerateArray())
            {
                MultiplayerMessage message = new MultiplayerMessage(Convert.FromBase64String(m.GetProperty("data").GetString()));
                if (message.Type == type)
                    return message;
            }
            Play.Frames(1);
        }
        throw new Exception("no " + type + " message");
    }
}
