/*
 * Shows one challenge as a carousel card, with its title, number, targets, difficulty, reward and
 * a buy or play button. Init fills and colours the card from the Challenge's bought and completed
 * flags and detaches the button parts from the card. Update then places those parts in world space
 * every frame. While the card is selected, Update also cross-fades the description with the
 * attribute block. Select either plays the challenge or opens an unlock popup, whose price button
 * calls UnlockChallenge to buy the challenge and then play it.
 */
using UnityEngine;

public class ChallengeCarouselItem : CarouselItem
{
    #region STATIC
    static bool s_bOldDevice = false;
    /// <summary>
    /// Number of selected Update frames each side stays fully shown before the next cross-fade
    /// starts.
    /// </summary>
    static int s_nPauseDuration = 100;
    /// <summary>
    /// Indexed by challenge.Difficulty, which must be 0 to 3: row 0 holds the label keys and row 1
    /// the font size used for that label.
    /// </summary>
    static object[][] s_arrDifficultySettings = new object[][]{
                                                                  new object[] {"EASY", "MEDIUM", "HARD","EXPERT"},
                                                                  new object[] {20, 15,21,16}
                                                              };
    #endregion
    #region DEFAULT_DATA
    public TextMesh Title;
    public TextMesh Index;
    public TextMesh Description;
    public TextMesh RibbonText;
    public TextMesh CirclesNumber;
    public TextMesh SecondsNumber;
    public TextMesh DifficultyText;
    public TextMesh RewardText;
    public TextMesh RewardCoinsText;
    public TextMesh UnlockText;
    public GameObject AttributesParent;
    public GameObject OfferIcon;
    public GameObject LockIcon;
    public GameObject LockRibbon1;
    public GameObject LockRibbon2;
    public GameObject StopWatch;
    public GameObject Circle;
    public GameObject ButtonCoins;
    public GameObject RewardCoinIcon;
    public GameObject Difficulty;
    public GameObject Ribbon;
    public Texture2D[] DifficultyTextures;
    #endregion
    Challenge m_challengeData;
    SpriteRenderer m_buttonRenderer;

