// Stand-in for the SmartIAP billing plug-in: item data is ready after Initialize, every purchase ends unpaid (cancelled),
// and only a test's call of CompletePurchaseForTest reports a completed purchase.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum SmartIAPStoreSelection { ANDROID }

public enum SmartIAPStoreType { GOOGLE_PLAY }

public class SmartIAPReceipt
{
    public string sku;
    public string developerPayload;
}

public class SmartIAPItem
{
    public string sku;
    public string title;
    public string price;
}

public class SmartIAP
{
    private static readonly string[] PRICES = { "$0.99", "$2.99", "$4.99", "$9.99", "$19.99" };
    private static SmartIAP s_instance;

    private readonly Dictionary<string, SmartIAPItem> m_items = new Dictionary<string, SmartIAPItem>();
    private readonly Dictionary<string, string> m_payloads = new Dictionary<string, string>();

    public static SmartIAP Instance()
    {
        if (s_instance == null)
        {
            s_instance = new SmartIAP();
        }
        return s_instance;
    }

    /// <summary>
    /// Only the sku lists are used here. The key, the receipt URL, the payload and every flag are
    /// ignored, so nothing is verified, consumed, restored or posted, and no store is reached.
    /// </summary>
    public void Initialize(SmartIAPStoreSelection store, string publicKey, string receiptUrl, bool debug, bool autoConsume,
        string[] consumableSkus, string[] nonConsumableSkus, string[] subscriptionSkus, string[] otherSkus,
        bool restoreTransactions, bool postReceipts, string payload)
    {
        foreach (string[] skus in new string[][] { consumableSkus, nonConsumableSkus, subscriptionSkus, otherSkus })
        {
            foreach (string sku in skus ?? new string[0])
            {
                if (!m_items.ContainsKey(sku))
                {
                    SmartIAPItem item = new SmartIAPItem();
                    item.sku = sku;
                    item.title = sku;
                    // Titles and prices are made up here rather than read from a store. Each sku
                    // takes the next price in order of first sight, so the first costs $0.99 and
                    // the sixth or any later one costs $19.99.
                    item.price = PRICES[Math.Min(m_items.Count, PRICES.Length - 1)];
                    m_items[sku] = item;
                }
            }
        }
        SmartIAPAgent.ReportReady();
    }

    // The item data of an initialized sku, or null.
    public SmartIAPItem GetItem(string sku)
    {
        SmartIAPItem item;
        return sku != null && m_items.TryGetValue(sku, out item) ? item : null;
    }

    // Nothing is ever paid: next frame the purchase is reported cancelled (failed for an sku not initialized).
    public void Purchase(string sku, string developerPayload)
    {
        m_payloads[sku] = developerPayload;
        if (m_items.ContainsKey(sku))
        {
            SmartIAPAgent.ReportCancelled(sku);
        }
        else
        {
            SmartIAPAgent.ReportFailed(sku, "item unavailable");
        }
    }

    // For tests only: reports a completed purchase of sku at once, with the payload of its last Purchase call.
    public void CompletePurchaseForTest(string sku)
    {
        SmartIAPReceipt receipt = new SmartIAPReceipt();
        receipt.sku = sku;
        string payload;
        receipt.developerPayload = m_payloads.TryGetValue(sku, out payload) ? payload : string.Empty;
        SmartIAPAgent.ReportCompleted(receipt);
    }
}

// The plug-in's callback object: raises the store's answers one frame after they are asked for, as the store does.
public class SmartIAPAgent : MonoBehaviour
{
    public static event Action<bool, string> OnBillingSupported, OnSubscriptionSupported;
    public static event Action OnItemDataReady, OnCompletedTransactionsRestored;
    public static event Action<string> OnItemDataFailed, OnOwnedItemReported, OnPurchaseCancelled, OnItemAlreadyOwned,
        OnPurchaseCancelledByStore, OnReceiptPosted, OnFailedToPostReceipt, OnCompletedTransactionsFailedToRestore;
    public static event Action<string, string> OnPurchaseFailed;
    public static event Action<SmartIAPReceipt> OnPurchaseCompleted;
    public static event Action<SmartIAPStoreType> OnStoreDetected;

    private static SmartIAPAgent s_agent;
    private readonly List<Action> m_pending = new List<Action>();

    private static void Post(Action report)
    {
        if (s_agent == null)
        {
            GameObject go = new GameObject("SmartIAPAgent");
            DontDestroyOnLoad(go);
            s_agent = go.AddComponent<SmartIAPAgent>();
        }
        s_agent.m_pending.Add(report);
    }

    internal static void ReportReady()
    {
        Post(() =>
        {
            if (OnBillingSupported != null) OnBillingSupported(true, "OK");
            if (OnStoreDetected != null) OnStoreDetected(SmartIAPStoreType.GOOGLE_PLAY);
            if (OnItemDataReady != null) OnItemDataReady();
        });
    }

    internal static void ReportCancelled(string sku)
    {
        Post(() => { if (OnPurchaseCancelled != null) OnPurchaseCancelled(sku); });
    }

    internal static void ReportFailed(string sku, string error)
    {
        Post(() => { if (OnPurchaseFailed != null) OnPurchaseFailed(sku, error); });
    }

    internal static void ReportCompleted(SmartIAPReceipt receipt)
    {
        if (OnPurchaseCompleted != null) OnPurchaseCompleted(receipt);
    }

    private void Update()
    {
        Action[] due = m_pending.ToArray();
        m_pending.Clear();
        foreach (Action report in due)
        {
            report();
        }
    }
}
