using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 8: endless mode, powerups, Save-Me and the end-of-game screen, played as a player meets them.
public class EndlessTests
{
    /// <summary>
    /// Unlike the other test classes' prefs, FTUE_DONE is left unset here, so each game runs as a
    /// player who has not finished a first game yet.
    /// </summary>
    const string Chosen = "i SELECT_GENDER 1\ni SELECT_MEN 1\ni SELECT_WOMEN 1\n";

    static MainLogic StartEndless(int coins)
    {
        // The coins go in as a saved pref, so the game reads them at launch rather than being
        // handed them afterwards.
        Play.Start(Chosen + "i COINS " + coins + "\n");
        Play.ToLevel("MainScreen");
        Play.Tap("Just play");
        Play.ToLevel("InfiniteLevel");
        Play.Tap("OK");
        Assert.NotNull(Play.Control("500"));   // the extra life can be bought
        return Object.FindObjectOfType<MainLogic>();
    }

    // The lowest circle coming down in the spawn column, high enough to be touched.
    static CircleLogic NextCircle()
    {
        // Circles already marked are skipped so a swiped circle is never picked twice. The x match
        // within 0.01 keeps to the spawn column, the y window keeps to circles a touch can reach,
        // and the lowest comes first.
        return Object.FindObjectsOfType(typeof(CircleLogic)).Cast<CircleLogic>()
            .Where(c => c.name == "Circle(Clone)" && !c.Marked && Mathf.Abs(c.transform.position.x - MainLogic.s_vecOriginalPosition.x) < 0.01f
                && c.transform.position.y > -0.5f && c.transform.position.y < 2.5f)
            .OrderBy(c => c.transform.position.y).FirstOrDefault();
    }

    // Touches a circle and swipes it toward the player's circle (take) or away from it (reject), as ScreenManager reads swipes.
    static void Swipe(MainLogic game, bool take, bool convict = false)
    {
        CircleLogic circle = null;
        // Fails the test if no such circle turns up within Until's frame limit.
        Play.Until(() => (circle = NextCircle()) != null);
        if (convict)
            circle.SetColor(0);   // item 0, the convict: endless never sends one down (GetNextColor skips the enemy group)
        Vector3 p = Camera.main.WorldToScreenPoint(circle.transform.position);
        // Taps count y from the top and WorldToScreenPoint from the bottom, hence Screen.height -
        // p.y; the extra 8 lands the touch just below the circle's centre. Flipping swaps the
        // directions: a take is +200 unflipped and -200 flipped.
        float x = p.x, y = Screen.height - p.y + 8, dir = take != game.GetFlipped() ? 200 : -200;
        Engine.QueueSwipe(x, y, x + dir, y);
        // Leaves time for the swipe to play out and the score to change before the caller asserts.
        Play.Frames(60);
    }

    // Waits for a popup to slide in and taps one of its buttons.
    static void PopupTap(string text)
    {
        Play.Until(() => Play.Control(text) != null);
        // A popup that is still moving may ignore a tap, so this waits out the slide.
        Play.Frames(60);
        Play.Tap(text);
    }

    [Fact]
    public void EndlessGameIsPlayedBySwipesToTheEndGameScreen()
    {
        Server.Stop();
        MainLogic game = StartEndless(100);
        Swipe(game, true);
        Swipe(game, true);
        Swipe(game, false);
        Swipe(game, true);
        // Three takes and one reject give 3.
        Assert.Equal(3, game.GetScore());

        Swipe(game, true, convict: true);
        PopupTap("No");
        Play.ToLevel("EndGameScreen");
        // 100 starting coins plus the score of 3 make 103. The screen counts the coins up, so the
        // test waits instead of reading once.
        Play.Until(() => UserManager.GetCoins() == 103);
        Assert.Equal(3, PlayerPrefs.GetInt("MAX_SCORE"));
        Assert.Equal(3, PlayerPrefs.GetInt("TOTAL_SCORE"));   // the first game's score starts the average
        Assert.Same(SkinManager.GetTexture("icon_win"), GameObject.Find("WinIcon").GetComponent<SpriteRenderer>().sprite.texture);
        Assert.NotEqual("", GameObject.Find("TauntText").GetComponent<TextMesh>().text);

        Play.Tap("Rate");
        Assert.StartsWith("market://details?id=", Engine.OpenedUrls.Last());
        Play.Tap("Try again");
        Play.ToLevel("InfiniteLevel");
        Assert.Equal(0, Object.FindObjectOfType<MainLogic>().GetScore());
    }

