/*
 * Fills a coin store carousel with the purchase offers that apply to the current game, skipping
 * those that don't fit. It then shows the purchase overlay and, during a new game, hides the tool
 * overlay.
 */
using UnityEngine;

public class CoinCarousel : BaseCarousel {

	public CoinCarousel()
    {
    }

    public override void Awake()
    {
        m_strLabel = "TXT_MENU_COINSTORE".L();
        // In a new game the back target is set to InfiniteLevel.
        if (UserManager.NewGame)
        {
            m_strBackName = "InfiniteLevel";
        }
        base.Awake();
    }
    public void Start()
    {
        var bConnect = ConnectionManager.HasConnection();
        foreach (PurchaseOffer offer in PurchaseManager.GetInstance().GetOffers())
        {
            if (offer.PurchaseType == PurchaseType.IAP_PURCHASE)
                continue;
            // Video offers need at least one of the two ad features.
            if (offer.PurchaseType == PurchaseType.VIDEO_ADCOLONY && !SkinManager.HasFeature("VUNGLE")&&!SkinManager.HasFeature("ADCOLONY"))
                continue;
            if (offer.PurchaseType == PurchaseType.ENDLESS && UserManager.NewGame && MainLogic.ChallengeData == null)
                continue;
            // The invite offer appears only once FB_CONNECT is above zero and a connection exists,
            // and the connect offer appears only before that.
            if (offer.PurchaseType == PurchaseType.FACEBOOK_INVITE && (AchievementManager.GetInstance().Get("FB_CONNECT") <= 0||!bConnect))
                continue;
            if (offer.PurchaseType == PurchaseType.FACEBOOK_CONNECT && AchievementManager.GetInstance().Get("FB_CONNECT") > 0)
                continue;
            if (offer != null)
                AddItem(offer.Label, offer);
        }
        OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
        if (UserManager.NewGame)
        {
            OverlayManager.GetInstance().SetVisible(false, "ToolOverlay");
        }
        base.Start();
    }
}
