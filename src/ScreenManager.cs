using UnityEngine;

using System.Collections.Generic;
using System;

/// <summary>
/// Main manager of the screens on the level.
/// Responsible for switching them, doing animations and playing the music/noises
/// </summary>
public class ScreenManager : MonoBehaviour {
	// ------------------------------------------
	// ENUMS
	// ------------------------------------------
	/// <summary>
	/// Enum identifying direction of detected swiping in
	/// </summary>
	public enum SwipeDirection { Up = 0, Down = 1, Right = 2, Left = 3, Both = 4, None = 5}

	// ------------------------------------------
	// ATTRIBUTES
	// ------------------------------------------
	public class TouchInformation {
		public bool Used;
		public TouchPhase CurrentPhase;
		public Vector3 InitialPosition, CurrentPosition;
		
		/// <summary>
		/// InitialPosition is set only here, so Magnitude is the distance moved since the touch
		/// began.
		/// </summary>
		public TouchInformation(Touch touch) {
			Update(touch);
			InitialPosition = touch.position; 
		}
		public float Magnitude { get { return (CurrentPosition - InitialPosition).magnitude; } }
		
		public void Update(Touch touch) {
			CurrentPhase = touch.phase;
			CurrentPosition = touch.position;
		}
	}
	
	// --- Swipe screen variables
	private static ScreenManager			instance;
	private bool 							m_bSwiping = false, m_bEventSent = false;
	private Vector2							m_vecLastPosition = Vector2.zero;
	public GUISkin							GuiSkin;
	public GameObject						Background;
	public Material							BWMaterial;
	private BaseScreen						m_currentScreen;
	public GameObject						SpinnerTemplate;
	public static float						UpperMargin = 0.87f;
	private string							m_strLevelToLoad = string.Empty;
	
	private List<string>					m_arrScreenList;
	
	private int								m_nFadeTimer = 0;
	
	private static bool						s_bBackgroundLoaded = false;
	private static bool 					s_bInputDisabled = false;
	private bool							m_bAnimatingOut = false;
	/// <summary>
	/// The first overlay toggle comes after a tenth of the delay. The counter drops by at most 1
	/// per frame, which is about 1 per frame at 60 fps.
	/// </summary>
	private static float					m_fOverlayCounter = ConstantManager.OVERLAY_DELAY / 10f;
	private static float					s_fBottomMargin = ConstantManager.SCREEN_BOTTOM_MARGIN;
	private float							m_fCurrentHeight = 0, m_fCurrentWidth = 0;
	
	private Dictionary<int, TouchInformation>			m_arrTouchPhases;

	// ------------------------------------------
	// METHODS
	// ------------------------------------------
	public static ScreenManager GetInstance() {
		return instance;
	}
	
	/// <summary>
	/// Awake this instance. As always, assign the static member and initialize all members. Set the application framerate to 60 :)
	/// </summary>
	void Awake() {
		// A duplicate destroys its whole GameObject.
		if (instance == null) {
			instance = this;
		}
		else {
			UnityEngine.Object.Destroy(gameObject);
			return;
		}
		
		DontDestroyOnLoad(this);
		m_arrScreenList = new List<string>();
		
		Application.targetFrameRate = 60;
	}

	/// <summary>
	/// Register a screen - remember it so we can switch again after application pause etc.
	/// </summary>
	/// <param name="screen">Screen to remember.</param>
	public void RegisterScreen(BaseScreen screen) {
		m_currentScreen = screen;
		
		// Each screen name is stored at most once, and skippable screens are never stored. The
		// background flag is reset so that Update loads the background for the new screen.
		if(!m_arrScreenList.Contains(m_currentScreen.GetName())
			&& !m_currentScreen.IsSkippable())
		{
			m_arrScreenList.Add(m_currentScreen.GetName());
		}

		s_bBackgroundLoaded = false;
		
		m_currentScreen.AnimateIn(null);
	}
	
