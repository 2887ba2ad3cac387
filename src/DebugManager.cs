/*
 * Singleton debug helper. On wake it loads settings from a "debug" XML resource and restores the
 * stored total play time. Print, Error and Assert format their arguments and log them to the
 * console or to an on-screen buffer. Those calls are compiled only when DEBUGMODE is defined. Play
 * time is accumulated on each level load and saved on quit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;

public class DebugManager : MonoBehaviour {

	public const bool DebugMode				= false;
	private const bool AssertsOnExceptions	= true;
	public const bool Soak					= false;
	public const bool DebugTexts			= false;
	public const bool DebugNameChange		= false;
	public const bool DebugStore			= false;
	public const bool DebugNoPurchases		= false;
	public const bool DebugNoPowerupDisplay	= false;
	public const bool DebugNoToolDisplay	= false;
	public const bool DebugNoPurchaseDisplay = false;
	public const bool DebugNoScoreDisplay	= false;
	public const bool DebugSkipIntroIfNotReady = false;
	public const bool DebugTutorialSuperFast	= false;
	public const bool DebugNotifications		= false;
	public const bool DebugPopups				= false;
	public const bool DebugOldIphone			= false;
	public const bool NeverLose					= false;
	
	private static string Filter 	= string.Empty;
	private static bool OutputToConsole = true;
	private static bool OutputToScreen 	= false;

	public static bool LocShowTags = false;

	public const int MAX_LENGTH = 75;
	public const int MAX_TEXTS 	= 10;

	public const int ROW_HEIGHT	= 15;

	/// <summary>
	/// Stays -2 when the settings cannot be read; DebugSettings then turns that into a mixed flag
	/// and the value 2.
	/// </summary>
	public static int SvnVersion = -2;

	public static int TotalTimeInSeconds = 0;
	
	static DebugManager instance;

	List<string> m_arrTexts;
	Dictionary<string, string> m_arrStaticTexts;
	Dictionary<string, string> m_arrDebugVars;
	int m_nIndex;
	int m_nFontSize;
	bool m_bSvnMixed = false;

	Rect m_textArea, m_background;

	/// <summary>
	/// Example: 2.7 seconds elapsed adds 2 to the total and advances the start time by 2 seconds,
	/// so the remaining 0.7 seconds count toward the next call.
	/// </summary>
	static Vector3 ORIGINAL_POSITION = new Vector3(0,1,100);
	static Vector3 TEXT_OFFSET = new Vector3(0,0.02f,0);
	
	GUIStyle m_debugStyle;
	GUIStyle m_debugBackgroundStyle;

	public static DebugManager GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		Debug.LogError("DebugManager::Awake() - Started and printing on " + (OutputToConsole ? " Console " : string.Empty) + (OutputToScreen ? " Screen " : string.Empty));
		if (instance != null) {
			// A duplicate destroys its whole GameObject, not only this component.
			DestroyImmediate(gameObject);
			return;
		} else {
			instance = this;
			DontDestroyOnLoad(this);
		}
		
		m_arrTexts = new List<string>();
		m_arrStaticTexts = new Dictionary<string, string>();
		m_nFontSize = 10;
		
		transform.position = new Vector3(0,0,100);
		
		DebugSettings();

		m_background = new Rect(0, 0, Screen.width, 150);

		// Restarts the play-time clock and loads the stored total.
		ReadTotalTime();
	}

	public void LogCallback(string title, string message, LogType type){
		
		// Exceptions are turned into an assert popup; this has effect only in DEBUGMODE builds.
		if(type == LogType.Exception){
			if (AssertsOnExceptions){
				Assert(false, message, title);
			}
		}

	}

	public void Start() {
		Debug.Log("DebugManager::DebugCode() - Started");

		System.DateTime oldTime = System.DateTime.Now;
		DebugCode();
		Debug.Log("DebugManager::DebugCode() - Ended in " + (System.DateTime.Now - oldTime).TotalMilliseconds + " ms");
		// Looks up both GUI styles from the ScreenManager's default skin, so ScreenManager must
		// already be set up.
		m_debugStyle = ScreenManager.GetInstance().GetDefaultSkin().FindStyle("DebugStyle");
		m_debugBackgroundStyle = ScreenManager.GetInstance().GetDefaultSkin().FindStyle("DebugBackgroundStyle");
	}

	void DebugCode() {
	}

	void DebugSettings() {
		m_textArea = new Rect(0, Screen.height - 20, Screen.width, 20);

		m_arrDebugVars = new Dictionary<string, string>();

		// Each non-comment child of the root element becomes a key/value pair. A missing resource,
		// a missing "svn" or "Filter" key, or a bad number ends loading silently, and pairs read
		// before the failure are kept.
		TextAsset textSettings = (TextAsset)Resources.Load("debug", typeof(TextAsset));
		try {
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(textSettings.text);
			XmlNode rootNode = xmlDoc.ChildNodes[0];
			foreach (XmlNode xmlNode in rootNode.ChildNodes) {
				if (xmlNode.NodeType != XmlNodeType.Comment) {
					m_arrDebugVars.Add(xmlNode.Name, xmlNode.InnerText);
				}
			}

			SvnVersion = int.Parse(m_arrDebugVars["svn"]);
			Filter = m_arrDebugVars["Filter"];
		
		} catch {
		
		}

		// A negative value marks a mixed revision and is stored as its absolute value, e.g. -2
		// becomes 2 with m_bSvnMixed set.
		if (SvnVersion < 0) {
			m_bSvnMixed = true;
			SvnVersion = -SvnVersion;
		}

	}

	/// <summary>
	/// Converts a loaded debug variable with the type's TypeConverter, e.g. Get&lt;int&gt;("x")
	/// with "5" stored returns 5. A missing key returns default(T). Requires Awake to have run.
	/// </summary>
	public static T Get<T>(string key) {
		T result = default(T);

		if (instance.m_arrDebugVars.ContainsKey(key)) {
			TypeConverter typeConverter = TypeDescriptor.GetConverter(typeof(T));
			if (typeConverter == null) {
				return result;
			}

			object obj = typeConverter.ConvertFromString(instance.m_arrDebugVars[key]);
			if (obj == null) {
				return result;
			}
			result = (T) obj;
			return result;
		}
		return result;

	}

	public void OnGUI() {
	}
	
	public void Update() {
	}

	[System.Diagnostics.Conditional("DEBUGMODE")]
	public static void Print(params object[] text) {
		if (instance == null) {
			return;
		}

		if (!string.IsNullOrEmpty(Filter) && !text[0].ToString().Contains(Filter)) {
			return;
		}
		string message = ParseMessage(text);
		instance.Write(message, false);
	}

	[System.Diagnostics.Conditional("DEBUGMODE")]
	public static void Error(params object[] text) {
		if (instance == null) {
			return;
		}

		string message = ParseMessage(text);
		instance.Write(message, true);
	}

	[System.Diagnostics.Conditional("DEBUGMODE")]
	public static void Assert(string message, string title = "ASSERT") {
	}

	[System.Diagnostics.Conditional("DEBUGMODE")]
	public static void Assert(bool condition, string message, string title = "ASSERT") {
		if (instance != null && !condition) {
			instance.Write("ASSERT! " + message, false);
			PopupManager.ShowAssert(
				title,
				message,
				new string[]{ "BREAK".NL(), "COPY&\nCONTINUE".NL() },
				new PopupManager.PopupCallback[]{
					() => {
						Debug.Break();
					},
					() => {
						try {
							System.Type t = typeof(GUIUtility);
							System.Reflection.PropertyInfo p = t.GetProperty("systemCopyBuffer",
							                                                 System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
							// Uses reflection to set GUIUtility's non-public clipboard property;
							// any failure is ignored.
							p.SetValue(null, message, null);
						} catch {
						}
					}
				});

		}
	}

	/// <summary>
	/// The first argument forms a header line, and the rest are tab-indented and comma-separated,
	/// with null shown as "null". Example: ("A", 1, null) gives "A\n\t\t1, null". The array must
	/// not be empty.
	/// </summary>
	static string ParseMessage(object[] text) {
		string message = string.Empty + (text[0] ?? "null");
		message += "\n";
		if (text.Length > 1) {
			message += "\t\t" + (text[1] ?? "null");
			for (int i = 2; i < text.Length; ++ i) {
				message += ", " + (text[i] ?? "null");
			}
		}
		return message;
	}


	void Write(string text, bool error = false) {
		if (OutputToConsole) {
			if (error) {
				Debug.LogError(text);
			} else {
				Debug.Log(text);
			}
		}
		if (OutputToScreen) {
			text = ProcessForScreen(text);
			// The screen buffer holds at most MAX_TEXTS lines. Once full, every line shifts up by
			// one and the newest replaces the last.
			if (m_nIndex < MAX_TEXTS) {
				m_nIndex ++;
				m_arrTexts.Add(text);
			} else {
				for (int i = 0; i < m_arrTexts.Count - 1; ++ i) {
					m_arrTexts[i] = m_arrTexts[i+1];
				}
				m_arrTexts[m_arrTexts.Count - 1] = text;
			}
		}
	}

	[System.Diagnostics.Conditional("DEBUGMODE")]
	public void StaticPrint(string label, string text) {
		if (OutputToScreen) {
			if (m_arrStaticTexts.ContainsKey(label)) {
				// An empty text removes an existing label; a new label is added even when its text
				// is empty.
				if (!string.IsNullOrEmpty(text)) {
					m_arrStaticTexts[label] = text;
				} else {
					m_arrStaticTexts.Remove(label);
				}
			} else {
				m_arrStaticTexts.Add(label, text);
			}
		}
	}

	string ProcessForScreen(string message) {
		// Cuts the message to MAX_LENGTH characters before applying NoReturns.
		message = message.Substring(0, Mathf.Min(message.Length, MAX_LENGTH)).NoReturns();

		return message;
	}

	public void ReadTotalTime() {
		oldTime = System.DateTime.Now;
		TotalTimeInSeconds = PlayerPrefs.GetInt("TOTAL_TIME", 0);
	}

	public void WriteTotalTime() {
		// Adds the seconds since the last reset or level load before saving, so the stored total
		// includes the current session.
		OnLevelWasLoaded(0);	// adds the seconds since the last level load
		PlayerPrefs.SetInt("TOTAL_TIME", TotalTimeInSeconds);
	}

	public void OnApplicationQuit() 
	{
		WriteTotalTime();
	}

	private System.DateTime oldTime;

	public void OnLevelWasLoaded(int level) {
		// Only whole seconds are added, and oldTime advances by the same amount so fractions carry
		// over.
		int seconds = (int)(System.DateTime.Now - oldTime).TotalSeconds;
		TotalTimeInSeconds += seconds;
		oldTime = oldTime.AddSeconds(seconds);
	}

}
