/*
 * Runs a scripted, swipe-driven tutorial on top of MainLogic. Each correct swipe advances a
 * counter that selects the next stage, such as new text, a Flip or RandomColor powerup, or a
 * highlight arrow over the purchase, slow or powerup buttons. A pending delay freezes play by
 * dropping Time.timeScale to FREEZE_FACTOR and disabling input. Init must supply the MainLogic
 * before swipes, DelaySwipe or Update's timers run, since those call m_logic.SetInput. Update
 * animates the finger, fades text, icon and background, plays the intro text sequence and counts
 * down the freeze timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialScript : MonoBehaviour
{
        private const int POWERUP_START = 7;
        private const float FULLSCREEN_X = 0.5f;
        private const float RIGHT_X = 0.75f;
        private const float LEFT_X = 0.25f;
        private const float DOWN_Y = 0.5f;
        private const float TOP_Y = 0.7f;
        private const float MIDDLE_Y = 0.64f;
        private const float INTRO_Y = 0.58f;
        private const float FULLSCREEN_SIZE = 33.0f;
        private const float RIGHT_SIZE = 24.0f;
        private const float INTRO_ANIMATION_DURATION = 60.0f;
        private const float INTRO_ALPHA_STEP = 0.04f;
        /// <summary>
        /// Time scale while frozen; timer updates divide by it so they keep counting in real time.
        /// </summary>
        private const float FREEZE_FACTOR = 0.05f;

        public GameObject NotificationArrowTemplate;

        public GUIText TextMain;
        public GUIText TextIntro;
        public GUIText TextSecondary;
        public GUITexture TextureMain;
        public GUITexture TextureBackground;

        public Texture2D[] TutorialIcons;
        public Texture2D[] PowerupIcons;

        public GameObject Finger;
        public GameObject Key;

        private Vector3 m_vecSpeed = new Vector3(ConstantManager.FINGER_X_SPEED, 0.0f);

        public bool SimpleMode = true;

        private bool m_bEnabled = true;
        private bool m_bAdvanceBySwiping = true;
        private bool m_bChangeTexts = true;
        private bool m_bFullscreenText = true;

        private string m_strIntroText = string.Empty;
        /// <summary>
        /// Starting at the full duration marks the intro move as already finished, so the first
        /// intro key appears after the timer climbs another 60 units to 120.
        /// </summary>
        private float m_fAnimationTimer = INTRO_ANIMATION_DURATION;
        private float m_fAlpha = INTRO_ALPHA_STEP;
        private float m_fAlphaInc = 0.02f;
        private float m_fFreezeTimer;
        private float m_fDelayTimer;

        private int m_nIntroText = 0;

        /// <summary>
        /// Starts effectively unlimited, so free swipes never run out until a powerup stage sets it
        /// to 3.
        /// </summary>
        private int m_nForcedSwipeCounter = int.MaxValue;

        private int m_nCorrectSwipes = 0;
        /// <summary>
        /// Correct-swipe count at which free swiping stops and the tutorial ends.
        /// </summary>
        private int m_nEndGame = 45;

        private int m_nWrongSwipes = 0;
        private bool m_bWrongSwipe = false;

        private MainLogic m_logic;
        private NotificationArrow m_notificationArrow;

        private static Vector2 s_purchaseHighlightPosition;
        private static Vector2 s_slowHighlightPosition;
        private static Vector2[] s_powerupHighlightPosition;

        private bool m_bFlipped = false;

        private bool m_bFrozen = false;

/// <summary>
/// Starts at -1 so the first arrow created gets index 0 and no number label.
/// </summary>
private int m_nArrowIndex = -1;

        
        /// <summary>
        /// Counts how many times the stage at POWERUP_START + 3 has been stepped back.
        /// </summary>
        private int m_nMagnetPowerupDelay = 0;

        private int m_nBuyablePowerups;
        private List<PowerupManager.PowerupType> m_arrBuyablePowerups;

        private PowerupManager.PowerupType m_activePowerup;

        private bool m_bShowColorblindButton = false;
        private Rect m_colorblindRect;

        private bool m_bFadeBackgroundOut = false;
        private bool m_bMoveTextUp = false;
        private bool m_bFadeTextOut = false;
        private bool m_bFadeTextIn = false;

        void Awake()
        {
                m_bEnabled = true;
                Key.SetActive(false);

                Finger.GetComponent<SpriteRenderer>().color = ConstantManager.COLORS[0];

                // m_logic is still null here, so the text takes COLORS[0].
                ChangeText();

                m_arrBuyablePowerups = new List<PowerupManager.PowerupType>();

                if (!SimpleMode)
                {
                        AchievementManager.GetInstance().SuspendAchievements(true);

                        m_colorblindRect = new Rect(Screen.width * 0.1f, Screen.height * 0.1f, Screen.width * 0.8f, Screen.width * 0.2f);

                        float aspect = (float)Screen.width / (float)Screen.height;
                        // Sets x scale to the current y scale and multiplies y by width/height;
                        // e.g. y = 0.2 on a 480x800 screen gives (0.2, 0.12).
                        TextureMain.transform.localScale = new Vector3(
                                TextureMain.transform.localScale.y,
                                TextureMain.transform.localScale.y * aspect, 1.0f);

                        if (PlayerPrefs.GetInt("PLAYED_TUTORIAL", 0) == 1)
                        {
                        }
                }
                else
                {
                        TextureBackground.enabled = false;
                }

                s_purchaseHighlightPosition = new Vector2(Screen.width * 0.725f, Screen.height * 0.05f);
                s_slowHighlightPosition = new Vector2(Screen.width * 0.035f, Screen.height * 0.9f);

                // Four powerup button slots spaced 20% of the screen width apart along the top;
                // stages 8 to 11 point at them in order.
                s_powerupHighlightPosition = new Vector2[] {
                        new Vector2(Screen.width * 0.215f, Screen.height * 0.9f),
                        new Vector2(Screen.width * 0.415f, Screen.height * 0.9f),
                        new Vector2(Screen.width * 0.615f, Screen.height * 0.9f),
                        new Vector2(Screen.width * 0.815f, Screen.height * 0.9f)
                };

                if (!SimpleMode)
                {
                        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "Tutorial", "Started");
                }

                TextMain.enabled = false;
        }

        void OnDestroy()
        {
                // Update may have left time slowed to FREEZE_FACTOR, so normal speed is restored
                // when the tutorial goes away.
                Time.timeScale = 1.0f;
                AchievementManager.GetInstance().SuspendAchievements(false);

                if (!SimpleMode)
                {
                        ScreenManager.UpperMargin = 1;
                }
        }

        public void Init(MainLogic logic)
        {
                m_logic = logic;
                if (!SimpleMode)
                {
                        m_logic.SetInput(false);

                        m_logic.SetBackName("MainScreen");
                }
        }

        public void SetColor(int index)
        {
                TextIntro.color = TextMain.color = ConstantManager.COLORS[index];
                Finger.GetComponent<SpriteRenderer>().color = ConstantManager.COLORS[index];
        }

        public bool IsEnabled()
        {
                return m_bEnabled;
        }

        public void SetEnabled(bool enabled)
        {
                if (SimpleMode)
                {
                        m_bEnabled = enabled;
                        SetTutorialVisibility(enabled);
                }
                else
                {
                        if (enabled)
                        {
                            return;
                        }
                }
        }

        public void SetTutorialVisibility(bool tutorialVisible)
        {
                SetTutorialVisibility(tutorialVisible, false);
        }

        public void SetTutorialVisibility(bool tutorialVisible, bool popupVisible)
        {
                Finger.SetActive(tutorialVisible);
                TextMain.enabled = tutorialVisible;
                TextIntro.enabled = tutorialVisible;
        }

        public bool IsFrozen()
        {
                return m_bFrozen;
        }

        public void Powerup(PowerupManager.PowerupType type)
        {
                if (SimpleMode)
                {
                        return;
                }

                var init = false;

                switch (type)
                {
                case PowerupManager.PowerupType.Slow:
                        // Each powerup starts its stage only when the counter is exactly at its
                        // slot: Slow at 7, Fast 8, Magnet 9, Wildcard 10, Life 11.
                        init = m_nCorrectSwipes == POWERUP_START + 0;
                        break;
                case PowerupManager.PowerupType.Fast:
                        init = m_nCorrectSwipes == POWERUP_START + 1;
                        break;
                case PowerupManager.PowerupType.Magnet:
                        init = m_nCorrectSwipes == POWERUP_START + 2;
                        break;
                case PowerupManager.PowerupType.Wildcard:
                        init = m_nCorrectSwipes == POWERUP_START + 3;
                        break;
                case PowerupManager.PowerupType.Life:
                        init = m_nCorrectSwipes == POWERUP_START + 4;
                        break;
                default:

                        break;
                }

                if (init)
                {
                        NewHighlightArrow();
                        DelaySwipe();
                        // Advance re-enables swipe advancing and runs CorrectSwipe, but DelaySwipe
                        // has just set the delay timer, so when that delay is positive the call
                        // takes the delay branch.
                        Advance();
                        // The powerup's enum value is used as the index into both the powerup
                        // texts and PowerupIcons.
                        ChangeText(ConstantManager.TUTORIAL_POWERUPS, (int) type, PowerupIcons);
                }

                m_activePowerup = type;

                // Each buyable type is recorded once; the list prevents double counting.
                if (PowerupManager.GetInstance().GetPowerups()[(int) type].IsBuyable() && !m_arrBuyablePowerups.Contains(type))
                {
                        m_arrBuyablePowerups.Add(type);
                        m_nBuyablePowerups++;
                }
        }

        public void Advance()
        {
                if (!m_bAdvanceBySwiping)
                {
                        m_bAdvanceBySwiping = true;
                }

                CorrectSwipe(null);
        }

        /// <summary>
        /// logic is only used at stage 2 to show the score; every other path goes through m_logic.
        /// </summary>
        public void CorrectSwipe(MainLogic logic)
        {
            // if text fade timer is on, stop fade, remove text
            if (m_bMoveTextUp || m_bFadeTextIn || m_bFadeTextOut)
            {
                // An early swipe cuts the intro animation short and puts up the normal tutorial
                // text at once.
                m_bMoveTextUp = m_bFadeTextIn = m_bFadeTextOut = false;
                TextIntro.enabled = false;
                Key.GetComponent<SpriteRenderer>().enabled = false;
                ChangeText();
            }

            m_bFullscreenText = false;

                if (m_fDelayTimer > 0.0f)
                {
                        // While a delay is pending, a swipe only burns down the timer instead of
                        // counting. At 60 fps while frozen the scaled delta is 1/1200, times 60 is
                        // 0.05, divided by 0.05 is 1 unit per swipe. m_bFrozen must be read before
                        // it is cleared on the next line.
                        m_fDelayTimer -= Time.smoothDeltaTime * INTRO_ANIMATION_DURATION / (m_bFrozen ? FREEZE_FACTOR : 1.0f);
                        m_bFrozen = false;
                        m_logic.SetInput(true);

                        return;
                }

                // In stages that wait for a button press, swipes are ignored until Advance turns
                // this back on.
                if (!m_bAdvanceBySwiping)
                {
                        return;
                }

m_nCorrectSwipes++;         

                // A pending wrong-swipe message is replaced even after text changes stop at the
                // powerup stages.
                if (m_bChangeTexts || m_bWrongSwipe)
                {
                        m_bWrongSwipe = false;
                        ChangeText();
                        TextIntro.enabled = false;
                }

                switch (m_nCorrectSwipes)
                {
                case 1:
                        Finger.SetActive(false);
                        // Stage 1 narrows the play area to TOP_Y so the colorblind button shown by
                        // OnGUI has room.
                        ScreenManager.UpperMargin = TOP_Y;
                        m_bShowColorblindButton = true;
                        break;
                case 2:
                        ScreenManager.UpperMargin = 1;
                        m_bShowColorblindButton = false;
                        logic.ShowScore(true);
                        DelaySwipe();

                        if (PlayerPrefs.GetInt("PLAYED_TUTORIAL", 0) == 0)
                        {
                        }
                        break;
                case 3:

                        // Stage 3 jumps the counter to 4 so the Flip text shows, and the next
                        // swipe lands on stage 5.
                        m_nCorrectSwipes++;
                        ChangeText();
                        PowerupManager.GetInstance().InitPowerup(PowerupManager.PowerupType.Flip);
                        DelaySwipe();
                        break;
                case 4:
                        PowerupManager.GetInstance().InitPowerup(PowerupManager.PowerupType.Flip);
                        DelaySwipe();
                        break;
                case 5:
                        PowerupManager.GetInstance().InitPowerup(PowerupManager.PowerupType.RandomColor);
                        DelaySwipe();
                        break;
                case 6:
                        if (PlayerPrefs.GetInt("PLAYED_TUTORIAL", 0) == 0)
                        {
                        }
// Stage 6 halts play with an arrow on the purchase button; progress then waits for an Advance
// call.
m_bFrozen = true;
m_logic.SetInput(false);
m_bAdvanceBySwiping = false;
NewHighlightArrow(s_purchaseHighlightPosition, false);
break;
// Stage 7 points at the slow button; Powerup(Slow) at this count advances it.
case POWERUP_START + 0:

NewHighlightArrow(s_slowHighlightPosition, true);
m_bAdvanceBySwiping = false;
DelaySwipe();
break;
default:
						// With SHORT_TUTORIAL set, the tutorial ends on reaching stage 8.
						if (ConstantManager.SHORT_TUTORIAL && m_nCorrectSwipes == POWERUP_START + 1)
						{
							EndTutorial();
						}

                        // The first two times the counter reaches 10 it is stepped back to 9, so
                        // the wildcard slot arrow only appears on the third arrival.
                        if (m_nCorrectSwipes == POWERUP_START + 3 && m_nMagnetPowerupDelay < 2)
                        {
                                m_nCorrectSwipes--;
                                m_nMagnetPowerupDelay++;
                        }
                        else if (m_nCorrectSwipes > POWERUP_START && (m_nCorrectSwipes - POWERUP_START - 1) < s_powerupHighlightPosition.Length)
                        {
                                NewHighlightArrow(s_powerupHighlightPosition[m_nCorrectSwipes - POWERUP_START - 1], true);

                                m_bChangeTexts = false;

                                m_bFrozen = false;
                                m_logic.SetInput(true);

                                m_bAdvanceBySwiping = false;

                                m_nForcedSwipeCounter = 3;

                                DelaySwipe();
                        }
                        else  if (m_nCorrectSwipes < m_nEndGame && m_nForcedSwipeCounter != 0)
                        {
                                m_nForcedSwipeCounter--;

                            m_bFrozen = false;
                            m_logic.SetInput(true);

                            m_bAdvanceBySwiping = true;

                            NewHighlightArrow();
                        }
                        else
                        {
							EndTutorial();
                        }
                        break;
                }
        }

	    void EndTutorial() {
	    }

        /// <summary>
        /// Arms both the swipe delay and the freeze timer, slows time through Update, blocks input
        /// and dims the screen with a 30% alpha background.
        /// </summary>
        public void DelaySwipe()
        {
                m_fDelayTimer = ConstantManager.TUTORIAL_SWIPE_DELAY;
                m_fFreezeTimer = ConstantManager.TUTORIAL_FREEZE_TIMER;
                m_bFrozen = true;
                m_logic.SetInput(false);

                TextureBackground.enabled = true;
                TextureBackground.color = new Color(TextureBackground.color.r, TextureBackground.color.g, TextureBackground.color.b, 0.3f);
        }

        public void WrongSwipe()
        {
                // The message shows for the first 8 correct swipes, when no text is up, or while a
                // wrong-swipe message is already showing.
                if (m_nCorrectSwipes < 8 || TextMain.text == string.Empty || m_bWrongSwipe)
                {
                        // Messages cycle by modulo; with three messages, the fourth wrong swipe
                        // shows the first one again.
                        TextMain.text = ConstantManager.TUTORIAL_WRONG_SWIPES[m_nWrongSwipes % ConstantManager.TUTORIAL_WRONG_SWIPES.Length].L();
                        // Zero alpha hides the secondary text and icon so only the wrong-swipe
                        // message shows.
                        TextSecondary.color = TextureMain.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);

                        m_bWrongSwipe = true;
                        m_nWrongSwipes++;
                }
        }

        public void Flip()
        {
                // From now on, side-layout text goes to LEFT_X, and the finger moves right to
                // left.
                m_bFlipped = true;

                ChangeText();
        }

        private void ChangeText(string s)
        {
                // Font sizes are tuned for an 800-pixel-tall screen; on a 1600-tall screen the
                // side size 24 becomes 48.
                var ratio = Screen.height / 800.0f;

                // Unlike the array overload, this sets no fade, so the text keeps its current
                // color and alpha.
                TextMain.text = s;

                TextMain.transform.position = new Vector3(m_bFlipped ? LEFT_X : RIGHT_X, MIDDLE_Y);
                TextMain.fontSize = (int) ((m_bFullscreenText ? FULLSCREEN_SIZE : RIGHT_SIZE) * ratio);
                TextIntro.fontSize = TextMain.fontSize;

                TextSecondary.text = string.Empty;
                TextureMain.enabled = false;
        }

        private void ChangeText()
        {
                // Once text changes stop, index 0 is used instead of the swipe count.
                int tutorialIndex = m_bChangeTexts ? m_nCorrectSwipes % ConstantManager.TUTORIAL_CORRECT_SWIPES.Length : 0;

                ChangeText(ConstantManager.TUTORIAL_CORRECT_SWIPES, tutorialIndex, TutorialIcons);
        }

        private void ChangeText(string[][] array, int tutorialIndex, Texture2D[] textureArray)
        {
                var ratio = Screen.height / 800.0f;

                var texts = array[tutorialIndex];

                // Each entry is a localization key pair: main text, then an optional secondary
                // line.
                var mainText = texts[0].L();
                var secondaryText = texts.Length > 1 ? texts[1].L() : string.Empty;

                var color = (m_logic == null) ? ConstantManager.COLORS[0] : m_logic.GetColor();
            // The text starts fully transparent and m_bFadeTextIn lets Update raise the alpha each
            // frame.
            color = new Color(color.r, color.g, color.b, 0.0f);

            m_bFadeTextIn = true;

                TextMain.text = mainText;
                TextMain.color = color;
                // Fullscreen text is centered at DOWN_Y. Side text sits at MIDDLE_Y when alone, or
                // at TOP_Y when a secondary line follows.
                TextMain.transform.position = new Vector3(
                            m_bFullscreenText ? FULLSCREEN_X : (m_bFlipped ? LEFT_X : RIGHT_X),
            m_bFullscreenText ? DOWN_Y : texts.Length == 1 ? MIDDLE_Y : TOP_Y , TextMain.transform.position.z);
                TextMain.fontSize = (int) ((m_bFullscreenText ? FULLSCREEN_SIZE : RIGHT_SIZE) * ratio);
                TextIntro.fontSize = TextMain.fontSize;

                TextSecondary.text = secondaryText;
                TextSecondary.color = color;
                TextSecondary.transform.position = new Vector3(
                            m_bFullscreenText ? FULLSCREEN_X : (m_bFlipped ? LEFT_X : RIGHT_X),
                        TextSecondary.transform.position.y, TextSecondary.transform.position.z);
                TextSecondary.fontSize = (int) ((m_bFullscreenText ? FULLSCREEN_SIZE : RIGHT_SIZE) * ratio);

                // The icon is shown only when the array has an entry at this index; entry 6 is
                // tinted gray instead of taking the text color.
                if (textureArray != null && textureArray.Length > tutorialIndex)
                {
                        TextureMain.enabled = true;
                        TextureMain.texture = textureArray[tutorialIndex];
                        TextureMain.color = (tutorialIndex == 6) ? Color.gray : color;
                        TextureMain.transform.position = new Vector3(
                                m_bFullscreenText ? FULLSCREEN_X : (m_bFlipped ? LEFT_X : RIGHT_X),
                        TextureMain.transform.position.y,
                 TextureMain.transform.position.z);
                }
                else
                {
                        TextureMain.enabled = false;
                }
        }

        /// <summary>
        /// Hands the current main text to TextIntro so Update can move it up and fade it out. The
        /// new text waits in TextMain at zero alpha until the fade-in starts.
        /// </summary>
        public void ChangeIntroText(string text)
        {
            m_bMoveTextUp = true;

            m_strIntroText = text;

            TextIntro.text = TextMain.text;
            TextIntro.color = TextMain.color;
            TextIntro.transform.position = TextMain.transform.position;
            TextIntro.fontSize = TextMain.fontSize;
            TextMain.color = new Color(TextMain.color.r, TextMain.color.g, TextMain.color.b, 0.0f);

            TextMain.text = m_strIntroText;
            TextMain.enabled = false;
        }

        void Update()
        {
                Time.timeScale = m_bFrozen ? FREEZE_FACTOR : 1.0f;

                // Per-frame fade step: 0.04 × (1/60 s) × 60 ≈ 0.04 at 60 fps, so a full fade takes
                // about 25 frames. Dividing by the freeze factor keeps this in real time.
                var alpha = m_fAlpha * Time.smoothDeltaTime * 60.0f / (m_bFrozen ? FREEZE_FACTOR : 1.0f);

                Finger.transform.position += m_vecSpeed * (m_bFlipped ? -1 : 1);
                // The finger sweeps in the swipe direction and jumps back to its start edge once
                // it passes the far edge.
                if (!m_bFlipped && Finger.transform.position.x > ConstantManager.FINGER_MAX_X || m_bFlipped && Finger.transform.position.x < ConstantManager.FINGER_MIN_X)
                {
                        Finger.transform.position = new Vector3(m_bFlipped ? ConstantManager.FINGER_MAX_X : ConstantManager.FINGER_MIN_X, Finger.transform.position.y);
                }

                if (m_bMoveTextUp && m_bFullscreenText)
                {
                    // Eases the intro text from DOWN_Y up to INTRO_Y while the animation timer
                    // runs from 0 to 60.
                    TextIntro.transform.position = new Vector3(TextIntro.transform.position.x,
                            Util.ElasticEaseOut(m_fAnimationTimer, DOWN_Y,  INTRO_Y - DOWN_Y, INTRO_ANIMATION_DURATION));

                    // When the move finishes, the intro text starts fading out and the main text
                    // starts fading in.
                    if (m_fAnimationTimer >= INTRO_ANIMATION_DURATION)
                    {
                        m_bFadeTextIn = true;
                        m_bMoveTextUp = false;
                        m_bFadeTextOut = true;
                    }
                }

                bool fade = false;
                if (m_bFadeTextOut)
                {
                    if (!fade)
                    {
                        TextIntro.color = new Color(TextIntro.color.r, TextIntro.color.g, TextIntro.color.b,
                            TextIntro.color.a - alpha);

                        m_bFadeTextOut = TextIntro.color.a > 0.0f;
                    }
                    else
                    {
                        TextIntro.color = new Color(TextIntro.color.r, TextIntro.color.g, TextIntro.color.b,
                            0.0f);

                        m_bFadeTextOut = false;
                    }
                }

                if (m_bFadeBackgroundOut)
                {
                    if (!fade)
                    {
                        TextureBackground.color = new Color(TextureBackground.color.r, TextureBackground.color.g, TextureBackground.color.b,
                            TextureBackground.color.a - alpha);

                        m_bFadeBackgroundOut = TextureBackground.color.a > 0.0f;
                    }
                    else
                    {
                        TextureBackground.color = new Color(TextureBackground.color.r, TextureBackground.color.g, TextureBackground.color.b,
                            0.0f);

                        m_bFadeBackgroundOut = false;
                    }
                }

                if (m_bFadeTextIn)
                {
                        TextMain.enabled = true;

                        if (!fade)
                        {
                                TextSecondary.color = TextMain.color = new Color(TextMain.color.r, TextMain.color.g, TextMain.color.b, TextMain.color.a + alpha);
                                // The icon's alpha is capped at 0.6, while the text fades to full
                                // opacity.
                                TextureMain.color = new Color(TextureMain.color.r, TextureMain.color.g, TextureMain.color.b, Mathf.Clamp(TextureMain.color.a + alpha, 0.0f, 0.6f));

                                m_bFadeTextIn = TextMain.color.a < 1.0f;
                        }
                        else
                        {
                                TextSecondary.color = TextMain.color = new Color(TextMain.color.r, TextMain.color.g, TextMain.color.b, 1.0f);
                                TextureMain.color = new Color(TextureMain.color.r, TextureMain.color.g, TextureMain.color.b, 0.6f);
                        }
                }

                if (!SimpleMode)
                {
                        // Every 120 timer units the next intro key is taken. Reaching the final
                        // entry fades the background and restores input instead of showing text.
                        if (m_fAnimationTimer >= 120.0f && m_nIntroText < ConstantManager.TUTORIAL_INTRO.Length)
                        {
                                m_fAnimationTimer = 0;
                                var key = ConstantManager.TUTORIAL_INTRO[m_nIntroText];
                                m_nIntroText++;
                                if (m_nIntroText == ConstantManager.TUTORIAL_INTRO.Length)
                                {
                                    // fade background out

                                        m_bFadeBackgroundOut = true;
                                    m_logic.SetInput(true);
                                }
                                else
                                {
                                        ChangeIntroText(key.L());
                                }
                        }
                        else
                        {
                                // Capped at 1 unit per frame, so a long frame cannot skip part of
                                // the animation.
                                m_fAnimationTimer += Mathf.Clamp(Time.smoothDeltaTime * INTRO_ANIMATION_DURATION / (m_bFrozen ? FREEZE_FACTOR : 1.0f), 0.0f, 1.0f);
                        }
                }

                // Once the active powerup stops being visible, the tutorial text returns, except
                // after Slow and Life.
                if (m_activePowerup != PowerupManager.PowerupType.None && !PowerupManager.GetInstance().GetPowerups()[(int) m_activePowerup].IsVisible())
                {
                        if (m_activePowerup != PowerupManager.PowerupType.Slow && m_activePowerup != PowerupManager.PowerupType.Life)
                        {
                                ChangeText();
                        }

                        m_activePowerup = PowerupManager.PowerupType.None;
                }

                if (m_fFreezeTimer > 0.0f)
                {

                        // The freeze timer counts down in real time at most 1 unit per frame. When
                        // it crosses zero, play resumes, the background hides and a swipe-again
                        // prompt appears.
                        m_fFreezeTimer -= Mathf.Clamp(Time.smoothDeltaTime * INTRO_ANIMATION_DURATION / (m_bFrozen ? FREEZE_FACTOR : 1.0f), 0.0f, 1.0f);
                        if (m_fFreezeTimer <= 0.0f)
                        {
                            m_fFreezeTimer--;
                            m_bFrozen = false;
                            m_logic.SetInput(true);

                            TextureBackground.enabled = false;

                                ChangeText("TXT_SWIPEAGAIN".L());

                        }
                }
        }

        public void OnGUI()
        {
                if (m_bShowColorblindButton)
                {
                        GUI.skin = ScreenManager.GetInstance().GetDefaultSkin();
                        GUIStyle tutorialButtonStyle = GUI.skin.GetStyle("ColorblindStyle");
                        // The font scales from a 480-pixel-wide reference; a 960-wide screen gets
                        // size 36.
                        tutorialButtonStyle.fontSize = (int)(18.0f * Screen.width / 480);
                        GUI.backgroundColor = ConstantManager.COLORS[2];

                        // The button bobs vertically by 0.5% of screen height, following
                        // sin(10·time).
                        Rect newRect = new Rect(m_colorblindRect.x, m_colorblindRect.y + Screen.height * 0.005f * Mathf.Sin(10 * Time.time),
                                                                                                        m_colorblindRect.width, m_colorblindRect.height);

                        if (UserManager.ColorblindMode)
                        {
                                GUI.backgroundColor = ConstantManager.COLORS[3];
                        }

                        if (GUI.Button(newRect, new GUIContent((UserManager.ColorblindMode ? "TXT_TUTORIAL_COLORBLINDON" : "TXT_TUTORIAL_COLORBLINDOFF").L(), PowerupIcons[0]), tutorialButtonStyle))
                        {
                                // Switches the user setting and applies it to the MainLogic in the
                                // scene, if there is one.
                                UserManager.SwitchColorblind();

                                var logic = FindObjectOfType(typeof(MainLogic)) as MainLogic;
                                if (logic != null)
                                {
                                        logic.SwitchColorblind();
                                        logic.SetFlashing();
                                }
                        }
                }
        }

  private void NewHighlightArrow()
  {
    if(m_notificationArrow != null)
    {
      // The arrow is destroyed immediately so a replacement can be created in the same frame.
      DestroyImmediate(m_notificationArrow.gameObject);
    }

    m_notificationArrow = null;
  }

  private void NewHighlightArrow(Vector2 position, bool flip)
  {

    NewHighlightArrow();

m_nArrowIndex++;	
    
    m_notificationArrow = ((GameObject)Instantiate(NotificationArrowTemplate, Vector3.one, Quaternion.identity)).GetComponent<NotificationArrow>();
    // The first arrow gets no label; later ones are labeled with their number, such as "1" or "2".
    m_notificationArrow.Init(flip, position, m_nArrowIndex > 0 ? (string.Empty + m_nArrowIndex) : string.Empty);

  }
}
