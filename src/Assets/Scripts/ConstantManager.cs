/*
 * Holds the game's tuning numbers, resource folder names, server endpoints, store product
 * identifiers, colour palettes and tutorial text keys as static members, so any script reads them
 * as ConstantManager.X without an instance. const members are fixed when the code is compiled and
 * their values are copied into every place that reads them. The static fields are set once when
 * the class is first used, and any code can reassign them at runtime. The palette arrays call
 * Util.FromHex during that first use. Three computed properties choose between a loaded skin's
 * palette or a saved preference and the built-in defaults.
 */
using UnityEngine;
public class ConstantManager : MonoBehaviour
{
	/// <summary>
	/// Layer ordering values run from POPUP_TIMER at -1001 up to GAMEPLAY_OVERLAY at 5000. MENU and
	/// GAMEPLAY_BACKGROUND both equal 0, so at runtime they are the same value, and converting one
	/// to its name may yield the other.
	/// </summary>
	public enum GUIDepth
	{
		MENU = 0,
		SPRITE = -100,
		POPUP = -1000,
		POPUP_TIMER = -1001,
		GAMEPLAY_BACKGROUND = 0,
		GAMEPLAY_ELEMENTS = 100,
		GAMEPLAY_FIRE = 150,
		GAMEPLAY_ENEMY = 300,
		GAMEPLAY_ENEMY_FIRE = 500,
		GAMEPLAY_BALL = 800,
		GAMEPLAY_EXPLOSIONS = 1200,
		GAMEPLAY_OVERLAY = 5000
	}

	//COMPILING FLAGS
	public const string TEMPLATE_NAME = "training";

	/// <summary>
	/// From here on, fields declared static rather than const can be changed while the game runs,
	/// and every reader sees the current value rather than the one written here.
	/// </summary>
	public static int MARKETING_FREQ = 1000;
	public static string MARKETING_TYPE = "Revenue";
	public static int MARKETING_AD_DELAY = 1000;
	public static int INTERSTITIAL_WAIT_TIME = 0;
	public static string MARKETING_OVERLAY_TYPE = "Stickeez";
	public static float OVERLAY_DELAY = 1000f;
	public static bool MARKETING_VIDEO_ADS = false;
	public static int INTERSTITIAL_PLAYS = 1;
	public static int END_POPUP_FREQUENCY = 1;
	public static int AD_TYPE = 0;

	/// <summary>
	/// These flags are const, so changing one needs a recompile, since the value is built into each
	/// place that reads it.
	/// </summary>
	public const bool ShowInvite = true;
	public const bool ShowStore = true;
	public const bool ShowRate = true;
	public const bool ShowOnline = true;
	public static bool GOD_MODE = false;

	public static int COIN_VALUE = 3;
	public static int COINS_SAVEME = 750;
	public static int TUTORIAL_COIN_REWARD = 1000;
	public static int VIDEO_AD_REWARD = 300;
	public static int ALLTEXTS_PRICE = 10000;
	public static int FB_COIN_GIFT = 500;
	public static int CHALLENGE_COMPLETED_DIVIDER = 5;
	/// <summary>
	/// Six entries, so valid indices run 0 to 5.
	/// </summary>
	public static int[] COIN_REWARD = new int[]{4000,12000,25000,90000,99999,100};

	public const bool ShowInterstitials = false;

	/// <summary>
	/// SKU_A_COINPACK holds the same text that UserManager.CheckCanBuyWithPopup compares offer SKUs
	/// against as a literal, so the two must be changed together.
	/// </summary>
	public const string SKU_A_COINPACK = "training.coinpacka";
	public const string SKU_B_COINPACK = "training.coinpackb";
	public const string SKU_C_COINPACK = "training.coinpackc";
	public const string SKU_D_COINPACK = "training.coinpackd";

	//Paths
	public const string TAUNT_PATH = "taunts";
	/// <summary>
	/// Bare folder names with no slashes, unlike the server endpoints that follow.
	/// </summary>
	public const string THEME_PATH = "themes";
	public const string LOCALIZATION_PATH = "locale";
	public const string OPPONENTS_PATH = "opponents";
	public const string SOAK_PATH = "soak_menu";
	public const string LOCAL_CHALLENGE_PATH = "challenges";

	public const string SERVER_PATH = "http://www.swipey.example";
	public const string APPLE_APP_PATH = "itms-apps://itunes.apple.com/app/idYOUR_APPLE_APP_ID";
	public const string SAMSUNG_APP_PATH = "http://apps.samsung.com/venus/topApps/topAppsDetail.as?productId=YOUR_SAMSUNG_PRODUCT_ID";
	public const string WINDOWS_APP_PATH = "http://www.windowsphone.com/en-us/store/app/swipey-circle/YOUR_WINDOWS_APP_ID";

