/*
 * Quit confirmation menu: one button returns to "MainScreen" and the other calls Application.Quit.
 * The label is set before base.Awake runs.
 */
using UnityEngine;

public class QuitScreen : BaseMenu
{

    public override void Awake()
    {
        m_strLabel = "TXT_TITLE_QUIT".L();
        base.Awake();
    }

    public override void Start()
    {
        AddButton(0, BaseButton.ButtonMode.NormalButton, "TXT_MENU_STAY", "buttons/button_red_pill", "MainScreen");
        AddButton(1, BaseButton.ButtonMode.NormalButton, "TXT_MENU_LEAVE", "buttons/button_blue_pill", new BaseScreen.ButtonCallback(Application.Quit));
        base.Start();
    }
}
