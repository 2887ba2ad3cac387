/*
 * A singleton that survives scene loads, builds the store's offer list and carries out the chosen
 * offer. InitPurchaseOffers turns each OFFER_SPRITES sku that SmartIAP knows into a coin-pack
 * offer. GetOffers adds four free offers on every call. InitPurchase dispatches by PurchaseType to
 * Facebook, AdColony, the endless level or SmartIAP, and CompletePurchaseOffer credits coins by
 * sku. A coin pack's reward is COIN_REWARD at the sku's position in the copied OFFER_SPRITES keys,
 * so that array must follow the same order.
 */
using UnityEngine;
using System.Collections.Generic;

// The coin store: coin packs sold through SmartIAP and the free offers (Facebook connect and invite, video ad, endless play)
public class PurchaseManager : MonoBehaviour
{
    /// <summary>
    /// The keys decide which skus are coin packs. The sprite paths are not read in this class.
    /// </summary>
    public static Dictionary<string, string> OFFER_SPRITES = new Dictionary<string, string>()
    {
        { ConstantManager.SKU_A_COINPACK, "purchase/coinpack_a" },
        { ConstantManager.SKU_B_COINPACK, "purchase/coinpack_b" },
        { ConstantManager.SKU_C_COINPACK, "purchase/coinpack_c" },
        { ConstantManager.SKU_D_COINPACK, "purchase/coinpack_d" }
    };

    private const string SKU_FACEBOOK_CONNECT = "facebook_connect";
    private const string SKU_FACEBOOK_INVITE = "facebook_invite";
    private const string SKU_VIDEO = "video_adcolony";
    private const string SKU_ENDLESS = "endless";
    /// <summary>
    /// Used as the video offer's Id, which InitPurchase passes to AdColony.
    /// </summary>
    private const string ADCOLONY_ZONE_ID = "YOUR_ADCOLONY_ZONE_ID";

    private static PurchaseManager instance = null;

    private List<PurchaseOffer> m_arrStoreOffers = new List<PurchaseOffer>();
    /// <summary>
    /// Filled lazily, one texture per size.
    /// </summary>
    private Dictionary<CoinSize, Texture2D> m_coinTextures = new Dictionary<CoinSize, Texture2D>();

    public static PurchaseManager GetInstance()
    {
        return PurchaseManager.instance;
    }

    private void Awake()
    {
        if (instance == null)
        {
            PurchaseManager.instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            DestroyImmediate(this);
        }
    }

    public Texture2D GetCoinTexture(CoinSize size)
    {
        if (!m_coinTextures.ContainsKey(size))
        {
            // For example, CoinSize.Medium loads "purchase/coin_medium". A null result is cached
            // too and is not loaded again.
            m_coinTextures[size] = Resources.Load<Texture2D>("purchase/coin_" + size.ToString().ToLower());
        }
        return m_coinTextures[size];
    }

    // The coin packs the store knows about, from its item data
    public void InitPurchaseOffers()
    {
        // Cleared so that repeated calls do not duplicate packs.
        m_arrStoreOffers.Clear();

        string[] skus = new string[OFFER_SPRITES.Keys.Count];
        OFFER_SPRITES.Keys.CopyTo(skus, 0);
        // i indexes both skus and COIN_REWARD. A skipped sku leaves a gap, so if the second sku is
        // missing, the offers get Index 0, 2 and 3.
        for (int i = 0; i < skus.Length; i++)
        {
            SmartIAPItem item = SmartIAP.Instance().GetItem(skus[i]);
            if (item == null)
            {
                continue;
            }

            PurchaseOffer offer = new PurchaseOffer();
            offer.Id = item.sku;
            offer.Sku = item.sku;
            offer.Title = item.title;
            offer.Price = item.price;
            // Packs show the store price as the amount paid, while free offers show a text key.
            offer.WhatUserPays = item.price;
            offer.CoinReward = ConstantManager.COIN_REWARD[i];
            offer.Label = "TXT_REWARD".L() + " " + offer.CoinReward;
            offer.Index = i;
            offer.PurchaseType = PurchaseType.COIN_PURCHASE;
            m_arrStoreOffers.Add(offer);
        }
    }