	//DATABASE PATHS
	public const string DATABASE_PATH = "https://swipey.example/";
	/// <summary>
	/// CONFIG_PATH and SCROLLER_CONFIG_PATH hold identical text, as do FACEBOOK_PATH and
	/// FACEBOOK_PAY_PATH, and STORAGE_PATH and FACEBOOK_SCREENSHOT_PATH. Each is a separate
	/// constant, so editing one leaves its twin unchanged.
	/// </summary>
	public const string CONFIG_PATH = "https://swipey.example/config/training/";
	public const string SCROLLER_CONFIG_PATH = "https://swipey.example/config/training/";
	public const string WYVERN_PATH = "https://swipey.example/config/training/config.xml";
	public const string FACEBOOK_PATH = "https://swipey.example/config/training/facebook/";
	public const string STORAGE_PATH = "https://swipey.example/storage/training/";
	public const string LEADERBOARD_PUBLISH_PATH = "https://swipey.example/config/training/publishscore20.php";
	public const string LEADERBOARD_REQUEST_PATH = "https://swipey.example/config/training/getscore20.php";
	public const string USER_PUBLISH_PATH = "https://swipey.example/config/training/publishuser.php";
	public const string COINS_PUBLISH_PATH = "https://swipey.example/config/training/publishcoins.php";
	public const string COINS_REQUEST_PATH = "https://swipey.example/config/training/getcoins.php";
	public const string SHARE_GENERATOR_PATH = "https://swipey.example/config/training/generator/swipeycircle.php";
	public const string FACEBOOK_PAY_PATH = "https://swipey.example/config/training/facebook/";
	public const string FACEBOOK_SEND_PATH = "https://swipey.example/config/training/facebook/sendcoins.php";
	public const string FACEBOOK_THEMES_PATH = "https://swipey.example/config/training/facebook/publishthemes.php";
	public const string FACEBOOK_GETTHEMES_PATH = "https://swipey.example/config/training/facebook/getthemes.php";
	public const string FACEBOOK_CHALLENGES_PATH = "https://swipey.example/config/training/facebook/publishchallenges.php";
	public const string FACEBOOK_GETCHALLENGES_PATH = "https://swipey.example/config/training/facebook/getchallenges.php";
	public const string FACEBOOK_SCREENSHOT_PATH = "https://swipey.example/storage/training/";
	public const string FACEBOOK_POST_SCREENSHOT_PATH = "https://swipey.example/storage/training/postscreenshot.php";
	public const string FACEBOOK_ACHIEVEMENTS_PUBLISH_PATH = "https://swipey.example/config/training/publishachievement.php";
	public const string FACEBOOK_ACHIEVEMENTS_REQUEST_PATH = "https://swipey.example/config/training/getfbachievements.php";
	public const string ACHIEVEMENTS_REQUEST_PATH = "https://swipey.example/config/training/getachievements.php";
	public const string ACHIEVEMENTS_IMAGE_PATH = "https://swipey.example/config/training/achievements/";
	public const string THEME_TEXTURE_PATH = "https://swipey.example/config/training/themes";
	public const string CHALLENGE_IMAGE_PATH = "https://swipey.example/config/training/challenges";

	//Leaderboards
	public const string LEADERBOARD_MULTIPLAYER_ID = "YOUR_MULTIPLAYER_LEADERBOARD_ID";
	public const string LEADERBOARD_SINGLEPLAYER_ID = "YOUR_SINGLEPLAYER_LEADERBOARD_ID";

	//Tutorial Texts
	public const string INTRO_TEXT_ID = "TXT_INTRO_";
	public const int INTRO_TEXT_NO = 10;
	public static int INTRO_TEXT_DELAY = 140;

	public const string MP_INTRO_TEXT_ID = "TXT_MP_INTRO_";
	public const int MP_INTRO_TEXT_NO = 4;

	//MAIN
	public const int GAME_CIRCLES_WITH_ARROWS = 12;

