/*
 * Plays the Extras purchases offline from the main menu: the Night theme and the funny texts
 * bought with coins, both refused when coins run short, and a theme owned on Facebook taken once
 * the player signs in. The helpers sort the carousel cards left to right, swipe until the wanted
 * card is selected, and tap a popup's price button by its recorded GUI rect. Prefs passed to
 * ToExtras are appended to Done, so a test sets its coin count there.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ExtrasTests
{
    /// <summary>
    /// Marks the first-time flow as done and a gender as chosen, so Play.Start reaches MainScreen
    /// without the setup screens.
    /// </summary>
    const string Done = "i FTUE_DONE 1\ni SELECT_MEN 1\ni SELECT_GENDER 1\n";

    // Offline, past the first game: the main menu's Extras button opens PurchaseScreen.
    static string ToExtras(string prefs = "")
    {
        Server.Stop();
        string dir = Play.Start(Done + prefs);
        Play.ToLevel("MainScreen");
        Play.Tap("Extras");
        Play.ToLevel("PurchaseScreen");
        return dir;
    }

    static ThemeCarouselItem[] Cards()
    {
        return Object.FindObjectsOfType(typeof(ThemeCarouselItem)).Cast<ThemeCarouselItem>().OrderBy(c => c.transform.position.x).ToArray();
    }

    // Swipes the theme carousel to the card with this name and taps its button.
    static void PickTheme(string name)
    {
        // At most four swipes are made, and the loop ends as soon as the selected card carries the
        // wanted title, so a card that is already selected takes none.
        for (int i = 0; i < 4 && Cards().First(c => c.Selected).Title.text != name; i++)
        {
            // A target to the right of the selected card needs a right-to-left swipe, from x 400
            // to x 100.
            bool right = Cards().ToList().FindIndex(c => c.Title.text == name) > Cards().ToList().FindIndex(c => c.Selected);
            Engine.QueueSwipe(right ? 400 : 100, 400, right ? 100 : 400, 400);
            Play.Frames(40);
        }
        Engine.QueueTap(240, 580);
        Play.Frames(30);
    }

    // The popup's price button (the top bar's coin count may show the same number).
    static void TapPrice(string price)
    {
        // Taking the last matching Button picks the one recorded latest, which is the popup's when
        // the top bar shows the same number.
        GuiRecord r = Engine.LastGui.Last(g => g.Kind == "Button" && g.Text == price);
        Engine.QueueTap(r.Rect.x + r.Rect.width / 2, r.Rect.y + r.Rect.height / 2);
        Play.Frames(3);
    }

    [Fact]
    public void AThemeBoughtWithCoinsIsSelectedKeptAndSwitchedBackForFree()
    {
        string dir = ToExtras();
        Play.Tap("Themes");
        Play.ToLevel("ThemeCarousel");
        Assert.Equal(new[] { "Selected", "$5000" }, Cards().Select(c => c.Text.text));
        PickTheme("Night");
        TapPrice("5000");
        Play.Frames(60);
        // Without a COINS pref the game starts with 10000 coins, since the texts purchase leaves
        // 0, and 10000 less 5000 leaves 5000.
        Assert.Equal(5000, UserManager.GetCoins());
        Assert.Equal(1, PlayerPrefs.GetInt("THEME_night"));
        Assert.Equal(new[] { "Select", "Selected" }, Cards().Select(c => c.Text.text));

        // The next start uses Night's colours; going back to Classic costs nothing and asks nothing.
        Play.Restart(dir);
        Play.ToLevel("MainScreen");
        Theme night = ThemeManager.GetInstance().GetThemes().First(t => t.Id == "night");
        Assert.Equal("night", ThemeManager.GetInstance().Id);
        Assert.Equal(night.Colors, ThemeManager.GetInstance().Colors);
        ScreenManager.GetInstance().Go("ThemeCarousel");
        Play.ToLevel("ThemeCarousel");
        // Night is the second card from the left, and it is still selected after the restart.
        Assert.True(Cards()[1].Selected);
        PickTheme("Classic");
        Assert.False(PopupManager.IsShowing());
        // Classic is stored under the id default.
        Assert.Equal("default", PlayerPrefs.GetString("THEME"));
        Assert.NotEqual(night.Colors[0], ThemeManager.GetInstance().Colors[0]);
        Assert.Equal(5000, UserManager.GetCoins());
    }

    [Fact]
    public void FunnyTextsUnlockedAreListedAndBackReturnsToThem()
    {
        ToExtras();
        Play.Tap("Unlock texts");
        Play.Frames(60);
        TapPrice("10000");
        Play.ToLevel("AllTexts");
        Assert.Equal(0, UserManager.GetCoins());
        Assert.Equal(1, PlayerPrefs.GetInt("FUNNY_TEXTS"));
        // The template clones, read top to bottom, must match the taunt list in its order.
        string[] shown = Object.FindObjectsOfType(typeof(TextMesh)).Cast<TextMesh>().Where(t => t.name == "TextTemplate(Clone)")
            .OrderByDescending(t => t.transform.position.y).Select(t => t.text).ToArray();
        Assert.Equal(TauntManager.GetInstance().GetTaunts().Select(t => t.Text), shown);

        // Back from a screen opened over the texts returns to them; once unlocked, the button opens them at once.
        ScreenManager.GetInstance().Go("CoinCarousel");
        Play.ToLevel("CoinCarousel");
        // Escape acts as the back key: it steps from CoinCarousel to AllTexts, then to
        // PurchaseScreen.
        Engine.QueueKey(KeyCode.Escape);
        Play.ToLevel("AllTexts");
        Engine.QueueKey(KeyCode.Escape);
        Play.ToLevel("PurchaseScreen");
        Play.Tap("All texts");
        Play.ToLevel("AllTexts");
    }

    [Fact]
    public void WithoutEnoughCoinsNeitherTextsNorThemeAreBought()
    {
        // 4999 is one coin short of Night's 5000 and far below the texts' 10000.
        ToExtras("i COINS 4999\n");
        Play.Tap("Unlock texts");
        Play.Frames(60);
        TapPrice("10000");
        Play.Frames(60);
        Assert.Equal("PurchaseScreen", Application.loadedLevelName);
        Assert.Equal(0, PlayerPrefs.GetInt("FUNNY_TEXTS", 0));

        Play.Tap("Themes");
        Play.ToLevel("ThemeCarousel");
        PickTheme("Night");
        TapPrice("5000");
        Play.Frames(60);
        Assert.Equal(0, PlayerPrefs.GetInt("THEME_night", 0));
        Assert.Equal("default", ThemeManager.GetInstance().Id);
        Assert.Equal(4999, UserManager.GetCoins());
    }

    [Fact]
    public void ThemesOwnedOnFacebookCountOnceSignedIn()
    {
        Server.Start();
        FB.Logout();
        Play.Start(Done);
        Play.ToLevel("MainScreen");
        Assert.Equal("default", ThemeManager.GetInstance().Id);
        FB.Login();
        // Marks night as owned for this Facebook id on the server, and the finally block sends the
        // same request ending in 0.
        string publish = "/config/training/facebook/publishthemes.php?fbid=" + FB.UserId + "&themeid=night&default=";
        Server.Get(publish + "1");
        try
        {
            // The running game picks up the server's answer and records the ownership in
            // THEME_night.
            Play.Until(() => PlayerPrefs.GetInt("THEME_night") == 1);
            Play.Frames(5);
            Assert.Equal("night", ThemeManager.GetInstance().Id);

            // Signed in from the start, on a fresh install, the reply comes after the first themes file
            string dir = Play.Folder(Done);
            FB.Init(null);
            FB.Login();
            // Starts the game from the freshly prepared folder while the player is already signed
            // in.
            Player.Setup(dir);
            Play.ToLevel("MainScreen");
            Assert.Equal(1, PlayerPrefs.GetInt("THEME_night"));
            Assert.Equal("night", ThemeManager.GetInstance().Id);
        }
        finally
        {
            Server.Get(publish + "0");
            FB.Logout();
        }
    }
}
