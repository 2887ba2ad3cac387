/*
 * Builds the avatar-picking carousel with an optional Facebook card first and then one card per
 * skin avatar sprite. It also draws two GUI labels whose alpha fades in after Start and fades out
 * during AnimateOut. The caller's AnimateOut callback is held back until the label has faded and
 * the base carousel's own animate-out has finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterCarousel : BaseCarousel {
    Rect m_rectInterested, m_rectChange;
    GUIStyle m_textStyle;
    GUIStyle m_debugStyle;
    bool m_bAnimatingOut;
    Color m_clrText;
    int m_nAnimationCounter;
    ButtonCallback m_cbAnimateOut;
    float m_fAnimationInc = 0.02f;
    public void Awake()
    {
        m_strBackName = "MainScreen";
        base.Awake();
        GUISkin skin = ScreenManager.GetInstance().GetDefaultSkin();
        m_textStyle = skin.GetStyle("InfoText");
        m_textStyle.fontSize = TextManager.ResizeText(40);
        m_debugStyle = skin.GetStyle("InfoTextSmall");
        m_debugStyle.fontSize = TextManager.ResizeText(20);
        // The rects are fractions of the screen: on 1000 × 2000 pixels the note label starts at
        // (100, 1800) with size 900 × 200.
        m_rectChange = new Rect(Screen.width * 0.1f, Screen.height * 0.9f, Screen.width * 0.9f, Screen.height * 0.1f);
        m_rectInterested = new Rect(Screen.width * 0.1f, Screen.height * 0.1f, Screen.width * 0.8f, Screen.height * 0.28f);
        m_fDistanceBetweenCards = 2.8f;
        // Cards sit 2.8 apart and the small scale is 0.25 below the base value.
        m_fSmallScale -= 0.25f;
    }

    public void Start()
    {
        int i = 0;
        // A Facebook card is added only with a connection: the profile picture if logged in and it
        // converts to a sprite, a loading image if it does not, and a connect image when logged
        // out.
        if (ConnectionManager.HasConnection())
        {
            if (FB.IsLoggedIn)
            {
                Sprite SpriteToAdd = FacebookManager.GetInstance().ProfileImage.ToSprite();
                if (SpriteToAdd != null)
                    AddItem("profile", new CharacterCarouselItem.CharacterData(SpriteToAdd, true));
                else
                {
                    AddItem("facebook", new CharacterCarouselItem.CharacterData(Resources.Load<Texture2D>("buttons/facebook_loading").ToSprite(), true));
                }
            }
            else
            {
                AddItem("facebook", new CharacterCarouselItem.CharacterData(Resources.Load<Texture2D>("buttons/facebook").ToSprite(), true));
            }
        }

        foreach (Sprite sprite in SkinManager.GetAllSprites("avatar"))
        {
            // Avatar sprites are renamed avatar0, avatar1 and so on in list order;
            // CharacterCarouselItem.Select tracks that name.
            sprite.name = "avatar" + i++;
            AddItem(sprite.name, new CharacterCarouselItem.CharacterData(sprite, false));
        }

        m_clrText = SkinManager.GetColor("ui", 0);
        // The text starts transparent so OnGUI can fade it in.
        m_clrText.a = 0;
        base.Start();

    }

    public void OnGUI()
    {
        // Alpha moves 0.02 per OnGUI call, so a full fade from 0 to 1 takes 50 calls.
        if (m_bAnimatingOut&&m_clrText.a>0)
            m_clrText.a -= m_fAnimationInc;
        else if(!m_bAnimatingOut&&m_clrText.a<1)
            m_clrText.a += m_fAnimationInc;
        else if (m_bAnimatingOut && m_clrText.a < 0 && m_nAnimationCounter <= 0 && m_cbAnimateOut != null)
            m_cbAnimateOut();
        GUI.color = m_clrText;
        GUI.Label(m_rectInterested, "my picture", m_textStyle);
        // The second label is drawn at 70% of the main label's alpha.
        GUI.color = new Color(m_clrText.r, m_clrText.g, m_clrText.b, m_clrText.a * 0.7f);
        GUI.Label(m_rectChange, "*you can change this later.", m_debugStyle);
        base.OnGUI();
    }
    public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        m_bAnimatingOut = true;
        m_cbAnimateOut = cbAnimateOut;
        // The counter reaches 0 only when the base animation calls back, and OnGUI waits for that
        // before calling cbAnimateOut.
        m_nAnimationCounter = 1;
        base.AnimateOut(delegate{
            m_nAnimationCounter--;
        });
    }
}
