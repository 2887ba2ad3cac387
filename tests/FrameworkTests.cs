/*
 * Checks shared framework behaviour on live screens: overlays hiding the top bar, a popup taking
 * only its first tap, a carousel recovering from a canceled touch, an eased animation, a
 * duplicated PowerupManager, and the localisation string helpers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FrameworkTests
{
    const string Returning = "i SELECT_GENDER 1\ni SELECT_MEN 1\ni FTUE_DONE 1\n";

    [Fact]
    public void OverlaysHideAndShowTheTopBar()
    {
        Server.Stop();
        Play.Start(Returning);
        Play.ToLevel("MainScreen");
        // The top bar shows the coin count as a control's text, so finding that text tells whether
        // the bar is on screen.
        string coins = UserManager.GetCoins().ToString();
        OverlayManager.GetInstance().SetVisible(false, "PurchaseOverlay");
        Play.Frames(60);
        Assert.Null(Play.Control(coins));
        OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
        Play.Frames(60);
        Assert.NotNull(Play.Control(coins));
        OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<BaseOverlay>().SetVisible(true);   // at once
        Play.Frames(1);
        Assert.NotNull(Play.Control(coins));
    }

    [Fact]
    public void APopupRunsTheFirstButtonTapped()
    {
        Server.Stop();
        Play.Start(Returning);
        Play.ToLevel("MainScreen");
        string chosen = "";
        // Labels and callbacks pair by index: NO runs the first callback and YES the second.
        PopupManager.Show("TXT_TITLE_POPUP_PAUSED", new object[] { "TXT_POPUP_ZZZ" }, new[] { "NO", "YES" },
            new PopupManager.PopupCallback[] { () => chosen += "no", () => chosen += "yes" });
        Play.Frames(60);
        Play.Tap("No");
        // This tap lands while the popup leaves, and it must not run the second callback.
        Play.Tap("Yes");   // still sliding out
        Play.Until(() => !PopupManager.IsShowing());
        Assert.Equal("no", chosen);
    }

    [Fact]
    public void ASwipeAfterACanceledOneTurnsTheCarouselAgain()
    {
        Server.Stop();
        Play.Start(Returning);
        Play.ToLevel("MainScreen");
        Play.Tap("Challenges");
        Play.ToLevel("ChallengeCarousel");
        // the system cancels a touch instead of ending it, after it swiped
        var step = typeof(Input).GetMethod("QueueStep", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        foreach (var (phase, x) in new[] { (TouchPhase.Began, 400f), (TouchPhase.Moved, 100f), (TouchPhase.Canceled, 100f) })
            step.Invoke(null, new object[] { phase, x, 400f });
        Play.Frames(30);
        Engine.QueueSwipe(400, 400, 100, 400);
        Play.Frames(30);
        var card = Object.FindObjectsOfType(typeof(ChallengeCarouselItem)).Cast<ChallengeCarouselItem>().Single(c => c.Selected);
        // The label 3 is what both swipes give when they are counted together.
        Assert.Equal("3", card.Index.text);
    }

    [Fact]
    public void AnAnimationReachesItsTargetAndCallsBack()
    {
        Play.Start();
        Play.ToLevel("GenderScreen");
        var box = new GameObject("box");
        bool done = false;
        AnimationManager.GetInstance().StartAnimation(box, new Vector3(2, 1, 0), Vector3.one * 3, Quaternion.identity, 30,
            AnimationManager.AnimationType.EaseIO, delegate { done = true; });
        Play.Frames(15);
        Assert.False(done);
        // Halfway through a 30-frame eased move from the origin to x 2, x must lie between the two
        // ends.
        Assert.InRange(box.transform.position.x, 0.1f, 1.9f);
        Play.Frames(20);
        Assert.True(done);
        Assert.Equal(new Vector3(2, 1, 0), box.transform.position);
        Assert.Equal(3f, box.transform.localScale.x);
    }

    [Fact]
    public void ASecondPowerupManagerMakesNoPowerupsOfItsOwn()
    {
        Play.Start();
        Play.Frames(2);
        int objects = Engine.SceneObjects().Count();
        Object.Instantiate(PowerupManager.GetInstance().gameObject);
        Play.Frames(2);
        // The clone adds only itself, so a second manager builds no powerups of its own.
        Assert.Equal(objects + 1, Engine.SceneObjects().Count());
    }

    [Fact]
    public void TextsAreLocalisedUnlessFinal()
    {
        Play.Start();
        Assert.Equal("Accept", "ACCEPT".L());
        // A missing key comes back wrapped as ?[KEY], and NL marks a text so that L leaves it
        // untranslated. Convert turns | into a line break.
        Assert.Equal("?[NO_SUCH_KEY]", "NO_SUCH_KEY".L());
        Assert.Equal("ACCEPT", "ACCEPT".NL().L());
        Assert.Equal("a\nb", "a|b".Convert());
    }
}
