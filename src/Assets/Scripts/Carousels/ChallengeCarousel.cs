/*
 * Builds the challenge menu carousel with one item per challenge and marks the challenge whose Id
 * equals SelectedId as the starting card. It sets the back target, switches the game to the menu
 * state and shows the overlay before base.Start runs.
 */
using UnityEngine;

public class ChallengeCarousel : BaseCarousel
{
    #region STATIC
    public static string SelectedId = string.Empty;
    #endregion
    public void Awake()
    {
        m_strLabel = "TXT_MENU_CHALLENGE".L();
        m_strBackName = "MainScreen";
        base.Awake();
        MainLogic.WaitingForPayment = false;
    }

    public void Start()
    {
        foreach (Challenge challenge in ChallengeManager.GetInstance().GetChallenges().Values)
        {
            // If several challenges share SelectedId, the last one wins; if none match, m_nIndex
            // keeps its earlier value.
            if (SelectedId == challenge.Id)
            {
                m_nIndex = challenge.Index;
            }
            AddItem(challenge.Title, challenge);
        }

        UserManager.NewGame = false;
        MainLogic.CurrentState = MainLogic.GameState.Menu;
        OverlayManager.GetInstance().SetVisible(true);
        base.Start();
    }
}