	//Scene constants
	public const float MAIN_MIN_Y = -6.5f;
	/// <summary>
	/// The vertical bounds are symmetric, a 13-unit span from -6.5 to 6.5. The centre X range is
	/// lopsided at -3.0 to 1.4, and MAIN_MP_CENTER_MAX_X moves the right edge to 3.0.
	/// </summary>
	public const float MAIN_MAX_Y = 6.5f;
	public const float MAIN_CENTER_MAX_X = 1.4f;
	public const float MAIN_CENTER_MIN_X = -3.0f;
	public const float MAIN_MP_CENTER_MAX_X = 3.0f;
	public const float MAIN_DISTANCE_EPS = 0.0001f;
	public const float MAIN_SCORE_OFFSET = 0.25f;
	public const float MAIN_SCORE_ALT_OFFSET = 0.3f;
	public const float MAIN_SCORE_100_OFFSET = 0.1f;
	public const float MAIN_CIRCLE_Y_POS = -2.2f;
	public const float MAIN_CIRCLE_Z_POS = 0.1f;
	public const float MAIN_CIRCLE_RADIUS = 2.65f;
	public const float MAIN_SCORE_Y_POS = 0.82f;
	public const float MAIN_CHANGE_Y_POS = 1.3f;
	public const int MAIN_INITIAL_CIRCLES = 1;
	public const int MAIN_INITIAL_SCORE = 1;
	public const float MAIN_SCORE_SIZE = 130;
	public const float MAIN_LIFE_SCALE_OFFSET = 0.1f;
	/// <summary>
	/// Worked spans: FINGER_MIN_X to FINGER_MAX_X is 4.0 units, about 57 steps of FINGER_X_SPEED.
	/// FINGER_MIN_ALPHA to FINGER_MAX_ALPHA is 0.5, exactly 25 steps of FINGER_ALPHA_INC.
	/// </summary>
	public const float FINGER_X_SPEED = 0.07f;
	public const float FINGER_MAX_X = 2.0f;
	public const float FINGER_MIN_X = -2.0f;
	public const float FINGER_ALPHA_INC = 0.02f;
	public const float FINGER_MAX_ALPHA = 1.0f;
	public const float FINGER_MIN_ALPHA = 0.5f;
	public const int CIRCLE_WILDCARD_TIMER = 100;
	/// <summary>
	/// The scale band 0.95 to 1.05 spans 0.1, about 33 steps of CIRCLE_SCALE_INC. The arrow band
	/// 1.9 to 2.2 spans 0.3, six steps of CIRCLE_ARROW_SCALE_INC. CIRCLE_TINY_SCALE sits far below
	/// both bands.
	/// </summary>
	public const float CIRCLE_MAX_SCALE = 1.05f;
	public const float CIRCLE_MIN_SCALE = 0.95f;
	public const float CIRCLE_TINY_SCALE = 0.02f;
	public const float CIRCLE_SCALE_INC = 0.003f;
	public const float CIRCLE_ARROW_MAX_SCALE = 2.2f;
	public const float CIRCLE_ARROW_MIN_SCALE = 1.9f;
	public const float CIRCLE_ARROW_SCALE_INC = 0.05f;

	public static float MP_APPLE_AVATAR_SCALE = 0.3f;
	public static int MP_SCORE_DECREASE = 5;
	public static int MP_MAX_PING = 180;
	public static int MP_TARGET = 35;
	public static int MP_WAIT_TIME = 100;
	public static int MP_NAMELENGTH = 16;
	public static float MP_CIRCLE_RANGE = 3;

	//Tweener Constants
	public const float STORE_SPACING = 0.23f;
	/// <summary>
	/// DECCELERATION is a double while its neighbours are float, so assigning it, or an expression
	/// that uses it, to a float needs an explicit cast.
	/// </summary>
	public static double DECCELERATION = 0.002;
	public static float MAX_SPEED = 0.5f;
	public static int POPUP_EXPIRATION_DELAY = 150;
	public static float SCREEN_BOTTOM_MARGIN = 0.14f;
	public static int SCORE_MULTIPLIER = 1;
	public static float ALLTEXTS_ROTATION_SPEED = 0.7f;
	public static float WILDCARD_ROTATION_SPEED = 5f;

	//Shadow Constants
	public static Color SHADOW_COLOR = new Color(0f, 0f, 0f, 0.5f);
	/// <summary>
	/// Together with SHADOW_COLOR, which is black at half alpha, this offset moves +0.07 on x,
	/// -0.07 on y and -0.5 on z.
	/// </summary>
	public static Vector3 SHADOW_OFFSET = new Vector3(0.07f, -0.07f, -0.5f);
	public static float SHADOW_SCALE = 0.1f;

