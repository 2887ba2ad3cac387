/*
 * Builds an in-game screen that stacks every taunt as a coloured text line down from the top, and
 * turns off the purchase overlay's pause button.
 */
using UnityEngine;

public class AllTextsScreen : BaseScreen 
{
    #region DEFAULT_DATA
    public TextMesh TextTemplate;
    #endregion

    #region INIT

    #region INITIAL_LOAD
    public override void Awake()
    {
        m_strName = "AllTexts";
        m_bInGame = true;
        m_strLabel = "TXT_TITLE_ALLTEXTS".L();
        base.Awake();
    }
    #endregion
    #endregion
	public void Start () 
    {
        OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().SetPauseButton(false);

        // The funny texts, one under the other below the top bar, in the theme's colours
        TauntManager.Taunt[] taunts = TauntManager.GetInstance().GetTaunts();
        Color[] colors = ThemeManager.GetInstance().Colors;
        // Spacing is capped at 1.5 and otherwise fits all taunts into 8 units: 4 taunts give 1.5,
        // and 10 give 0.8.
        float step = Mathf.Min(1.5f, 8f / taunts.Length);
        for (int i = 0; i < taunts.Length; i++)
        {
            // Each line is centred in its slot, so with step 1.5 the first sits at y 2.75 and the
            // next at 1.25.
            TextMesh text = Instantiate(TextTemplate, new Vector3(0, 3.5f - step * (i + 0.5f), -1), Quaternion.identity) as TextMesh;
            text.text = taunts[i].Text;
            text.fontSize = taunts[i].Size;
            text.color = colors[i % colors.Length];
        }
	}
}
