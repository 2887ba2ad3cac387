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
        m_bInGame = true;
        m_strLabel = "TXT_TITLE_ALLTEXTS".L();
        base.Awake();
    }
    #endregion
    #endregion
	public void Start () 
    {
        OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().SetPauseButton(false);
	}
}