    /// <summary>
    /// True while the description is the side being shown, false while the attributes are.
    /// </summary>
    bool m_bDescriptionSelect = true;
    /// <summary>
    /// Runs from 1 down to just below -1 during a fade: above 0 the outgoing side fades out, and at
    /// or below 0 the incoming side fades in.
    /// </summary>
    float m_fAlpha = 1f;
    int m_nCounter = s_nPauseDuration;
    public override void Init(object data)
    {
        base.Init(data);
        CarouselItem.AnimateShine = true;

        Challenge challenge = data as Challenge;
        // Not bought shows "$" plus the price; bought shows REPLAY if completed, otherwise PLAY.
        this.Text.text = challenge.Bought ? challenge.Completed ? "REPLAY".L() : "PLAY".L() : "$" + challenge.Price;
        this.Title.text = challenge.Title.Convert();
        // Index is zero-based, so challenge 0 is shown as "1".
        this.Index.text = (challenge.Index + 1) + "";
        this.Description.text = challenge.Description.Convert();
        this.RibbonText.text = string.Empty;
        this.CirclesNumber.text = string.Empty + challenge.ScoreTarget;
        this.SecondsNumber.text = string.Empty + challenge.TimeTarget + "s";
        this.DifficultyText.text = ((string)s_arrDifficultySettings[0][challenge.Difficulty]).L();
        this.DifficultyText.fontSize = (int)s_arrDifficultySettings[1][challenge.Difficulty];
        // The attribute icons and texts start fully transparent, because the description is the
        // first side shown; FlipDescription later raises their alpha.
        Color tempColor = new Color(1f, 1f, 1f, 0f);
        this.RewardCoinIcon.GetComponent<SpriteRenderer>().color = tempColor;
        this.Difficulty.GetComponent<SpriteRenderer>().color = tempColor;
        this.StopWatch.GetComponent<SpriteRenderer>().color = tempColor;
        this.Circle.GetComponent<SpriteRenderer>().color = tempColor;
        this.RewardCoinsText.color = tempColor;
        this.RewardText.color = tempColor;
        this.DifficultyText.color = tempColor;
        this.SecondsNumber.color = tempColor;
        this.CirclesNumber.color = tempColor;

        // The reward coin and its count go back to opaque white and are not in FlipDescription's
        // lists, so they stay visible on both sides.
        tempColor = Color.white;
        RewardCoinIcon.GetComponent<SpriteRenderer>().color = tempColor;
        RewardCoinsText.color = tempColor;
        RewardCoinsText.text = (challenge.Completed ? challenge.CompletedReward : challenge.Reward).ToString();

        this.RewardText.text = "TXT_REWARD".L();
        this.UnlockText.text = "TXT_UNLOCKFOR".L();

        if (challenge.Type == ChallengeType.ReachScoreInTime)
        {
            this.StopWatch.gameObject.SetActive(true);
        }
        else
        {
            // Without a time target the stopwatch is hidden and the difficulty icon moves into its
            // slot.
            StopWatch.gameObject.SetActive(false);
            Difficulty.transform.position = this.StopWatch.transform.position;
        }
        this.Ribbon.GetComponent<SpriteRenderer>().enabled = false;
        m_buttonRenderer = Button.GetComponent<SpriteRenderer>();

        Texture2D diffTexture = DifficultyTextures[challenge.Difficulty];
        if (diffTexture != null)
        {
            this.Difficulty.GetComponent<SpriteRenderer>().sprite = diffTexture.ToSprite();
        }
        this.Background.GetComponent<SpriteRenderer>().color = SkinManager.GetColor("ui",0);
        this.Text.color = SkinManager.GetColor("ui",1);
        this.UnlockText.color = SkinManager.GetColor("ui",1);
        if (!challenge.Bought)
        {
            // Keeps the existing sprite's rect but swaps in the medium coin texture.
            var sprite = this.ButtonCoins.GetComponent<SpriteRenderer>().sprite;
            sprite = Texture2DExtension.ToSprite(PurchaseManager.GetInstance().GetCoinTexture(CoinSize.Medium), sprite.rect);
            this.ButtonCoins.GetComponent<SpriteRenderer>().sprite = sprite;
            this.UnlockText.gameObject.SetActive(true);
            this.Background.GetComponent<SpriteRenderer>().color = SkinManager.GetColor("ui", 2);
        }
        else
        {
            this.LockIcon.SetActive(false);
            if (challenge.Completed)
            {
                this.Background.GetComponent<SpriteRenderer>().color = SkinManager.GetColor("ui",3);
                Button.GetComponent<SpriteRenderer>().color = ConstantManager.COLORS[1];
                this.Ribbon.GetComponent<SpriteRenderer>().enabled = true;
            }
            else
            {
                tempColor = SkinManager.GetColor("ui", 1);
                Ribbon.GetComponent<SpriteRenderer>().color = tempColor;
                this.Button.GetComponent<SpriteRenderer>().color = tempColor;
            }
            this.RewardText.gameObject.SetActive(true);
            this.RewardCoinsText.gameObject.SetActive(true);
            this.UnlockText.gameObject.SetActive(false);
        }
        if (challenge.Image != null)
        {
            this.OfferIcon.GetComponent<SpriteRenderer>().sprite = challenge.Image.ToSprite();
        }
        if (!challenge.Bought)
        {
            tempColor = ConstantManager.BK_COLORS[0];
            this.LockRibbon2.GetComponent<SpriteRenderer>().color = tempColor;
            this.LockRibbon1.GetComponent<SpriteRenderer>().color = tempColor;
            this.LockIcon.GetComponent<SpriteRenderer>().color = tempColor;
            this.Ribbon.GetComponent<SpriteRenderer>().color = tempColor;
        }
		// Taken from m_objData, which base.Init is expected to have set from data; Update, Select
		// and UnlockChallenge read it.
		m_challengeData = (Challenge)m_objData;
        // These objects are detached so that Update can position them in world space instead of
        // moving them with the card.
        Text.transform.parent = null;
        UnlockText.transform.parent = null;
        ButtonCoins.transform.parent = null;
        m_buttonRenderer.transform.parent = null;
        // m_buttonRenderer is the Button's renderer, so the button takes the background colour,
        // replacing the tint the bought branches gave it.
        m_buttonRenderer.color = Background.GetComponent<SpriteRenderer>().color;
	}


