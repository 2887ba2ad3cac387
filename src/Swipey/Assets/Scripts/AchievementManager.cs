/*
 * Loads an achievement list from the game server, keeps one counter per target name, and awards
 * achievements when a tracked counter reaches an achievement's value. Start, or
 * AchievementScreenCallback when nothing is loaded, downloads an icon zip and only then the JSON
 * list. RequestAchievementsCallback builds the entries and calls SyncAchievements, which restores
 * flags and counters from PlayerPrefs and, when the player is signed in, merges completions from
 * the Social platform. Track updates the shared m_arrTargets and calls TriggerAchievement, which
 * pays the reward, shows a popup, saves and reports progress; while another popup is showing, the
 * achievement is queued and Update retries it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms.Impl;

public class AchievementManager : MonoBehaviour {

	/// <summary>
	/// Sets how Track combines a new value with a target's stored counter.
	/// </summary>
	public enum TargetType
	{
		IfLarger, IfSmaller, Overwrite, Increment
	}
	
	/// <summary>
	/// The single live manager, set in Start and read by GetInstance and the static screen
	/// callback.
	/// </summary>
	private static AchievementManager instance;

	/// <summary>
	/// While true, every Track call returns at once; TriggerAchievement sets it while coins are
	/// added.
	/// </summary>
	private bool m_bSuspendAchievements = false;

	private bool m_bLoaded;

	/// <summary>
	/// Set when a download starts and cleared when the list callback runs;
	/// AchievementScreenCallback and LaunchAfterLoad check it.
	/// </summary>
	private bool m_bLoadingInProgress;

	private string m_strDelayedTarget;
	
	/// <summary>
	/// One counter per target name, shared by every achievement naming that target and stored under
	/// "AC_" plus the name.
	/// </summary>
	private Dictionary<string, int> m_arrTargets;

	/// <summary>
	/// Icons from the zip, keyed by file name including ".png".
	/// </summary>
	private Dictionary<string, Texture2D> m_arrStoredTextures;
    
    /// <summary>
    /// Social platform results held until SyncServerAchievements merges them, then set back to
    /// null.
    /// </summary>
    private IAchievement[] m_arrServerAchievements;

	/// <summary>
	/// Achievements that were reached while a popup was showing; Update takes them one per frame.
	/// </summary>
	List<AchievementData> m_arrQueuedAchievements;

	List<AchievementData> m_arrAchievements;

	public static AchievementManager GetInstance()
	{
		return instance;
	}

	void Start () 
	{
		// A second manager removes itself, so the first keeps the shared state.
		if(instance != null)
		{
			DestroyImmediate(this);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this);

		m_arrTargets = new Dictionary<string, int>();
		m_arrStoredTextures = new Dictionary<string, Texture2D>();
		m_arrAchievements = new List<AchievementData>();
		m_arrQueuedAchievements = new List<AchievementData>();

		// The list request starts only in the zip's callback, so the icons are in
		// m_arrStoredTextures before RequestAchievementsCallback looks them up. Without a
		// connection nothing loads until AchievementScreenCallback runs.
		if(ConnectionManager.HasConnection())
		{
			m_bLoadingInProgress = true;
			ConnectionManager.GetInstance().GetTexturesFromZip("https://game-server.example/config/training/achievements/achievements.zip", m_arrStoredTextures, delegate()
			{
				ConnectionManager.GetInstance().GetFile("https://game-server.example/config/training/getachievements.php", RequestAchievementsCallback, null);
			});
		}
	}

	private void RequestAchievementsCallback(WWW webRequest, Util.GenericCallback callback)
	{
		// The flag is cleared before the null checks, so a failed or unreadable response still
		// ends the loading state and a later screen visit can start a new download.
		m_bLoadingInProgress = false;
		if(webRequest == null)
		{
			return;
		}

		string result = webRequest.text;
		
		JSONNode returnData = JSON.Parse(result);
		if(returnData == null)
		{
			return;
		}
		
		foreach(JSONNode map in returnData.AsArray)
		{
			string target = map["target"].Value;
			int value = map["value"].AsInt;
			string sku = map["sku"].Value;
			string name = map["name"].Value;
			string description = map["description"].Value;
			string googlePlayId = map["googlePlayId"].Value;
			string image = map["image"].Value;
			int reward = map["reward"].AsInt;

			AchievementData achivement = new AchievementData(sku, name, description, target, value);
			achivement.Completed = false;
			achivement.Reward = reward;
			achivement.GooglePlayId = googlePlayId;
			
			// An icon is attached only when the zip held a file named image plus ".png". The
			// sprite covers the whole texture and has a centred pivot.
			if(image != string.Empty && m_arrStoredTextures.ContainsKey(image + ".png"))
			{
				Texture2D iconTexture = m_arrStoredTextures[image + ".png"];
				achivement.Sprite = Sprite.Create(iconTexture, new Rect(0, 0, iconTexture.width, iconTexture.height), Vector2.one/2);
			}
			
			m_arrAchievements.Add(achivement);
		}

		// Set only after a parsed response, so IsLoaded stays false after a failed download.
		m_bLoaded = true;

		SyncAchievements(callback);
	}

	private IEnumerator LaunchAfterLoad()
	{
		while(m_bLoadingInProgress)
		{
			yield return null;
		}

		ScreenManager.GetInstance().Go("AchievementCarousel");
	}

	public bool IsLoaded()
	{
		return m_bLoaded;
	}

	/// <summary>
	/// Each completion flag is read from "AC_" plus the Sku, and each counter from "AC_" plus the
	/// Target, defaulting to 0. A counter that already exists is kept, so values tracked before
	/// loading are not replaced.
	/// </summary>
	public void SyncAchievements(Util.GenericCallback callback)
	{
		foreach(AchievementData achievement in m_arrAchievements)
		{
			int completed = PlayerPrefs.GetInt("AC_" + achievement.Sku, 0);
			achievement.Completed = completed > 0;

			int target = PlayerPrefs.GetInt("AC_" + achievement.Target, 0);
			if(!m_arrTargets.ContainsKey(achievement.Target))
			{
				m_arrTargets.Add(achievement.Target, target);
			}
		}
		
		if(Social.localUser.authenticated)
		{	
			// The server merge runs in this callback, which can come after the callback below has
			// run and the loading flag has been cleared.
			Social.LoadAchievements(delegate(IAchievement[] achievements){
				m_arrServerAchievements = achievements;
				
				if(m_bLoaded)
				{
					SyncServerAchievements();
				}
			});
		}

		if(callback != null)
		{
			callback();
		}
		
		m_bLoadingInProgress = false;
	}

	private void SyncServerAchievements()
	{
		foreach(AchievementData achievement in m_arrAchievements)
		{
			bool found = false;

			for(int k=0; k<m_arrServerAchievements.Length; k++)
			{
				// A server entry counts only if it is completed and its id equals the local
				// GooglePlayId.
				if(m_arrServerAchievements[k].completed && achievement.GooglePlayId == m_arrServerAchievements[k].id)
				{

					achievement.Completed = true;
					found = true;
				}
			}
			// A completion recorded only on the device is pushed to the server at 100 percent.
			if(achievement.Completed && !found)
			{
				Social.ReportProgress(achievement.GooglePlayId, 100, null);
			}
		}

		m_arrServerAchievements = null;
	}

	public void SaveAchievements()
	{
		foreach(AchievementData achievement in m_arrAchievements)
		{
			if(achievement.Completed)
			{
				PlayerPrefs.SetInt("AC_" + achievement.Sku, 1);
			}
			// Needs a counter for every target, which SyncAchievements adds. Achievements that
			// share a target write the same value again.
			PlayerPrefs.SetInt("AC_" + achievement.Target, m_arrTargets[achievement.Target]);

			if(achievement.Progress != 0 || achievement.Completed)
			{
				FacebookManager.GetInstance().PublishAchievement(achievement);
			}
		}

		PlayerPrefs.Save();

	}

	/// <summary>
	/// Saves only after Start has built the list. A duplicate manager that removed itself in Start
	/// skips this.
	/// </summary>
	public void OnDestroy()
	{
		if(m_arrAchievements != null)
		{
			SaveAchievements();
		}
	}

	public void NewGame()
	{
		// The keys are copied because changing a dictionary while enumerating its Keys throws.
		// Only counters whose names end in "_GAME" go back to 0; all others carry over between
		// games.
		foreach(string target in new List<string>(m_arrTargets.Keys))
		{
			if(target.EndsWith("_GAME")) m_arrTargets[target] = 0;
		}
	}

	/// <summary>
	/// Fills each Progress from its target's counter, or 0 when there is no counter, before
	/// returning a copy of the list.
	/// </summary>
	public AchievementData[] GetAchievements()
	{
		foreach(AchievementData achievement in m_arrAchievements)
		{
			achievement.Progress = 0;

			if(m_arrTargets.ContainsKey(achievement.Target))
			{
				achievement.Progress = m_arrTargets[achievement.Target];
			}
		}

		return m_arrAchievements.ToArray();
	}

	public int Get(string target)
	{
		if(m_arrTargets.ContainsKey(target))
		{
			return m_arrTargets[target];
		}

		// -1 marks a target that has no counter.
		return -1;
	}

	public void DelayedTrack(string target)
	{
		m_strDelayedTarget = target;

		// After five seconds the stored target is overwritten with 1. A second call during the
		// wait replaces the stored target, so both scheduled calls use the newer one.
		Invoke("Track", 5f);
	}

	void Track()
	{
		Track(m_strDelayedTarget, 1, TargetType.Overwrite);
	}

	/// <summary>
	/// Example with a stored counter of 3: IfLarger with 5 gives 5, and IfLarger with 2 keeps 3.
	/// Increment with 2 gives 5, and IfSmaller with 1 gives 1. Equal values are written in every
	/// mode.
	/// </summary>
	public void Track(string target, int value, TargetType targetType)
	{
		if(m_bSuspendAchievements)
		{
			return;
		}

		if(m_arrTargets.ContainsKey(target))
		{
			switch(targetType)
			{
			case TargetType.Increment:
				m_arrTargets[target] += value;
				break;
			case TargetType.IfLarger:
				if(value >= m_arrTargets[target]) m_arrTargets[target] = value;
				break;
			case TargetType.IfSmaller:
				if (value <= m_arrTargets[target]) m_arrTargets[target] = value;
				break;
			case TargetType.Overwrite:
				m_arrTargets[target] = value;
				break;
			}
		}
		else
		{
			// A target seen for the first time stores the value, whatever the type.
			m_arrTargets.Add(target, value);
		}

		// Every uncompleted achievement whose Value is at or below the new counter is triggered.
		// With values 10 and 50 and a counter of 12, only the first one fires.
		foreach(AchievementData achievement in m_arrAchievements)
		{
			if(achievement.Target == target && achievement.Value <= m_arrTargets[target] && !achievement.Completed)
			{				
				TriggerAchievement(achievement);
			}
		}
	}

	void Update()
	{
		if(m_arrQueuedAchievements.Count > 0 && !PopupManager.IsShowing())
		{
			// The last queued entry is taken first.
			AchievementData achievement = m_arrQueuedAchievements[m_arrQueuedAchievements.Count - 1];
			m_arrQueuedAchievements.Remove(achievement);
			
			// Skipped when it has been completed since it was queued.
			if(!achievement.Completed)
			{
				TriggerAchievement(achievement);
			}
		}
	}

	public void SuspendAchievements(bool suspend)
	{
		m_bSuspendAchievements = suspend;
	}

	private void TriggerAchievement(AchievementData achievement)
	{
		if(!PopupManager.IsShowing())
		{
			FacebookManager.GetInstance().PublishAchievement(achievement);

			// The flag blocks any Track call made while the reward is added, then is cleared
			// again.
			m_bSuspendAchievements = true;
			UserManager.AddCoins(achievement.Reward);
			m_bSuspendAchievements = false;

			// The popup gets either the icon texture or a default icon type.
			object icon;
			if(achievement.Sprite != null)
			{
				icon = achievement.Sprite.texture;
			}
			else
			{
				icon = PopupManager.IconType.AchievementIcon;
			}
            // The in-house popup is skipped only when the skin variable equals "disabled"; the
            // reward, save and reports still run.
            if (SkinManager.GetVar("InhouseAchievements") != "disabled")
            {
                PopupManager.Show("TXT_TITLE_POPUP_ACHIEVEMENT", new object[] { icon, ("c|" + achievement.Reward).NL(), achievement.Description.NL() }, new string[] { UserManager.NewGame ? "OK" : "OK" },
				                  UserManager.NewGame ? new PopupManager.PopupCallback[] { null } : new PopupManager.PopupCallback[] { null }, 1, PopupManager.PopupType.ACHIEVEMENT);
            }

			// The flag is set after the popup and saved at once, so a restart does not pay the
			// reward again.
			achievement.Completed = true;
			SaveAchievements();
			
			TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Achievement, "Completed", achievement.Sku);

			if(Social.localUser.authenticated)
			{
				// The first uncompleted achievement that shares this target is reported with 0
				// progress.
				foreach(AchievementData dataAchievement in m_arrAchievements)
				{
					if(!dataAchievement.Completed && dataAchievement.Target == achievement.Target)
					{
						Social.ReportProgress(dataAchievement.GooglePlayId, 0, null);
						break;
					}
				}
			}
			
			if(Social.localUser.authenticated)
			{
				Social.ReportProgress(achievement.GooglePlayId, 100, delegate(bool success) {
				});
			}
		}
		else
		{
			m_arrQueuedAchievements.Add(achievement);
		}
	}
    
    /// <summary>
    /// Order of checks: open the platform UI for a signed-in user; sign in when the in-house screen
    /// is disabled; otherwise open the carousel if loaded or loading; otherwise start a new
    /// download.
    /// </summary>
    public static void AchievementScreenCallback()
	{

        if (ConnectionManager.CheckConnectionWithPopup())
        {
	        if (Social.localUser.authenticated)
	        {
	            Social.ShowAchievementsUI();
	        }
	        else if (SkinManager.HasVar("InhouseAchievements") && SkinManager.GetVar("InhouseAchievements") == "disabled")
	        {
	            GoogleManager.GetInstance().Login();
	        }
	        else if (instance.IsLoaded())
	        {
	            ScreenManager.GetInstance().Go("AchievementCarousel");
	        }
	        else if (instance.m_bLoadingInProgress)
	        {
	            // The carousel opens while loading is still in progress.
	            ScreenManager.GetInstance().Go("AchievementCarousel");
	        }
	        else
	        {
	            instance.m_bLoadingInProgress = true;
	            // Old icons are cleared so the new zip fills an empty dictionary. The carousel
	            // opens once the zip has arrived and the list request has started.
	            instance.m_arrStoredTextures.Clear();
	            ConnectionManager.GetInstance().GetTexturesFromZip("https://game-server.example/config/training/achievements/achievements.zip", instance.m_arrStoredTextures, delegate()
	            {
	                ConnectionManager.GetInstance().GetFile("https://game-server.example/config/training/getachievements.php", instance.RequestAchievementsCallback, null);

	                ScreenManager.GetInstance().Go("AchievementCarousel");
	            });
	        }
		}
    }

    private static void _ReportCallback(bool success)
    {
    }
}