	//GAMEPLAY
	public static Color[] BACK_COLORS = new Color[] { Util.FromHex("EEEEEE"), Util.FromHex("59B4FF"), Util.FromHex("59B4FF"),
														Util.FromHex("59B4FF"), Util.FromHex("59B4FF"), Util.FromHex("59B4FF"),
														Util.FromHex("59B4FF"), Util.FromHex("59B4FF"), Util.FromHex("59B4FF"),
														Util.FromHex("59B4FF"), Util.FromHex("59B4FF"), Util.FromHex("59B4FF"),
														Util.FromHex("59B4FF"), Util.FromHex("59B4FF"), Util.FromHex("59B4FF"),
														Util.FromHex("59B4FF"), Util.FromHex("59B4FF"), Util.FromHex("59B4FF"),
														Util.FromHex("59B4FF"), Util.FromHex("59B4FF"), Util.FromHex("59B4FF")};

	/// <summary>
	/// This array and BACK_COLORS both hold 21 entries. In BACK_COLORS, entry 0 differs and entries
	/// 1 to 20 repeat a single value. Here, entries 10 to 13 repeat entries 0 to 3. COLORS falls
	/// back to this array when no skin is loaded.
	/// </summary>
	public static Color[] FRONT_COLORS = new Color[] { Util.FromHex("E9573E"), Util.FromHex("F6BB43"), Util.FromHex("36BC9B"),
														Util.FromHex("967BDC"), Util.FromHex("DB4453"), Util.FromHex("8CC051"),
														Util.FromHex("3BAED8"), Util.FromHex("D870AD"), Util.FromHex("554D56"),
														Util.FromHex("EAC300"), Util.FromHex("E9573E"), Util.FromHex("F6BB43"),
														Util.FromHex("36BC9B"), Util.FromHex("967BDC"), Util.FromHex("25fff0"),
														Util.FromHex("136fff"), Util.FromHex("1850ac"), Util.FromHex("6f3f89"),
														Util.FromHex("8e3c70"), Util.FromHex("c95b82"), Util.FromHex("f38861")};

	/// <summary>
	/// Eight entries, the same count as MC_COLORS below.
	/// </summary>
	public static Color[] REPLACEMENT_COLORS = new Color[] { Util.FromHex("4d8cb3"), Util.FromHex("15743C"), Util.FromHex("FB930C"),
															 Util.FromHex("D33D58"), Util.FromHex("B13A22"), Util.FromHex("989C2E"),
															 Util.FromHex("4E0E31"), Util.FromHex("13818E") };

	//MULTIPLAYER COLORS
	public static Color[] MC_COLORS = new Color[] { Util.FromHex("000000"), Util.FromHex("999999"), Util.FromHex("333333"),
													Util.FromHex("676767"), Util.FromHex("555555"), Util.FromHex("444444"),
													Util.FromHex("888888"), Util.FromHex("222222")};

	//CAROUSEL
	public static float LARGE_CAROUSEL_ITEM_SCALE = 0.9f;
	public static float SMALL_CAROUSEL_ITEM_SCALE = 0.9f;
	public static float DISTANCE_BETWEEN_CARDS = 4.5f;

	/// <summary>
	/// Evaluated on every read. Once SkinManager.IsLoaded() is true, the skin's "front" palette is
	/// returned instead of FRONT_COLORS, so an array fetched before a skin loads goes stale.
	/// UserManager's share message reads index 0 of this property and of BK_COLORS, so each palette
	/// needs at least one entry.
	/// </summary>
	public static Color[] COLORS {get{return (SkinManager.IsLoaded() ? SkinManager.GetColors("front") : FRONT_COLORS);}}
	public static Color[] BK_COLORS {get{return (SkinManager.IsLoaded() ? SkinManager.GetColors("back") : BACK_COLORS);}}
	/// <summary>
	/// On a first run there is no SELECT_GENDER key, GetInt returns the default 0, and the result
	/// is GenderScreen. Once a nonzero value is saved, the result is MainScreen.
	/// </summary>
	public static string IntroScene {get{return (PlayerPrefs.GetInt("SELECT_GENDER", 0) != 0 ? "MainScreen" : "GenderScreen");}}
	
	//Gameplay constants
	public static float EPS = 25f;
	public static float MAIN_ANIM_SPEED = 30f;
	public static int MAIN_MAX_COLORS = 3;

	public static int GAME_POWERUP_FREQUENCY = 2;

	/// <summary>
	/// Computed once at class initialisation from the field above, which is declared first and so
	/// already holds 2: 0.005 × 2 = 0.01. Changing GAME_POWERUP_FREQUENCY later does not update
	/// this value.
	/// </summary>
	public static float GAME_SPEED_INC = 0.005f * GAME_POWERUP_FREQUENCY;
	public static float GAME_INITIAL_SPEED = 1f;

