/*
 * Shows the in-game score, timer and challenge flags as a heads-up overlay. The overlay fades in
 * by itself and fades out once AnimateOut is called. Callers push values through UpdateScore and
 * UpdateTime. UpdateScore only sets a target; Update then moves the shown number one step per
 * frame toward it and plays an elastic squash-and-stretch on the text once the count lands.
 * Mirrored layouts are picked from a static flip flag that Flip toggles and the animation methods
 * read, so every instance of this class sees the same state. StoreScore folds the score into
 * averages kept in PlayerPrefs, reports it to Social and a leaderboard URL, and updates
 * achievement counters.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ScoreOverlay : BaseOverlay {
    
    /// <summary>
    /// Base size that the score font shrinks from once the shown score passes 999, scaled by its
    /// digit count.
    /// </summary>
    const int START_FONT_SIZE = 200;

    const float TIME_VERTICAL_OFFSET = 2.3f;
    const float SCORE_VERTICAL_OFFSET = 2.3f;
    
    
    public TextMesh ScoreText;
    public TextMesh TimeText;
    public TextMesh TimeLeftText;
    public TextMesh ReversedText;
    public GameObject StopwatchTexture;
    public SpriteRenderer ScoreBackground;
    
    /// <summary>
    /// Running blend of finished scores, kept as a static so it survives from one overlay instance
    /// to the next; StoreScore halves it toward each new score.
    /// </summary>
    public static int SessionAverage = 0;
    
    /// <summary>
    /// Home positions of the score text: x = 2.2 normally and -2.2 when flipped, at z = 20.
    /// </summary>
    private static Vector3 s_positionNotFlipped = new Vector3(2.2f, SCORE_VERTICAL_OFFSET, 20);
    private static Vector3 s_positionFlipped = new Vector3(-2.2f, SCORE_VERTICAL_OFFSET, 20);

    /// <summary>
    /// The timer sits 0.075 above the shared vertical offset, so it is slightly higher than the
    /// time-left label.
    /// </summary>
    private static Vector3 s_timePositionNotFlipped = new Vector3(1f, TIME_VERTICAL_OFFSET + 0.075f, 20);
    private static Vector3 s_timePositionFlipped = new Vector3(-1f, TIME_VERTICAL_OFFSET + 0.075f, 20);

    private static Vector3 s_timeLeftPositionNotFlipped = new Vector3(1.2f, TIME_VERTICAL_OFFSET, 20);
	private static Vector3 s_timeLeftPositionFlipped = new Vector3(-1.2f, TIME_VERTICAL_OFFSET , 20);

    /// <summary>
    /// Off-side targets 1.8 beyond each home position, used by the sliding animation in
    /// IncrementScorePosition.
    /// </summary>
    private static Vector3 s_positionRight = new Vector3(2.2f + 1.8f, SCORE_VERTICAL_OFFSET, 20);
    private static Vector3 s_positionLeft = new Vector3(-2.2f - 1.8f, SCORE_VERTICAL_OFFSET, 20);
    
    /// <summary>
    /// Euler increment that IncrementScoreRotation adds to the text rotation on each step.
    /// </summary>
    private static Vector3 s_rotationStep = new Vector3(0.0005f, 0, 0);
    
    /// <summary>
    /// Peak squash/stretch for the elastic animation: x goes toward 0.5 and y toward 1.5 while z
    /// stays at 1.
    /// </summary>
    private static Vector3 s_scaleDistort = new Vector3(0.5f, 1.5f, 1);
    
    /// <summary>
    /// Per-frame scratch values, rewritten by the animation methods before each use.
    /// </summary>
    private static Vector3 s_newPosition;
    private static Vector3 s_newRotation;
    private static Vector3 s_newScale;
    
    /// <summary>
    /// Step length and frame counts that the animation methods overwrite every frame before they
    /// read them.
    /// </summary>
    private static float s_fMotionStep = 0.5f;
    private static int s_nTimer = 40;
    private static int s_nHalfTimer = 20;
    
    /// <summary>
    /// Shared mirror state; s_bFlipChange is set by Flip and cleared by the next animation start.
    /// </summary>
    private static bool s_bFlipped = false;
    private static bool s_bFlipChange = false;
    
    /// <summary>
    /// Set by Update after each one-unit step of the shown score, so the next animation call
    /// restarts its frame timer.
    /// </summary>
    private bool m_bInitIncrement = false;
    
    private bool m_bMoreCoinsButtonPressed = false;
    
    private bool m_bFlagsDrawn = false;
    
    /// <summary>
    /// Last time value, kept so that Flip can lay the timer out again on the new side.
    /// </summary>
    private int m_nTime;
    
    private int m_nTimer = 0;
    private int m_nHalfTimer = 0;
    /// <summary>
    /// m_nUpdatedScore is the target score from UpdateScore; m_nTrackingScore is the value shown,
    /// which Update moves one unit per step toward the target.
    /// </summary>
    private int m_nUpdatedScore = 0;
    private int m_nTrackingScore = 0;
    private int m_nFontSize = START_FONT_SIZE;

    private MainLogic m_mainLogic;

    private Vector3 m_Position;
    
    private MeshRenderer m_scoreRenderer;
    private MeshRenderer m_timeRenderer;
    private MeshRenderer m_timeLeftRenderer;
    private SpriteRenderer m_stopwatchRenderer;

    private List<SpriteRenderer> m_arrFlags;
    
    /// <summary>
    /// Starts with every text and sprite hidden and fully transparent, so the first Update frames
    /// can fade them in.
    /// </summary>
    void Awake() {
        m_scoreRenderer = ScoreText.GetComponent<MeshRenderer>();
        m_timeRenderer = TimeText.GetComponent<MeshRenderer>();
        m_timeLeftRenderer = TimeLeftText.GetComponent<MeshRenderer>();
        m_stopwatchRenderer = StopwatchTexture.GetComponent<SpriteRenderer>();
        
        m_scoreRenderer.enabled = false;
        m_timeRenderer.enabled = false;
        m_timeLeftRenderer.enabled = false;
        m_stopwatchRenderer.enabled = false;

        // Used only for its flip state, tint color and current score; when it is null the overlay
        // falls back to the first entry of ConstantManager.COLORS.
        m_mainLogic = GameObject.Find("MainGame").GetComponent<MainLogic>();

        m_nTimer = 0;

        m_nFontSize = START_FONT_SIZE;
        
        if(m_mainLogic != null)
            s_bFlipped = m_mainLogic.GetFlipped();
            
        // Font sizes come out as 180 for the score, 90 for the time and 45 for the time-left
        // label.
        ScoreText.fontSize = TimeLeftText.fontSize = TimeText.fontSize = 180;
        
        //draw time with a smaller font
        TimeText.fontSize/=2;
        TimeLeftText.fontSize/=4;
        
        ScoreText.text = TimeText.text = string.Empty;
        
        // Tints all the texts and the stopwatch with the game color before the next statement
        // clears their alpha.
        m_stopwatchRenderer.color = ScoreText.color = TimeText.color = TimeLeftText.color = m_stopwatchRenderer.color = m_mainLogic == null ? ConstantManager.COLORS[0] : m_mainLogic.GetColor();
        
        ScoreText.transform.position = s_positionNotFlipped;
        
        //transparent versions to fade into and out of
        ReversedText.color = ScoreBackground.color = TimeText.color = ScoreText.color = TimeText.color = new Color(TimeText.color.r, TimeText.color.g, TimeText.color.b, 0);
        
        ReversedText.renderer.enabled = false;
         
        // The time-left label starts white and hidden; DrawFlags shows it when a challenge has an
        // age bracket.
        TimeLeftText.color = Color.white;
        TimeLeftText.renderer.enabled = false;
        
        // Order 1000 keeps the texts and the stopwatch above the background (order 1) and above
        // the flags (order 2).
        m_stopwatchRenderer.sortingOrder = TimeText.renderer.sortingOrder = ScoreText.renderer.sortingOrder = ReversedText.renderer.sortingOrder = 1000;
        
        //for fade in/out
        ScoreBackground.enabled = true;
        // The background is centered horizontally, 0.1 above the score line.
        ScoreBackground.transform.position = new Vector3(0f, s_positionNotFlipped.y + 0.1f, 0);
        ScoreBackground.sortingOrder = 1;
    }
    
    public void Update() {
        // While a popup is open, all fades, flag pulses and score counting pause.
        if(PopupManager.IsShowing())
            return;
        
        //animate in, though we override the alpha for the background
        if(ScoreBackground.color.a < 1 && !m_bAnimatingOut) {
            ReversedText.color = ScoreBackground.color = new Color(ScoreBackground.color.r, ScoreBackground.color.g, ScoreBackground.color.b, ScoreBackground.color.a + 0.02f);
            TimeText.color = TimeLeftText.color = ScoreText.color = m_stopwatchRenderer.color = TimeLeftText.color = new Color(ScoreText.color.r, ScoreText.color.g, ScoreText.color.b, ScoreText.color.a + 0.02f);
        }
        
        //animate out
        if(ScoreBackground.color.a > 0 && m_bAnimatingOut) {
            ReversedText.color = ScoreBackground.color = new Color(ScoreBackground.color.r, ScoreBackground.color.g, ScoreBackground.color.b, ScoreBackground.color.a - 0.02f);
            TimeText.color = TimeLeftText.color = ScoreText.color = m_stopwatchRenderer.color = TimeLeftText.color = new Color(ScoreText.color.r, ScoreText.color.g, ScoreText.color.b, ScoreText.color.a - 0.02f);
        }
        
        //flag overlays animation and color match
        if(m_arrFlags != null && m_arrFlags.Count > 0) {
            foreach(SpriteRenderer flag in m_arrFlags) {
                if(flag == null)
                    continue;
                    
                //heartbeat when close to losing
                if(MainLogic.ChallengeData != null && MainLogic.ChallengeData.Index == 1 && m_mainLogic.GetScore() > 22) {
                    flag.transform.localScale = Vector2.one * (0.65f + Mathf.PingPong(Time.time/3, 0.2f));
                } else {
                    flag.transform.localScale = Vector3.one * 0.6f;
                }

                // Flags fade with the rest of the overlay, always in white, so they keep their
                // texture colors.
                if(flag.color.a > 0 && m_bAnimatingOut) {
                    flag.color = new Color(1, 1, 1, flag.color.a - 0.02f);
                }

                if(flag.color.a < 1 && !m_bAnimatingOut) {
                    flag.color = new Color(1, 1, 1, flag.color.a + 0.02f);
                }
            }
        }

        // The elastic animation returns true while it is still playing; the shown score only steps
        // again after it finishes.
        bool bIsInMotion = IncrementScoreElastic();
        
        // Steps the shown score by one toward the target. For example, a target of 7 with 4 shown
        // passes through 5, 6 and 7 on later frames, and each step restarts the animation timer.
        if(!bIsInMotion && m_nUpdatedScore != m_nTrackingScore) {
            m_nTrackingScore += (int)Mathf.Sign(m_nUpdatedScore - m_nTrackingScore);
            m_bInitIncrement = true;
        }
    }
    
    /// <summary>
    /// Toggles the static side flag; the score text moves to its new side on the next animation
    /// frame.
    /// </summary>
    public void Flip() {
        s_bFlipped = !s_bFlipped;
        s_bFlipChange = true;
        
        //reset the time position so it doesn't move if it is currently showing anim updates
        if(m_timeRenderer.enabled)
            UpdateTime(m_nTime);
    }

    /// <summary>
    /// Places the timer and the stopwatch at the side's time position, nudged (0.02, -0.02) and (0,
    /// 0.04) apart, and shows them together with the time-left label.
    /// </summary>
    public void UpdateTime(int time) {
        m_nTime = time;

        TimeText.transform.position = (s_bFlipped ? s_timePositionFlipped : s_timePositionNotFlipped) + new Vector3(0.02f, -0.02f, 0);
        TimeText.text = time.ToString();

        m_stopwatchRenderer.transform.position = (s_bFlipped ? s_timePositionFlipped : s_timePositionNotFlipped) + new Vector3(0, 0.04f, 0);
        
        m_timeRenderer.enabled = true;
        m_timeLeftRenderer.enabled = true;
        m_stopwatchRenderer.enabled = true;
    }
    
    /// <summary>
    /// Either argument may be null to leave that part unchanged. Any call, even one with both
    /// arguments null, shows the score renderer.
    /// </summary>
    public void UpdateScore(int? score, Color? color) {
        if(score != null) {
            m_nUpdatedScore = score.Value;
            // While the shown score is 0, a new score is shown directly instead of being counted
            // up from zero.
            if(m_nTrackingScore == 0) {
                m_nTrackingScore = m_nUpdatedScore;
            }
        }
        
        if(color != null) {
            // The passed color carries its own alpha, which replaces the faded alpha that Update
            // is adjusting.
            TimeText.color = TimeLeftText.color = ScoreText.color = (Color)color;
            
            if(m_stopwatchRenderer != null)
                m_stopwatchRenderer.color = (Color) color;
        }
        
        if(m_scoreRenderer != null)
            m_scoreRenderer.enabled = true;
    }
    
    /// <summary>
    /// The first integer score also builds the challenge flags; m_bFlagsDrawn stops any later call
    /// from building them again.
    /// </summary>
    public void UpdateScore(int score) {
        UpdateScore(score, null);
        
        //we want to do this only once, but UpdateScore is probably not the best place/name for this
        //flags = challenges flags for now
        if(!m_bFlagsDrawn) {
            DrawFlags();
        }
    }
    
    public void UpdateScore(Color color) {
        UpdateScore(null, color);
    }
    
    /**
     * not used, but we can keep it for now
     */
    private bool IncrementScoreSimple() {
        // Puts the text at the home position and writes the number once per step, then reports no
        // motion, so Update steps the score on every frame.
        if(m_bInitIncrement) {
            m_Position = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
            ScoreText.transform.position = m_Position;
            ScoreText.text = m_nTrackingScore <= 0 ? string.Empty : m_nTrackingScore.ToString();
            m_bInitIncrement = false;
        }
        return false;
    }
    
    /// <summary>
    /// Slides the text out toward the off-side position, swaps in the new number on the far side,
    /// then slides it back home. It runs 20 frames at 0.5 units per step when this is the last
    /// step, and 6 frames at 1 unit otherwise.
    /// </summary>
    private bool IncrementScorePosition() {
        int scoreDifference = m_nUpdatedScore - m_nTrackingScore;
        
        s_fMotionStep = scoreDifference == 0 ? 0.5f : 1f;
        s_nTimer = scoreDifference == 0 ? 20 : 6;
        s_nHalfTimer = scoreDifference == 0 ? 10 : 3;
        
        // Shrinks the font only at exactly 999: 200 / (3 * 0.35) gives a size of 190.
        if(m_nTrackingScore == 999) {
            m_nFontSize = (int)(START_FONT_SIZE / (m_nTrackingScore.ToString().Length * 0.35f));
            ScoreText.fontSize = m_nFontSize;
        }
        
        if(m_bInitIncrement) {
            m_Position = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
            // After a flip the timer starts at its midpoint, which skips the slide-out and plays
            // only the swap and the return.
            m_nTimer = s_bFlipChange ? s_nHalfTimer : s_nTimer;
            m_nHalfTimer = s_nHalfTimer;
            m_bInitIncrement = false;
            
            if(s_bFlipChange) {
                s_bFlipChange = false;
            }
        }
        
        s_newPosition = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;

        if(m_nTimer > m_nHalfTimer) {
            s_newPosition = Vector3.MoveTowards(ScoreText.transform.position, s_bFlipped ? s_positionLeft : s_positionRight, s_fMotionStep);
            m_nTimer--;
        } else if(m_nTimer == m_nHalfTimer) {
            ScoreText.text = m_nTrackingScore <= 0 ? string.Empty : m_nTrackingScore.ToString();
            s_newPosition = s_bFlipped ? s_positionRight : s_positionLeft;
            m_nTimer--;
        } else if(m_nTimer > 0) {
            
            s_newPosition = Vector3.MoveTowards(ScoreText.transform.position, s_bFlipped ? s_positionFlipped : s_positionNotFlipped, s_fMotionStep);

            m_nTimer--;
        }
        
        // A shown score of 0 stays parked at the left off-side position.
        ScoreText.transform.position = m_nTrackingScore == 0 ? s_positionLeft : s_newPosition;
        
        return m_nTimer > 0;
    }
    
    /// <summary>
    /// Same timing as the sliding variant, but the text stays at its home position and rotates by
    /// the growing step, then snaps back to no rotation when the timer runs out.
    /// </summary>
    private bool IncrementScoreRotation() {
        int offset = Mathf.Abs(m_nUpdatedScore - m_nTrackingScore);

        s_nTimer = offset == 0 ? 20 : 6;
        s_nHalfTimer = offset == 0 ? 10 : 3;
        
		if(m_nTrackingScore > 999) {
			m_nFontSize = (int)(START_FONT_SIZE / (m_nTrackingScore.ToString().Length * 0.35f));
			ScoreText.fontSize = m_nFontSize;
		}

        if(m_bInitIncrement) {
            m_Position = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
            m_nTimer = s_bFlipChange ? s_nHalfTimer : s_nTimer;
            m_nHalfTimer = s_nHalfTimer;
            m_bInitIncrement = false;
            
            if(s_bFlipChange) {
                s_bFlipChange = false;
            }
        }
        
        s_newPosition = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
        s_newRotation = ScoreText.transform.rotation.eulerAngles;
        
        if(m_nTimer > m_nHalfTimer) {
            s_newPosition = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
            // s_newRotation starts from the current Euler angles, and Rotate applies it on top of
            // the current rotation, so the turn compounds from frame to frame.
            s_newRotation = s_newRotation + s_rotationStep;
            m_nTimer--;
        } else if(m_nTimer == m_nHalfTimer) {
            ScoreText.text = m_nTrackingScore <= 0 ? string.Empty : m_nTrackingScore.ToString();
            m_nTimer--;
        } else if(m_nTimer > 0) {
            s_newPosition = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
            s_newRotation = s_newRotation + s_rotationStep;
            m_nTimer--;
        }
        
        if(m_nTimer <= 0) {
            ScoreText.transform.rotation = Quaternion.identity;
            s_newRotation = new Vector3(0, 0, 0);
        }
        
        ScoreText.transform.position = s_newPosition;
        ScoreText.transform.Rotate(s_newRotation);
        
        return m_nTimer > 0;
    }
    
    /// <summary>
    /// Runs a fixed 25-frame squash-and-stretch: 13 frames ease toward the distorted scale, the new
    /// number is written at frame 12, and 11 frames ease back.
    /// </summary>
    private bool IncrementScoreElastic() {
        int offset = Mathf.Abs(m_nUpdatedScore - m_nTrackingScore);

        s_nTimer = 25;
        s_nHalfTimer = 12;
        
		// For example, 1000 has 4 digits, so the size is 200 / 1.4 = 142; 5 digits give 114.
		if(m_nTrackingScore > 999) {
			m_nFontSize = (int)(START_FONT_SIZE / (m_nTrackingScore.ToString().Length * 0.35f));
			ScoreText.fontSize = m_nFontSize;
		}

        if(m_bInitIncrement) {
            m_Position = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
            m_nTimer = s_nTimer;
            m_nHalfTimer = s_nHalfTimer;
            m_bInitIncrement = false;
            
            if(s_bFlipChange) {
                s_bFlipChange = false;
            }
        }

        // While the shown score still differs from the target, the timer is cleared and the number
        // is written at once, so intermediate steps skip the animation and only the final value
        // bounces. This branch writes 0 as "0", while the later branches write nothing for 0.
        if(offset > 0) {
            m_nTimer = 0;
            ScoreText.text = m_nTrackingScore < 0 ? string.Empty : m_nTrackingScore.ToString();
        }
        
        s_newPosition = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
        s_newScale = ScoreText.transform.localScale;
        
        if(m_nTimer > s_nHalfTimer) {
            s_newPosition = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
            // The elapsed frames s_nTimer - m_nTimer run from 0 to 12, with a start of 1 and a
            // change of -0.5 in x and +0.5 in y over a 25-frame duration.
            s_newScale = new Vector3(Util.ElasticEaseIn(s_nTimer - m_nTimer, 1, s_scaleDistort.x - 1, s_nTimer), Util.ElasticEaseIn(s_nTimer - m_nTimer, 1, s_scaleDistort.y - 1, s_nTimer), 1);
            
            m_nTimer--;
        } else if(m_nTimer == m_nHalfTimer) {
            ScoreText.text = m_nTrackingScore <= 0 ? string.Empty : m_nTrackingScore.ToString();
            m_nTimer--;
        } else if(m_nTimer > 0) {
            s_newPosition = s_bFlipped ? s_positionFlipped : s_positionNotFlipped;
            // Frames 1 to 11 ease from the distorted scale back toward 1, again over a 25-frame
            // duration.
            s_newScale = new Vector3(Util.ElasticEaseOut(s_nHalfTimer - m_nTimer, s_scaleDistort.x, 1 - s_scaleDistort.x, s_nTimer), Util.ElasticEaseOut(s_nHalfTimer - m_nTimer, s_scaleDistort.y, 1 - s_scaleDistort.y, s_nTimer), 1);
            m_nTimer--;
        } else {
            // Once the timer is spent, the scale stays at exactly one.
            s_newScale = Vector3.one;
        }

        ScoreText.transform.position = s_newPosition;
        ScoreText.transform.localScale = s_newScale;
        
        return m_nTimer > 0;
    }
    
    public void StoreScore() {
        // Averages by halving, except on the first store: with an average of 10, a score of 20
        // gives 30, then 15; with an average of 0, a score of 20 stays 20. A score of 0 halves a
        // nonzero average.
        SessionAverage += m_nUpdatedScore;        
        if(SessionAverage != m_nUpdatedScore)
            SessionAverage /= 2;
            
        // TOTAL_SCORE is blended the same way, so it holds a running halfway average rather than a
        // sum.
        int totalScore = PlayerPrefs.GetInt("TOTAL_SCORE", 0);
        totalScore += m_nUpdatedScore;
        
        if(totalScore != m_nUpdatedScore) {
            totalScore /= 2;
        }
        PlayerPrefs.SetInt("TOTAL_SCORE", totalScore);
        
        int maxScore = PlayerPrefs.GetInt("MAX_SCORE", 0);
        
        // MAX_SCORE is written only when the new score beats it.
        if(maxScore < m_nUpdatedScore)
            PlayerPrefs.SetInt("MAX_SCORE", m_nUpdatedScore);
            
        if(MainLogic.ChallengeData == null && m_bMoreCoinsButtonPressed) {
            m_bMoreCoinsButtonPressed = false;
        }

        // In multiplayer the WINS count goes to the multiplayer board; otherwise
        // UserManager.LastScore goes to the single-player board.
        if(Social.localUser.authenticated) {
            Social.ReportScore(MainLogic.CurrentState == MainLogic.GameState.MultiPlayer ? PlayerPrefs.GetInt("WINS") : UserManager.LastScore, MainLogic.CurrentState == MainLogic.GameState.MultiPlayer ? ConstantManager.LEADERBOARD_MULTIPLAYER_ID : ConstantManager.LEADERBOARD_SINGLEPLAYER_ID, null);
        }
        // Publishes the same value to the leaderboard path, with the escaped id and name, plus
        // multiplayer=1 or 0. The request goes out whether or not the Social user is signed in.
        ConnectionManager.GetInstance().GetFile(ConstantManager.LEADERBOARD_PUBLISH_PATH + "?id=" + WWW.EscapeURL(PlayerPrefs.GetString("UNIQUE_ID")) + "&name=" + WWW.EscapeURL(PlayerPrefs.GetString("ONLINE_NAME")) +
            "&score=" + (MainLogic.CurrentState == MainLogic.GameState.MultiPlayer ? PlayerPrefs.GetInt("WINS") : UserManager.LastScore) + "&multiplayer=" + (MainLogic.CurrentState == MainLogic.GameState.MultiPlayer ? 1 : 0));
        
        // A last score of 0 leaves all achievement counters unchanged.
        if(UserManager.LastScore == 0)
            return;

        if(MainLogic.CurrentState == MainLogic.GameState.MultiPlayer) {
            // A result at or above MP_TARGET counts as a win and extends the streak; anything
            // lower resets the streak to 0.
            if(UserManager.LastScore >= ConstantManager.MP_TARGET) {
                AchievementManager.GetInstance().Track("MP_WINS", 1, AchievementManager.TargetType.Increment);
                AchievementManager.GetInstance().Track("MP_CONSECUTIVE_WINS", 1, AchievementManager.TargetType.Increment);
            } else {
                AchievementManager.GetInstance().Track("MP_CONSECUTIVE_WINS", 0, AchievementManager.TargetType.Overwrite);
            }
        } else {
            AchievementManager.GetInstance().Track("SCORE_CURRENT", UserManager.LastScore, AchievementManager.TargetType.Overwrite);
            
            // This check has to run before SCORE_HIGH is raised below; otherwise a new high would
            // never be greater than the stored one.
            if(AchievementManager.GetInstance().Get("SCORE_HIGH") < UserManager.LastScore) {
                //we got a new high, update consecutive count
                AchievementManager.GetInstance().Track("SCORE_CONSECUTIVE_HIGH", 1, AchievementManager.TargetType.Increment);
            }
            
            AchievementManager.GetInstance().Track("SCORE_HIGH", UserManager.LastScore, AchievementManager.TargetType.IfLarger);
            
            //track high score acchievement if we did not buy powerups
            if(AchievementManager.GetInstance().Get("PW_BOUGHT_GAME") <= 0) {
                // Counts toward the no-powerups high only while PW_BOUGHT_GAME is 0 or less.
                AchievementManager.GetInstance().Track("SCORE_HIGH_NOPOWERUPS", UserManager.LastScore, AchievementManager.TargetType.IfLarger);
            }     
        }
    }
    
    public void SetMoreCoinsButtonPressed() {
        m_bMoreCoinsButtonPressed = true;
    }
    
    //we are drawing challenges flags in the overlay
    public void DrawFlags() {
        // Counts slots from the stopwatch leftward, 0.8 units apart, starting at x = 2.3 and y =
        // 1.4; a flag whose texture is missing still uses up its slot.
        int anchorCounter = 0;
        m_bFlagsDrawn = true;
        
        // Reverse-psychology challenges also show ReversedText, which fades along with the
        // background.
        if(MainLogic.ChallengeData != null && MainLogic.ChallengeData.ReversePsychology) {
            ReversedText.renderer.enabled = true;
        }

        m_arrFlags = new List<SpriteRenderer>();

        // One flag is added per mask entry, plus an "age" flag when the challenge has an age
        // bracket.
        if(MainLogic.ChallengeData != null && MainLogic.ChallengeData.Mask != null) {
            List<string> contents = new List<string>();
            contents.AddRange(MainLogic.ChallengeData.Mask);
            
            if(MainLogic.ChallengeData.AgeBracket != null)
                contents.Add("age");
            
            foreach(string content in contents) {
                float xOff = - anchorCounter * 0.8f;
                float yOff = 0f;
                
                Texture2D texture = SkinManager.GetTexture("flag_" + content);
                
                if(texture != null) {
                    GameObject flag = new GameObject("flag_" + content);
                    SpriteRenderer renderer = flag.AddComponent<SpriteRenderer>();
                    renderer.sprite = texture.ToSprite();
                    // Flags start transparent and at sorting order 2; Update fades them in and
                    // scales them.
                    renderer.color = new Color(1,1,1,0);
                    
                    renderer.sortingOrder = ScoreBackground.sortingOrder + 1;

                    //place the flag next to the stopwatch
                    flag.transform.position = new Vector3(s_timePositionNotFlipped.x + 1.3f, TIME_VERTICAL_OFFSET - 0.9f, 0) + new Vector3(xOff, yOff, 0);
                    flag.transform.localScale = Vector3.one * 0.6f;

                    m_arrFlags.Add(renderer);

                    //special case: age
                    if(content == "age") {
                        // The age flag reuses the time-left text as its label, placed on the flag.
                        // For example, [25,34] shows "25-34", [18,25] shows "< 25" and [40,90]
                        // shows "40+".
                        TimeLeftText.transform.position = flag.transform.position;
                        string res = MainLogic.ChallengeData.AgeBracket[0] + "-" + MainLogic.ChallengeData.AgeBracket[1];
                        
                        if(MainLogic.ChallengeData.AgeBracket[0] == 18) {
                            res = "< " + MainLogic.ChallengeData.AgeBracket[1];
                        } else if(MainLogic.ChallengeData.AgeBracket[1] == 90) {
                            res = MainLogic.ChallengeData.AgeBracket[0] + "+";
                        }
                        
                        TimeLeftText.text = res;
                        TimeLeftText.fontSize = 40;
                        TimeLeftText.renderer.enabled = true; 
                        // Sorting order 3 keeps the label just above its flag.
                        TimeLeftText.renderer.sortingOrder = renderer.sortingOrder + 1;
                    }
                }
                
                anchorCounter ++;
            }
        }
    }
    
    /// <summary>
    /// Update reads this flag and fades the texts, background and flags out at 0.02 alpha per
    /// frame.
    /// </summary>
    public void AnimateOut() {
        m_bAnimatingOut = true;
    }
}
