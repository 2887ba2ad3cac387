/*
 * Drives the profile flows through the real UI, from a fresh data folder for each test: choosing
 * the groups and avatar on first run and reading them back on the next start, changing profile
 * from settings, muting, the back stack from settings to quit, when Back first works, and editing
 * the online name. The helpers find controls by their text or by position on the top bar, queue
 * taps, swipes and keys on Engine, and then step frames until the expected level loads. A restart
 * is modelled by a new folder seeded with the last one's PlayerPrefs text and Resources files, so
 * only what the game saved carries over. Tests that need the server start it; the others run with
 * whatever state the server was left in.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProfileTests
{
    // Men chosen, and past the first game over (from then on Back works).
    const string Returning = "i SELECT_MEN 1\ni SELECT_WOMEN 0\ni SELECT_GENDER 1\ni FTUE_DONE 1\n";

    // The next start of the game on what the last one saved: its PlayerPrefs and its files.
    static string Restart(string dir)
    {
        // The old PlayerPrefs.txt is read as the argument, before Play.Start resets the statics,
        // so the new folder starts from exactly the prefs text the last game wrote.
        string next = Play.Start(File.ReadAllText(Path.Combine(dir, "PlayerPrefs.txt")));
        // Play.Start has already set the player up on the new folder, so the Resources files
        // arrive after setup but before any frame is stepped.
        Directory.CreateDirectory(Path.Combine(next, "Resources"));
        // Directory.GetFiles is not recursive, so only files directly in Resources are copied and
        // subfolders are not carried over.
        foreach (string file in Directory.GetFiles(Path.Combine(dir, "Resources")))
            File.Copy(file, Path.Combine(next, "Resources", Path.GetFileName(file)));
        return next;
    }

    // The top bar's settings button, bottom left.
    static void GoToSettings()
    {
        // Last takes the most recent match in the last GUI pass and throws if none matches, which
        // fails the test; the settings button is the one with empty text, x under 50 and y over
        // 650.
        Rect r = Engine.LastGui.Last(g => g.Kind == "Button" && g.Text == "" && g.Rect.x < 50 && g.Rect.y > 650).Rect;
        Engine.QueueTap(r.x + r.width / 2, r.y + r.height / 2);
        Play.ToLevel("SettingsScreen");
    }

    // Online the Facebook card comes first: swipe to the avatar card and press its OK.
    static void PickAvatar(int index)
    {
        // Swipes right to left index + 1 times: one to pass the Facebook card, then index more.
        // For example, index 1 gives two swipes, with 40 frames for each to settle.
        for (int i = 0; i < index + 1; i++)
        {
            Engine.QueueSwipe(400, 400, 80, 400);
            Play.Frames(40);
        }
        CarouselItem card = UnityEngine.Object.FindObjectsOfType(typeof(CarouselItem)).Cast<CarouselItem>().First(c => c.Selected);
        // The selected card's button is projected to screen pixels; y is flipped on the next line
        // because screen space counts from the bottom and taps count from the top.
        Vector3 p = Camera.main.WorldToScreenPoint(card.Button.transform.position);
        Engine.QueueTap(p.x, Screen.height - p.y);
        Play.Frames(3);
    }

    static void AssertSamePixels(Texture2D expected, Texture2D actual)
    {
        // Compares the whole Color32 arrays, so the textures must match in pixel count as well as
        // in every colour.
        Assert.Equal(expected.GetPixels32(), actual.GetPixels32());
    }

    static void TypeName(string text)
    {
        // The field shows the saved ONLINE_NAME, or the placeholder when none is saved, so tapping
        // that text focuses it.
        Play.Tap(PlayerPrefs.GetString("ONLINE_NAME", "Type your name"));
        // Twenty backspaces clear a current name of up to 20 characters; they are played out over
        // 45 frames before the new text is queued.
        for (int i = 0; i < 20; i++)
            Engine.QueueKey(KeyCode.Backspace);
        Play.Frames(45);
        Engine.QueueText(text);
        Play.Frames(3);
    }

    /// <summary>
    /// On first run GenderScreen shows no OK until a group is tapped; picking women and then the
    /// second avatar card leads straight into a game.
    /// </summary>
    [Fact]
    public void FirstRunChoosesTheGroupsAndAnAvatarTheNextStartReadsBack()
    {
        Server.Start();
        string dir = Play.Start();
        Play.ToLevel("GenderScreen");
        Assert.Null(Play.Control("OK"));
        Play.Tap("women");
        Play.Frames(30);
        Play.Tap("OK");
        Play.ToLevel("CharacterCarousel");
        PickAvatar(1);
        Play.ToLevel("InfiniteLevel");

        // The chosen skin texture avatar1 must match the avatar in memory, the saved
        // Resources/avatar.png, and the sprite whose grandparent is the main circle.
        Texture2D avatar1 = SkinManager.GetTexture("avatar1");
        AssertSamePixels(avatar1, UserManager.Avatar);
        // The 2x2 size is only a starting size; LoadImage resizes the texture to the PNG's own
        // size.
        Texture2D saved = new Texture2D(2, 2);
        saved.LoadImage(File.ReadAllBytes(Path.Combine(dir, "Resources", "avatar.png")));
        AssertSamePixels(avatar1, saved);
        MainLogic logic = UnityEngine.Object.FindObjectOfType<MainLogic>();
        SpriteRenderer shownAvatar = UnityEngine.Object.FindObjectsOfType(typeof(SpriteRenderer)).Cast<SpriteRenderer>()
            .First(s => s.sprite != null && s.sprite.texture == UserManager.Avatar);
        Assert.Same(logic.MainCircle.transform, shownAvatar.transform.parent.parent);

        Play.Tap("OK");
        Play.Frames(200);
        // After OK and 200 frames, the sprite names show that women were chosen: some start with
        // "woman" and none start with "man".
        string[] shown = UnityEngine.Object.FindObjectsOfType(typeof(SpriteRenderer)).Cast<SpriteRenderer>().Where(s => s.sprite != null).Select(s => s.sprite.name).ToArray();
        Assert.Contains(shown, n => n.StartsWith("woman"));
        Assert.DoesNotContain(shown, n => n.StartsWith("man"));

        Restart(dir);
        Play.ToLevel("MainScreen");
        // On the next start the avatar is only set some frames after MainScreen loads, so the test
        // waits up to 300 frames before comparing it.
        Play.Until(() => UserManager.Avatar != null, 300);
        AssertSamePixels(avatar1, UserManager.Avatar);
    }

    /// <summary>
    /// Entered from settings, the flow ends on MainScreen rather than in a game. It swaps
    /// Returning's SELECT_MEN/SELECT_WOMEN of 1/0 to 0/1, takes avatar2, and clears
    /// GenderScreen.FromSettings.
    /// </summary>
    [Fact]
    public void ChangeProfileFromSettingsReturnsToTheMainScreen()
    {
        Server.Start();
        Play.Start(Returning);
        Play.ToLevel("MainScreen");
        GoToSettings();
        Play.Tap("CHANGE PROFILE");
        Play.ToLevel("GenderScreen");
        Play.Tap("women");
        Play.Frames(30);
        Play.Tap("OK");
        Play.ToLevel("CharacterCarousel");
        PickAvatar(2);
        Play.ToLevel("MainScreen");
        Assert.Equal(0, PlayerPrefs.GetInt("SELECT_MEN"));
        Assert.Equal(1, PlayerPrefs.GetInt("SELECT_WOMEN"));
        AssertSamePixels(SkinManager.GetTexture("avatar2"), UserManager.Avatar);
        Assert.False(GenderScreen.FromSettings);
    }

    [Fact]
    public void MuteIsKeptAndSilencesTheGame()
    {
        string dir = Play.Start(Returning);
        Play.ToLevel("MainScreen");
        GoToSettings();
        // Tapping the "Sound on" toggle mutes the game: its label becomes "Sound off" and
        // PlaySound adds nothing to Engine.SoundsPlayed.
        Play.Tap("Sound on");
        Assert.NotNull(Play.Control("Sound off"));
        Engine.SoundsPlayed.Clear();
        SoundManager.GetInstance().PlaySound("swipe");
        Assert.Empty(Engine.SoundsPlayed);

        // The mute is saved, so it is in force after the restart; unmuting sets MUTED to 0 and
        // sounds are recorded again.
        Restart(dir);
        Play.ToLevel("MainScreen");
        Assert.True(SoundManager.GetInstance().IsMuted());
        GoToSettings();
        Play.Tap("Sound off");
        Assert.NotNull(Play.Control("Sound on"));
        Assert.Equal(0, PlayerPrefs.GetInt("MUTED"));
        SoundManager.GetInstance().PlaySound("swipe");
        Assert.Contains("swipe", Engine.SoundsPlayed);
    }

    [Fact]
    public void CopyrightFromSettingsAndBackThroughTheStackToQuit()
    {
        Play.Start(Returning);
        Play.ToLevel("MainScreen");
        GoToSettings();
        Play.Tap("Copyright");
        Play.ToLevel("CopyrightScreen");
        string text = Resources.Load<TextAsset>("text/copyright").text;
        Assert.Contains(Engine.LastGui, r => r.Text == text);

        Engine.QueueKey(KeyCode.Escape);
        Play.ToLevel("SettingsScreen");
        Engine.QueueKey(KeyCode.Escape);
        Play.ToLevel("MainScreen");
        Engine.QueueKey(KeyCode.Escape);
        Play.ToLevel("QuitScreen");
        Play.Tap("Stay");
        Play.ToLevel("MainScreen");
        Engine.QueueKey(KeyCode.Escape);
        Play.ToLevel("QuitScreen");
        Play.Tap("Leave");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void BackWaitsForTheFirstGameOver()
    {
        // These prefs lack FTUE_DONE, so Escape on MainScreen is ignored and the level is
        // unchanged after 100 frames.
        Play.Start("i SELECT_MEN 1\ni SELECT_GENDER 1\n");
        Play.ToLevel("MainScreen");
        Engine.QueueKey(KeyCode.Escape);
        Play.Frames(100);
        Assert.Equal("MainScreen", Application.loadedLevelName);
    }

    [Fact]
    public void NameIsStrippedCutAndPublished()
    {
        Server.Start();
        Play.Start(Returning);
        Play.ToLevel("MainScreen");
        Play.Tap("Online");
        Play.ToLevel("OnlineScreen");

        Play.Tap("Change name");
        Play.ToLevel("ChangeNameScreen");
        // Leading, inner and trailing whitespace are all stripped, so " Bob  Smith\t" is saved as
        // BobSmith, and the server's log shows name=BobSmith within 300 frames.
        TypeName(" Bob  Smith\t");
        Play.Tap("Accept");
        Play.ToLevel("OnlineScreen");
        Assert.Equal("BobSmith", PlayerPrefs.GetString("ONLINE_NAME"));
        Play.Until(() => Server.Get("/admin/log").Contains("name=BobSmith"), 300);

        Play.Tap("Change name");
        Play.ToLevel("ChangeNameScreen");
        // A name of only blanks falls back to SwipeyPlayer.
        TypeName("   ");
        Play.Tap("Accept");
        Play.ToLevel("OnlineScreen");
        Assert.Equal("SwipeyPlayer", PlayerPrefs.GetString("ONLINE_NAME"));

        Play.Tap("Change name");
        Play.ToLevel("ChangeNameScreen");
        // The field keeps only the first 16 letters; Cancel then leaves the saved name as it was.
        TypeName("abcdefghijklmnopqrstuvwxyz");
        Assert.NotNull(Play.Control("abcdefghijklmnop"));
        Play.Tap("Cancel");
        Play.ToLevel("OnlineScreen");
        Assert.Equal("SwipeyPlayer", PlayerPrefs.GetString("ONLINE_NAME"));
    }
}
