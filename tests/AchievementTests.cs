using System;
using System.Linq;
using UnityEngine;
using Xunit;
using T = AchievementManager.TargetType;

public class AchievementTests
{
    /// <summary>
    /// One pref per line as "type key value"; 'i' sets an int and 's' a string, as the other prefs
    /// in these tests do.
    /// </summary>
    const string Done = "i FTUE_DONE 1\ni SELECT_MEN 1\ni SELECT_GENDER 1\n";

    // Online on the main menu, the achievement list loaded from the server.
    static AchievementManager Start(string prefs = "")
    {
        Server.Start();
        Play.Start(Done + prefs);
        Play.ToLevel("MainScreen");
        // The list loads from the server in the background, so every test here starts only once it
        // is in.
        Play.Until(() => AchievementManager.GetInstance().IsLoaded());
        return AchievementManager.GetInstance();
    }

    // Taps a button near its top edge, clear of the tool bar's buttons below the carousel's filters.
    static void TapButton(string textOrTexture)
    {
        // Last takes the newest matching record, so a button drawn later with the same text or
        // texture wins.
        GuiRecord r = Engine.LastGui.Last(g => g.Kind == "Button" && (g.TextureName == textOrTexture || g.Text == textOrTexture));
        Engine.QueueTap(r.Rect.x + r.Rect.width / 2, r.Rect.y + 10);
        Play.Frames(3);
    }

    static AchievementCarouselItem[] Cards()
    {
        // Ordered by x, so index 0 is the leftmost card.
        return UnityEngine.Object.FindObjectsOfType(typeof(AchievementCarouselItem)).Cast<AchievementCarouselItem>()
            .OrderBy(c => c.transform.position.x).ToArray();
    }

    static string Card(AchievementCarouselItem c)
    {
        return c.Title.text + ": " + c.Text.text.Trim();
    }

    static string[] Rows()
    {
        // Ordered by descending y, so the top row comes first.
        return UnityEngine.Object.FindObjectsOfType(typeof(RowElement)).Cast<RowElement>().OrderBy(r => -r.transform.position.y)
            .Select(r => r.NameText.text + " " + r.ScoreText.text).ToArray();
    }

    [Fact]
    public void ReachingATargetEarnsItsAchievement()
    {
        AchievementManager achievements = Start();
        // Signed in before tracking; the test expects the progress reported under ACH_01 at 100.
        Social.localUser.Authenticate(null);
        int coins = UserManager.GetCoins();
        achievements.Track("GAMES_PLAYED", 1, T.Increment);
        Play.Frames(2);
        Assert.NotNull(Play.Control("Achievement!"));
        Assert.NotNull(Play.Control("Play your first game"));
        // Each achievement here pays 100 coins; the second one below brings the total to coins +
        // 200.
        Assert.Equal(coins + 100, UserManager.GetCoins());
        // Two keys: one marks this achievement earned, the other keeps the counter.
        Assert.Equal(1, PlayerPrefs.GetInt("AC_games_played_1"));
        Assert.Equal(1, PlayerPrefs.GetInt("AC_GAMES_PLAYED"));
        Assert.Equal(100, Engine.ReportedProgress["ACH_01"]);

        // A second one waits for the first popup to close
        achievements.Track("SCORE_HIGH", 12, T.IfLarger);
        // Still only 100: the second reward waits until the first popup is closed.
        Assert.Equal(coins + 100, UserManager.GetCoins());
        Play.Tap("OK");
        Play.Until(() => Play.Control("Score 10 points in one game") != null, 100);
        Assert.Equal(coins + 200, UserManager.GetCoins());
    }

    [Fact]
    public void CarouselShowsOneCardPerTargetAndFilters()
    {
        // One achievement already earned and the counter at 3, so the cards read COMPLETE and 3 /
        // 10.
        Start("i AC_games_played_1 1\ni AC_GAMES_PLAYED 3\n");
        TapButton("button_achievements");
        Play.ToLevel("AchievementCarousel");
        // 27 cards, which the filters split into 1 completed and 26 not completed.
        Assert.Equal(27, Cards().Length);
        Assert.Equal(new[] { "First game: COMPLETE", "Regular: 3 / 10", "Warming up: 0 / 10" }, Cards().Take(3).Select(Card));
        Assert.Equal("First game: COMPLETE", Card(Cards().Single(c => c.Selected)));
        Assert.DoesNotContain(Cards(), c => c.Title.text == "Game Center");

        TapButton("Completed");
        Play.Until(() => Cards().Length == 1);
        Assert.Equal("First game: COMPLETE", Card(Cards()[0]));
        TapButton("Not completed");
        Play.Until(() => Cards().Length == 26);
        Assert.Equal("Regular: 3 / 10", Card(Cards()[0]));
    }

    [Fact]
    public void AFailedDownloadIsFetchedAgainFromTheMenu()
    {
        Server.Start();
        string dir = Play.Folder(Done);
        ConnectionManager.HasConnection();   // .NET keeps this first proxy for the probe; the game's requests read http_proxy anew
        // Port 1 on localhost gives the game's requests a proxy that fails, so the download at
        // start fails.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:1");
        try
        {
            Play.Restart(dir);
            Play.ToLevel("MainScreen");
        }
        finally
        {
            // Restored in finally so a failure here doesn't leave the proxy broken for later
            // tests.
            Server.SetProxy();
        }
        Assert.False(AchievementManager.GetInstance().IsLoaded());
        // The button fetches the list again, this time through the restored proxy.
        TapButton("button_achievements");
        Play.ToLevel("AchievementCarousel");
        Assert.Equal(26, Cards().Length);
    }