    [Fact]
    public void CirclesComeInAnyLocaleTheScoreFadesInAndOneCircleCanBeSwipedByItsIndex()
    {
        Server.Stop();
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");   // a comma decimal separator; the skin's distance is "2.65"
        try
        {
            MainLogic game = StartEndless(100);
            Play.Frames(120);
            Assert.True(Object.FindObjectsOfType(typeof(CircleLogic)).Count(c => c.name == "Circle(Clone)") > 2);
            Swipe(game, true);   // the score shows from the first take
            Play.Frames(60);
            Assert.InRange(game.Score.ScoreText.color.a, 0.98f, 1.02f);   // faded in, and no further
            Assert.True(game.SwipeCircle(NextCircle().Index, false));   // the tutorial swipes one given circle
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SaveMeWithCoinsChargesThemAndPlayGoesOn()
    {
        Server.Stop();
        MainLogic game = StartEndless(800);
        Swipe(game, true);
        // 800 coins are enough for the 750 Save-Me.
        Swipe(game, true, convict: true);
        Play.Until(() => Play.Control("750") != null);
        Play.Frames(60);
        Play.Tap("500");   // the buy bar under the popup buys nothing
        Assert.Equal(800, UserManager.GetCoins());
        Play.Tap("750");
        Play.Until(() => !PopupManager.IsShowing());
        // 800 - 750 = 50.
        Assert.Equal(50, UserManager.GetCoins());
        Swipe(game, true);
        // One take before the convict and one after make 2; the saved convict adds nothing.
        Assert.Equal(2, game.GetScore());

        Swipe(game, true, convict: true);
        Play.Until(() => Play.Control("750") != null);
        Engine.QueueKey(KeyCode.Escape);   // the phone's back takes the choice that spends nothing
        Play.ToLevel("EndGameScreen");
        // Still 50: leaving with Back cost nothing.
        Assert.Equal(50, UserManager.GetCoins());
    }

    [Fact]
    public void QuittingOnTheEndScreenKeepsTheCoinsItCounts()
    {
        Server.Start();
        MainLogic game = StartEndless(100);
        Swipe(game, true);
        Swipe(game, true, convict: true);
        PopupTap("No");
        Play.ToLevel("EndGameScreen");
        Application.Quit();
        Engine.Reset();   // as Unity quits
        // After quitting, the saved coins and AC_COINS_MAX must agree.
        Assert.Equal(PlayerPrefs.GetInt("COINS"), PlayerPrefs.GetInt("AC_COINS_MAX"));
    }

    [Fact]
    public void SaveMeWithoutCoinsOffersCoinsAndComesBackToTheSameGame()
    {
        Server.Start();
        MainLogic game = StartEndless(100);
        Swipe(game, true);
        Swipe(game, true, convict: true);
        // 100 coins cannot pay 750, so the game offers coins instead and charges nothing.
        PopupTap("750");
        Assert.Equal(100, UserManager.GetCoins());
        PopupTap("Buy");   // the billing stand-in pays nothing
        // A different MainLogic means the level was loaded again.
        Play.Until(() => Object.FindObjectOfType<MainLogic>() != game);
        PopupTap("OK");
        Play.Until(() => Play.Control("750") != null);
        // The new level keeps the score of 1 and asks about Save-Me again.
        Assert.Equal(1, Object.FindObjectOfType<MainLogic>().GetScore());
        Assert.Equal(100, UserManager.GetCoins());
    }

    [Fact]
    public void PickedPowerupsTakeEffectAndStop()
    {
        Server.Stop();
        MainLogic game = StartEndless(100);
        Swipe(game, true);
        PowerupManager powerups = PowerupManager.GetInstance();

        powerups.InitPowerup(PowerupManager.PowerupType.Flip);
        Play.Frames(80);
        Assert.True(game.GetFlipped());
        Swipe(game, true);
        Assert.Equal(2, game.GetScore());

        powerups.InitPowerup(PowerupManager.PowerupType.Wildcard);
        Play.Frames(110);
        Swipe(game, true, convict: true);
        // Under Wildcard the convict counts as an ordinary take: 2 + 1 = 3, and the game goes on.
        Assert.Equal(3, game.GetScore());
        Assert.False(PopupManager.IsShowing());

        powerups.InitPowerup(PowerupManager.PowerupType.Life);
        // These 300 frames outlast Wildcard, so the next convict is judged normally again.
        Play.Frames(300);
        Assert.False(powerups.GetPowerups()[(int)PowerupManager.PowerupType.Wildcard].IsVisible());
        Swipe(game, true, convict: true);
        Play.Frames(200);
        Assert.False(PopupManager.IsShowing());   // the extra life went instead of the game
        Assert.Equal(3, game.GetScore());
        Assert.Equal("You", game.MainCircle.GetComponent<CircleLogic>().Description.text);
        Swipe(game, true);   // the circle that took its place is still the player's
        Assert.Equal(4, game.GetScore());

        powerups.InitPowerup(PowerupManager.PowerupType.Monochrome);
        Play.Frames(80);
        Play.Until(() => !powerups.GetPowerups()[(int)PowerupManager.PowerupType.Monochrome].IsVisible());
        Play.Frames(60);
        Swipe(game, true);   // so is the circle after Blind
        Assert.False(PopupManager.IsShowing());
    }

    [Fact]
    public void BuyablePowerupIsChargedOrRefused()
    {
        Server.Stop();
        Play.Start(Chosen + "i COINS 600\n");
        Play.ToLevel("MainScreen");
        ((Challenge)ChallengeManager.GetInstance().GetChallenges()[1]).Play();   // its rules allow purchases
        Play.ToLevel("InfiniteLevel");
        PopupTap("OK");
        Play.Until(() => !PopupManager.IsShowing());
        GamePowerup[] powerups = PowerupManager.GetInstance().GetPowerups();
        Assert.Null(Play.Control("100"));   // Slow and Fast are disabled in this challenge
        // Alpha1 asks for a powerup this challenge disables, so nothing may be charged.
        Engine.QueueKey(KeyCode.Alpha1);
        Play.Frames(3);
        Assert.Equal(600, UserManager.GetCoins());

        Play.Tap("500");   // the extra life's button in the bottom row
        // 600 - 500 = 100.
        Assert.Equal(100, UserManager.GetCoins());
        Assert.True(powerups[(int)PowerupManager.PowerupType.Life].IsVisible());
        Assert.Null(Play.Control("500"));   // cooling down

        Engine.QueueKey(KeyCode.Alpha4);   // the void, 400
        Play.Frames(3);
        // 100 coins are short of 400, so nothing is charged and the void stays off.
        Assert.Equal(100, UserManager.GetCoins());
        Assert.False(powerups[(int)PowerupManager.PowerupType.Wildcard].IsVisible());
    }
}
