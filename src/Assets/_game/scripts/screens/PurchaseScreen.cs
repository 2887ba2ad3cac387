/*
 * Extras menu linking to coins and themes, plus a funny-texts entry whose label and icon follow
 * the FUNNY_TEXTS preference as read at Start. When unlocked, the entry opens AllTexts. Otherwise
 * it shows a purchase popup whose price button runs BuyAllTextsCallback.
 */
using UnityEngine;

public class PurchaseScreen : BaseMenu{

	public override void Awake ()
	{
		m_strLabel = "TXT_MENU_EXTRAS".L();
		base.Awake ();
	}

	public override void Start()
	{
		AddButton (0, BaseButton.ButtonMode.NormalButton, "TXT_MENU_GETCOINS", "buttons/button_get_coins", "CoinCarousel");
		AddButton (1, BaseButton.ButtonMode.NormalButton, "TXT_MENU_CHANGETHEME", "buttons/button_change_theme", "ThemeCarousel");
		bool funnyTexts = PlayerPrefs.GetInt("FUNNY_TEXTS",0) == 1;
		AddButton (2, BaseButton.ButtonMode.NormalButton, funnyTexts ? "TXT_MENU_ALLTEXTS" : "TXT_MENU_UNLOCKTEXTS", funnyTexts ? "buttons/button_funny_texts" : "buttons/button_unlock_funny", AllTextsScreenCallback, false);
		base.Start();
	}

	public void AllTextsScreenCallback() {
		if(PlayerPrefs.GetInt("FUNNY_TEXTS",0) == 1) {
			ScreenManager.GetInstance().Go ("AllTexts");
		} else {
			// Buttons and callbacks pair by index: NO has no callback, and the price button buys.
			PopupManager.Show ("TXT_TITLE_POPUP_FUNNYTEXTS",
			                   new object[]{PopupManager.IconType.FunnyIcon,"TXT_POPUP_UNLOCK_TEXTS"},
			                   new string[]{"NO","$c|"+ConstantManager.ALLTEXTS_PRICE},
			                   new PopupManager.PopupCallback[]{null, new PopupManager.PopupCallback(BuyAllTextsCallback)},
			                   1, PopupManager.PopupType.FUNNY_TEXTS);
		}
	}

	private void BuyAllTextsCallback() {
		// After a successful purchase the flag is set before AllTextsScreenCallback runs again, so
		// that call now opens AllTexts; the unlock is tracked afterwards.
		if (UserManager.CheckCanBuyWithPopup(ConstantManager.ALLTEXTS_PRICE)) {
			UserManager.Buy(ConstantManager.ALLTEXTS_PRICE);
			PlayerPrefs.SetInt("FUNNY_TEXTS",1);
			AllTextsScreenCallback();
			TrackingManager.GetInstance ().Track (TrackingManager.TrackingType.AllTexts, new string[] { "Unlocked" });
		}
	}
}