	public static float GAME_MAX_SPEED = 2.8f;
	public static int STARTING_COLOR_1 = 1;
	public static int STARTING_COLOR_2 = 0;
	public static int GAME_STARTING_LIVES = 3;
	public static int GAME_MAX_LIVES = 2;
	public static int INCREASE_SCORE_DELAY = 10;
	public static int GAME_SLOWDOWN_DELAY = 100;
	public static int GAME_BLIND_DELAY = 200;
	public static int GAME_MAGNET_DELAY = 500;
	/// <summary>
	/// Holds the same number as the const CIRCLE_WILDCARD_TIMER but is an independent field, so
	/// changing one does not change the other.
	/// </summary>
	public static int GAME_WILDCARD_DELAY = 100;
	public static float GAME_SLOWDOWN_MULT = 0.3f;
	public static float GAME_FASTFORWARD_MULT = 1.8f;
	public static Vector3 MAIN_LIFE_OFFSET = new Vector3(0, -0.5f, 1);

	//POWERUPS
	public static int[] POWERUP_PRICES = new int[] { 40, 30, 20, 10, 10 };
	/// <summary>
	/// POWERUP_PRICES and POWERUP_TIMERS both have five entries.
	/// </summary>
	public static int[] POWERUP_TIMERS = new int[] { 300, 300, 300, 100, 100 };

	//TUTORIAL
	public static int TUTORIAL_INITIAL_CIRCLES = 1;
	public static int TUTORIAL_SWIPE_DELAY = 1;
	public static int TUTORIAL_FREEZE_TIMER = 140;
	public static int TUTORIAL_SWIPE_INTERVAL = 60;
	public static bool SHORT_TUTORIAL = true;
	public static string[] TUTORIAL_INTRO = { "TXT_INTROTUTORIAL_1", "TXT_INTROTUTORIAL_2", "TXT_INTROTUTORIAL_3", "" };
	public static bool TUTORIAL_NAME_SET = false;

	//TUTORIAL TXT INFORMATION
	public static string[][] TUTORIAL_POWERUPS = { null, null, null, null,
		new[] { "TXT_POWERUPS_1", "TXT_POWERUPS_2" }, new[] { "TXT_POWERUPS_3", "TXT_POWERUPS_4" }, new[] { "TXT_POWERUPS_5", "TXT_POWERUPS_6" },
	 	null, null, new[] { "TXT_POWERUPS_7", "TXT_POWERUPS_8" }, null, new[] { "TXT_POWERUPS_9", "TXT_POWERUPS_10" }, null, new[] { "TXT_POWERUPS_11", "TXT_POWERUPS_12" }, null };

	//FIRST ARRAY IS DIFFERENT EACH TIME,SECOND IS FIRST SETENCE THEN SECOND
	public static string[][] TUTORIAL_CORRECT_SWIPES = { new[]{""}, new[]{ "TXT_CORRECT_SWIPES_1"},
														new[]{"TXT_CORRECT_SWIPES_2"}, new[]{ "TXT_CORRECT_SWIPES_3", "TXT_CORRECT_SWIPES_4"}, new[]{ "TXT_CORRECT_SWIPES_5", "TXT_CORRECT_SWIPES_6"},
	 													new[]{ "TXT_CORRECT_SWIPES_7", "TXT_CORRECT_SWIPES_8"}, new[]{ "TXT_CORRECT_SWIPES_9", "TXT_CORRECT_SWIPES_10"},new[]{ "TXT_CORRECT_SWIPES_12"},
														new[]{ "TXT_CORRECT_SWIPES_13" },new[]{ "TXT_CORRECT_SWIPES_14" }, new[]{ "TXT_CORRECT_SWIPES_15" }};

	/// <summary>
	/// A flat list of 14 keys, unlike the two jagged arrays above. TUTORIAL_POWERUPS has 15 slots,
	/// null except at indices 4, 5, 6, 9, 11 and 13, which each hold two keys, so readers must
	/// check for null. TUTORIAL_CORRECT_SWIPES has 11 entries of one or two keys each.
	/// </summary>
	public static string[] TUTORIAL_WRONG_SWIPES = { "TXT_WRONG_SWIPES_1", "TXT_WRONG_SWIPES_2", "TXT_WRONG_SWIPES_3", "TXT_WRONG_SWIPES_4", "TXT_WRONG_SWIPES_5",
													"TXT_WRONG_SWIPES_6", "TXT_WRONG_SWIPES_7", "TXT_WRONG_SWIPES_8", "TXT_WRONG_SWIPES_9", "TXT_WRONG_SWIPES_10",
													"TXT_WRONG_SWIPES_11", "TXT_WRONG_SWIPES_12", "TXT_WRONG_SWIPES_13", "TXT_WRONG_SWIPES_14"};
}
