/*
 * Draws a bottom toolbar with powerup buttons during single-player or multiplayer play, and
 * otherwise a settings button and social login buttons. Start keeps the buyable powerups and lays
 * out the cells. ScreenResized builds two rows of five square cells, one counted from the left
 * edge and one from the right edge. Update runs the base animation, then picks the state that
 * OnGUI draws from. While input is allowed, Update also fires powerups on number keys 1 to 5.
 * OnLevelWasLoaded refreshes whether the settings and social buttons may appear.
 */
using UnityEngine;
using S = MainLogic.GameState;
using System.Collections.Generic;

public class ToolOverlay : BaseOverlay {
    private MainLogic.GameState m_currentState;
    private MainLogic.GameState m_nextState;
    
    private List<GamePowerup> m_arrGamePowerups;

    /// <summary>
    /// Left cells run inward from the left edge and right cells run inward from the right edge;
    /// m_arrAllButtons is the left cells followed by the right cells.
    /// </summary>
    private Persistent<Rect>[] m_arrLeftButtons;
    private Persistent<Rect>[] m_arrRightButtons;
    private Persistent<Rect>[] m_arrAllButtons;
    
    /// <summary>
    /// Holds each cell's top edge, interleaved left and right per column; every entry is the same
    /// row top, so the order does not matter.
    /// </summary>
    private float[] m_arrAllOffsets;

    private bool m_bTutorialMode;
    private int m_nButtonsShown;
    private bool m_bSettingsButton;
    
    private bool m_bStylesSet;
    
    private GUIStyle m_SettingsStyle;
    private GUIStyle m_FacebookStyle;
    private GUIStyle m_GoogleStyle;
    
    private Dictionary<KeyCode, PowerupManager.PowerupType> m_arrKeyMap;
    private bool m_bConnected = true;
    private bool m_bPlaying;
    
    public ToolOverlay() {
        m_currentState = S.None;
        m_nextState = S.None;
        // Only read in tutorial mode, where -1 breaks the draw loop at i = 0 and hides every
        // powerup until SetTutorial sets a count.
        m_nButtonsShown = -1;
        
        m_bSettingsButton = true;
        
        //always 5 buttons
        m_arrKeyMap = new Dictionary<KeyCode, PowerupManager.PowerupType>() {
            {KeyCode.Alpha1, PowerupManager.PowerupType.Slow},
            {KeyCode.Alpha2, PowerupManager.PowerupType.Fast},
            {KeyCode.Alpha3, PowerupManager.PowerupType.Magnet},
            {KeyCode.Alpha4, PowerupManager.PowerupType.Wildcard},
            {KeyCode.Alpha5, PowerupManager.PowerupType.Life},
        };
        
    }
    
    public override void Start() {
        m_arrGamePowerups = new List<GamePowerup>();
        
        // Keeps the manager's order, so list position i maps to left cell i.
        GamePowerup[] powerups = PowerupManager.GetInstance().GetPowerups();
        
        foreach(GamePowerup powerup in powerups) {
            if(powerup != null && powerup.IsBuyable()) {
                m_arrGamePowerups.Add(powerup);
            }
        }
        
        ScreenResized();
        base.Start();
    }
    
    public override void ScreenResized() {
        float cellWidth = Screen.width * 0.18f;
        // For a 1000 px wide screen, each cell is 180 px and the gap is (500 - 450) * 0.33 = 16.5
        // px, so the left cells start at x = 16.5, 213, 409.5, 606 and 802.5.
        float cellGap = ((Screen.width * 0.5f) - (2.5f * cellWidth)) * 0.33f;
        
        Rect baseRect = new Rect(cellGap, Screen.height - cellWidth - cellGap, cellWidth, cellWidth);

        List<Persistent<Rect>> buttonsLeft = new List<Persistent<Rect>>();
        List<Persistent<Rect>> buttonsRight = new List<Persistent<Rect>>();

        List<float> offsets = new List<float>();
        
        for(int x = 0; x < 5; x ++) {
            Rect rectLeft = new Rect(baseRect.x + (x * (baseRect.width + cellGap)), baseRect.y, baseRect.width, baseRect.height);
            // On the same 1000 px screen, the first right cell sits at 1000 - 16.5 - 196.5 = 787.
            Rect rectRight = new Rect(Screen.width - cellGap - (x + 1) * (baseRect.width + cellGap), baseRect.y, baseRect.width, baseRect.height);
            
            buttonsLeft.Add(new Persistent<Rect>(rectLeft));
            buttonsRight.Add(new Persistent<Rect>(rectRight));
            
            offsets.Add(rectLeft.yMin);
            offsets.Add(rectRight.yMin);
        }
        
        m_arrLeftButtons = buttonsLeft.ToArray();
        m_arrRightButtons = buttonsRight.ToArray();
        
        buttonsLeft.AddRange(buttonsRight);
        m_arrAllButtons = buttonsLeft.ToArray();
        
        m_arrAllOffsets = offsets.ToArray();
        
        // Derived from the screen height so the animation distance scales on resize.
        m_fAnimationTarget = 0.2f * Screen.height;
    }
    
