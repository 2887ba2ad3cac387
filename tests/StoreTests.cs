/*
 * Exercises the coin store and the coin checks: the offer cards, a pack purchase that ends
 * cancelled, a completed purchase, the free offers, the not-enough-coins popups and the top bar's
 * counter. Cards sorts the carousel items from left to right. Pick swipes until the wanted card is
 * selected and then taps its button at a fixed point. Pulses samples the coin label's colour frame
 * by frame. A player without COINS in the prefs starts with 10000 coins, and the expected totals
 * build on that.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StoreTests
{
    const string Done = "i FTUE_DONE 1\ni SELECT_MEN 1\ni SELECT_GENDER 1\n";

    // Online, past the first game, on the main menu.
    static void Start(string prefs = "")
    {
        Server.Start();
        Play.Start(Done + prefs);
        Play.ToLevel("MainScreen");
    }

    // Opens the store from the top bar's coin counter.
    static void OpenStore()
    {
        // 360,40 is the coin counter on the top bar.
        Engine.QueueTap(360, 40);
        Play.ToLevel("CoinCarousel");
        Play.Frames(30);
    }

    static CoinCarouselItem[] Cards()
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(CoinCarouselItem)).Cast<CoinCarouselItem>().OrderBy(c => c.transform.position.x).ToArray();
    }

    // Swipes the carousel to the card with this title and taps its button.
    static void Pick(string title)
    {
        // Pick makes at most eight swipes; the assert that follows fails if the card was not
        // reached.
        for (int i = 0; i < 8 && Cards().First(c => c.Selected).Title.text != title; i++)
        {
            Engine.QueueSwipe(400, 400, 100, 400);
            Play.Frames(40);
        }
        Assert.Equal(title, Cards().First(c => c.Selected).Title.text);
        // 240,580 is the selected card's button.
        Engine.QueueTap(240, 580);
        Play.Frames(5);
    }

    static void PopupTap(string text)
    {
        Play.Until(() => Play.Control(text) != null);
        Play.Frames(60);
        Play.Tap(text);
        // Waits until no popup is showing, so the next step sees the screen beneath.
        Play.Until(() => !PopupManager.IsShowing());
    }

    static GuiRecord CoinLabel()
    {
        return Engine.LastGui.Last(r => r.Kind == "Label" && r.Text == UserManager.GetCoins().ToString());
    }

    // Whether the top bar's coin count turns red within the next 50 frames (it is white otherwise).
    static bool Pulses()
    {
        bool red = false;
        for (int i = 0; i < 50; i++)
        {
            Play.Frames(1);
            Color c = CoinLabel().Color;
            // Counts as red when r is 1, g is below 0.9 and g equals b; white fails the g test.
            red |= c.r == 1 && c.g < 0.9f && c.g == c.b;
        }
        return red;
    }

    [Fact]
    public void StoreListsTheOffersAndAPackPurchaseEndsUnpaid()
    {
        Start();
        OpenStore();
        // The store lists four packs by sku, then Connect and Endless; the first pack shows $0.99
        // for 4000 coins with the coinpack_a icon.
        Assert.Equal(new[] { "training.coinpacka", "training.coinpackb", "training.coinpackc", "training.coinpackd", "Connect", "Endless" },
            Cards().Select(c => c.Title.text));
        CoinCarouselItem a = Cards()[0];
        Assert.Equal("$0.99", a.WhatUserPays.text);
        Assert.Equal("4000", a.Text.text);
        Assert.Equal("coinpack_a", a.OfferIcon.GetComponent<SpriteRenderer>().sprite.texture.name);

        string cancelled = null;
        Action<string> onCancelled = sku => cancelled = sku;
        // The handler is removed in finally, so a failing Pick leaves no handler on the static
        // event.
        SmartIAPAgent.OnPurchaseCancelled += onCancelled;
        try
        {
            Pick("training.coinpacka");
            Play.Frames(5);
        }
        finally
        {
            SmartIAPAgent.OnPurchaseCancelled -= onCancelled;
        }
        Assert.Equal("training.coinpacka", cancelled);
        // The cancelled purchase leaves the starting 10000 coins unchanged.
        Assert.Equal(10000, UserManager.GetCoins());

        // During an endless game the store has no ENDLESS offer, and Back returns to the game.
        UserManager.NewGame = true;
        ScreenManager.GetInstance().Go("CoinCarousel");
        // With NewGame set the store shows five cards and none is Endless; 48,44 is the back
        // button, which returns to the game.
        Play.Until(() => Cards().Length == 5);
        Assert.DoesNotContain("Endless", Cards().Select(c => c.Title.text));
        Engine.QueueTap(48, 44);
        Play.ToLevel("InfiniteLevel");
    }

    [Fact]
    public void ACompletedPurchaseAddsItsOffersCoinsOnce()
    {
        // From 0 coins, coinpackb adds and saves 12000, facebook_connect adds 500, and an unknown
        // sku adds nothing.
        Start("i COINS 0\n");
        SmartIAP.Instance().CompletePurchaseForTest("training.coinpackb");
        Assert.Equal(12000, UserManager.GetCoins());
        Assert.Equal(12000, PlayerPrefs.GetInt("COINS"));
        SmartIAP.Instance().CompletePurchaseForTest("facebook_connect");
        Assert.Equal(12500, UserManager.GetCoins());
        SmartIAP.Instance().CompletePurchaseForTest("no_such_sku");
        Assert.Equal(12500, UserManager.GetCoins());
    }

    [Fact]
    public void FreeOffersConnectThenInviteThenPlayEndless()
    {
        Start();
        OpenStore();
        Pick("Connect");
        Play.Until(() => UserManager.GetCoins() == 11000);   // the offer's 500 and the sign-in achievement's
        Assert.True(FB.IsLoggedIn);
        PopupTap("OK");
        Pick("Connect");   // the gift is for the first sign-in
        Play.Frames(5);
        // A second Connect pick adds nothing because the gift is given only once.
        Assert.Equal(11000, UserManager.GetCoins());

        Engine.QueueTap(48, 44);
        Play.ToLevel("MainScreen");
        OpenStore();
        // Once signed in, the Connect card is gone when the store is reopened.
        Assert.DoesNotContain("Connect", Cards().Select(c => c.Title.text));
        Pick("Invite friends");
        Play.Until(() => AchievementManager.GetInstance().Get("FB_INVITE") == 1);
        PopupTap("OK");

        Pick("Endless");
        Play.ToLevel("InfiniteLevel");
        // Endless starts a game with no ChallengeData.
        Assert.Null(MainLogic.ChallengeData);
    }

    [Fact]
    public void CheckCanBuyWithPopupBuysOffersAPackOrSendsToTheStore()
    {
        Start("i COINS 100\n");
        // 100 coins cover a cost of 100, so no popup is shown. A cost of 750 shows "Not enough
        // coins", and its Yes opens the store.
        Assert.True(UserManager.CheckCanBuyWithPopup(100));
        Assert.False(PopupManager.IsShowing());

        Assert.False(UserManager.CheckCanBuyWithPopup(750));
        Play.Frames(60);
        Assert.NotNull(Play.Control("Not enough coins"));
        Play.Tap("Yes");
        Play.ToLevel("CoinCarousel");

        bool yes = false;
        // With the last argument true, the popup offers the 4000-coin pack for $0.99 instead. Buy
        // calls the given action and InfiniteLevel loads, with coins still at 100.
        Assert.False(UserManager.CheckCanBuyWithPopup(750, null, () => yes = true, true));
        Play.Frames(60);
        Assert.Contains(Engine.LastGui, r => r.Text != null && r.Text.Contains("4000") && r.Text.Contains("$0.99"));
        Play.Tap("Buy");
        Play.Until(() => yes);
        Play.ToLevel("InfiniteLevel");
        Assert.Equal(100, UserManager.GetCoins());

        // Offline, the same check returns false and shows no popup.
        Server.Stop();
        Play.Start(Done + "i COINS 100\n");
        Play.ToLevel("MainScreen");
        Assert.False(UserManager.CheckCanBuyWithPopup(750));
        Play.Frames(2);
        Assert.False(PopupManager.IsShowing());
    }

    [Fact]
    public void TopBarCountsCoinsPulsesAndPauses()
    {
        Start();
        Assert.False(Pulses());
        // NotEnough turns the counter red and the top bar's title says why; 150 frames later it
        // has stopped pulsing. Adding 100 coins pulses again and shows 10100.
        OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().NotEnough();
        Assert.True(Pulses());
        Play.Until(() => Play.Control("Not enough coins") != null);   // the top bar's title says why
        Play.Frames(150);
        Assert.False(Pulses());
        UserManager.AddCoins(100);
        Assert.True(Pulses());
        Assert.Equal("10100", CoinLabel().Text);

        ScreenManager.GetInstance().Go("InfiniteLevel");
        Play.ToLevel("InfiniteLevel");
        Play.Tap("OK");
        Play.Until(() => !PopupManager.IsShowing());
        // In a game, 48,44 pauses the game and shows "Paused" instead of leaving.
        Engine.QueueTap(48, 44);
        Play.Until(() => Play.Control("Paused") != null);
    }
}