    // The coin packs first (their Index is their place in OFFER_SPRITES), then the free offers
    public PurchaseOffer[] GetOffers()
    {
        // Copied so that the free offers appended below never pile up in m_arrStoreOffers.
        List<PurchaseOffer> offers = new List<PurchaseOffer>(m_arrStoreOffers);
        // offers.Count is read before each Add, so free offers continue the numbering. With four
        // packs they get 4, 5, 6 and 7.
        offers.Add(CreateOffer(SKU_FACEBOOK_CONNECT, PurchaseType.FACEBOOK_CONNECT, "TXT_OFFER_CONNECT", "TXT_POPUP_CONNECT_FACEBOOK", "TXT_OFFER_FREE", ConstantManager.FB_COIN_GIFT, offers.Count));
        offers.Add(CreateOffer(SKU_FACEBOOK_INVITE, PurchaseType.FACEBOOK_INVITE, "TXT_OFFER_INVITE", "TXT_POPUP_INVITE", "TXT_OFFER_FREE", 0, offers.Count));
        offers.Add(CreateOffer(SKU_VIDEO, PurchaseType.VIDEO_ADCOLONY, "TXT_OFFER_VIDEO", "TXT_OFFER_VIDEO_DESCRIPTION", "TXT_OFFER_FREE", ConstantManager.VIDEO_AD_REWARD, offers.Count));
        offers.Add(CreateOffer(SKU_ENDLESS, PurchaseType.ENDLESS, "TXT_ENDLESS", "TXT_ENDLESS_DESCRIPTION", "TXT_JUSTPLAY", 0, offers.Count));
        return offers.ToArray();
    }

    private PurchaseOffer CreateOffer(string sku, PurchaseType type, string title, string label, string whatUserPays, int coinReward, int index)
    {
        PurchaseOffer offer = new PurchaseOffer();
        // The video offer's Id is the AdColony zone. Every other offer uses its sku.
        offer.Id = type == PurchaseType.VIDEO_ADCOLONY ? ADCOLONY_ZONE_ID : sku;
        offer.Sku = sku;
        // The title stays a text key, while the label is localized here.
        offer.Title = title;
        offer.Label = label.L();
        offer.WhatUserPays = whatUserPays;
        offer.Price = string.Empty;
        offer.CoinReward = coinReward;
        offer.Index = index;
        offer.PurchaseType = type;
        return offer;
    }

    public void InitPurchase(PurchaseOffer offer)
    {
        // Tracked before any outcome, including failed or cancelled attempts.
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, new string[] { "Started", offer.Sku });

        switch (offer.PurchaseType)
        {
            case PurchaseType.FACEBOOK_CONNECT:
                // Read before login because OnLogin sets FB_CONNECT to 1 before calling back, so a
                // later read would always see it as connected.
                bool connected = AchievementManager.GetInstance().Get("FB_CONNECT") > 0;   // the gift is for the first sign-in only
                // If login fails, the callback never runs and no coins are added.
                FacebookManager.GetInstance().CallFBLogin(delegate { if (!connected) CompletePurchaseOffer(offer.Sku); });
                break;
            case PurchaseType.FACEBOOK_INVITE:
                // No coins are credited here. The invite offer's reward is 0.
                FacebookManager.GetInstance().InviteFriends();
                break;
            case PurchaseType.VIDEO_ADCOLONY:
                // Coins are credited as soon as ShowVideoAd returns true.
                if (AdColony.IsVideoAvailable(offer.Id) && AdColony.ShowVideoAd(offer.Id))
                {
                    CompletePurchaseOffer(offer.Sku);
                }
                break;
            case PurchaseType.ENDLESS:
                // Clears any challenge chosen earlier before the level loads.
                MainLogic.ChallengeData = null;
                ScreenManager.GetInstance().Go("InfiniteLevel");
                break;
            default:
                if (ConnectionManager.CheckConnectionWithPopup() && SmartIAP.Instance().GetItem(offer.Sku) != null)
                {
                    // The install's stored UNIQUE_ID goes with the purchase. Nothing is credited
                    // in this method.
                    SmartIAP.Instance().Purchase(offer.Sku, PlayerPrefs.GetString("UNIQUE_ID"));
                }
                break;
        }
    }

    // A purchase went through: the offer's coins are added (a coin pack's from COIN_REWARD, even before the store data)
    public void CompletePurchaseOffer(string sku)
    {
        string[] skus = new string[OFFER_SPRITES.Keys.Count];
        OFFER_SPRITES.Keys.CopyTo(skus, 0);
        // Coin packs are matched first, so crediting them does not depend on InitPurchaseOffers
        // having run.
        int index = System.Array.IndexOf(skus, sku);
        if (index >= 0)
        {
            UserManager.AddCoins(ConstantManager.COIN_REWARD[index]);
            return;
        }

        // GetOffers rebuilds the free offers. For example, "facebook_connect" adds FB_COIN_GIFT
        // and "endless" adds 0.
        foreach (PurchaseOffer offer in GetOffers())
        {
            if (offer.Sku == sku)
            {
                UserManager.AddCoins(offer.CoinReward);
                return;
            }
        }
        Debug.LogWarning("PurchaseManager: no offer for " + sku);
    }
}
