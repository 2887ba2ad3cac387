/*
 * Tracks the player's coin balance and total distance in static fields that load lazily from
 * PlayerPrefs on first read and are saved back on each Buy, AddCoins or AddDistance.
 * CheckCanBuyWithPopup returns true only for a free or affordable cost; otherwise it raises a
 * popup whose callbacks carry the outcome. RetrieveCoins credits server-side pending coins through
 * AddCoins. Share posts a link carrying a shift-encoded summary of the last game.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;

public class UserManager : MonoBehaviour {
	
	
	public static bool NewGame = false;
	
	public static bool CoinsToAdd = false;
    public static bool DistanceToAdd = false;

    // Returning data		
    public static string EncryptedMessage = null;
	public static int LastScore = 0;
	public static int LastDistance = 0;
	public static int LastReward = 0;
	public static bool LastWin = false;
	public static Texture2D Avatar = null;
	
	public static bool ColorblindMode = false;

	public static TauntManager.Taunt LastTaunt;
	public static string LastOpponent = string.Empty;

	// Users data
	private static int s_nCoins = -1;
	/// <summary>
	/// A value of -1 in either field means not yet loaded, and the getters then read PlayerPrefs.
	/// Any negative value counts as unloaded, so a negative balance is re-read on every GetCoins.
	/// </summary>
	private static int s_nTotalDistance = -1;
	
	// ========================================================================
	// Coins related Functions
	// ========================================================================
	public static void SetCoins(int coins) {
		// Changes only the cached value. Nothing is written to PlayerPrefs until a later Buy or
		// AddCoins, so without one the value is lost on restart.
		s_nCoins = coins;
	}

	public static int GetCoins() {
		if(s_nCoins < 0) {
            // Fallback chain: saved COINS, else the skin variable STARTING_COINS, else 10000. The
            // default is parsed on every load, even when COINS exists, so a non-numeric
            // STARTING_COINS makes int.Parse throw.
            s_nCoins = PlayerPrefs.GetInt("COINS", int.Parse(SkinManager.GetVar("STARTING_COINS") ?? "10000"));
		}
		
		return s_nCoins;
	}
    public static void SetDistance(int distance)
    {
        s_nTotalDistance = distance;
    }

    public static int GetDistance()
    {
        if (s_nTotalDistance < 0)
            s_nTotalDistance = PlayerPrefs.GetInt("TOTALDISTANCE", 0);

        return s_nTotalDistance;
    }
	
	// Helper function to check if the player can buy a certain 
	// item without actually doing so
	public static bool CanBuy(int coins) {
		// Called only to load the cache. For example, a balance of 750 and a cost of 750 gives
		// true.
		GetCoins();
		return (coins <= s_nCoins);
	}

	public static bool CheckCanBuyWithPopup(int coins) {
		// Shorthand with no cancel action, a yes action that opens the CoinCarousel screen, and
		// direct purchase switched off.
		return CheckCanBuyWithPopup(coins, null, delegate {
            ScreenManager.GetInstance().Go("CoinCarousel");
        });
	}
	
	public static bool CheckCanBuyWithPopup(int coins, PopupManager.PopupCallback cbNo, PopupManager.PopupCallback cbYes) {
		return CheckCanBuyWithPopup(coins, cbNo, cbYes, false);
	}
	
	public static bool CheckCanBuyWithPopup(int coins, PopupManager.PopupCallback cbNo, PopupManager.PopupCallback cbYes, bool attemptDirectPurchase) {
		// A cost of 0 passes without loading the balance. Offline, an unaffordable cost returns
		// false with no popup.
		if((coins == 0) || CanBuy(coins)) {
			return true;
		}
		
		if(!ConnectionManager.HasConnection()) {
			return false;
		}

		// Get coin pack deal
		if(attemptDirectPurchase && ConnectionManager.HasConnection()) {
			// Searches the offers for the pack SKU. Any exception while doing so, or no match,
			// falls through to the generic not-enough popup below.
			try {
				PurchaseOffer[] deals = PurchaseManager.GetInstance().GetOffers();
				PurchaseOffer bestOffer = null;
				foreach(PurchaseOffer deal in deals) {
					if(deal.Sku == "training.coinpacka") {
						bestOffer = deal;
						break;
					}
				}

				if(bestOffer != null) {
					// The yes action calls cbYes before starting the purchase and switching to
					// InfiniteLevel, so cbYes must not be null here. It runs later, outside this
					// try block.
					PopupManager.Show(string.Empty, new object[] { PopupManager.IconType.CoinIcon, ("TXT_POPUP_BUYPACK1".L() + bestOffer.CoinReward + "TXT_POPUP_BUYPACK2".L() + bestOffer.Price + "?").NL(), ("TXT_POPUP_NEED".L() + coins).NL() }, new string[] { "CANCEL", "TXT_POPUP_BUY" }, new PopupManager.PopupCallback[] { cbNo, delegate {
						cbYes();
						PurchaseManager.GetInstance().InitPurchase(bestOffer);
						ScreenManager.GetInstance().Go("InfiniteLevel");
					} }, 0, PopupManager.PopupType.SPECIAL_BUY);
					return false;
				}
			} catch { }
		}

		// Failed to get the deal, use normal inform popup
		PopupManager.Show("TXT_TITLE_POPUP_NOT_ENOUGH", new object[] { PopupManager.IconType.CoinIcon, string.Empty, "TXT_POPUP_WANT_COINSTORE"}, new string[] { "NO", "YES" }, new PopupManager.PopupCallback[] { cbNo, cbYes }, 1, PopupManager.PopupType.SPECIAL_BUY2);
		// Both popup paths return false straight away. The player's choice arrives later through
		// cbNo or cbYes, matched to the buttons by array position.
		return false;
	}

	// Buy a certain item
	public static void Buy(int coins) {
		// There is no balance check here, so callers must confirm with CanBuy first, or the
		// balance goes negative and is saved that way. Costs of zero or less are ignored.
		if(coins <= 0) { return; }
		
		// Get current balance
		GetCoins();
		
		// Subtract item cost
		s_nCoins -= coins;
		
		// The balance is saved before the PurchaseOverlay refresh below, so it is stored even if
		// that refresh fails.
		PlayerPrefs.SetInt("COINS", s_nCoins);
		
		// Refresh coins
		((PurchaseOverlay)OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent(typeof(PurchaseOverlay))).SendMessage("Highlight");
	}
	
	public static void AddCoins(int coins) {
		if(coins <= 0) { return; }
		
		GetCoins();
		
		s_nCoins += coins;
		PlayerPrefs.SetInt("COINS", s_nCoins);
		
		((PurchaseOverlay)OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent(typeof(PurchaseOverlay))).SendMessage("Highlight");
		
		// Reports the new balance, not the amount added, to the COINS_MAX achievement.
		AchievementManager.GetInstance().Track("COINS_MAX", s_nCoins, AchievementManager.TargetType.IfLarger);
	}
    public static void AddDistance(int distance)
    {
        if (distance <= 0) { return; }

        GetDistance();

        s_nTotalDistance += distance;
        PlayerPrefs.SetInt("TOTALDISTANCE", s_nTotalDistance);
    }

	// ========================================================================
	// Colorblind related Functions
	// ========================================================================
	public static void SwitchColorblind() {
		ColorblindMode = !ColorblindMode;
		PlayerPrefs.SetInt("COLORBLIND", ColorblindMode ? 1 : 0);
	}
		
	public static void Rate() {
		AchievementManager.GetInstance().DelayedTrack("RATE");
		Application.OpenURL("market://details?id=" + SkinManager.GetVar("BundleIdentifier"));
	}
	
	// ========================================================================
	// Server Related Functions
	// ========================================================================
	public static void PublishUser(MonoBehaviour parent, string userName, string facebookId) {

		// Fire-and-forget: no callback is passed, so the response is ignored.
		string url = "https://api.game-backend.example/config/training/publishuser.php?id=" + 
			WWW.EscapeURL(PlayerPrefs.GetString("UNIQUE_ID")) + "&name=" + WWW.EscapeURL(userName) + "&fbid=" + facebookId;
		ConnectionManager.GetInstance().GetFile(url);
	}
	
	public static void PublishChallenge(string id, MonoBehaviour parent, bool completed) {
	}
	
	public static void PublishTheme(string id, MonoBehaviour parent) {
	}
	
	public static void PublishCoins(MonoBehaviour parent) {
	}
	
	public static void RetrieveCoins(MonoBehaviour parent, Util.GenericCallback callback) {
		// The reply is handled in a coroutine started on parent, so parent must be an active
		// MonoBehaviour when the request completes.
		GetCoins();
		string request = "https://api.game-backend.example/config/training/getcoins.php?userid=" + PlayerPrefs.GetString("UNIQUE_ID");
		ConnectionManager.GetInstance().GetFile(request, (webRequest) => {
			parent.StartCoroutine(RetrieveCoinsCallback(webRequest, callback));
		});
	}
	
	private static IEnumerator RetrieveCoinsCallback(WWW webRequest, Util.GenericCallback callback) {
		// callback runs once on every path: here for a missing response, otherwise in the finally
		// block below. Nothing is yielded, so StartCoroutine runs the whole body at once.
		if((webRequest == null) || (webRequest.text == null)) {
			if(callback != null) {
				callback();
			}
			yield break;
		}

		try {
			JSONNode node = JSONNode.Parse(webRequest.text);
			if(node != null) {
				// Calculate coins
				int pendingCoins = node["pending_coins"].AsInt;
				// Only positive amounts are credited. WaitingForPayment suppresses the surprise
				// popup and is cleared only when coins actually arrive.
				if(pendingCoins > 0) {
					AddCoins(pendingCoins);
					if(!MainLogic.WaitingForPayment) {
						PopupManager.Show("TXT_TITLE_POPUP_SURPRISE", new string[] { "TXT_POPUP_GIFT", "$c|" + pendingCoins, "TXT_POPUP_SPENDING" }, new string[] { "ACCEPT" }, new PopupManager.PopupCallback[1], 0, PopupManager.PopupType.IMAGE_AND_PRICE);
					}
					MainLogic.WaitingForPayment = false;	
				}
			}
		} catch(Exception e) {

		} finally {
			if(callback != null) {
				callback();
			}
		}
	}

	// ========================================================================
	// Message Encryption Functions
	// ========================================================================	
	// Generate encrypted message for returning data
	private static string GenerateEncryptedMessage() {
		string encrypted = string.Empty;
		// The plain text is the digit count of LastScore, then LastScore itself, the hex of
		// COLORS[0] and BK_COLORS[0], and finally the taunt text. For example, a LastScore of 42
		// gives "2" + "42" = "242" before the colours.
		string plain = string.Empty + 
			(LastScore + string.Empty).Length + string.Empty + 
			LastScore + string.Empty + 
			Util.ToHex(ConstantManager.COLORS[0]) + string.Empty + 
			Util.ToHex(ConstantManager.BK_COLORS[0]) + 
			LastTaunt.Text + 
		string.Empty;

		foreach(char c in plain) {
			// Each character is shifted up one code point, so "242" becomes "353". The result is
			// then URL-escaped.
			encrypted += (char)(c + 1);
		}
		
		// Escape url
		encrypted = WWW.EscapeURL(encrypted);
		
		return encrypted;
	}
	
	// ========================================================================
	// Miscellaneous Functions
	// ========================================================================
	public static void Share(string name = "") {		
		// Missing skin variables fall back to fixed text. The generated link carries the shifted
		// message as its id parameter.
		string description = SkinManager.GetVar("ShareDescription") ?? "No description";
		string link = SkinManager.GetVar("ShareLink") ?? "www.game.com";
		string encryptedMessage = "https://api.game-backend.example/config/training/generator/swipeycircle.php?id=" + GenerateEncryptedMessage();
		FacebookManager.GetInstance().PostOnFeed(name, description, link, encryptedMessage, SkinManager.GetVar("BundleIdentifier"));
		TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Social, "Share");
	}	
	
	// ========================================================================
	// Leaderboard    
	// ========================================================================
	public static void LeaderboardScreenCallback() {
		// If the connection check fails, nothing else happens. An unauthenticated user is sent to
		// log in, and this method does not open the leaderboard afterwards.
		if(!ConnectionManager.CheckConnectionWithPopup()) {
			return;
		}
		if(Social.localUser.authenticated) {
			GoogleManager.GetInstance().Leaderboard();
		} else {
			GoogleManager.GetInstance().Login();
		}
    }
}
