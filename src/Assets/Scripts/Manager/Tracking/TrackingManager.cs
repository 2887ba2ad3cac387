/*
 * Sends analytics events to Google Analytics measurement URLs, Adjust, Mixpanel and AppsFlyer from
 * one singleton that persists across scenes. A LoadingComplete message reaching OnReceive runs
 * RefreshVars, which pulls IDs and feature flags from SkinManager, switches on the matching
 * services and sends their launch events. Game code then calls Track with a TrackingType and up to
 * six strings. Google hits are built on GoogleGetBasicUrl and fetched through ConnectionManager,
 * while Adjust gets the same strings keyed by m_arrParamNames. The Track flags, which RefreshVars
 * can change, decide which services each call reaches.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackingManager : MonoBehaviour, ISingletonManager {

    public enum TrackingType {
	    Screen,
	    Button,
	    Gameplay,
	    Multiplayer,
	    Theme,
	    Challenge,
	    AllTexts,
	    Achievement,
	    Endless,
	    Purchase,
	    PurchaseComplete,
	    Social,
	    Misc,
	    ChallengesPlayed
    }

	/// <summary>
	/// Set by the first Awake; GetInstance returns null until then.
	/// </summary>
	private static TrackingManager instance = null;
	
	public bool TrackAdjust = false;
	public bool TrackGoogle = true;
	public bool TrackMixpanel = false;
	
	public string PackageName = string.Empty;
	public string AppName = string.Empty;
	public string AppVersion = "1.0";
	public string PropertyId = "UA-00000000-0";
	
	private bool m_bTrackerSent = false;
	
	private string[] m_arrAdjustId = new string[7]{ "ADJUST_EVENT_TOKEN_A", "ADJUST_EVENT_TOKEN_B", "ADJUST_EVENT_TOKEN_B", "ADJUST_EVENT_TOKEN_B", "ADJUST_EVENT_TOKEN_B", "ADJUST_EVENT_TOKEN_B", "ADJUST_EVENT_TOKEN_B" };
	private string[] m_arrParamNames = new string[6]{ "name", "label", "value", "action", "undefined", "reserved" };
	
	private string m_strClientId = string.Empty;
	private string m_strAppVersion = string.Empty;
	private string m_strScreenRes = "20x20";
	
	/// <summary>
	/// A later copy destroys only its own component and leaves the first instance in place, and
	/// DontDestroyOnLoad keeps that instance across scene loads.
	/// </summary>
	private void Awake() {
        if(instance != null) {
			DestroyImmediate(this);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(this);
    }
	
	private void Start() {
		// Read once at start: a 1920 by 1080 screen gives "1920x1080" for the sr parameter, and
		// the field holds "20x20" until then.
		m_strScreenRes = Screen.width + "x" + Screen.height;
	}

	public static TrackingManager GetInstance() {
	    return instance;
	}

	public void RefreshVars() {
		// The ?? keeps the inspector value when the skin defines no such variable.
		PropertyId = SkinManager.GetVar("TrackingId") ?? PropertyId;
		AppName = SkinManager.GetVar("AppName") ?? AppName;
		PackageName = SkinManager.GetVar("BundleIdentifier") ?? PackageName;

		if(SkinManager.HasFeature("ADJUST")) {
			TrackAdjust = true;
		}

		if(SkinManager.HasFeature("NOANALYTICS")) {
			TrackGoogle = false;
		}

		if(SkinManager.HasFeature("APPSFLYER")) {
			AppsFlyer.setAppsFlyerKey(SkinManager.GetVar("AppsflyerId") ?? "YOUR_APPSFLYER_DEV_KEY");
			AppsFlyer.trackAppLaunch();
		}

		if(SkinManager.HasFeature("MIXPANEL")) {
			TrackMixpanel = true;
			Mixpanel.Token = SkinManager.GetVar("MixpanelId") ?? "YOUR_MIXPANEL_TOKEN";

			string fmt = "{0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}:{0:ss}";

			// Track date first used
			string dateFirstUse = PlayerPrefs.GetString("MX_dateFirstUse", string.Empty);
			// The first-use date is stored once and reused on later launches, written as
			// year-month-day hour:minute:second in local time.
			if(string.IsNullOrEmpty(PlayerPrefs.GetString("MX_dateFirstUse", string.Empty))) {
				dateFirstUse = string.Format(fmt, System.DateTime.Now);
				PlayerPrefs.SetString("MX_dateFirstUse", dateFirstUse);
			}
			Mixpanel.SuperProperties.Add("dateFirstUse", dateFirstUse);
			Mixpanel.SuperProperties.Add("Distinct_id", PlayerPrefs.GetString("UNIQUE_ID"));
			
			// This stores whatever m_strAppVersion holds at this moment, so SetAppVersion has to
			// run before the first RefreshVars for the real version to be kept.
			if(string.IsNullOrEmpty(PlayerPrefs.GetString("MX_versionInitial", string.Empty))) {
				PlayerPrefs.SetString("MX_versionInitial", m_strAppVersion);
			}
			Mixpanel.SuperProperties.Add("versionInitial", PlayerPrefs.GetString("MX_versionInitial", string.Empty));
			
			if(SkinManager.HasFeature("APPSFLYER")) {
				Mixpanel.SuperProperties.Add("referralMediaSource", PlayerPrefs.GetString("MX_referralMediaSource"));
				Mixpanel.SuperProperties.Add("referralCampaignName", PlayerPrefs.GetString("MX_referralCampaignName"));
			}
			
			// Counts each RefreshVars call made with Mixpanel on and keeps the count in
			// PlayerPrefs, so a stored 4 becomes 5.
			int sessions = PlayerPrefs.GetInt("MX_SESSIONS", 0);
			sessions += 1;
			PlayerPrefs.SetInt("MX_SESSIONS", sessions);
			Mixpanel.SuperProperties.Add("Sessions", sessions);
			
			// Track date last seen
			System.DateTime dateLastSeen = System.DateTime.Now;
			Mixpanel.SuperProperties.Add("dateLastSeen", string.Format(fmt, dateLastSeen));

			Mixpanel.SendEvent("gameOpened");
		}

		if(TrackAdjust) {
			Adjust.appDidLaunch("YOUR_ADJUST_APP_TOKEN", com.adjust.sdk.AdjustUtil.AdjustEnvironment.Production, com.adjust.sdk.AdjustUtil.LogLevel.Warn, true);
			// m_bTrackerSent lets only the first Adjust response log its tracker name as a Google
			// screen view.
			Adjust.setResponseDelegate((com.adjust.sdk.ResponseData data) => {
				if (!m_bTrackerSent) {
					m_bTrackerSent = true;
					GoogleLogScreen(data.trackerName);
				}
			}, "Adjust");
		}
	}

	public void SetAppVersion(string appVersion) {
		// Joins the inspector AppVersion with the given build, so "1.0" and "42" give "1.0 42".
		m_strAppVersion = AppVersion + " " + appVersion;
	}

	public void SetClientId(string id) {
		m_strClientId = id;
	}

	public void Track(string name, Dictionary<string, object> items) {
		if(TrackMixpanel) {
			return;
		}

	}
	
	
	public void Track(TrackingType type, params string[] input) {
		// Any exception inside is swallowed, so a failing call stops sending at that point and
		// never reaches the caller.
		try {
			// Pads the input to six slots so the fixed indices below can be read, with missing
			// slots left null; more than six inputs throw into the catch.
			string[] fullInput = new string[m_arrParamNames.Length];
			for(int i = 0; i < input.Length; i ++) {
				fullInput[i] = input[i];
			}

			if(TrackGoogle) {
				switch(type) {
				case TrackingType.Screen:
					GoogleLogScreen(fullInput[0]);
					break;
					
				default:
					// Other types go to Google with the type name as category, the first input as
					// action, the second as label and the third as value.
					GoogleLogEvent(type.ToString(), fullInput[0], fullInput[1], fullInput[2]);
					break;
				}
			}

			if(TrackAdjust) {
				if(type == TrackingType.PurchaseComplete) {
					// The first input must parse as an int; if it doesn't, the exception lands in
					// the catch after the Google hit has already gone out.
					Adjust.trackRevenue(int.Parse(fullInput[0]));
				} else {
					Dictionary<string, string> paramDictionary = new Dictionary<string, string>();
					paramDictionary.Add("category", type.ToString());

					// j also advances on empty slots, so each value keeps the name of its
					// position: ("Play", null, "3") gives name=Play and value=3.
					int j = 0;
					foreach(string param in fullInput) {
						if(!string.IsNullOrEmpty(param)) {
							paramDictionary.Add(m_arrParamNames[j], param);
						}
						j ++;
					}

					Adjust.trackEvent(m_arrAdjustId[(int)type], paramDictionary);
				}
			}
		} catch { }
	}

	/// <summary>
	/// Builds the query string shared by every hit, and the callers append their type-specific
	/// parameters.
	/// </summary>
	private string GoogleGetBasicUrl(string hitType) {
		// If SetClientId was never called, the client ID falls back to the stored UNIQUE_ID on
		// first use.
		if(m_strClientId == string.Empty) {
			m_strClientId = PlayerPrefs.GetString("UNIQUE_ID", string.Empty);
		}
		
		string request = "http://www.google-analytics.com/collect?v=1&ul=en-us";
		request += "&t=" + hitType; // Tracking type
		request += "&sr=" + m_strScreenRes; // Screen resolution
		request += "&an=" + WWW.EscapeURL(AppName); // App name
		request += "&tid=" + PropertyId; // Property ID
		request += "&aid=" + PackageName; // App package ID
		request += "&cid=" + WWW.EscapeURL(m_strClientId); // Client ID
		request += "&av=" + WWW.EscapeURL(m_strAppVersion); // App version
		request += "&qt=250&z=185";
		
		return request;
	}

	private void GoogleLogScreen(string title) {
		title = WWW.EscapeURL(title);
		string request = GoogleGetBasicUrl("screenview");
		request += "&cd=" + title;

		ConnectionManager.GetInstance().GetFile(request);
	}

	private void GoogleLogEvent(string category, string action, string label, string value) {
		category = WWW.EscapeURL(category);
		action = WWW.EscapeURL(action);
		label = WWW.EscapeURL(label);
				
		string request = GoogleGetBasicUrl("event");
		request += "&ec=" + category; // Event category
		request += "&ea=" + action; // Event type
		// An empty label or value leaves its parameter out of the hit.
		if(!string.IsNullOrEmpty(label)) {
			request += "&el=" + label; // Event label
		}
		if(!string.IsNullOrEmpty(value)) {
			request += "&ev=" + value; // Event value
		}
		
		ConnectionManager.GetInstance().GetFile(request);
	}

	public void OnReceive(MetaManager.ManagerMessage message) {
		// Only LoadingComplete is handled, and other messages are ignored.
		switch(message.MessageType) {
		case MetaManager.MessageType.LoadingComplete:
			RefreshVars();
			break;
		}
	}
}
