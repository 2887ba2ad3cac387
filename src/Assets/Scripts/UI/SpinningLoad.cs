/*
 * Shows a loading indicator: a spinner sprite that rotates every frame and a text line that steps
 * through a list of localized messages. Init builds that list from a mask and a count, and gives
 * the title, the text and the spinner the same color. The caller then polls TriggeredUpdate each
 * frame; it advances the text after a delay and reports true once the last message has stayed up
 * for that delay. SetEnabled(false) destroys the spinner and background, after which Update no
 * longer rotates anything.
 */
using UnityEngine;

public class SpinningLoad : MonoBehaviour
{
	// Objects
	public GUIText Text;
	public GUIText Title;
	
	public GameObject Spinner;
    public GameObject Background;
	
	// References
	private float m_fCounter = 0f;
	private int m_nTextIndex = 0;
	private string[] m_arrTexts;

	// Methods
	private void Awake ()
	{
	}

	// Sets the component of the texts to enable
	public void SetEnabled(bool enabled)
	{
		Text.enabled = enabled;
		
		if(enabled == false)
		{
			// Destroy the spinner and background
			GameObject.Destroy(Spinner);
			Spinner = null;
            GameObject.Destroy(Background);
			Background = null;
		}
	}

	public void Init(string mask, int total, string title)
	{
        SpriteRenderer renderer = Spinner.GetComponent<SpriteRenderer>();
        Color color = Util.FromHex("FF2911");
        Title.color = Text.color = renderer.color = color;

        Title.text = title;

		if(total == 0)
		{
			// A zero total still gets one empty entry, so index 0 is valid, the text is cleared
			// and TriggeredUpdate can still finish.
			m_arrTexts = new string[] {string.Empty};
		}
		else
		{
			m_arrTexts = new string[total];

			for(int i = 0; i < total; i ++)
			{
                // Each entry is the mask with a 1-based number appended, then localized; mask "M"
                // with total 2 gives keys "M1" and "M2".
                m_arrTexts[i] = (mask == string.Empty) ? string.Empty : (mask + (i + 1)).L();
			}
		}

		Text.text = m_arrTexts[0];
		// Font size scales from 25 at a 480-pixel-wide screen, so a 960-wide screen gets 50.
		Text.fontSize = (int)(Screen.width/480f * 25);
	}
	
	public void Init(string mask, int total)
	{
		Init(mask, total, null);
	}
	
	// Update is called once per frame
	public void Update ()
	{
        if (Spinner != null)
        {
            // Turns 5 degrees per frame at 60 fps, scaled by smoothed frame time so the speed
            // holds at other frame rates.
            Spinner.transform.Rotate(new Vector3(0f, 0f, -5f * Time.smoothDeltaTime * 60f));
        }
	}
	
	// Triggered when the update function updates
	public bool TriggeredUpdate()
	{
		if(m_arrTexts == null)
		{
			return false;
		}
		
		// The counter is measured in 60 fps frame units, the same units INTRO_TEXT_DELAY is
		// compared in.
		m_fCounter += Time.smoothDeltaTime * 60f;
		
		if(m_fCounter > ConstantManager.INTRO_TEXT_DELAY && m_nTextIndex < m_arrTexts.Length - 1)
		{
			m_fCounter = 0f;
			m_nTextIndex ++;
			
			// Update the text
			Text.text = m_arrTexts[m_nTextIndex];
		}
		else if(m_fCounter > ConstantManager.INTRO_TEXT_DELAY && m_nTextIndex >= m_arrTexts.Length - 1)
		{
			return true;
		}

		return false;
	}
}
