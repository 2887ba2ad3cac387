// The start: Unity's scenes and prefabs, one builder a level, making in code the objects each level's components need.
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Holds one builder per level name plus shared helpers. Register hands the builders to Engine, and
/// each builder makes its level's objects with new GameObject calls, filling every field its
/// components read before the builder returns.
/// </summary>
public static class Levels
{
    /// <summary>
    /// Cache for Skin(), so every caller after the first within one registration gets the same
    /// GUISkin instance.
    /// </summary>
    static GUISkin s_skin;

    public static void Register()
    {
        // Clearing the cache makes the first Skin() call after this registration build a new skin
        // instead of reusing one from an earlier registration. Setup calls Engine.Reset just
        // before Register.
        s_skin = null;
        // Each name is what Application.LoadLevel is given. Plain screens only need their root
        // component, while the others also get templates or child objects filled in before the
        // builder returns.
        Engine.RegisterLevel("Intro", Intro);
        Engine.RegisterLevel("MainScreen", delegate { Level<MainScreen>("MainScreen").Logo = SpriteObj("Logo", null); });
        Engine.RegisterLevel("GenderScreen", delegate { Level<GenderScreen>("GenderScreen"); });
        Engine.RegisterLevel("CharacterCarousel", delegate { Level<CharacterCarousel>("CharacterCarousel").ItemTemplate = CharacterItem(); });
        // Both names share one builder; the flag picks MainLogic's starting state and whether the
        // multiplayer UI and logic objects are added.
        Engine.RegisterLevel("InfiniteLevel", delegate { Game(false); });
        Engine.RegisterLevel("Multiplayer", delegate { Game(true); });
        Engine.RegisterLevel("EndGameScreen", EndGame);
        Engine.RegisterLevel("ChallengeCarousel", delegate { Level<ChallengeCarousel>("ChallengeCarousel").ItemTemplate = ChallengeItem(); });
        Engine.RegisterLevel("CoinCarousel", delegate { Level<CoinCarousel>("CoinCarousel").ItemTemplate = CoinItem(); });
        Engine.RegisterLevel("AchievementCarousel", AchievementLevel);
        Engine.RegisterLevel("SettingsScreen", delegate { Level<SettingsScreen>("SettingsScreen"); });
        Engine.RegisterLevel("OnlineScreen", delegate { Level<OnlineScreen>("OnlineScreen"); });
        Engine.RegisterLevel("ChangeNameScreen", NameChange);
        Engine.RegisterLevel("LeaderboardScreen", Leaderboard);
        Engine.RegisterLevel("PurchaseScreen", delegate { Level<PurchaseScreen>("PurchaseScreen"); });
        Engine.RegisterLevel("ThemeCarousel", delegate { Level<ThemeCarousel>("ThemeCarousel").ItemTemplate = ThemeItem(); });
        // AllTexts gets a text template built the same way as the one TextManager receives in
        // Intro: a bare object with a MeshRenderer and an empty TextMesh.
        Engine.RegisterLevel("AllTexts", delegate { Level<AllTextsScreen>("AllTexts").TextTemplate = Engine.BuildAsset(() => WithText(Node("TextTemplate", null)).gameObject).GetComponent<TextMesh>(); });
        Engine.RegisterLevel("CopyrightScreen", delegate { Level<CopyrightScreen>("CopyrightScreen"); });
        Engine.RegisterLevel("QuitScreen", delegate { Level<QuitScreen>("QuitScreen"); });
        // A prefab rather than a level: the delegate returns the object to register under this
        // path, with a sprite named after it and a SlidingFinger component.
        Engine.RegisterPrefab("prefabs/SlidingFinger", delegate
        {
            GameObject finger = WithSprite(Node("SlidingFinger", null));
            finger.AddComponent<SlidingFinger>();
            return finger;
        });
    }

    // ---- helpers (a level's objects get Awake only when its builder has returned, as in a scene load)

    static GameObject Root(string name)
    {
        // A root object: no parent, so it sits at the top of the level's hierarchy.
        return Node(name, null);
    }

