using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChallengeTests
{
    const string Gender = "i SELECT_MEN 1\ni SELECT_WOMEN 1\ni SELECT_GENDER 1\n";

    // Plays the challenge at index from the main screen, past its intro popup.
    static Challenge Start(int index, string prefs = "")
    {
        // These tests run without the server.
        Server.Stop();
        Play.Start(Gender + prefs);
        Play.ToLevel("MainScreen");
        Challenge challenge = (Challenge)ChallengeManager.GetInstance().GetChallenges()[index];
        challenge.Play();
        Play.ToLevel("InfiniteLevel");
        // The intro popup needs these frames to appear before OK can be tapped.
        Play.Frames(60);
        Play.Tap("OK");
        Play.Until(() => !PopupManager.IsShowing());
        return challenge;
    }

    // Swipes the lowest circle above the player's circle: toward it when it matches, away when not (or the wrong way).
    static void Swipe(bool wrong = false)
    {
        MainLogic logic = UnityEngine.Object.FindObjectOfType<MainLogic>();
        CircleLogic main = logic.MainCircle.GetComponent<CircleLogic>();
        // Skips the player's circle, marked circles and the opponent, and keeps only circles with
        // |x| > 1 and y between -1.9 and 1.5.
        CircleLogic circle = UnityEngine.Object.FindObjectsOfType(typeof(CircleLogic)).Cast<CircleLogic>()
            .Where(c => c != main && !c.Marked && c.gameObject != logic.OpponentCircle && Math.Abs(c.transform.position.x) > 1f
                && c.transform.position.y > -1.9f && c.transform.position.y < 1.5f)
            .OrderBy(c => c.transform.position.y).FirstOrDefault();
        // When no circle is in range, waiting 5 frames still lets the caller's loop move on.
        if (circle == null)
        {
            Play.Frames(5);
            return;
        }
        // Right when the colour match differs from wrong; Flipped reverses it. Example: matching,
        // not wrong, not flipped gives right (+150 px).
        bool right = (circle.SameColor(main) != wrong) != MainLogic.Flipped;
        Vector3 p = Camera.main.WorldToScreenPoint(circle.transform.position);
        // Screen points come back with y from the bottom; the swipe takes y from the top, hence
        // Screen.height - p.y.
        Engine.QueueSwipe(p.x, Screen.height - p.y, p.x + (right ? 150 : -150), Screen.height - p.y);
        Play.Frames(12);
    }

    static void WinAndCollect()
    {
        // Keeps swiping until a popup shows, for at most 600.
        Play.Until(() => { Swipe(); return PopupManager.IsShowing(); }, 600);
        Play.Frames(60);
        Assert.NotNull(Play.Control("Challenge complete!"));
        Play.Tap("OK");
        Play.ToLevel("EndGameScreen");
    }

    static ChallengeCarouselItem Card()
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(ChallengeCarouselItem)).Cast<ChallengeCarouselItem>().Single(c => c.Selected);
    }

    static void TapCard()
    {
        Vector3 p = Camera.main.WorldToScreenPoint(Card().Button.transform.position);
        Engine.QueueTap(p.x, Screen.height - p.y);
        Play.Frames(60);
    }

    [Fact]
    public void WinningAChallengeCompletesItRewardsAndSelectsTheNext()
    {
        Challenge first = Start(0);
        WinAndCollect();
        // Coins count up over several frames, so the balance is checked only when that ends.
        Play.Until(() => !UserManager.CoinsToAdd);
        Assert.Contains("applause", Engine.SoundsPlayed);
        Assert.Equal("COMPLETED", PlayerPrefs.GetString("CH_first_steps"));
        // 10000 is the starting balance these tests expect; a loss leaves it unchanged.
        Assert.Equal(10000 + first.Reward, UserManager.GetCoins());
        Play.Tap("Next level");
        Play.ToLevel("ChallengeCarousel");
        Assert.Equal("2", Card().Index.text);
        // A left-to-right swipe goes back to the first card, which now reads Replay.
        Engine.QueueSwipe(100, 400, 400, 400);
        Play.Frames(60);
        Assert.Equal("Replay", Card().Text.text);
        Assert.False(Card().LockRibbon1.activeInHierarchy);   // the ribbons go with the lock
    }

    [Fact]
    public void RunningOutOfTimeOrAWrongMoveLosesWithoutCoins()
    {
        Start(1);
        Play.Frames(60);
        Assert.Equal("39", UnityEngine.Object.FindObjectOfType<ScoreOverlay>().TimeText.text);
        Play.Until(() => Play.Control("Time is up!") != null, 2600);
        Play.Frames(60);
        Play.Tap("OK");
        Play.ToLevel("EndGameScreen");
        Assert.NotNull(Play.Control("Try again"));
        Assert.NotNull(Play.Control("Challenges"));
        Assert.Equal(10000, UserManager.GetCoins());
        // A lost challenge leaves its pref empty.
        Assert.Equal("", PlayerPrefs.GetString("CH_blondes_and_brunettes"));

        Start(2);   // only people with glasses count: letting one go is as wrong as taking anyone else
        Play.Until(() => { Swipe(wrong: true); return Play.Control("Game over") != null; }, 600);
        Play.Frames(60);
        Play.Tap("No");
        Play.ToLevel("EndGameScreen");
        Assert.NotNull(Play.Control("Try again"));
        Assert.Equal(10000, UserManager.GetCoins());
    }

    [Fact]
    public void UnlockingPaysWithCoinsAndPlaysOrSendsToTheStore()
    {
        Server.Start();
        Play.Start(Gender + "i COINS 1200\n");
        Play.ToLevel("MainScreen");
        Play.Tap("Challenges");
        Play.ToLevel("ChallengeCarousel");
        // Four right-to-left swipes reach the card priced 12000, which 1200 coins can't pay.
        for (int i = 0; i < 4; i++)
        {
            Engine.QueueSwipe(400, 400, 100, 400);
            Play.Frames(30);
        }
        Assert.Equal("$12000", Card().Text.text);
        TapCard();
        Play.Tap("12000");
        Play.Until(() => Play.Control("Not enough coins") != null, 300);
        Play.Frames(60);
        Play.Tap("Yes");
        Play.ToLevel("CoinCarousel");
        // Going to the store leaves the challenge unbought.
        Assert.Equal("", PlayerPrefs.GetString("CH_no_hats"));

        ScreenManager.GetInstance().Go("ChallengeCarousel");
        Play.ToLevel("ChallengeCarousel");
        // One swipe reaches the card for 500: 1200 - 500 = 700 left.
        Engine.QueueSwipe(400, 400, 100, 400);
        Play.Frames(60);
        TapCard();
        Play.Tap("500");
        Play.ToLevel("InfiniteLevel");
        Assert.Equal("BOUGHT", PlayerPrefs.GetString("CH_blondes_and_brunettes"));
        Assert.Equal(700, UserManager.GetCoins());
        Assert.Equal("blondes_and_brunettes", MainLogic.ChallengeData.Id);
    }

    [Fact]
    public void ACompletedChallengePaysItsSmallerReward()
    {
        Challenge first = Start(0, "s CH_first_steps COMPLETED\n");
        WinAndCollect();
        Play.Until(() => !UserManager.CoinsToAdd);
        Assert.Equal(10000 + first.CompletedReward, UserManager.GetCoins());
    }

    [Fact]
    public void WinningTheLastChallengeShowsTheSellsheet()
    {
        Start(4, "s CH_no_hats BOUGHT\n");
        WinAndCollect();
        // The sellsheet's button must be tapped before the reward is added.
        Play.Tap("OK, I CAN'T WAIT!");
        Play.Until(() => !UserManager.CoinsToAdd);
        Assert.Equal(15000, UserManager.GetCoins());
    }

    [Fact]
    public void StopOnCirclesSlowTheGameAndShowTheFinger()
    {
        Start(0);
        Play.Until(() => UnityEngine.Object.FindObjectOfType<SlidingFinger>() != null, 600);
        SlidingFinger finger = UnityEngine.Object.FindObjectOfType<SlidingFinger>();
        CircleLogic held = finger.SourceObject.GetComponent<CircleLogic>();
        Assert.Contains(held.Index, new[] { 1, 2, 3 });
        Play.Until(() => finger.GetComponent<SpriteRenderer>().color.a > 0.5f, 10);
        float y = held.transform.position.y;
        Play.Frames(30);
        // Over 30 frames the held circle must move at least 0.01 and at most 0.08 * 30 / 2 = 1.2.
        Assert.InRange(y - held.transform.position.y, 0.01f, 0.08f * 30 / 2);
        Swipe();
        // The swipe clears the finger's SourceObject.
        Assert.Null(finger.SourceObject);
    }
}
