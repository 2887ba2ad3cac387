/*
 * Keeps a single, scene-persistent listener for SmartIAPAgent billing events. The first instance
 * creates SmartIAP and survives scene loads, and any later instance destroys itself. Handlers are
 * attached on enable and detached on disable. Item-data results, successful or failed, both go to
 * RequestData. When a connection exists, it starts the Android store once with the skin's public
 * key and four coin-pack SKUs, and otherwise has PurchaseManager set up its offers. Completed
 * purchases are tracked and passed to PurchaseManager, failures and cancellations are only
 * tracked, and several events are ignored.
 */
using UnityEngine;

public class SmartIAPListener : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance. Nothing here sets it back to false, so once one
    /// listener has run Awake, each later one is destroyed.
    /// </summary>
    private static bool _instanceFound;

    /// <summary>
    /// Keeps Initialize to a single call per listener; later data events go to the PurchaseManager
    /// branch instead.
    /// </summary>
    private bool m_bRequestedActualData;

    /// <summary>
    /// Gates the Debug.Log output of the three logging handlers.
    /// </summary>
    private bool _debug = true;

    public static bool ShowStore = false;

    public SmartIAPListener()
    {
    }

    private void Awake()
    {
        if (_instanceFound)
        {
            Destroy(gameObject);
            return;
        }
        _instanceFound = true;
        // Called with the component; Unity keeps its root GameObject across scene loads.
        DontDestroyOnLoad(this);
        SmartIAP.Instance();
    }

    private void Start()
    {
    }

    private void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable. A handler added without one
        // would leave the static event holding this object after it is disabled.
        SmartIAPAgent.OnBillingSupported += OnBillingSupported;
        SmartIAPAgent.OnSubscriptionSupported += OnSubscriptionSupported;
        SmartIAPAgent.OnItemDataReady += OnItemDataReady;
        SmartIAPAgent.OnItemDataFailed += OnItemDataFailed;
        SmartIAPAgent.OnOwnedItemReported += OnOwnedItemReported;
        SmartIAPAgent.OnPurchaseCompleted += OnPurchaseCompleted;
        SmartIAPAgent.OnPurchaseFailed += OnPurchaseFailed;
        SmartIAPAgent.OnPurchaseCancelled += OnPurchaseCancelled;
        SmartIAPAgent.OnItemAlreadyOwned += OnItemAlreadyOwned;
        SmartIAPAgent.OnPurchaseCancelledByStore += OnPurchaseCancelledByStore;
        SmartIAPAgent.OnReceiptPosted += OnReceiptPosted;
        SmartIAPAgent.OnFailedToPostReceipt += OnFailedToPostReceipt;
        SmartIAPAgent.OnStoreDetected += OnStoreDetected;
        SmartIAPAgent.OnCompletedTransactionsRestored += OnCompletedTransactionsRestored;
        SmartIAPAgent.OnCompletedTransactionsFailedToRestore += OnCompletedTransactionsFailedToRestore;
    }

    private void OnDisable()
    {
        SmartIAPAgent.OnBillingSupported -= OnBillingSupported;
        SmartIAPAgent.OnSubscriptionSupported -= OnSubscriptionSupported;
        SmartIAPAgent.OnItemDataReady -= OnItemDataReady;
        SmartIAPAgent.OnItemDataFailed -= OnItemDataFailed;
        SmartIAPAgent.OnOwnedItemReported -= OnOwnedItemReported;
        SmartIAPAgent.OnPurchaseCompleted -= OnPurchaseCompleted;
        SmartIAPAgent.OnPurchaseFailed -= OnPurchaseFailed;
        SmartIAPAgent.OnPurchaseCancelled -= OnPurchaseCancelled;
        SmartIAPAgent.OnItemAlreadyOwned -= OnItemAlreadyOwned;
        SmartIAPAgent.OnPurchaseCancelledByStore -= OnPurchaseCancelledByStore;
        SmartIAPAgent.OnReceiptPosted -= OnReceiptPosted;
        SmartIAPAgent.OnFailedToPostReceipt -= OnFailedToPostReceipt;
        SmartIAPAgent.OnStoreDetected -= OnStoreDetected;
        SmartIAPAgent.OnCompletedTransactionsRestored -= OnCompletedTransactionsRestored;
        SmartIAPAgent.OnCompletedTransactionsFailedToRestore -= OnCompletedTransactionsFailedToRestore;
    }

    private void OnBillingSupported(bool supported, string response)
    {
        if (_debug)
        {
            Debug.Log(GetType().ToString() + " - OnBillingSupported: supported -> " + supported.ToString() + ", response -> " + response);
        }
    }

    private void OnSubscriptionSupported(bool supported, string response)
    {
        if (_debug)
        {
            Debug.Log(GetType().ToString() + " - OnSubscriptionSupported: supported -> " + supported.ToString() + ", response -> " + response);
        }
    }

    private void OnStoreDetected(SmartIAPStoreType store)
    {
    }

    private void OnItemDataReady()
    {
        RequestData();
    }

    /// <summary>
    /// A failure is handled like a success, so either outcome moves on to RequestData.
    /// </summary>
    private void OnItemDataFailed(string err)
    {
        RequestData();
    }

    private void RequestData()
    {
        // With no connection the request is dropped; nothing here retries it later.
        if (!ConnectionManager.HasConnection())
        {
            return;
        }

        // Example: the first call with a "GooglePlayPublicKey" skin var runs Initialize. Any later
        // call, or any call when the var is missing, runs InitPurchaseOffers instead.
        if (!m_bRequestedActualData && SkinManager.HasVar("GooglePlayPublicKey"))
        {
            // Only the four coin-pack SKUs are passed; the other product arrays are empty.
            SmartIAP.Instance().Initialize(SmartIAPStoreSelection.ANDROID, SkinManager.GetVar("GooglePlayPublicKey"), string.Empty, false, true,
                new string[]
                {
                    "training.coinpacka",
                    "training.coinpackb",
                    "training.coinpackc",
                    "training.coinpackd"
                },
                new string[0],
                new string[0],
                new string[0],
                false,
                false,
                string.Empty);
            // Set as soon as Initialize returns, whatever store events follow.
            m_bRequestedActualData = true;
        }
        else
        {
            PurchaseManager.GetInstance().InitPurchaseOffers();
        }
    }

    private void OnOwnedItemReported(string sku)
    {
    }

    private void OnPurchaseCompleted(SmartIAPReceipt receipt)
    {
        // Each completion makes two tracking calls, status plus SKU and then the developer
        // payload, before PurchaseManager completes the offer matching the SKU.
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, new string[] { "Completed", receipt.sku });
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.PurchaseComplete, new string[] { receipt.developerPayload });
        PurchaseManager.GetInstance().CompletePurchaseOffer(receipt.sku);
    }

    private void OnPurchaseFailed(string sku, string err)
    {
        // Failure and cancellation are only tracked; PurchaseManager is not told.
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, new string[] { "Failed", sku, err });
    }

    private void OnPurchaseCancelled(string sku)
    {
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, new string[] { "Cancelled", sku });
    }

    private void OnItemAlreadyOwned(string sku)
    {
    }

    private void OnPurchaseCancelledByStore(string sku)
    {
    }

    private void OnReceiptPosted(string response)
    {
    }

    private void OnFailedToPostReceipt(string err)
    {
    }

    private void OnCompletedTransactionsRestored()
    {
    }

    private void OnCompletedTransactionsFailedToRestore(string err)
    {
        if (_debug)
        {
            Debug.Log(GetType().ToString() + " - OnCompletedTransactionsFailedToRestore Fired. err -> " + err);
        }
    }
}
