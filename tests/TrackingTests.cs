/*
 * Tests analytics tracking end to end. Each test starts a local server and the game, drives play
 * to a screen, then polls until a matching request appears in the server's log or a callback
 * fires.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackingTests
{
    // The Measurement Protocol requests the stand-in server received from this player, with the given parameter.
    static bool Received(string cid, string param)
    {
        // Wrapping the id in "&cid=" and "&" keeps "tracked" from also matching an id like
        // "tracked2".
        return Server.Get("/admin/log").Split('\n').Any(l => l.Contains("google-analytics.com/collect?") && l.Contains("&cid=" + cid + "&") && l.Contains(param));
    }

    [Fact]
    public void ScreenViewAndButtonEventReachTheServer()
    {
        Server.Start();
        Play.Start("s UNIQUE_ID tracked\n");
        Play.ToLevel("GenderScreen");
        // Each Received call scans every logged line on its own, so these two conditions may be
        // met by different requests.
        Play.Until(() => Received("tracked", "&t=screenview&sr=480x800&an=Swipey+Circle&tid=UA-00000000-0&aid=com.example.training&") && Received("tracked", "&cd=GenderScreen"), 600);
        Play.Tap("men");
        Play.Until(() => Received("tracked", "&t=event&") && Received("tracked", "&ec=Button&ea=Men"), 600);
    }

    [Fact]
    public void InterstitialWaitEndsWithoutAnAd()
    {
        Server.Start();
        Play.Start();
        Play.ToLevel("GenderScreen");
        // This shortened wait is set before WaitForInterstitial is called, so that wait uses it.
        ConstantManager.INTERSTITIAL_WAIT_TIME = 2;
        bool done = false;
        MarketingManager.GetInstance().WaitForInterstitial(() => done = true);
        Play.Frames(60);
        // Still false after 60 frames shows the callback does not fire at once. Only the later
        // poll lets the wait run out.
        Assert.False(done);
        Play.Until(() => done, 200);
    }
}
