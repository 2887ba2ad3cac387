/*
 * Shows the achievement list in a carousel, with a three-way filter bar (all, completed,
 * incomplete) drawn near the bottom of the screen. Awake builds the label and lays out the bar.
 * Start runs a coroutine that shows a spinner until the achievement manager reports it has loaded,
 * then adds the items and only then calls the base Start. The filter lives in static flags, so it
 * survives the screen reload that each filter button triggers through ScreenManager.Go, and
 * InitAchievements reads those flags on the next load.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AchievementCarousel : BaseCarousel {
	// ------------------------------------------
	// ATTRIBUTES
	// ------------------------------------------
	public static bool 	ShowCompletedAchievements = true;
	/// <summary>
	/// Together with ShowCompletedAchievements this encodes the filter: both true means all, and
	/// exactly one true selects completed or incomplete; none of the buttons in OnGUI sets both to
	/// false.
	/// </summary>
	public static bool 	ShowNotCompletedAchievements = true;
	/// <summary>
	/// Starts true and is only cleared here, by InitAchievements. It is cleared before the filter
	/// test, so in the completed-only view it still reflects completed achievements that the filter
	/// would hide.
	/// </summary>
	public static bool	CompletedListEmpty = true;

	// --- Category switch
	public Texture2D	CategoryBackground;

	/// <summary>
	/// Computed once in Awake from the screen size at that moment, so they are not recalculated if
	/// the resolution changes later.
	/// </summary>
	private Rect		m_allRect, m_completeRect, m_notCompleteRect, m_completedEmptyRect, m_enclosingRect;
	
	// --- Styles and fonts
	private GUIStyle	m_LeaderboardStyle;
	private GUIStyle	m_LeaderboardStyleInactive;

	private UnityEngine.Font m_GiorgioFont;
	private UnityEngine.Font m_IntroFont;

	// ------------------------------------------
	// METHODS
	// ------------------------------------------

	public AchievementCarousel() {}

	/// <summary>
	/// Awake this instance. Init label and category switch stuff
	/// </summary>
	public override void Awake() {
		m_strLabel = "TXT_MENU_ACHIEVEMENTS".L();
		base.Awake();
		
		// The three buttons split the strip 25%, 35% and 40% of its width, placed left to right.
		// On an 800x480 screen the strip is x=160, y=408, w=480, h=48, giving button widths 120,
		// 168 and 192 that start at x=160, 280 and 448.
		m_enclosingRect = new Rect(Screen.width * 0.2f, Screen.height * 0.85f, Screen.width * 0.6f, Screen.height * 0.1f);
		m_allRect = new Rect(m_enclosingRect.x, m_enclosingRect.y, m_enclosingRect.width * 0.25f, m_enclosingRect.height);
		m_completeRect = new Rect(m_enclosingRect.x + m_allRect.width, m_enclosingRect.y, m_enclosingRect.width * 0.35f, m_enclosingRect.height);
		m_notCompleteRect = new Rect(m_enclosingRect.x + m_allRect.width + m_completeRect.width, m_enclosingRect.y, m_enclosingRect.width * 0.4f, m_enclosingRect.height);
		
		m_completedEmptyRect = new Rect(Screen.width * 0.01f, Screen.height * 0.3f, Screen.width * 0.98f, Screen.height * 0.3f);
		
		m_fSmallScale = 0.67f;

		m_GiorgioFont = new UnityEngine.Font("Giorgio");
		m_IntroFont = new UnityEngine.Font("Intro");
	}
	
	void Start() {
		// base.Start is not called here; WaitForAchievements calls it after the items have been
		// added.
		StartCoroutine(WaitForAchievements());
	}
	
	IEnumerator WaitForAchievements() {
		GameObject spinner = Instantiate(ScreenManager.GetInstance().GetSpinnerTemplate()) as GameObject;
		spinner.GetComponent<SpinningLoad>().Init("", 0);
		// Polls once per frame. If the manager never reports loaded, the spinner stays up and the
		// carousel is never filled or started.
		while(!AchievementManager.GetInstance().IsLoaded())
			yield return null;
		
		Destroy(spinner);
		InitAchievements();
		base.Start();
	}
	
	/// <summary>
	/// Initialize the available achievements list
	/// </summary>
	private void InitAchievements() {
		AchievementData[] allAchievements = AchievementManager.GetInstance().GetAchievements();
		List<string> strList = new List<string>();
		
		foreach (AchievementData data in allAchievements) {
			
			// strList holds the targets of incomplete achievements already kept. Any later entry
			// with the same target is skipped, completed or not, and it does not clear
			// CompletedListEmpty. For targets A1 done, A2 not done, A3 not done, the all view
			// shows A1 and A2.
			if(strList.Contains(data.Target))	// non-unique achievement - later in the queue
				continue;
			
			if(CompletedListEmpty && data.Completed)
				CompletedListEmpty = false;
				
			if((data.Completed && !ShowCompletedAchievements)
				|| (!data.Completed && !ShowNotCompletedAchievements))
				continue;
			
			// Targets starting with "GC" never become carousel items, yet an incomplete one is
			// still recorded in strList and so hides later entries with the same target.
			bool bGameCenter = data.Target.StartsWith("GC");

			if(!bGameCenter)
				AddItem(data.Name, data);
			
			// don't show completed AND not completed
			if(!data.Completed)	// not completed - only one!
			{
				strList.Add(data.Target);
			}
		}
	}

	/// <summary>
	/// Draw the content of this carousel. Adapt styles.
	/// </summary>
	public override void OnGUI() {
		GUI.skin = ScreenManager.GetInstance().GetDefaultSkin();
		
		GUI.DrawTexture(m_allRect, CategoryBackground);
		GUI.DrawTexture(m_completeRect, CategoryBackground);
		GUI.DrawTexture(m_notCompleteRect, CategoryBackground);
		
		// The styles are fetched once, on the first OnGUI call. The font size uses integer math: a
		// width of 800 gives 9600/480 = 20, and a width of 1024 gives 12288/480 = 25.
		if(m_LeaderboardStyle == null
			|| m_LeaderboardStyleInactive == null)
		{
			m_LeaderboardStyle = GUI.skin.GetStyle("LeaderboardStyle");
			m_LeaderboardStyle.fontSize = (Screen.width * 12) / 480;
			
			m_LeaderboardStyleInactive = GUI.skin.GetStyle("LeaderboardStyleInactive");
			m_LeaderboardStyleInactive.fontSize = (Screen.width * 12) / 480;
		}
		
		bool bAll = ShowCompletedAchievements && ShowNotCompletedAchievements;
		// The selected filter is drawn at full alpha with COLORS[1]; the others are drawn at half
		// alpha with COLORS[2].
		GUI.color = new Color(1, 1, 1, bAll ? 1 : 0.5f);
		GUI.backgroundColor = bAll ? ConstantManager.COLORS[1] : ConstantManager.COLORS[2];
		if (GUI.Button(m_allRect, "TXT_ALL".L(), bAll ? m_LeaderboardStyle : m_LeaderboardStyleInactive)) {
			ShowCompletedAchievements = true;
			ShowNotCompletedAchievements = true;
			
			// Reloading the screen rebuilds the list under the new filter. Go returns early while
			// input is disabled or an animation is running, so the flags can change without the
			// list being rebuilt until the next load.
			ScreenManager.GetInstance().Go("AchievementCarousel");
		}
		
		bool bCompleted = ShowCompletedAchievements && !ShowNotCompletedAchievements;
		GUI.color = new Color(1, 1, 1, bCompleted ? 1 : 0.5f);
		GUI.backgroundColor = bCompleted ? ConstantManager.COLORS[1] : ConstantManager.COLORS[2];
		if (GUI.Button(m_completeRect, "TXT_COMPLETED".L(), bCompleted ? m_LeaderboardStyle : m_LeaderboardStyleInactive)) {
			ShowCompletedAchievements = true;
			ShowNotCompletedAchievements = false;
			
			ScreenManager.GetInstance().Go("AchievementCarousel");
		}
		
		bool bNotCompleted = !ShowCompletedAchievements && ShowNotCompletedAchievements;
		GUI.color = new Color(1, 1, 1, bNotCompleted ? 1 : 0.5f);
		GUI.backgroundColor = bNotCompleted ? ConstantManager.COLORS[1] : ConstantManager.COLORS[2];
		if (GUI.Button(m_notCompleteRect, "TXT_INCOMPLETE".L(), bNotCompleted ? m_LeaderboardStyle : m_LeaderboardStyleInactive)) {
			ShowCompletedAchievements = false;
			ShowNotCompletedAchievements = true;
			
			ScreenManager.GetInstance().Go("AchievementCarousel");
		}
		
		// Shown only in the completed-only view, and only when InitAchievements saw no completed
		// achievement.
		if(CompletedListEmpty && ShowCompletedAchievements && !ShowNotCompletedAchievements)
		{
			GUI.color = Color.white;
			GUI.Label(m_completedEmptyRect, new GUIContent("TXT_ACHIEVEMENTS_NONE".L()), m_LeaderboardStyleInactive);
		}
		
		// The base draws with whatever GUI.color and backgroundColor the last button left set, or
		// white if the empty message was drawn.
		base.OnGUI();
	}
}
