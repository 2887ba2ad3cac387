/*
 * Shows two kinds of transient text. World-space TextMesh copies of a template, created by Add,
 * fade and grow each frame in Update until they are destroyed. On-screen messages queued by
 * AddMessage are drawn in OnGUI as a stack of up to three labels that fade out and slide down when
 * one leaves. Static helpers scale GUIText font sizes to the screen height, using 800 pixels as
 * the reference.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TextManager : MonoBehaviour {

	// STATIC INSTANCE //
	private static TextManager instance;
	
	// EDITABLE VARIABLES //
	public TextMesh TextTemplate; 
	public Font MessageFont; 
	
	// INTERNALS //
	private List<TextMesh> m_arrTexts; 

	// MANAGER INSTANCE //
	public static TextManager GetInstance()
	{
		return instance;
	}
	
	// MONO //
	public void Awake() {
		
		// SINGLETON CONTROL //
		if(instance == null) {
			instance = this;
		} else {
			Destroy(this.gameObject);
			return;
		}
		
		DontDestroyOnLoad(this);
		
		m_arrTexts = new List<TextMesh>();
	}
	
	/// <summary>
	/// The floating texts belong to the old scene and are destroyed with it, so their references
	/// are dropped.
	/// </summary>
	public void OnLevelWasLoaded(int level) {
		m_arrTexts.Clear();
	}
	
	// PUBLIC INTERFACE //
	public void Add(Vector3 position, int number, float alpha = 5) {
		
		// Zero amounts show nothing; other amounts read as "+ 5".
		if(number == 0)
			return;
		
		Add(position, "+ " + number, alpha);
	}	
	
	public void Add(Vector3 position, int number, Color color, float alpha = 5) {
		
		if(number == 0)
			return;
		
		Add(position, "+ " + number, color, alpha);
	}
	
	public void Add(Vector3 position, string text, float alpha = 5) {
		Add (position, text, Color.white, alpha);
	}
		
	public void Add(Vector3 position, string text, Color color, float alpha = 5) {

		TextMesh tm = Instantiate(TextTemplate, position, Quaternion.identity) as TextMesh;	
		tm.text = text;
		// Alpha above 1 keeps the text fully opaque until Update lowers it below 1. From the
		// default of 5 this takes about 400 frames, and about 490 frames pass before alpha falls
		// under 0.1 and the text is destroyed.
		tm.color = new Color(color.r, color.g, color.b, alpha);
		// High sorting order, so the text draws in front of sprites with lower orders.
		tm.renderer.sortingOrder = 5100;
		
		m_arrTexts.Add(tm);
	}
	
	private Vector3 m_vecShadow = ConstantManager.SHADOW_OFFSET;
	private float m_fShadow = ConstantManager.SHADOW_SCALE;
	
	public void Update() {
		List<TextMesh> toBeDeleted = new List<TextMesh>();

		// REMOVE ALL NULL //
		m_arrTexts.RemoveAll(tm => tm == null);
			 
		
		foreach(TextMesh tm in m_arrTexts) {
			tm.color = new Color(tm.color.r, tm.color.g, tm.color.b, tm.color.a - 0.01f);
			
			// SCALE //
			tm.transform.localScale = Vector2.one * (tm.transform.localScale.x + 0.001f);
			
			if(tm.color.a < 0.1f) {
				
				
				toBeDeleted.Add(tm);
			}
		}		
		
		// Removal happens after the loop because the list cannot change while it is being
		// enumerated.
		foreach(TextMesh del in toBeDeleted) {
			Destroy(del.gameObject);
			m_arrTexts.Remove(del);
		}
	}
	
	#region RESIZE METHODS
	
	// RESIZES ALL NON-TESTMESH TEXTS ON SCREEN //
	public static void ResizeTexts() {
		GUIText[] allTexts = (GUIText[])FindObjectsOfType(typeof(GUIText));
		
		foreach(GUIText t in allTexts) {
			
			// The [RES] marker added below stops a text from being scaled twice when this method
			// runs again.
			if(t.name.Contains("[RES]"))
				continue;
			
			// Scales by screen height over 800: size 30 at height 1200 becomes 45.
			t.fontSize = (int)((float)t.fontSize * (float)Screen.height / 800f);
			
			t.name += " [RES]";
		}
	}
	
	public static int ResizeText(int size) {
		
		// The result is truncated: size 30 at height 600 gives 22.
		return (int)((float)size * (float)Screen.height / 800f);
	}
		
	public static void SetTextColor(Color color) {
		GUIText[] allTexts = (GUIText[])FindObjectsOfType(typeof(GUIText));
		
		foreach(GUIText t in allTexts) {
			t.color = color;
		}
	}
	
	#endregion
	
	#region PAPER MESSAGE
	
	// STRUCT //
	private class TextMessage {
		
		public string Text;
		public Color Color;
		public float Alpha;
		
		public TextMessage (string _text, Color _color, float _alpha) {
			
			this.Text = _text;
			this.Color = _color;
			this.Alpha = _alpha;
		}
	} 

	// MESSAGE PAPER //
	private Rect m_messageRect;
	private GUIStyle m_style;
	private float m_fSlidingIndex;
	private float m_fMessageAlphaDec;
	
	private List<TextMessage> m_arrTextMessages;
		
	public void Start() {
		
		// The base message row sits at 73% of the screen height, and each row is 3.5% of the
		// height tall.
		m_messageRect = new Rect(Screen.width * 0f, Screen.height * 0.73f, Screen.width, Screen.height * 0.035f);
		
		m_style = new GUIStyle();
		m_style.alignment = TextAnchor.MiddleCenter;
		m_style.normal.textColor = Color.white;
		m_style.fontSize = ResizeText(30);
		m_style.font = MessageFont;
		
		m_arrTextMessages = new List<TextMessage>(); 
	}
		
	public void OnGUI() { 
		
		// REMOVAL LIST //
		List<TextMessage> removal = null;
		
		// After a removal the slide offset goes from 1 back to 0, moving the remaining rows down
		// one row over about 50 calls.
		if(m_fSlidingIndex > 0) {
			m_fSlidingIndex -= 0.02f;
		}
		
		int count = 0;
		foreach(TextMessage message in m_arrTextMessages) {
			
			// The oldest message sits on the base row, and each later message one row above the
			// previous one.
			Rect position = new Rect(0, m_messageRect.yMin - m_messageRect.height * (count + m_fSlidingIndex), m_messageRect.width, m_messageRect.height);
			count++;
			
			// TEXT STYLE //
			m_style.normal.textColor = new Color(message.Color.r, message.Color.g, message.Color.b, message.Alpha);
			
			// ALPHA DEC //
			message.Alpha -= m_fMessageAlphaDec;
			// The fade is applied per OnGUI call, which may run several times a frame. At 0.03 per
			// call, a normal message (alpha 10) is removed after about 334 calls.
			if(message.Alpha < 0) {
				removal = removal ?? new List<TextMessage>();
				removal.Add(message);
			}
			
			// TEXT //
			GUI.Label(position, message.Text, m_style);
		}
		
		// LIST DECAY //
		if(removal != null) {
			foreach(TextMessage removed in removal) {
				m_arrTextMessages.Remove(removed);	
				m_fSlidingIndex = 1;
			}
		}
	}
	
	public void ClearMessages() {
		foreach(TextMessage message in m_arrTextMessages) {
			// Caps the persistent alpha of 1000 to 10, so cleared messages fade like normal ones
			// at the faster 0.2 rate, in about 50 calls.
			message.Alpha = Mathf.Clamp(message.Alpha, 0f, 10f);
		}
		
		m_fMessageAlphaDec = 0.2f;
	}
	
	public void AddMessage(string text, Color color, bool persistent = false) {
		TextMessage message = new TextMessage(text, color, persistent ? 1000 : 10f);
		// Resets the fade rate for all messages, so adding a message after ClearMessages slows the
		// clearing fade again.
		m_fMessageAlphaDec = 0.03f;
		
		m_arrTextMessages.Add(message); 
		// At most three messages are kept; the oldest is dropped and the stack slides down.
		if(m_arrTextMessages.Count > 3) {
			m_arrTextMessages.RemoveAt(0);
			m_fSlidingIndex = 1f;
		}		
	}
	
	#endregion	
}
