/*
 * Shows one store offer as a carousel card: a title, a description, a price line, an offer icon
 * and a button showing the coin reward or an action label. Init picks the texts and icon by the
 * offer's PurchaseType and detaches the button parts from the card. Update places those parts each
 * frame at three times the card's x. Select hands the offer to PurchaseManager.InitPurchase.
 */
using UnityEngine;

public class CoinCarouselItem : CarouselItem {
    #region DEFAULT_DATA
    public TextMesh Title;
    public TextMesh Description;
    public TextMesh WhatUserPays;
    public GameObject ButtonIcon;
    public GameObject OfferIcon;
    public GameObject ButtonCoins;
    public GameObject Ribbon;
    public TextMesh GetText;
    #endregion
    PurchaseOffer m_offer;
    SpriteRenderer m_buttonRenderer;
    /// <summary>
    /// Threshold passed to SplitLine for the description texts.
    /// </summary>
    int DESCRIPTION_LENGTH_THRESHOLD = 32;

	public override void Init(object data)
    {
        base.Init(data);
        AnimateShine = true;
        m_offer = (PurchaseOffer)data;
		Title.text = m_offer.Title.L();
		Description.text = m_offer.Label;
		WhatUserPays.text = m_offer.WhatUserPays.L();
        // The ribbon is tinted a fixed red.
        this.Ribbon.GetComponent<SpriteRenderer>().color = new Color(1f, 0.3f, 0.3f);
        
        var sprite = this.ButtonCoins.GetComponent<SpriteRenderer>().sprite;
        sprite = Texture2DExtension.ToSprite(PurchaseManager.GetInstance().GetCoinTexture(CoinSize.Medium), sprite.rect);
        this.ButtonCoins.GetComponent<SpriteRenderer>().sprite = sprite;

        // While true, the button shows the offer's coin reward; invite and endless cards set their
        // own label and clear it.
        bool bAsk = true;
        switch (m_offer.PurchaseType)
        {

            case PurchaseType.FACEBOOK_CONNECT:
                ButtonIcon.transform.localPosition += new Vector3(0, 0, -4);
                this.OfferIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("purchase/connect");
                break;
            case PurchaseType.FACEBOOK_INVITE:
                ButtonIcon.transform.localPosition += new Vector3(0, 0, -4);
                this.OfferIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("purchase/invite");
                bAsk = false;
                Text.text = "TXT_FB_ASK".L();
                break;
            case PurchaseType.VIDEO_ADCOLONY:
                AdColony.Configure("2.0", "YOUR_ADCOLONY_APP_ID",
                                    new string[] {m_offer.Id});
                this.OfferIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("purchase/video");
                break;
            case PurchaseType.IAP_9APP:
                Title.text = m_offer.Title;
                Description.text = m_offer.Label;
                Description.text = SplitLine(Description.text, DESCRIPTION_LENGTH_THRESHOLD);
                WhatUserPays.text = m_offer.Price;
                // The IAP icon is picked by position: the keys of OFFER_SPRITES are copied out in
                // enumeration order and m_offer.Index selects one, so Index must be below the key
                // count.
                string[] skus = new string[PurchaseManager.OFFER_SPRITES.Keys.Count];
                PurchaseManager.OFFER_SPRITES.Keys.CopyTo(skus, 0);
                this.OfferIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(PurchaseManager.OFFER_SPRITES[skus[m_offer.Index]]);
                break;
            case PurchaseType.COIN_PURCHASE:
                Title.text = m_offer.Title;
                Description.text = m_offer.Label;
                Description.text = SplitLine(Description.text, DESCRIPTION_LENGTH_THRESHOLD);
                WhatUserPays.text = m_offer.Price;
                // Coin purchases look up their icon directly by Sku, which must be a key of
                // OFFER_SPRITES.
                this.OfferIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(PurchaseManager.OFFER_SPRITES[m_offer.Sku]);
                break;
            case PurchaseType.ENDLESS:
                bAsk = false;
                Title.text = "TXT_ENDLESS".L();
                Description.text = SplitLine("TXT_ENDLESS_DESCRIPTION".L(), DESCRIPTION_LENGTH_THRESHOLD);
                WhatUserPays.text = "TXT_JUSTPLAY".L();
                Text.text = "PLAY".L();
                this.OfferIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("purchase/endless");
                break;
            default:
                this.OfferIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("purchase/coin");
                break;
        }

        if (bAsk)
        {
            Text.text = string.Empty + m_offer.CoinReward;
        }
        // Cuts the title at the first '(' if one appears after the first character: "100 Coins
        // (x)" becomes "100 Coins " with its trailing space, and a title starting with '(' is left
        // as it is.
        int indexOfRealPrice = Title.text.IndexOf('(');
        if (indexOfRealPrice > 0)
        {
            Title.text = Title.text.Substring(0, Title.text.IndexOf('('));
        }

        m_buttonRenderer = Button.GetComponent<SpriteRenderer>();
        m_buttonRenderer.transform.parent = null;
		Text.transform.parent = null;
		GetText.transform.parent = null;
        ButtonCoins.transform.parent = null;
    }
    public override void Select()
    {
        base.Select();
        PurchaseManager.GetInstance().InitPurchase(m_offer);
    }
     public override void Update()
     {
         base.Update();
         // The GET label and the reward text sit 0.8 left and right of the button's amplified x,
         // so at card x = 1 they land at 2.2 and 3.8 around the button at 3.
         GetText.transform.position = new Vector3((this.transform.position.x * 3f) - 0.8f, GetText.transform.position.y, -7);
         Text.transform.position = new Vector3((this.transform.position.x * 3f) + 0.8f, Text.transform.position.y, -7);
         m_buttonRenderer.transform.position = new Vector3(this.transform.position.x * 3f, m_buttonRenderer.transform.position.y, 0);
         float r1 = this.ButtonCoins.GetComponent<SpriteRenderer>().bounds.size.x * 0.5f;
         float r2 = this.Text.renderer.bounds.size.x * 0.5f;
         // The coin icon sits just left of the reward text, its centre half the text width plus
         // half the icon width away, and 0.05 higher.
         ButtonCoins.transform.position = Text.transform.position + new Vector3(-r2 - r1, 0.05f, 0);
     }
}
