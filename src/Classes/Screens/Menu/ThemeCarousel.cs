/*
 * Fills the carousel with ThemeManager's themes, marks each as bought from PlayerPrefs, and
 * preselects the saved theme before the base start.
 */
using UnityEngine;

public class ThemeCarousel : BaseCarousel
{
    public new void Awake()
    {
        m_strLabel = "TXT_MENU_CHANGETHEME".L();

        base.Awake();
    }

    public void Start()
    {
        Theme[] arrThemes = ThemeManager.GetInstance().GetThemes();

        string strTheme = PlayerPrefs.GetString("THEME");
        int nIndex = 0;
        foreach (Theme theme in arrThemes)
        {
            theme.Bought = PlayerPrefs.GetInt("THEME_" + theme.Id, 0) == 1;

            AddItem(theme.Name, theme);
            if (theme.Id == strTheme)
            {
                // Stays 0 if no theme matches the saved id.
                m_nIndex = nIndex;
            }
            nIndex++;
        }

        OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().ChangeColor(ConstantManager.COLORS[0]);
        base.Start();
    }
}
