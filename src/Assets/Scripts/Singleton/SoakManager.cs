/*
 * Drives an automated soak run: a command script loaded from Resources is replayed one line per
 * frame against ScreenManager, looping back to the top when it ends. Update first dismisses any
 * open popup with its default action, then counts down a frame wait, then waits for a named
 * screen, and only then executes the next line. Swipe simulation runs during both kinds of wait.
 * Run starts from the first line and Stop pauses, and while running OnGUI shows the time elapsed
 * since Awake.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SoakManager : MonoBehaviour {

	// STRUCT //
	#region STRUCT
	#endregion

	// DATA //
	#region DATA
	
	private static SoakManager instance;
	
	#endregion

	#region ATTRIB

	private bool m_bRunning;
	private bool m_bLoaded;
	
	// COUNTERS //
	private int m_nWaitCounter;
	private int m_nWaitMinDelay;
	private string m_strWaitScene;	
		
	private int m_nSwipeCounter;
	private int m_nSwipeInterval;
	
	// INTERNALS //
	private List<string> m_arrScript;
	private int m_nLineIndex;
	
	private ScreenManager.SwipeDirection m_swipeDirection = ScreenManager.SwipeDirection.None;

	#endregion

	#region METHODS

	// MANAGER INSTANCE //
	public static SoakManager GetInstance()
	{
		return instance;
	}
	
	/// <summary>
	/// A duplicate removes only this component and keeps the existing instance.
	/// </summary>
	private void Awake()
	{
		if(instance != null)
		{
			DestroyImmediate(this);
			return;
		}
		instance = this;
		
		DontDestroyOnLoad(this);
		
		m_dateStart = DateTime.Now;
	}
	
	// START CALL //
	public void Start() {
		ParseScript();	
		m_bLoaded = true;
		// Starts automatically only when DebugManager.Soak is set; otherwise Run must be called.
		if(DebugManager.Soak)
			Run();
		
		m_textArea = new Rect(0, Screen.height - 40, Screen.width, 20);
	}
	
	public void Run() {
		m_bRunning = true;
		m_nLineIndex = 0; 
	}
	
	public bool IsRunning() {
		return m_bRunning;
	}
	
	public void Stop() {
		m_bRunning = false;
	}
	
	// PARSING //
	public void ParseScript() {
		
		m_arrScript = new List<string>();
		
		TextAsset file = (TextAsset)Resources.Load(ConstantManager.SOAK_PATH, typeof(TextAsset));		
		string[] lines = file.text.Split(new char[]{'\n', '\r'});
		
		foreach(string line in lines) {
		
			if(line == null || line.Length == 0)
				continue;
			
			// Trims the line and collapses double spaces in a single pass, so three spaces still
			// leave two.
			string cleanLine = line.Trim().Replace("  ", " ");
			if(cleanLine.Length == 0 || cleanLine == string.Empty)
				continue;
		
			m_arrScript.Add(cleanLine);
		}
	}
	
	// LOOP //
	public void Update() {
	
		if(!m_bRunning || !m_bLoaded)
			return;
		
		
		// POPUPS //
		if(PopupManager.IsShowing()) {
			PopupManager.ExecuteDefault();
			return;
		}
		
		
		// COUNTER //	
		if(m_nWaitCounter > 0) {
		
			SimulateSwipes();

			m_nWaitCounter--;
			return;
		}
		
		// SCENE WAIT //
		if(m_strWaitScene != null) {
			
			SimulateSwipes();
			
			string currentScene = ScreenManager.GetInstance().GetScreenName();
			
			if(currentScene == m_strWaitScene) {				
				m_strWaitScene = null;
			}
			return;
		}
		
		// SIMULATE SWIPE //
		m_swipeDirection = ScreenManager.SwipeDirection.None;
		
		// RESTART //
		if(m_nLineIndex >= m_arrScript.Count) {
			// Wrapping to the first line takes a frame of its own; execution resumes on the next
			// frame.
			m_nLineIndex = 0;
			return;
		}
		
		// EXECUTE //		
		string line = m_arrScript[m_nLineIndex];		
		// A swipe line sets a fresh direction; any other command leaves it at None, which was
		// cleared just above, so swiping lasts only through the wait that a swipe line starts.
		Execute(line);
		
		m_nLineIndex++;		
	}
	
	#region GUI
	
	private DateTime m_dateStart;
	private Rect m_textArea;
	
	public void OnGUI() {
		
		if(!m_bRunning)
			return;
		
		GUI.color = Color.black;
		GUI.Label(m_textArea, "SOAKING [" + (DateTime.Now - m_dateStart) +"]");
	}
	
	#endregion
	
	
	private void SimulateSwipes() {
		
		if(m_swipeDirection != ScreenManager.SwipeDirection.None) {
			// The first simulated swipe fires at once when the counter is 0, then every interval+1
			// frames: with interval 5 the counter runs 5, 4, 3, 2, 1, 0 between swipes.
			if(m_nSwipeCounter > 0) {
				m_nSwipeCounter--;
			} else {
				
				m_nSwipeCounter = m_nSwipeInterval;
				// Both picks Left or Right at random each time, because Random.Range(0, 2) returns
				// 0 or 1.
				ScreenManager.GetInstance().SimulateSwipe(m_swipeDirection == ScreenManager.SwipeDirection.Both ? UnityEngine.Random.Range(0, 2) == 0 ? ScreenManager.SwipeDirection.Right : ScreenManager.SwipeDirection.Left : m_swipeDirection);
			}
		}
		
	}
	
	private void Execute(string command) {
		
		Debug.LogWarning("SoakManager::Execute() " + command);
		
		// STOP IF EMPTY
		if(command == null || command.Length == 0 || command[0] == '#' || command.StartsWith(":") || command.StartsWith("//"))
			return;
		
		// Parentheses, commas and pipes split like spaces, so "swipe(both,30,5)" becomes swipe,
		// both, 30, 5 and a trailing empty token.
		string[] attributes = command.Split(new char[]{' ', '|', '(', ',', ')'});
		Execute(attributes);
		
	}
	
	private void Execute(string[] attr) {
		
		switch(attr[0]) {
		// Of the platform-tagged lines, only %ANDROID% lines run, with the tag stripped; %IOS% and
		// %WEBPLAYER% lines are ignored, as are unknown commands.
		case "%IOS%":
			break;
		
		case "%ANDROID%":
			Execute(attr.Skip(1).ToArray());
			break;
		
		
		case "%WEBPLAYER%":
			break;
			
		// WAIT //
		case "wait":
			WaitFor(attr[1]);
			break;
			
		case "wait_delay":
			// Minimum number of frames that pass before a screen-name wait starts checking the
			// screen name.
			m_nWaitMinDelay = int.Parse(attr[1]);
			break;
		
			
		// PRESS //
		case "press":						
			
			BaseScreen screen = ScreenManager.GetInstance().GetScreen();
			if(screen != null) {
				// Without an argument, the press uses index 0.
				screen.HandlePress(attr.Length > 1 ? int.Parse(attr[1]) : 0);
			}
			
			break;
			
			
		// BACK //
		case "back":
			ScreenManager.GetInstance().GoBack();
			break;
			
			
		// SWIPE //
		case "swipe":
			Swipe(attr);
			break;
		
		// GO //
		case "go":
			ScreenManager.GetInstance().Go(attr[1]);
			break;
		}
	}
	
	private void Swipe(string[] swipeParam) {
		string direction = swipeParam[1];
		switch (direction) {
			case "both":
				m_swipeDirection = ScreenManager.SwipeDirection.Both;
				break;
				
			case "left":
				m_swipeDirection = ScreenManager.SwipeDirection.Left;
				break;
			
			case "right":
				m_swipeDirection = ScreenManager.SwipeDirection.Right;
				break;
		}
		
		// The third token goes to WaitFor, so it may be a frame count or a screen name; the fourth
		// is the swipe interval in frames.
		WaitFor(swipeParam[2]);
		
		m_nSwipeInterval = int.Parse(swipeParam[3]);
	}
	
	private void WaitFor(string what) {
		int nCount;
		// A number waits that many frames; anything else is treated as a screen name, which is
		// awaited after wait_delay frames have passed.
		if(int.TryParse(what, out nCount)) {
			m_nWaitCounter = nCount;
		} else {
			m_strWaitScene = what;
			m_nWaitCounter = m_nWaitMinDelay;
		}
	}
	
	#endregion
}