    public override void Update()
    {
        base.Update();
        // The detached parts move three times as far as the card: a card at x = 0.5 puts the
        // button at x = 1.5, and a centred card keeps them at x = 0.
        m_buttonRenderer.transform.position = new Vector3(this.transform.position.x * 3f, m_buttonRenderer.transform.position.y, 0);
        Text.transform.position = new Vector3(this.transform.position.x * 3f, Text.transform.position.y, -7);
        UnlockText.transform.position = new Vector3(this.transform.position.x * 3f - 2, Text.transform.position.y, -7);

        // Centres the coin icon and the price text as a pair: with r1 = 0.2 and r2 = 0.4 the text
        // moves right by 0.3 and the coin sits 0.6 to its left, at -0.3.
        if (!m_challengeData.Bought)
        {
            float r1 = this.ButtonCoins.GetComponent<SpriteRenderer>().bounds.size.x * 0.5f;
            float r2 = this.Text.renderer.bounds.size.x * 0.5f;
            Text.transform.position = Text.transform.position - new Vector3(-r2 - r1, 0, 0) * 0.5f;
            ButtonCoins.transform.position = Text.transform.position + new Vector3(-r2 - r1, 0, 0);
        }

        if (this.Selected)
        {
            FlipDescription();
        }
    }
    public override void Select()
    {
        base.Select();
        if (m_challengeData.Bought)
        {
            m_challengeData.Play();
        }
        else
        {
            // The NO button has no callback; the price button calls UnlockChallenge.
            PopupManager.Show(m_challengeData.Title.Convert().NoReturns().NL(),
                              new object[] { m_challengeData.Image, 
                                             "TXT_POPUP_UNLOCK_CHALLENGE".L().Convert().NL()},
                              new string[] { "NO", "$C|" + m_challengeData.Price },
                              new PopupManager.PopupCallback[] { null, UnlockChallenge },
                              1,
                              PopupManager.PopupType.IMAGE_AND_TEXT_UNCOLORED);
        }
    }
    #region CALLBACKS
    void UnlockChallenge()
    {
        // The purchase, hiding the coin and playing happen only if CheckCanBuyWithPopup allows the
        // price.
        if (UserManager.CheckCanBuyWithPopup(m_challengeData.Price))
        {
            m_challengeData.Buy(this);
            ButtonCoins.GetComponent<SpriteRenderer>().enabled = false;
            m_challengeData.Play();
        }
    }
    #endregion
    /// <summary>
    /// Called each selected frame. After the pause counter runs out, m_fAlpha drops by 0.05 per
    /// frame from 1 to below -1, about 41 frames. With the description selected, the description
    /// fades from 1 to 0 and then the attributes fade from 0 to 1. On the reset the flag flips, so
    /// the next pass fades the attributes out and the description in.
    /// </summary>
    void FlipDescription()
    {
        if (m_nCounter > 0)
        {
            m_nCounter--;
            return;
        }
        m_fAlpha -= 0.05f;
        if (m_fAlpha < -1f)
        {
            m_fAlpha = 1f;
            m_bDescriptionSelect = !m_bDescriptionSelect;
            m_nCounter = s_nPauseDuration;
        }
        // The side shown is the one whose flag-to-sign comparison holds; the other side gets alpha
        // 0 on that frame.
        float description = m_bDescriptionSelect == m_fAlpha > 0 ? Mathf.Abs(m_fAlpha) : 0f;
        float attributes = m_bDescriptionSelect == m_fAlpha > 0 ? 0f : Mathf.Abs(m_fAlpha);
        Description.color = new Color(Description.color.r, Description.color.g, Description.color.b, description);
        foreach (TextMesh text in new TextMesh[] { CirclesNumber, SecondsNumber, DifficultyText, RewardText })
        {
            text.color = new Color(text.color.r, text.color.g, text.color.b, attributes);
        }
        foreach (GameObject icon in new GameObject[] { Circle, StopWatch, Difficulty })
        {
            icon.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, attributes);
        }
    }
}