	/// <summary>
	/// Same as RegisterScreen, but removal from the list
	/// </summary>
	/// <param name="screen">Screen to remove</param>
	public void UnregisterScreen(BaseScreen screen) {
		// This clears the current screen whichever screen is passed in.
		m_currentScreen = null;
	}
	
	/// <summary>
	/// Get the correct skin for all GUIs
	/// </summary>
	public GUISkin GetDefaultSkin() {
		return GuiSkin;
	}
	
	/// <summary>
	/// Get the spinner template - only used by old scripts that don't use the BaseScreen structure
	/// </summary>
	public GameObject GetSpinnerTemplate() {
		return SpinnerTemplate;
	}

	public Material GetBlackWhiteMaterial() {
		return BWMaterial;
	}
	
	/// <summary>
	/// Switch to another screen
	/// </summary>
	/// <param name="scene">Scene to load</param>
	public void Go(string scene) {
		if(s_bInputDisabled
			|| m_bAnimatingOut)
			return;
		
		if(m_currentScreen != null) {
			m_currentScreen.AnimateOut(delegate {
									   AnimateOutFinished(scene);
								   });
		} else {
			AnimateOutFinished(scene);
		}
	}
	
	/// <summary>
	/// Go to previously seen screen
	/// </summary>
	public void GoBack() {
		if(s_bInputDisabled)
			return;
		
		if(m_bAnimatingOut)
			return;
		
		string lastName = string.Empty;
		
		if(PopupManager.IsShowing())
		{
			PopupManager.Hide();
			return;
		}
			
		// This pops names until one differs from the current screen. Indexing an empty list, or a
		// null current screen, throws. The exception is caught, leaving lastName as the last
		// popped name or empty.
		try {
			do {
				int nLastIndex = m_arrScreenList.Count - 1;
				lastName = m_arrScreenList[nLastIndex];
				m_arrScreenList.RemoveAt(nLastIndex);
			} while (lastName.Equals(m_currentScreen.GetName()));
		} catch {}
			
		if(m_currentScreen != null) {
			if(lastName.Equals(m_currentScreen.GetName()) || lastName == string.Empty)
			{
				// "QuitScreen" is used when no earlier, distinct screen is left.
				lastName = "QuitScreen";
			}
			
			// An explicit back name overrides the stack. Entries are popped until that name is on
			// top, and then it is popped too. RegisterScreen adds it again once that screen loads.
			if(m_currentScreen.GetBackName() != string.Empty)
			{
				if(m_arrScreenList.Count > 0)
				{
					while(m_arrScreenList.Count > 0 && m_arrScreenList[m_arrScreenList.Count - 1] != m_currentScreen.GetBackName())
					{
						m_arrScreenList.RemoveAt(m_arrScreenList.Count - 1);
					}
					if(m_arrScreenList.Count > 0)
					{
						m_arrScreenList.RemoveAt(m_arrScreenList.Count - 1);
					}
				}
				lastName = m_currentScreen.GetBackName();
			}
		
			// This blocks Go and GoBack until AnimateOutFinished clears it.
			m_bAnimatingOut = true;
			m_currentScreen.AnimateOut(delegate {
									   AnimateOutFinished(lastName);
								   });
		} else {
			LoadLevel(lastName);
		}
	}
	
	/// <summary>
	/// Event after animation has finished
	/// </summary>
	/// <param name="lastName">Last name of previously seen screen</param>
	private void AnimateOutFinished(string lastName) {
		m_bAnimatingOut = false;
		LoadLevel(lastName);
	}
	
	/// <summary>
	/// Load the new screen
	/// </summary>
	/// <param name="lastName">Last name - switch to this level</param>
	private void LoadLevel(string lastName) {
		m_bAnimatingOut = false;
		// The requested name is remembered so OnLevelWasLoaded can tell whether a different level
		// finished loading.
		m_strLevelToLoad = lastName;
		Application.LoadLevel(lastName);
	}
	