    public void Update() {        
        UpdateAnimation(m_arrAllButtons, m_arrAllOffsets);
        
        if(!m_bVisible)
            return;
        
        // The state is only recomputed while visible, and OnGUI draws from m_currentState.
        DecideNextState();
        m_currentState = m_nextState;
        // The bar buys only while the game is in play: not under a popup, before a match starts or while the level leaves
        MainLogic main = GameObject.FindObjectOfType<MainLogic>();
        m_bPlaying = main != null && main.IsInputEnabled() && !PopupManager.IsShowing();
        if(!m_bPlaying)
            return;
        
        foreach(KeyValuePair<KeyCode, PowerupManager.PowerupType> key in m_arrKeyMap) {
            // Uses the enum's integer value as the index into the powerup array, the same mapping
            // IsDisabled reverses.
            GamePowerup powerup = PowerupManager.GetInstance().GetPowerups()[(int)key.Value];
            // In tutorial mode the callback receives false.
            if(Input.GetKeyDown(key.Key) && powerup.IsPressable() && !IsDisabled(powerup))
                powerup.Callback(!m_bTutorialMode);
        }
    }
    
    public void SetTutorial(bool tutorialMode, int buttonsShown) {
        m_bTutorialMode = tutorialMode;
        m_nButtonsShown = buttonsShown;
    }
    
    public void OnGUI() {
        // Still draws while sliding in or out, so the bar animates away instead of vanishing.
        if(!m_bVisible && !m_bAnimatingIn && !m_bAnimatingOut)
            return;
            
        // Styles are read once, from inside OnGUI, where GUI.skin may be used.
        if(!m_bStylesSet) {
            GUI.skin = ScreenManager.GetInstance().GetDefaultSkin();
            m_SettingsStyle = GUI.skin.GetStyle("Settings");
            m_FacebookStyle = GUI.skin.GetStyle("Facebook");
            m_GoogleStyle = GUI.skin.GetStyle("GooglePlus");
            m_bStylesSet = true;
        }
        
        // Play states show only the powerups; every other state shows settings and social buttons.
        if(m_currentState == S.SinglePlayer || m_currentState == S.MultiPlayer) {
            DrawPowerupButtons();
            return;
        }
        DrawSettingsButton();
        DrawSocialButtons();
    }
    
    private void DrawPowerupButtons() {
        // Greys out and blocks the buttons when not playing; GUI.enabled is reset afterwards so
        // later GUI draws stay enabled.
        GUI.enabled = m_bPlaying;
        // Bounded by both counts, so more than five buyable powerups cannot run past the cells.
        for(int i = 0; i < m_arrGamePowerups.Count && i < m_arrLeftButtons.Length; i++) {
            if(m_bTutorialMode && i >= m_nButtonsShown)
                break;
            // A disabled powerup is skipped but keeps its slot, leaving a gap.
            if(!IsDisabled(m_arrGamePowerups[i]))
                m_arrGamePowerups[i].DrawButton(m_arrLeftButtons[i].Value, !m_bTutorialMode, 1f);
        }
        GUI.enabled = true;
    }
    
    // A challenge's disabled powerups are kept out of play (MainLogic.InitChallenge), so they are not offered either
    private bool IsDisabled(GamePowerup powerup) {
        // Recovers the type from the powerup's position in the manager's array.
        PowerupManager.PowerupType type = (PowerupManager.PowerupType)System.Array.IndexOf(PowerupManager.GetInstance().GetPowerups(), powerup);
        return MainLogic.ChallengeData != null && System.Array.IndexOf(MainLogic.ChallengeData.DisabledPowerups, type) >= 0;
    }
    
    private void DrawSocialButtons() {
        if(!m_bConnected) {
            return;
        }
        
        // Each login button shows only while its service is not signed in; a click first checks
        // the connection.
        if(!FB.IsLoggedIn) {
            GUI.color = SkinManager.GetColor("ui", 0);
            
            // Uses the outermost right cell; Google Plus uses the next one inward.
            if(GUI.Button(m_arrRightButtons[0].Value, string.Empty, m_FacebookStyle)) {
                if(ConnectionManager.CheckConnectionWithPopup())
                    FacebookManager.GetInstance().CallFBLogin();
            }
        }
        
        
        if(!Social.localUser.authenticated) {
            GUI.color = SkinManager.GetColor("ui", 0);
            
            if(GUI.Button(m_arrRightButtons[1].Value, string.Empty, m_GoogleStyle)) {
                if(ConnectionManager.CheckConnectionWithPopup())
                    GoogleManager.GetInstance().Login();
            }
        }
    }
    
    private void DrawSettingsButton() {
        if(!m_bSettingsButton) return;
        
            GUI.color = SkinManager.GetColor("ui", 0);
            
            // Shares left cell 0 with the first powerup, since the two never draw in the same
            // state.
            if(GUI.Button(m_arrLeftButtons[0].Value, string.Empty, m_SettingsStyle)) {
                ScreenManager.GetInstance().Go("SettingsScreen");
            }
    }
    
    public void OnLevelWasLoaded(int level) {
        //never show on the settings screen
        m_bSettingsButton = ScreenManager.GetInstance().GetScreenName() != "SettingsScreen";
        
        // Connection is sampled only on level load, so social buttons stay hidden until the next
        // load.
        m_bConnected = ConnectionManager.HasConnection();
    }
    
    private void DecideNextState() {
        if(UserManager.NewGame || m_bTutorialMode) {
            // Tutorial mode forces single player; a new game follows MainLogic.CurrentState;
            // anything else shows the menu bar.
            m_nextState = MainLogic.CurrentState == S.SinglePlayer || m_bTutorialMode ? S.SinglePlayer : S.MultiPlayer;
        } else {
            m_nextState = S.Menu;
        }
    }
}
