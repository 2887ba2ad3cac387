/*
 * Checks the debug features. The soak run scripts the menus and games by itself, and the settings
 * in Resources/debug.xml (StartFresh, Coins, DisableTutorial and svn) are read at start; the total
 * time counter is also checked. WithDebugFile swaps in a test debug.xml only while the game starts
 * and writes the shipped file back afterwards, even if the start throws. The tests step the engine
 * and read level names, GUI records, prefs and manager state; none of them taps the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class SoakTests
{
    /// <summary>
    /// Prefs of a player who chose men, finished the first game and has the CH_first_steps
    /// challenge COMPLETED.
    /// </summary>
    const string Played = "i SELECT_GENDER 1\ni SELECT_MEN 1\ni FTUE_DONE 1\ns CH_first_steps COMPLETED\n";

    [Fact]
    public void TheSoakWalksTheMenusPlaysGamesAndLoops()
    {
        Server.Start();
        Play.Start(Played);
        SoakManager.GetInstance().Run();
        var levels = new List<string>();
        bool soaking = false, took = false;
        // The loop stops after 12000 frames or on the third entry into InfiniteLevel, whichever
        // comes first. A level is added to levels only when it differs from the last one, so the
        // list records transitions.
        for (int i = 0; i < 12000 && levels.Count(l => l == "InfiniteLevel") < 3; i++)
        {
            Engine.Step();
            if (levels.Count == 0 || levels[levels.Count - 1] != Application.loadedLevelName)
                levels.Add(Application.loadedLevelName);
            // soaking records whether the "SOAKING [" banner was drawn in any frame, and took
            // records whether EndGameScreen.CircleList ever held a circle.
            soaking |= Engine.LastGui.Any(r => r.Text != null && r.Text.StartsWith("SOAKING ["));
            took |= EndGameScreen.CircleList.Count > 0;
        }
        Assert.True(soaking);
        // press 1 (Just play), swipes; press 0 (Challenges), press (the card), swipes until the challenge ends;
        // settings, back, coins, achievements; then the script starts again with Just play.
        Assert.Equal(new[] { "Intro", "MainScreen", "InfiniteLevel", "MainScreen", "ChallengeCarousel", "InfiniteLevel", "EndGameScreen",
            "MainScreen", "SettingsScreen", "MainScreen", "CoinCarousel", "AchievementCarousel", "MainScreen", "InfiniteLevel" }, levels);
        Assert.True(took);
    }

    [Fact]
    public void StartFreshClearsThePrefsAndCoinsSetsTheCoins()
    {
        Server.Stop();
        // Offline, with StartFresh true: the prefs are cleared except UNIQUE_ID, so the start goes
        // back to GenderScreen. The coins become 777 rather than 5, and svn -7 reads back as 7.
        WithDebugFile("<debug><svn>-7</svn><Filter></Filter><StartFresh>true</StartFresh><Coins>777</Coins><DisableTutorial>false</DisableTutorial></debug>",
            () => Play.Start("s UNIQUE_ID me\ni SELECT_GENDER 1\ni SELECT_MEN 1\ni COINS 5\n"));
        Play.ToLevel("GenderScreen");
        Assert.Equal(0, PlayerPrefs.GetInt("SELECT_GENDER"));
        Assert.Equal("me", PlayerPrefs.GetString("UNIQUE_ID"));
        Assert.Equal(777, UserManager.GetCoins());
        Assert.Equal(7, DebugManager.SvnVersion);
    }

    /// <summary>
    /// With DisableTutorial true, the first menu press goes straight into a game; with false it
    /// opens ChallengeCarousel. The press is sent to the current screen directly rather than by a
    /// tap.
    /// </summary>
    [Theory]
    [InlineData("true", "InfiniteLevel")]
    [InlineData("false", "ChallengeCarousel")]
    public void DisableTutorialPlaysTheFirstChallengeFromTheMenu(string disable, string level)
    {
        Server.Stop();
        WithDebugFile("<debug><svn>1</svn><Filter></Filter><StartFresh>false</StartFresh><Coins>0</Coins><DisableTutorial>" + disable + "</DisableTutorial></debug>",
            () => Play.Start("i SELECT_GENDER 1\ni SELECT_MEN 1\n"));
        Play.ToLevel("MainScreen");
        ScreenManager.GetInstance().GetScreen().HandlePress(0);
        Play.ToLevel(level);
    }

    [Fact]
    public void TotalTimeCountsEverySecondAndIsKept()
    {
        Server.Stop();
        // TOTAL_TIME 100 seeds the counter. Time is measured by sleeping the thread, not by
        // counting frames.
        string dir = Play.Start(Played + "i TOTAL_TIME 100\n");
        Play.ToLevel("MainScreen");
        int start = DebugManager.TotalTimeInSeconds;
        // two screens of 0.6 s each make at least one whole second
        foreach (string level in new[] { "SettingsScreen", "MainScreen" })
        {
            Thread.Sleep(600);
            ScreenManager.GetInstance().Go(level);
            Play.ToLevel(level);
        }
        int total = DebugManager.TotalTimeInSeconds;
        // The two 0.6 s sleeps plus the frame time come to 1.2 s or more, so one or two whole
        // seconds are added.
        Assert.InRange(total, start + 1, start + 2);
        Thread.Sleep(1000);   // a second more on this screen counts when the game quits
        Application.Quit();
        // Play.Restart reuses the same folder, so the new start reads the TOTAL_TIME saved when
        // Application.Quit ran.
        Play.Restart(dir);
        Assert.InRange(DebugManager.TotalTimeInSeconds, total + 1, total + 2);
    }

    static string WithDebugFile(string xml, Func<string> start)
    {
        // debug.xml sits in the test output folder and is shared by every test; test
        // parallelisation is disabled for the assembly, so no other test sees the swapped file.
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "debug.xml");
        string shipped = File.ReadAllText(file);
        File.WriteAllText(file, xml);
        try { return start(); }
        finally { File.WriteAllText(file, shipped); }
    }
}