    /// <summary>
    /// Creates a named object; a non-null parent adopts it, and a null parent leaves it at the
    /// root.
    /// </summary>
    static GameObject Node(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// Makes a root object called name and returns the component T added to it, so the caller can
    /// fill T's fields. The object name can differ from the registered level name: Game names its
    /// root MainGame for both InfiniteLevel and Multiplayer.
    /// </summary>
    static T Level<T>(string name) where T : Component
    {
        return Root(name).AddComponent<T>();
    }

    /// <summary>
    /// The object takes the component's type name, so Manager&lt;SoundManager&gt;() makes a root
    /// object named SoundManager; any single-instance handling is left to the component itself.
    /// </summary>
    static T Manager<T>() where T : Component
    {
        return Root(typeof(T).Name).AddComponent<T>();
    }

    // blank placeholder art, named after what it stands for (a sprite of 100 pixels is one world unit)
    static Texture2D Tex(string name, int width = 64, int height = 64)
    {
        // The texture is named so that Look can print it in brackets for GUI textures and as the
        // fallback for sprites; width and height default to 64.
        Texture2D texture = new Texture2D(width, height);
        texture.name = name;
        return texture;
    }

    /// <summary>
    /// Wraps a new texture of the same size in a sprite covering all of it, with its pivot at the
    /// centre. The sprite gets the same name because Look prints the sprite's name before the
    /// texture's. Example: Spr("circle", 200, 200) is 2 world units across.
    /// </summary>
    static Sprite Spr(string name, int width = 64, int height = 64)
    {
        Sprite sprite = Sprite.Create(Tex(name, width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// Names the textures by appending the index: Texes("Difficulty", 4) gives Difficulty0 to
    /// Difficulty3, and a count of 0 gives an empty array.
    /// </summary>
    static Texture2D[] Texes(string name, int count)
    {
        Texture2D[] textures = new Texture2D[count];
        for (int i = 0; i < count; i++)
            textures[i] = Tex(name + i);
        return textures;
    }

    /// <summary>
    /// Gives the object a SpriteRenderer whose 64 by 64 sprite takes the object's own name. Callers
    /// may replace the sprite afterwards, as Card does for its background and button.
    /// </summary>
    static GameObject WithSprite(GameObject go)
    {
        go.AddComponent<SpriteRenderer>().sprite = Spr(go.name);
        return go;
    }

    /// <summary>
    /// Look lists a TextMesh only when the object's MeshRenderer is missing or enabled, so
    /// disabling the renderer added here hides the text from that listing.
    /// </summary>
    static TextMesh WithText(GameObject go, string text = "")
    {
        go.AddComponent<MeshRenderer>();
        TextMesh mesh = go.AddComponent<TextMesh>();
        mesh.text = text;
        return mesh;
    }

    /// <summary>
    /// A null parent makes a root object; otherwise the object becomes a child of parent. Returns
    /// the object, not the renderer.
    /// </summary>
    static GameObject SpriteObj(string name, GameObject parent)
    {
        return WithSprite(parent == null ? Root(name) : Node(name, parent));
    }

    /// <summary>
    /// Same parent rule as SpriteObj, but returns the TextMesh, with its text optionally preset;
    /// ReversedText, for example, starts as REVERSED.
    /// </summary>
    static TextMesh Text(string name, GameObject parent, string text = "")
    {
        return WithText(parent == null ? Root(name) : Node(name, parent), text);
    }

    /// <summary>
    /// GUI objects are placed by transform.position read as screen fractions from 0 to 1, which
    /// Look's Viewport turns into pixels. The position is set in world space even when a parent is
    /// given, so it is not an offset from the parent. Example on the 480 by 800 screen: (0.5, 0.2)
    /// lists as (240,640).
    /// </summary>
    static GUIText GText(string name, GameObject parent, float x, float y)
    {
        GameObject go = Node(name, parent);
        go.transform.position = new Vector3(x, y, 0);
        return go.AddComponent<GUIText>();
    }

    /// <summary>
    /// Same placement as GText. The GUITexture gets a texture named after the object, which callers
    /// may replace or clear.
    /// </summary>
    static GUITexture GTex(string name, GameObject parent, float x, float y)
    {
        GameObject go = Node(name, parent);
        go.transform.position = new Vector3(x, y, 0);
        GUITexture texture = go.AddComponent<GUITexture>();
        texture.texture = Tex(name);
        return texture;
    }

    /// <summary>
    /// Lazily builds one shared skin: the first call creates it and sets up its styles, and later
    /// calls return the cached instance until Register clears it.
    /// </summary>
    static GUISkin Skin()
    {
        if (s_skin != null)
            return s_skin;
        s_skin = ScriptableObject.CreateInstance<GUISkin>();
        s_skin.name = "GameSkin";
        string[] names = { "AddCoins", "ColorblindStyle", "DebugBackgroundStyle", "DebugStyle", "Facebook", "GooglePlus", "Horizontal",
            "HorizontalSmall", "InfoText", "InfoTextSmall", "LeaderboardStyle", "LeaderboardStyleInactive", "Settings", "SettingsData",
            "SettingsLabel", "SliderBar", "SliderBlob", "TapHere", "Title", "TopBar" };
        // All 20 named styles get centred white text first.
        foreach (string name in names)
        {
            GUIStyle style = s_skin.GetStyle(name);
            style.alignment = TextAnchor.MiddleCenter;
            style.normal.textColor = Color.white;
        }
        // Must follow the loop: the two info styles end up black, and running this before the loop
        // would turn them white again.
        s_skin.GetStyle("InfoText").normal.textColor = s_skin.GetStyle("InfoTextSmall").normal.textColor = Color.black;
        return s_skin;
    }

    /// <summary>
    /// Adds a SpinningLoad to go and builds its parts as children: two GUI texts at 0.2 and 0.8 of
    /// the screen height, and two sprites at go's position. Intro, the multiplayer game and the
    /// leaderboard each build their own spinner.
    /// </summary>
    static SpinningLoad Spinner(GameObject go)
    {
        SpinningLoad spinner = go.AddComponent<SpinningLoad>();
        spinner.Text = GText("Text", go, 0.5f, 0.2f);
        spinner.Title = GText("Title", go, 0.5f, 0.8f);
        spinner.Spinner = SpriteObj("Spinner", go);
        spinner.Background = SpriteObj("SpinnerBackground", go);
        return spinner;
    }

    // ---- Intro: the first level, holding every manager (each kept across levels by its own Awake/Start)

    static void Intro()
    {
        // Every manager lives on its own root object named after its type, and each gets the
        // fields it reads set right after it is added.
        ScreenManager screens = Manager<ScreenManager>();
        screens.GuiSkin = Skin();
        // ScreenManager keeps, as its template, a spinner built inside Engine.BuildAsset; it is
        // separate from the live spinners other levels make.
        screens.SpinnerTemplate = Engine.BuildAsset(() => Spinner(Node("Spinner", null)).gameObject);

        Manager<MetaManager>();
        Manager<DebugManager>();
        Manager<LocalizationManager>();
        Manager<SkinManager>();
        Manager<ConnectionManager>();
        Manager<TrackingManager>();
        MarketingManager marketing = Manager<MarketingManager>();
        // Both lists are set to one shared empty array, so neither is left null.
        marketing.ExcludeList = marketing.IncludeList = new string[0];
        Manager<Wyvern>().UseServerPath = true;
        Manager<AppleManager>();
        Manager<SmartIAPListener>();
        Manager<SoakManager>();

        ThemeManager themes = Manager<ThemeManager>();
        // Clone keeps the manager's arrays apart from ConstantManager's, so writing into them
        // leaves FRONT_COLORS and BACK_COLORS unchanged. TextColors and Colors still share one
        // array, so a write through either shows in both.
        themes.TextColors = themes.Colors = (Color[])ConstantManager.FRONT_COLORS.Clone();
        themes.BackgroundColors = (Color[])ConstantManager.BACK_COLORS.Clone();

        Manager<TauntManager>();
        TextManager texts = Manager<TextManager>();
        texts.TextTemplate = Engine.BuildAsset(() => WithText(Node("TextTemplate", null)).gameObject).GetComponent<TextMesh>();
        // The fonts here and on PopupManager are new fonts made only with a name.
        texts.MessageFont = new Font("Message");

        SoundManager sounds = Manager<SoundManager>();
        // Clips are stored in the order of these names, so a clip's index in Clips is its position
        // in this list.
        string[] clips = { "applause", "boo", "button", "collision", "failed", "magnet", "rewind", "slow", "speed", "swipe", "swoosh_in", "swoosh_out" };
        sounds.Clips = new AudioClip[clips.Length];
        for (int i = 0; i < clips.Length; i++)
            sounds.Clips[i] = AudioClip.Create(clips[i], 4410, 1, 44100, false, false);

        EffectManager effects = Manager<EffectManager>();
        // Three particle templates, stored in this order.
        effects.EffectTemplates = new GameObject[] { Effect("heartsEffect"), Effect("brokenheartsEffect"), Effect("skullsEffect") };

        Manager<AchievementManager>();

        PowerupManager powerups = Manager<PowerupManager>();
        powerups.PowerupTemplate = Engine.BuildAsset(() => Node("Powerup", null).AddComponent<SpriteRenderer>().gameObject);
        // ToolSprite is a template object with a SpriteRenderer but no sprite. The next line
        // disables that renderer, and Look skips disabled renderers.
        powerups.ToolSprite = Engine.BuildAsset(() => Node("ToolSprite", null).AddComponent<SpriteRenderer>().gameObject).GetComponent<SpriteRenderer>();
        powerups.ToolSprite.enabled = false;
        powerups.PowerupText = Engine.BuildAsset(() => WithText(Node("PowerupText", null)).gameObject).GetComponent<TextMesh>();
        // Reflection fills every public instance field of type Sprite on PowerupManager with a
        // sprite named after the field, so a new Sprite field gets one with no change here.
        // Properties and non-public fields are not touched.
        foreach (FieldInfo field in typeof(PowerupManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (field.FieldType == typeof(Sprite))
                field.SetValue(powerups, Spr(field.Name));

        Manager<AnimationManager>();
        Manager<ItemManager>();
        Manager<ChallengeManager>();
        Manager<PurchaseManager>();
        Manager<FacebookManager>();
        Manager<GoogleManager>();
        Manager<MultiplayerManager>();

        PopupManager popups = Manager<PopupManager>();
        // Reads Icons.Length from the new component, so the count comes from PopupManager's own
        // initialiser for Icons. Icons must not be null at this point.
        popups.Icons = Texes("PopupIcon", popups.Icons.Length);
        popups.PopupBackground = Tex("PopupBackground");
        popups.ButtonMain = Tex("ButtonMain");
        popups.ButtonMainPressed = Tex("ButtonMainPressed");
        popups.ButtonSecondary = Tex("ButtonSecondary");
        popups.ButtonSecondaryPressed = Tex("ButtonSecondaryPressed");
        popups.ButtonLarge = Tex("ButtonLarge");
        popups.ButtonLargePressed = Tex("ButtonLargePressed");
        popups.TimerContour = Tex("TimerContour");
        popups.CustomIcon = Tex("CustomIcon");
        popups.Dimmer = Tex("Dimmer");
        popups.MessageFont = new Font("Message");
        popups.TitleFont = new Font("Title");
        // Both disks become children of the PopupManager's object.
        popups.DiskLeft = Disk("DiskLeft", popups.gameObject);
        popups.DiskRight = Disk("DiskRight", popups.gameObject);

        Manager<OverlayManager>();

        // The intro screen's root is named Intro, matching the level name, and it gets its own
        // spinner rather than the ScreenManager template.
        IntroScreen intro = Level<IntroScreen>("Intro");
        intro.Spinner = Spinner(Root("Spinner"));
        intro.SplashLogo = SpriteObj("SplashLogo", null).GetComponent<SpriteRenderer>();
        intro.BlackScreen = Tex("BlackScreen");
        intro.LoadingText = Text("LoadingText", null, "Loading...");
        intro.LoadingText.transform.position = new Vector3(0, -3, 0);

        // the overlays come after the intro screen, whose Start loads the skin that theirs read
        PurchaseOverlay purchase = Manager<PurchaseOverlay>();
        purchase.BackIcon = Tex("BackIcon");
        purchase.BackIconPressed = Tex("BackIconPressed");
        purchase.TopBar = Tex("TopBar");
        purchase.GuiSkin = Skin();
        Manager<ToolOverlay>();
    }

    /// <summary>
    /// Each call builds one particle template through Engine.BuildAsset: an object named after the
    /// effect, with a ParticleSystemRenderer and a ParticleSystem.
    /// </summary>
    static GameObject Effect(string name)
    {
        return Engine.BuildAsset(delegate
        {
            GameObject go = Node(name, null);
            go.AddComponent<ParticleSystemRenderer>();
            go.AddComponent<ParticleSystem>();
            return go;
        });
    }

    /// <summary>
    /// Adds a RotatableGuiItem under parent and gives it a texture with the disk's name.
    /// </summary>
    static RotatableGuiItem Disk(string name, GameObject parent)
    {
        RotatableGuiItem disk = Node(name, parent).AddComponent<RotatableGuiItem>();
        disk.texture = Tex(name);
        return disk;
    }

    // ---- the game: InfiniteLevel (and Multiplayer, the same with the multiplayer state and its UI)

    static void Circle(GameObject go)
    {
        // The circle sprite is 200 by 200 pixels, 2 world units across. Its collider radius of 0.8
        // units is a little smaller than the sprite's half-width of 1.
        go.AddComponent<SpriteRenderer>().sprite = Spr("circle", 200, 200);
        go.AddComponent<CircleCollider2D>().radius = 0.8f;
        CircleLogic logic = go.AddComponent<CircleLogic>();
        // The wildcard stays active with its renderer disabled, while Arrow and Magnet are
        // deactivated outright. Look skips both kinds, and each shows again only through the
        // matching switch: enabling the renderer, or SetActive(true).
        logic.Wildcard = SpriteObj("Wildcard", go);
        logic.Wildcard.GetComponent<SpriteRenderer>().enabled = false;
        logic.Arrow = SpriteObj("Arrow", go);
        logic.Arrow.SetActive(false);
        logic.Magnet = SpriteObj("Magnet", go);
        logic.Magnet.SetActive(false);
        logic.Timer = Text("Timer", go);
        logic.Description = Text("Description", go);
        logic.Description.transform.localPosition = new Vector3(0, -1.2f, 0);
    }

    /// <summary>
    /// Every call builds a separate template, so the game's CircleTemplate and the character card's
    /// circle are distinct objects.
    /// </summary>
    static GameObject CircleTemplate()
    {
        return Engine.BuildAsset(delegate
        {
            GameObject go = Node("Circle", null);
            Circle(go);
            return go;
        });
    }

    /// <summary>
    /// Both modes build the main circle, the opponent circle, the score overlay and the tutorial;
    /// the multiplayer branch only adds its UI root and MultiplayerLogic. The two live circles are
    /// made directly in the level, while CircleTemplate goes through Engine.BuildAsset.
    /// </summary>
    static void Game(bool multiplayer)
    {
        MainLogic logic = Level<MainLogic>("MainGame");
        logic.DefaultState = multiplayer ? MainLogic.GameState.MultiPlayer : MainLogic.GameState.SinglePlayer;
        logic.CircleTemplate = CircleTemplate();
        Circle(logic.MainCircle = Root("MainCircle"));
        Circle(logic.OpponentCircle = Root("OpponentCircle"));

        GameObject scoreObject = Root("Score");
        // The score overlay is attached to the Score root and also stored on MainLogic, with its
        // texts and sprites as children of that root.
        ScoreOverlay score = logic.Score = scoreObject.AddComponent<ScoreOverlay>();
        score.ScoreText = Text("ScoreText", scoreObject);
        score.TimeText = Text("TimeText", scoreObject);
        score.TimeLeftText = Text("TimeLeftText", scoreObject);
        score.ReversedText = Text("ReversedText", scoreObject, "REVERSED");
        score.StopwatchTexture = SpriteObj("Stopwatch", scoreObject);
        score.ScoreBackground = SpriteObj("ScoreBackground", scoreObject).GetComponent<SpriteRenderer>();

        GameObject tutorialObject = Root("Tutorial");
        TutorialScript tutorial = logic.IntroTutorial = tutorialObject.AddComponent<TutorialScript>();
        tutorial.NotificationArrowTemplate = Engine.BuildAsset(delegate
        {
            GameObject go = Node("NotificationArrow", null);
            NotificationArrow arrow = go.AddComponent<NotificationArrow>();
            arrow.Background = Tex("ArrowBackground");
            arrow.Foreground = Tex("ArrowForeground");
            arrow.Ripples = Tex("ArrowRipples");
            return go;
        });
        tutorial.TextMain = GText("TextMain", tutorialObject, 0.5f, 0.5f);
        tutorial.TextIntro = GText("TextIntro", tutorialObject, 0.5f, 0.7f);
        tutorial.TextSecondary = GText("TextSecondary", tutorialObject, 0.5f, 0.4f);
        tutorial.TextureMain = GTex("TextureMain", tutorialObject, 0.5f, 0.5f);
        // GTex gave TextureMain a named texture; clearing it here leaves the texture unset, and
        // Look skips a GUITexture with no texture.
        tutorial.TextureMain.texture = null;
        tutorial.TextureBackground = GTex("TextureBackground", tutorialObject, 0.5f, 0.5f);
        // One icon per entry of TUTORIAL_CORRECT_SWIPES and one per powerup type below
        // MaxPowerups, so these lengths follow those constants.
        tutorial.TutorialIcons = Texes("TutorialIcon", ConstantManager.TUTORIAL_CORRECT_SWIPES.Length);
        tutorial.PowerupIcons = Texes("PowerupIcon", (int)PowerupManager.PowerupType.MaxPowerups);
        tutorial.Finger = SpriteObj("Finger", tutorialObject);
        tutorial.Key = SpriteObj("Key", tutorialObject);

        if (multiplayer)
        {
            GameObject uiObject = Root("MultiplayerUi");
            MultiplayerUi ui = uiObject.AddComponent<MultiplayerUi>();
            ui.Counter = Text("Counter", uiObject);
            ui.Target = Text("Target", uiObject);
            ui.MessageBackground = SpriteObj("MessageBackground", uiObject);
            ui.OpponentName = Text("OpponentName", uiObject);
            ui.OpponentScore = Text("OpponentScore", uiObject);
            ui.OpponentAvatar = SpriteObj("OpponentAvatar", uiObject);
            ui.PlayerName = Text("PlayerName", uiObject);
            ui.PlayerScore = Text("PlayerScore", uiObject);
            ui.PlayerAvatar = SpriteObj("PlayerAvatar", uiObject);
            ui.PowerupIcon = SpriteObj("PowerupIcon", uiObject);

            MultiplayerLogic multi = Level<MultiplayerLogic>("MultiplayerLogic");
            // MultiplayerLogic is handed the MainGame root and the UI root as objects, not as
            // their components.
            multi.Spinner = Spinner(Root("Spinner"));
            multi.MainGame = logic.gameObject;
            multi.MultiplayerUi = uiObject;
        }
    }

    // ---- menus with their own objects

    static void EndGame()
    {
        // The score background and score text share viewport point (0.5, 0.62), which Look lists
        // as (240,304) on the 480 by 800 screen; the coin sits to the right at (288,304).
        EndGameScreen end = Level<EndGameScreen>("EndGameScreen");
        end.TauntText = Text("TauntText", null);
        end.TauntTextTitle = Text("TauntTextTitle", null);
        end.ScoreContainer = Root("ScoreContainer");
        end.ScoreBackground = GTex("ScoreBackground", null, 0.5f, 0.62f);
        end.ScoreText = GText("ScoreText", null, 0.5f, 0.62f);
        end.CoinTexture = GTex("CoinTexture", null, 0.6f, 0.62f);
    }

    static void NameChange()
    {
        NameChangeScreen screen = Level<NameChangeScreen>("ChangeNameScreen");
        screen.AcceptTexture = Tex("AcceptTexture");
        screen.BackTexture = Tex("BackTexture");
    }

    static void Leaderboard()
    {
        LeaderboardScreen screen = Level<LeaderboardScreen>("LeaderboardScreen");
        // The row template carries its own GUITexture and three GUI texts as children, all built
        // inside Engine.BuildAsset.
        screen.RowTemplate = Engine.BuildAsset(delegate
        {
            GameObject go = Node("Row", null);
            go.AddComponent<GUITexture>().texture = Tex("Row");
            RowElement row = go.AddComponent<RowElement>();
            row.NumberText = GText("NumberText", go, -0.4f, 0);
            row.NameText = GText("NameText", go, -0.1f, 0);
            row.ScoreText = GText("ScoreText", go, 0.3f, 0);
            return go;
        });
        screen.SpinningLoad = Spinner(Root("SpinningLoad")).gameObject;
        // ScoreText and NameText are children of the Leaderboard root, so deactivating that root
        // hides them; Look skips any object that is not active in the hierarchy.
        screen.Leaderboard = Root("Leaderboard");
        screen.GuiSkin = Skin();
        screen.ScoreText = GText("ScoreText", screen.Leaderboard, 0.8f, 0.75f);
        screen.NameText = GText("NameText", screen.Leaderboard, 0.3f, 0.75f);
        screen.BackTexture = Tex("BackTexture");
        screen.ShareTexture = Tex("ShareTexture");
        screen.SingleTexture = Tex("SingleTexture");
        screen.MultiTexture = Tex("MultiTexture");
        screen.NameTexture = Tex("NameTexture");
    }

    static void AchievementLevel()
    {
        AchievementCarousel carousel = Level<AchievementCarousel>("AchievementCarousel");
        carousel.CategoryBackground = Tex("CategoryBackground");
        carousel.ItemTemplate = AchievementItem();
    }

    // ---- carousel cards (templates): the card's background, button, text and sticker, then each card's own parts

    static GameObject Card<T>(string name, Action<GameObject, T> build) where T : CarouselItem
    {
        // Builds a card template inside Engine.BuildAsset, making the common parts before running
        // the optional build callback, so the callback can reach and reparent them. The background
        // is 300 by 500 pixels (3 by 5 units) and the button 200 by 60. The card text shares the
        // button's local height of -2.5 so it sits on it, and the sticker is up and to the right
        // at (1, 2, 1).
        return Engine.BuildAsset(delegate
        {
            GameObject go = Node(name, null);
            T item = go.AddComponent<T>();
            item.Background = SpriteObj("Background", go);
            // SpriteObj's 64 by 64 sprite is replaced with a sized one, as it is for the button
            // below.
            item.Background.GetComponent<SpriteRenderer>().sprite = Spr("Background", 300, 500);
            item.Button = SpriteObj("Button", go);
            item.Button.GetComponent<SpriteRenderer>().sprite = Spr("Button", 200, 60);
            item.Button.transform.localPosition = new Vector3(0, -2.5f, 0);
            item.Text = Text("Text", go);
            item.Text.transform.localPosition = new Vector3(0, -2.5f, 0);
            item.Sticker = SpriteObj("Sticker", go);
            item.Sticker.transform.localPosition = new Vector3(1, 2, 1);
            if (build != null)
                build(go, item);
            return go;
        });
    }

    static GameObject CharacterItem()
    {
        // The circle template is built outside the card delegate, once per CharacterItem call, and
        // captured by the lambda.
        GameObject circle = CircleTemplate();
        return Card<CharacterCarouselItem>("CharacterItem", (go, item) => item.CircleTemplate = circle);
    }

    static GameObject ChallengeItem()
    {
        return Card<ChallengeCarouselItem>("ChallengeItem", delegate (GameObject go, ChallengeCarouselItem item)
        {
            item.Title = Text("Title", go);
            item.Index = Text("Index", go);
            item.Description = Text("Description", go);
            item.RibbonText = Text("RibbonText", go);
            item.CirclesNumber = Text("CirclesNumber", go);
            item.SecondsNumber = Text("SecondsNumber", go);
            item.DifficultyText = Text("DifficultyText", go);
            item.RewardText = Text("RewardText", go);
            item.RewardCoinsText = Text("RewardCoinsText", go);
            item.UnlockText = Text("UnlockText", go);
            item.AttributesParent = Node("AttributesParent", go);
            item.OfferIcon = SpriteObj("OfferIcon", go);
            item.LockIcon = SpriteObj("LockIcon", go);
            item.LockRibbon1 = SpriteObj("LockRibbon1", go);
            item.LockRibbon2 = SpriteObj("LockRibbon2", go);
            item.LockRibbon1.transform.parent = item.LockRibbon2.transform.parent = item.LockIcon.transform;   // hidden with the lock
            item.StopWatch = SpriteObj("StopWatch", go);
            item.SecondsNumber.transform.parent = item.StopWatch.transform;   // the seconds show only on timed challenges
            item.Circle = SpriteObj("Circle", go);
            item.ButtonCoins = SpriteObj("ButtonCoins", go);
            item.RewardCoinIcon = SpriteObj("RewardCoinIcon", go);
            item.Difficulty = SpriteObj("Difficulty", go);
            item.Ribbon = SpriteObj("Ribbon", go);
            // Four difficulty textures, Difficulty0 to Difficulty3.
            item.DifficultyTextures = Texes("Difficulty", 4);
        });
    }

    static GameObject CoinItem()
    {
        return Card<CoinCarouselItem>("CoinItem", delegate (GameObject go, CoinCarouselItem item)
        {
            item.Title = Text("Title", go);
            item.Description = Text("Description", go);
            item.WhatUserPays = Text("WhatUserPays", go);
            item.GetText = Text("GetText", go);
            item.ButtonIcon = SpriteObj("ButtonIcon", go);
            item.OfferIcon = SpriteObj("OfferIcon", go);
            item.ButtonCoins = SpriteObj("ButtonCoins", go);
            item.Ribbon = SpriteObj("Ribbon", go);
        });
    }

    static GameObject AchievementItem()
    {
        return Card<AchievementCarouselItem>("AchievementItem", delegate (GameObject go, AchievementCarouselItem item)
        {
            item.Title = Text("Title", go);
            item.Description = Text("Description", go);
            item.RewardText = Text("RewardText", go);
            item.RewardCoinsText = Text("RewardCoinsText", go);
            item.OfferIcon = SpriteObj("OfferIcon", go);
        });
    }

    static GameObject ThemeItem()
    {
        return Card<ThemeCarouselItem>("ThemeItem", delegate (GameObject go, ThemeCarouselItem item)
        {
            item.Title = Text("Title", go);
            item.Title.transform.localPosition = new Vector3(0, 2, 0);
            item.Thumbnail = SpriteObj("Thumbnail", go);
            item.Thumbnail.transform.localPosition = new Vector3(0, 0.5f, 0);
            item.Description = Text("Description", go);
            item.Description.transform.localPosition = new Vector3(0, -1.2f, 0);
            // TagText is parented to the sticker that Card made and zeroed so it sits exactly on
            // it, at the card's local (1, 2, 1).
            item.TagText = Text("TagText", item.Sticker);
            item.TagText.transform.localPosition = Vector3.zero;
            item.ButtonCoins = SpriteObj("ButtonCoins", go);
        });
    }
}