	/// <summary>
	/// After a screen was loaded, load the requested level again if another one was loaded and tidy up the screen stack
	/// </summary>
	/// <param name="level">Level.</param>
	public void OnLevelWasLoaded(int level) {
		// Camera.main must exist in every loaded scene. Input is re-enabled on every load.
		Camera.main.backgroundColor = ConstantManager.BK_COLORS[0];
		
		// enable input
		SetInputEnabled(true);
		
		// If another level arrived, the requested one is loaded again. Loading MainScreen resets
		// the stack. Otherwise the stack is trimmed back to the requested level, always keeping at
		// least one entry.
		if(Application.loadedLevelName != m_strLevelToLoad
			&& m_strLevelToLoad != string.Empty)
		{
			LoadLevel(m_strLevelToLoad);
		}
		else if(m_strLevelToLoad == "MainScreen")
		{
			m_arrScreenList.Clear();
			m_arrScreenList.Add("MainScreen");
		}
		else if(m_arrScreenList.Count > 1 && m_arrScreenList.Contains(m_strLevelToLoad))
		{
			while(m_arrScreenList.Count > 1 && m_arrScreenList[m_arrScreenList.Count - 1] != m_strLevelToLoad)
			{
				m_arrScreenList.RemoveAt(m_arrScreenList.Count - 1);
			}
		}
		
		if(!s_bBackgroundLoaded || Background == null)
		{
			LoadBackground();
		}
	}
	
	/// <summary>
	/// Calls to this method are removed unless DEBUGMODE is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUGMODE")]
	private void PrintScreenStack() {
		string output = "[";
		foreach (string name in m_arrScreenList) {
			output += " " + name;
		}
		output += " ]";
	}
	
	/// <summary>
	/// Returns the current screen object
	/// </summary>
	/// <returns>A BaseScreen derived object (current screen)</returns>
	public BaseScreen GetScreen() {
		return m_currentScreen;
	}
	
	/// <summary>
	/// Returns the current screen label - empty if no screen object set
	/// </summary>
	/// <returns>The name of a BaseScreen derived object or an empty string</returns>
	public string GetScreenLabel() {
		return m_currentScreen == null ? string.Empty : m_currentScreen.GetLabel();
	}
	
	/// <summary>
	/// Returns the current screen name - empty if no screen object set
	/// </summary>
	/// <returns>The name of a screen or an empty string</returns>
	public string GetScreenName() {
		return m_currentScreen == null ? string.Empty : m_currentScreen.GetName();
	}
	
	/// <summary>
	/// Check for input and screen orientation changes
	/// </summary>
	public void Update() {
		if(ConstantManager.MARKETING_OVERLAY_TYPE == "Stickeez")
		{
			m_fOverlayCounter -= Mathf.Clamp01(Time.smoothDeltaTime * 60);
			if(m_fOverlayCounter < 0)
			{
				if(MarketingManager.GetInstance().IsOverlayShowing())
				{
					MarketingManager.GetInstance().HideOverlay();
				}
				else
				{
					MarketingManager.GetInstance().ShowOverlay();
				}
				m_fOverlayCounter = ConstantManager.OVERLAY_DELAY;
			}
		}
		
		if(!s_bBackgroundLoaded)	// reload background image
			LoadBackground();
		
		if(m_nFadeTimer > 0)
			FadeBackground();
		
		if(s_bInputDisabled)
			return;
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape runs the popup default first, then the purchase overlay's back button if an
			// OverlayManager exists, and only otherwise GoBack.
			if(PopupManager.IsShowing())
			{
				PopupManager.ExecuteDefault();
			}
			else if(OverlayManager.GetInstance() != null)
			{
				OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().BackButton();
			}
			else
			{
				GoBack();
			}
		}

		if(m_currentScreen == null)
			return;
	
		CheckInput();
		
