/// <summary>
/// Purchase and reward sources, each with an explicit integer value from 0 to 6.
/// </summary>
public enum PurchaseType
{
    FACEBOOK_CONNECT = 0,
    FACEBOOK_INVITE = 1,
    IAP_PURCHASE = 2,
    VIDEO_ADCOLONY = 3,
    COIN_PURCHASE = 4,

    ENDLESS = 5,
    IAP_9APP = 6
}
