using UnityEngine;

public class CopyrightScreen : BaseScreen 
{
    Rect m_mainRect, m_viewRect;
    string m_lines;
	public CopyrightScreen()
    {
	}
    Vector2 m_vecScroll = Vector2.zero;
	public override void Awake ()
    {
        base.Awake();
	}

    public void Start()
    {
        m_lines = Resources.Load<TextAsset>("text/copyright").text;
        float defaultHeight = Screen.height * 0.04f;
        m_mainRect = new Rect(Screen.width * 0.1f, Screen.height * 0.1f, Screen.width * 0.8f, Screen.height * 0.8f);
        // Scroll content is a fixed ten screen heights tall and narrower than the view, so only
        // vertical scrolling is needed.
        m_viewRect = new Rect(0f , 0f, Screen.width * 0.75f, Screen.height * 10f);
    }

    public void OnGUI()
    {
        m_vecScroll = GUI.BeginScrollView(m_mainRect, m_vecScroll, m_viewRect);
        GUI.color = Color.black;
        GUI.Label(m_viewRect, m_lines);
        GUI.EndScrollView();
    }
}