    [Fact]
    public void ASecondManagerGoesQuietly()
    {
        AchievementManager achievements = Start();
        var log = new System.IO.StringWriter();
        System.IO.TextWriter console = Console.Error;
        // Console.Error is captured to catch anything the second manager logs, and restored in
        // finally.
        Console.SetError(log);
        try
        {
            new GameObject("copy").AddComponent<AchievementManager>();
            Play.Frames(2);
        }
        finally
        {
            Console.SetError(console);
        }
        Assert.DoesNotContain("Exception", log.ToString());
        // The first manager stays the instance.
        Assert.Same(achievements, AchievementManager.GetInstance());
    }

    [Fact]
    public void TargetTypesKeepProgress()
    {
        // Stored progress is loaded: LOSE_LIFE 5 + 2 = 7. SCORE_HIGH keeps 8 over 3, SCORE_CURRENT
        // takes the last 3, COINS_MAX keeps 900 over 1000 and then takes 300.
        AchievementManager achievements = Start("i AC_LOSE_LIFE 5\n");
        Assert.Equal(5, achievements.Get("LOSE_LIFE"));
        achievements.Track("LOSE_LIFE", 2, T.Increment);
        achievements.Track("SCORE_HIGH", 8, T.IfLarger);
        achievements.Track("SCORE_HIGH", 3, T.IfLarger);
        achievements.Track("SCORE_CURRENT", 7, T.Overwrite);
        achievements.Track("SCORE_CURRENT", 3, T.Overwrite);
        achievements.Track("COINS_MAX", 900, T.Overwrite);
        achievements.Track("COINS_MAX", 1000, T.IfSmaller);
        achievements.Track("COINS_MAX", 300, T.IfSmaller);
        Assert.Equal(new[] { 7, 8, 3, 300 }, new[] { "LOSE_LIFE", "SCORE_HIGH", "SCORE_CURRENT", "COINS_MAX" }.Select(achievements.Get));
        // None of these values brings up a popup.
        Assert.False(PopupManager.IsShowing());
        // After saving, the count is stored under the AC_ prefix.
        achievements.SaveAchievements();
        Assert.Equal(7, PlayerPrefs.GetInt("AC_LOSE_LIFE"));

        // Per-game targets start again with each game; suspended, nothing is tracked
        achievements.Track("LOSE_LIFE_GAME", 2, T.Increment);
        achievements.NewGame();
        Assert.Equal(0, achievements.Get("LOSE_LIFE_GAME"));
        Assert.Equal(7, achievements.Get("LOSE_LIFE"));
        achievements.SuspendAchievements(true);
        achievements.Track("LOSE_LIFE", 5, T.Increment);
        Assert.Equal(7, achievements.Get("LOSE_LIFE"));
    }

    [Fact]
    public void ChallengesSuspendAchievements()
    {
        AchievementManager achievements = Start();
        ((Challenge)ChallengeManager.GetInstance().GetChallenges()[0]).Play();
        Play.ToLevel("InfiniteLevel");
        achievements.Track("GAMES_PLAYED", 1, T.Increment);
        Assert.Equal(0, achievements.Get("GAMES_PLAYED"));
        ScreenManager.GetInstance().Go("MainScreen");
        Play.ToLevel("MainScreen");
        achievements.Track("GAMES_PLAYED", 1, T.Increment);
        Assert.Equal(1, achievements.Get("GAMES_PLAYED"));
    }

    [Fact]
    public void LeaderboardShowsTheServersRowsAndTheOwnOne()
    {
        // A fresh id per run keeps rows from earlier runs apart; the suffixes a, b and c add three
        // other players.
        string me = Guid.NewGuid().ToString("N");
        Start("s UNIQUE_ID " + me + "\n");
        Server.Get("/publishscore20.php?id=" + me + "a&name=Ann&score=900000&multiplayer=0");
        Server.Get("/publishscore20.php?id=" + me + "b&name=Bob&score=800000&multiplayer=0");
        // Cy is sent with multiplayer=1, so it shows only on the multiplayer board.
        Server.Get("/publishscore20.php?id=" + me + "c&name=Cy&score=700000&multiplayer=1");

        // The own score reaches the server when the game's score is stored
        ScreenManager.GetInstance().Go("InfiniteLevel");
        Play.ToLevel("InfiniteLevel");
        Play.Tap("OK");
        // No name is set, so the score is sent with an empty name and the own row reads "You 9".
        UserManager.LastScore = 9;
        ScreenManager.GetInstance().Go("MainScreen");
        Play.ToLevel("MainScreen");
        Assert.Contains("publishscore20.php?id=" + me + "&name=&score=9&multiplayer=0", Server.Get("/admin/log"));

        // Signed in by the first tap, the second shows the leaderboard
        TapButton("button_score");
        // The first tap signs in and shows an OK popup; the wait allows up to 100.
        Play.Until(() => Social.localUser.authenticated && Play.Control("OK") != null, 100);
        Play.Tap("OK");
        Play.Frames(60);
        TapButton("button_score");
        Play.ToLevel("LeaderboardScreen");
        // Filtered to these three names, because the server may hold other rows.
        Assert.Equal(new[] { "Ann 900000", "Bob 800000", "You 9" }, Rows().Where(r => r.StartsWith("Ann") || r.StartsWith("Bob") || r.StartsWith("You")));

        TapButton("MultiTexture");
        Play.Until(() => Rows().Contains("Cy 700000"), 300);
        // The multiplayer board drops Ann, whose score was sent with multiplayer=0.
        Assert.DoesNotContain("Ann 900000", Rows());
    }
}
