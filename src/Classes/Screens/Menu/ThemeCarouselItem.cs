/*
 * Carousel card for one theme. Init fills the texts, colours and coin icon from the Theme, then
 * detaches the button, its text and the coin icon from the card, and Update places them each
 * frame. Select applies a bought theme or shows a purchase popup whose OK button runs BuyTheme,
 * which spends the coins, saves the purchase and selects the theme. Refresh runs every frame, so
 * the label follows the current theme and bought state.
 */
using UnityEngine;

public class ThemeCarouselItem : CarouselItem
{
    #region DEFAULT_DATA
    public TextMesh Title;
    public TextMesh Description;
    public TextMesh TagText;
    public GameObject Thumbnail;
    public GameObject ButtonCoins;
    #endregion
    Theme m_theme;
    SpriteRenderer m_buttonRenderer;
    /// <summary>
    /// Passed to SplitLine as the line length threshold for the description.
    /// </summary>
    int DESCRIPTION_LENGTH_THRESHOLD = 22;

    public override void Init(object data)
    {
        base.Init(data);
        AnimateShine = true;
        m_theme = (Theme)data;
        // A price of 0 marks the shared Theme object itself as bought.
        m_theme.Bought = m_theme.Bought || m_theme.Price == 0;
        Title.text = m_theme.Name;
        Description.text = SplitLine(m_theme.Description, DESCRIPTION_LENGTH_THRESHOLD);
        TagText.text = m_theme.Tag;
        Sticker.SetActive(!string.IsNullOrEmpty(m_theme.Tag));

        // The card shows the theme's own colours
        Background.GetComponent<SpriteRenderer>().color = m_theme.BackgroundColors[0];
        Title.color = m_theme.Colors[0];
        Description.color = m_theme.TextColors[1];

        // The current sprite's rect is reused for the coin texture sprite.
        var sprite = ButtonCoins.GetComponent<SpriteRenderer>().sprite;
        ButtonCoins.GetComponent<SpriteRenderer>().sprite = Texture2DExtension.ToSprite(PurchaseManager.GetInstance().GetCoinTexture(CoinSize.Medium), sprite.rect);

        m_buttonRenderer = Button.GetComponent<SpriteRenderer>();
        // Once unparented, these no longer move with the card, so Update positions them by hand.
        m_buttonRenderer.transform.parent = null;
        Text.transform.parent = null;
        ButtonCoins.transform.parent = null;
        Refresh();
    }

    public override void Update()
    {
        base.Update();
        Refresh();
        // The thumbnail may arrive after Init, so it is assigned once it differs from the shown
        // sprite.
        if (m_theme.Thumbnail != null && Thumbnail.GetComponent<SpriteRenderer>().sprite != m_theme.Thumbnail)
        {
            Thumbnail.GetComponent<SpriteRenderer>().sprite = m_theme.Thumbnail;
        }
        // Only x follows the card, at three times its x. For example, a card at 0.5 puts the
        // button at 1.5. The text sits at z -7 and the button at z 0.
        m_buttonRenderer.transform.position = new Vector3(this.transform.position.x * 3f, m_buttonRenderer.transform.position.y, 0);
        Text.transform.position = new Vector3(this.transform.position.x * 3f, Text.transform.position.y, -7);
        if (!m_theme.Bought)
        {
            // The icon sits left of the text with their edges touching. For example, a text 2 wide
            // and an icon 1 wide put the icon 1.5 left of the text's centre.
            float r1 = ButtonCoins.GetComponent<SpriteRenderer>().bounds.size.x * 0.5f;
            float r2 = Text.renderer.bounds.size.x * 0.5f;
            ButtonCoins.transform.position = Text.transform.position + new Vector3(-r2 - r1, 0, 0);
        }
    }

    public override void Select()
    {
        base.Select();
        if (m_theme.Bought)
        {
            SelectTheme();
        }
        else
        {
            // The popup shows the theme's screenshot if it has one, otherwise the generic theme
            // icon.
            object image = m_theme.ThumbShot != null ? (object)m_theme.ThumbShot.texture : PopupManager.IconType.ThemeIcon;
            // Buttons pair with callbacks by position, so only the price button runs BuyTheme.
            PopupManager.Show(m_theme.Name.NL(),
                              new object[] { image, m_theme.Description.NL() },
                              new string[] { "NO", "$C|" + m_theme.Price },
                              new PopupManager.PopupCallback[] { null, BuyTheme },
                              1,
                              PopupManager.PopupType.THEME_POPUP);
        }
    }

    // Marks the price and the coin icon while the theme is not bought, which theme is in use once it is
    void Refresh()
    {
        bool current = m_theme.Id == ThemeManager.GetInstance().Id;
        // A bought theme shows the localized "selected" or "select" text, depending on whether it
        // is the current theme.
        Text.text = m_theme.Bought ? (current ? "TXT_THEME_SELECTED" : "TXT_THEME_SELECT").L() : "$" + m_theme.Price;
        ButtonCoins.GetComponent<SpriteRenderer>().enabled = !m_theme.Bought;
        // The AltColor value is cast to an index into AlternativeColors.
        Color color = m_theme.AlternativeColors[(int)(m_theme.Bought ? ThemeManager.AltColor.ButtonBought : ThemeManager.AltColor.Button)];
        // The renderer's alpha is kept, so changing the colour does not undo a fade on the button.
        color.a = m_buttonRenderer.color.a;
        m_buttonRenderer.color = color;
    }

    #region CALLBACKS
    void BuyTheme()
    {
        // Coins are spent only when CheckCanBuyWithPopup returns true.
        if (UserManager.CheckCanBuyWithPopup(m_theme.Price))
        {
            UserManager.Buy(m_theme.Price);
            // Saved as "THEME_<id>" = 1.
            PlayerPrefs.SetInt("THEME_" + m_theme.Id, 1);
            m_theme.Bought = true;
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Theme, new string[] { m_theme.Id });
            SelectTheme();
        }
    }
    #endregion

    void SelectTheme()
    {
        if (ThemeManager.GetInstance().SelectTheme(m_theme.Id, null))
        {
            // The purchase overlay is recoloured only when SelectTheme reports success.
            OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().ChangeColor(m_theme.Colors[0]);
        }
    }
}
