/*
 * Covers the Facebook and marketing features: signing in from the top bar and from the character
 * card, sharing a won challenge, and the prompts driven by ConstantManager's marketing settings.
 * Start brings the game online to the main menu and empties FB.Posted. FB.Posted holds each call
 * the game made through FB as a keyed record with a "kind", and the tests assert on those records
 * and on achievement counts. Swipe plays a challenge by reading circle positions and colours and
 * swiping each circle one way or the other.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class SocialTests
{
    const string Done = "i FTUE_DONE 1\ni SELECT_MEN 1\ni SELECT_GENDER 1\n";

    // Online, past the first game, on the main menu; nothing posted yet (the static reset keeps the same list).
    static void Start()
    {
        Server.Start();
        Play.Start(Done);
        FB.Posted.Clear();
        Play.ToLevel("MainScreen");
    }

    // As the remote config would set them: a prompt of this type at every level load.
    static void Prompts(string type)
    {
        ConstantManager.MARKETING_TYPE = type;
        ConstantManager.MARKETING_FREQ = 1;
        ConstantManager.MARKETING_AD_DELAY = 0;
    }

    static void TapRect(Rect r)
    {
        Engine.QueueTap(r.x + r.width / 2, r.y + r.height / 2);
        Play.Frames(3);
    }

    // The top bar's Facebook button, bottom right.
    static GuiRecord FacebookButton()
    {
        // Uses LastOrDefault, so it returns null when no such button was drawn; this lets the test
        // check that the button is gone after sign-in.
        return Engine.LastGui.LastOrDefault(g => g.Kind == "Button" && g.Text == "" && g.Rect.x > 350 && g.Rect.y > 650);
    }

    static void PopupTap(string text)
    {
        // Waits up to 300 frames for the popup's control, then leaves 60 frames before the tap and
        // 60 after it.
        Play.Until(() => Play.Control(text) != null, 300);
        Play.Frames(60);
        Play.Tap(text);
        Play.Frames(60);
    }

    static void Go(string level)
    {
        ScreenManager.GetInstance().Go(level);
        Play.ToLevel(level);
    }

    [Fact]
    public void SignInFromTheTopBarNamesThePlayersCircleAndPublishesAchievementsOnce()
    {
        Start();
        // This name is what the FB sign-in reports; the player's circle later shows only its first
        // word, "Ada".
        FB.LocalUserName = "Ada Lovelace";
        TapRect(FacebookButton().Rect);
        Play.Frames(5);
        Assert.True(FB.IsLoggedIn);
        // Signing in sets FB_CONNECT to 1 and removes the top bar's Facebook button.
        Assert.Equal(1, AchievementManager.GetInstance().Get("FB_CONNECT"));
        Assert.Null(FacebookButton());

        AchievementManager.GetInstance().SaveAchievements();   // the sign-in completed "Friends"; saving again publishes nothing more
        // Exactly one /me/achievements post, for fb_connect_1, shows that the later
        // SaveAchievements published nothing more.
        var published = FB.Posted.Where(p => p["kind"] == "api" && p["query"] == "/me/achievements").ToList();
        Assert.Single(published);
        Assert.EndsWith("publishachievement.php?sku=fb_connect_1", published[0]["achievement"]);

        PopupTap("OK");
        Play.Tap("Just play");
        Play.ToLevel("InfiniteLevel");
        MainLogic logic = UnityEngine.Object.FindObjectOfType<MainLogic>();
        Assert.Equal("Ada", logic.MainCircle.GetComponent<CircleLogic>().Description.text);
    }

    [Fact]
    public void CharacterCardSignsInThenTakesThePosterisedPictureAsTheAvatar()
    {
        Start();
        // With FromSettings set, picking a card returns to MainScreen instead of starting a game.
        GenderScreen.FromSettings = true;
        Go("CharacterCarousel");
        // Single requires exactly one selected card; online and signed out, it reads CONNECT.
        CharacterCarouselItem card = UnityEngine.Object.FindObjectsOfType(typeof(CharacterCarouselItem)).Cast<CharacterCarouselItem>().Single(c => c.Selected);
        Assert.Equal("CONNECT", card.Text.text);
        Vector3 p = Camera.main.WorldToScreenPoint(card.Button.transform.position);
        Engine.QueueTap(p.x, Screen.height - p.y);
        // The same card's label turns to OK once signed in; a second tap on it takes the picture
        // and returns to the menu.
        Play.Until(() => card.Text.text == "OK", 100);
        Assert.True(FB.IsLoggedIn);
        PopupTap("OK");   // the sign-in's achievement

        Engine.QueueTap(p.x, Screen.height - p.y);
        Play.ToLevel("MainScreen");
        Texture2D picture = FacebookManager.GetInstance().ProfileImage;
        // The avatar is ImageProcessor.Posterize of the profile image with 1000, and it must
        // differ from the raw picture.
        Assert.Equal(ImageProcessor.Posterize(picture, 1000).GetPixels32(), UserManager.Avatar.GetPixels32());
        Assert.NotEqual(picture.GetPixels32(), UserManager.Avatar.GetPixels32());
    }

    [Fact]
    public void ShareAfterAWinSignsInAndPostsTheGeneratorUrlOfTheResult()
    {
        Start();
        ((Challenge)ChallengeManager.GetInstance().GetChallenges()[0]).Play();
        Play.ToLevel("InfiniteLevel");
        Play.Frames(60);
        Play.Tap("OK");
        Play.Until(() => !PopupManager.IsShowing());
        Play.Until(() => { Swipe(); return PopupManager.IsShowing(); }, 600);
        PopupTap("OK");
        // EndGameScreen opens with a popup of its own; closing it uncovers the Share button.
        Play.ToLevel("EndGameScreen");
        PopupTap("OK");

        TapRect(Engine.LastGui.Last(g => g.Kind == "Button" && g.TextureName == "button_Share").Rect);
        Assert.True(FB.IsLoggedIn);
        var post = FB.Posted.Last(x => x["kind"] == "feed");
        string prefix = "https://api.game-backend.example/config/training/generator/swipeycircle.php?id=";
        Assert.StartsWith(prefix, post["picture"]);
        // The id after the prefix is URL-decoded with '+' read as a space, and then each character
        // is shifted down by one.
        string plain = new string(Uri.UnescapeDataString(post["picture"].Substring(prefix.Length).Replace('+', ' ')).Select(c => (char)(c - 1)).ToArray());
        string score = UserManager.LastScore.ToString();
        string taunt = GameObject.Find("TauntText").GetComponent<TextMesh>().text;
        Assert.NotEqual("", taunt);
        // The plain text is the score's digit count, the score, the first colour and the first
        // background colour in hex, then the taunt. For example, a score of 42 begins "242".
        Assert.Equal(score.Length + score + Util.ToHex(ConstantManager.COLORS[0]) + Util.ToHex(ConstantManager.BK_COLORS[0]) + taunt, plain);
        Assert.Equal(taunt, post["linkName"]);
        Assert.Equal(SkinManager.GetVar("ShareDescription"), post["linkDescription"]);
    }

    // Swipes the lowest circle above the player's circle toward it when it matches, away when not.
    static void Swipe()
    {
        MainLogic logic = UnityEngine.Object.FindObjectOfType<MainLogic>();
        // Does nothing while no game is loaded or a popup is up.
        if (logic == null || PopupManager.IsShowing())
            return;
        CircleLogic main = logic.MainCircle.GetComponent<CircleLogic>();
        // Candidates are the other circles that are not Marked, lie more than 1 unit from the
        // centre horizontally, and have y between -1.9 and 1.5; the lowest one is taken.
        CircleLogic circle = UnityEngine.Object.FindObjectsOfType(typeof(CircleLogic)).Cast<CircleLogic>()
            .Where(c => c != main && !c.Marked && Math.Abs(c.transform.position.x) > 1f && c.transform.position.y > -1.9f && c.transform.position.y < 1.5f)
            .OrderBy(c => c.transform.position.y).FirstOrDefault();
        // With no candidate, the game gets 5 frames to bring one on before the next try.
        if (circle == null)
        {
            Play.Frames(5);
            return;
        }
        // The swipe goes 150 pixels right when the colours match, or left when they do not, and
        // MainLogic.Flipped reverses the direction.
        bool right = circle.SameColor(main) != MainLogic.Flipped;
        Vector3 p = Camera.main.WorldToScreenPoint(circle.transform.position);
        Engine.QueueSwipe(p.x, Screen.height - p.y, p.x + (right ? 150 : -150), Screen.height - p.y);
        Play.Frames(12);
    }

    [Fact]
    public void FacebookPromptsAskToConnectThenShareThenInviteThenStop()
    {
        Start();
        // The prompts come in order: Connect on CoinCarousel, then Share on MainScreen, then
        // Invite on CoinCarousel, then none.
        Prompts("Facebook");
        Go("CoinCarousel");
        Assert.Contains(Engine.LastGui, g => g.TextureName == "ConnectLeftIcon");
        PopupTap("Connect");
        Assert.True(FB.IsLoggedIn);
        PopupTap("OK");   // each of the three completes an achievement

        Go("MainScreen");
        // The screenshot is taken before the prompt appears, so its texture name can be matched
        // against the image the popup draws wider than 150.
        Texture2D screenshot = FacebookManager.GetInstance().GetScreenshot();
        Play.Until(() => Play.Control("Share") != null, 300);
        Play.Frames(60);
        Assert.Contains(Engine.LastGui, g => g.Kind == "DrawTexture" && g.TextureName == screenshot.name && g.Rect.width > 150);
        PopupTap("Share");
        Assert.Contains(FB.Posted, p => p["kind"] == "feed");
        Assert.Equal(1, AchievementManager.GetInstance().Get("SHARE"));
        PopupTap("OK");

        Go("CoinCarousel");
        PopupTap("Invite");
        Assert.Contains(FB.Posted, p => p["kind"] == "apprequest");
        Assert.Equal(1, AchievementManager.GetInstance().Get("FB_INVITE"));
        PopupTap("OK");

        Go("MainScreen");
        Play.Frames(60);
        Assert.False(PopupManager.IsShowing());
    }

    [Fact]
    public void RandomPromptsAskOneOfTheOthers()
    {
        Start();
        Prompts("Random");
        ConstantManager.MARKETING_AD_DELAY = 1;
        // Alternates CoinCarousel and MainScreen for up to ten level loads, stopping as soon as
        // one shows a popup.
        for (int i = 0; i < 10 && !PopupManager.IsShowing(); i++)
            Go(i % 2 == 0 ? "CoinCarousel" : "MainScreen");
        Assert.True(PopupManager.IsShowing());
    }

    [Fact]
    public void RatePromptOpensTheStoreCountsTheRatingFiveSecondsLaterAndIsNotAskedAgain()
    {
        Start();
        Prompts("Rate");
        Go("CoinCarousel");
        Assert.Contains(Engine.LastGui, g => g.TextureName == "RateIcon");
        PopupTap("Rate");
        // Rate opens the store page for the skin's BundleIdentifier; RATE stays 0 at first and
        // becomes 1 within 320 frames.
        Assert.Equal("market://details?id=" + SkinManager.GetVar("BundleIdentifier"), Engine.OpenedUrls.Last());
        Assert.Equal(0, AchievementManager.GetInstance().Get("RATE"));
        Play.Until(() => AchievementManager.GetInstance().Get("RATE") == 1, 320);
        PopupTap("OK");

        Go("MainScreen");
        Play.Frames(60);
        Assert.False(PopupManager.IsShowing());

        // Once Rate has been used, a Google prompt's Connect authenticates Social.localUser.
        Prompts("Google");
        Go("CoinCarousel");
        PopupTap("Connect");
        Assert.True(Social.localUser.authenticated);
    }
}
