/*
 * A carousel card that keeps a data object, pulses its button's alpha while it is selected and
 * shining is on, and turns a tap on the selected card's button into Select. A tap counts only if a
 * touch begins and ends on the button with no PositionChanged call in between and no popup
 * showing. Init, Update and Select are virtual, and SplitLine wraps text for the cards' labels.
 */
using UnityEngine;

public class CarouselItem : MonoBehaviour
{
    /// <summary>
    /// Static, so one switch starts or stops the shine on every card at once.
    /// </summary>
    public static bool AnimateShine;

    public TextMesh Text;
    public GameObject Background;
    public GameObject Button;
    public GameObject Sticker;

    public bool Selected;

    protected object m_objData;

    private bool m_bPressed;

    public virtual void Init(object data)
    {
        m_objData = data;
    }

    // Shines the selected card's button, and selects the card when its button is tapped
    public virtual void Update()
    {
        SpriteRenderer button = Button.GetComponent<SpriteRenderer>();
        Color color = button.color;
        // PingPong runs 0 to 1 and back every two seconds, so alpha swings between 0.75 and 1; at
        // Time.time 0.5 it is 0.875.
        color.a = AnimateShine && Selected ? 0.75f + 0.25f * Mathf.PingPong(Time.time, 1f) : 1f;
        button.color = color;

        // An unselected card, or one under a popup, forgets any press, so a press made earlier
        // cannot complete later.
        if (!Selected || PopupManager.IsShowing())
        {
            m_bPressed = false;
            return;
        }

        // All touches share the one pressed flag, so the last touch to begin decides whether a
        // release can tap.
        foreach (Touch touch in Input.touches)
        {
            bool onButton = IsOnButton(button, touch.position);
            if (touch.phase == TouchPhase.Began)
            {
                m_bPressed = onButton;
            }
            else if (touch.phase == TouchPhase.Ended && m_bPressed)
            {
                m_bPressed = false;
                // Releasing off the button cancels the tap, even though the press began on it.
                if (onButton)
                {
                    Select();
                }
            }
        }
    }

    public virtual void Select()
    {
        SoundManager.GetInstance().PlaySound("button", false);
    }

    // A swipe moves the cards: a press that began before it is no tap
    public void PositionChanged()
    {
        m_bPressed = false;
    }

    /// <summary>
    /// Greedy wrap: words are joined by spaces while the line stays within maxLength, and a longer
    /// word stays whole on its own line; "one two three" with 7 gives "one two\nthree".
    /// </summary>
    protected string SplitLine(string text, int maxLength)
    {
        string result = string.Empty;
        string line = string.Empty;
        foreach (string word in text.Split(' '))
        {
            if (line.Length > 0 && line.Length + 1 + word.Length > maxLength)
            {
                result += line + "\n";
                line = word;
            }
            else
            {
                line += (line.Length > 0 ? " " : string.Empty) + word;
            }
        }
        return result + line;
    }

    private bool IsOnButton(SpriteRenderer button, Vector2 screenPosition)
    {
        // Screen point to world through Camera.main, then compared with half the sprite's bounds
        // around the transform's position.
        Vector3 offset = Camera.main.ScreenToWorldPoint(screenPosition) - button.transform.position;
        Vector3 size = button.bounds.size;
        return Mathf.Abs(offset.x) <= size.x * 0.5f && Mathf.Abs(offset.y) <= size.y * 0.5f;
    }
}