		foreach (KeyValuePair<int, TouchInformation> item in m_arrTouchPhases) {
			TouchInformation ti = item.Value;
			
			// start swiping
			if(ti.Magnitude > m_currentScreen.GetSwipeSensitivity()) {
				if(ti.InitialPosition.y > (Screen.height * UpperMargin))
				{
					Debug.LogError("ScreenManager::Update() - ABORTED - margin crossed");
					continue;
				}
				if(ti.Used)
				{
					Debug.LogError("ScreenManager::Update() - ABORTED - already used - " + ti.Used);
					continue;
				}
				
				
				Vector2 swipeDelta = ti.CurrentPosition - ti.InitialPosition;
				// The dominant axis decides the direction, and a tie counts as vertical.
				if(Mathf.Abs(swipeDelta.x) > Mathf.Abs(swipeDelta.y))
				{
					m_currentScreen.HandleSwipe(swipeDelta.x > 0 ? SwipeDirection.Right : SwipeDirection.Left);
				}
				else
				{

					m_currentScreen.HandleSwipe(swipeDelta.y > 0 ? SwipeDirection.Up : SwipeDirection.Down);
				}
				ti.Used = true;
			}
			else
			{
				Debug.LogError("ScreenManager::Update() - ABORTED - magnitude too low - " + ti.Magnitude);
			}
		}
	}

	public void SimulateSwipe(SwipeDirection direction)
	{
		if(m_currentScreen != null)
		{
			m_currentScreen.HandleSwipe(direction);
		}
	}
	
	/// <summary>
	/// Load the background according to the screen and put it into the correct position
	/// </summary>
	public void LoadBackground() {
		if(m_currentScreen == null)
			return;
		
		Sprite toLoad = null;
		if(SkinManager.HasTexture("background"))
		{
			toLoad = SkinManager.GetTexture("background").ToSprite();
		}
		// Without a skin texture, s_bBackgroundLoaded stays false, so Update retries every frame.
		if(toLoad == null)
		{
			// no point in continuing...
			return;
		}
		
		if(m_currentScreen.Background != null)
		{
			DestroyImmediate(m_currentScreen.Background);
		}
		// The background is parented to the screen so it goes with that screen. At z = 30 it sits
		// behind the content.
		Background = m_currentScreen.Background = new GameObject();
		SpriteRenderer renderer = Background.AddComponent<SpriteRenderer>();
		
		renderer.sprite = toLoad;
		
		Background.transform.position = 
			new Vector3(0, 0, 30);
		
		Background.transform.localScale = 
			new Vector3(1f, 1f, 1f);
		
		Background.transform.parent = m_currentScreen.transform;
		Background.name = "Background";
		
		s_bBackgroundLoaded = true;
		// The fade lasts 20 frames with alpha = 1 - timer / 20. After the first frame the timer is
		// 19, giving 0.05, and at 0 it is fully white.
		m_nFadeTimer = 20;
	}
	
	/// <summary>
	/// Fades the background image in
	/// </summary>
	private void FadeBackground() {
		m_nFadeTimer--;
		if(Background != null)
		{
			SpriteRenderer panel = Background.GetComponent<SpriteRenderer>();
			if(panel != null)
				panel.color = m_nFadeTimer > 0 ? new Color(1, 1, 1, 1 - (m_nFadeTimer / 20f)) : Color.white;
		}
	}
	
	/// <summary>
	/// Enable / disable input for the whole application - default on every screen load is enabled!
	/// </summary>
	/// <param name="enabled">True / false</param>
	public void SetInputEnabled(bool enabled) {
		s_bInputDisabled = !enabled;
	}
	
	/// <summary>
	/// Check for touchpad input and track the current touches
	/// </summary>
	private void CheckInput() {
		if(m_arrTouchPhases == null)
		{
			m_arrTouchPhases = new Dictionary<int, TouchInformation>();
		}
		
		// Touches are keyed by fingerId. Ended or Canceled touches are removed in the same frame,
		// before the swipe loop in Update, so only touches still in progress are checked for
		// swipes.
		foreach (Touch touch in Input.touches) {
			if(m_arrTouchPhases.ContainsKey(touch.fingerId))
			{
				m_arrTouchPhases[touch.fingerId].Update(touch);
				
				if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					m_arrTouchPhases.Remove(touch.fingerId);
			}
			else
			{
				m_arrTouchPhases.Add (touch.fingerId, new TouchInformation(touch));
			}
		}
	}
}
