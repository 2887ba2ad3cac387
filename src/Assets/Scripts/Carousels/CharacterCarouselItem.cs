/*
 * Shows one avatar choice as a carousel card, with a circle showing the image, a name caption and
 * an OK or CONNECT button. Cards with Modify set stand for the Facebook profile: when selected
 * while logged in, Update replaces their image with the Facebook profile picture once. Select
 * either stores the chosen avatar and writes it to avatar.png, or starts a Facebook login when the
 * profile card is picked while logged out. After storing the avatar it goes back to the main
 * screen or starts the challenge under key 0.
 */
using UnityEngine;
using System.IO;

public class CharacterCarouselItem : CarouselItem 
{
    #region CLASSES
    public class CharacterData
    {
        public Sprite Image;
        /// <summary>
        /// True for the Facebook profile card, false for the plain skin avatars.
        /// </summary>
        public bool Modify;
        public CharacterData(Sprite _image, bool _modify)
        {
            Image = _image;
            Modify = _modify;
        }
    }
    #endregion
	#region DEFAULT_DATA
    public GameObject CircleTemplate;
    #endregion
    float m_fValue = 4f;
    int m_nValue = 3;
    CharacterData m_characterData;
    CircleLogic m_circle;
    Rect m_sliderRect;
    bool m_bInitialized;
    GUIStyle m_sliderStyle;
    GUIStyle m_blobStyle;
    SpriteRenderer m_buttonRenderer;

    /// <summary>
    /// Makes sure the profile picture swap in Update happens only once per card.
    /// </summary>
    bool m_bAvatarSet = false;
    public override void Init(object data)
    {
        base.Init(data);
        m_characterData = data as CharacterData;
        Background.GetComponent<SpriteRenderer>().sprite = null;
        GameObject circleObject = Instantiate(CircleTemplate) as GameObject;

        m_circle = circleObject.GetComponent<CircleLogic>();
        m_circle.Init();

        m_circle.transform.parent = this.transform;
        m_circle.transform.position -= new Vector3(0, 0, 0);
        // The circle is a child of the card, drawn at 1.25 times its size and tinted from the
        // image texture.
        m_circle.transform.localScale = Vector3.one * 1.25f;
        m_circle.SetColor(m_characterData.Image.texture);
        m_buttonRenderer = Button.GetComponent<SpriteRenderer>();
        m_buttonRenderer.color = SkinManager.GetColor("ui", 0);
        Text.text = "OK";
        Text.renderer.sortingOrder = 100;
        // When logged in, the profile card is captioned with the first space-separated word of the
        // Facebook user name; otherwise the profile card shows Facebook and CONNECT, and avatar
        // cards show no caption and OK.
        if (FB.IsLoggedIn && m_characterData != null && m_characterData.Modify)
        {
            m_circle.SetDescription(FacebookManager.GetInstance().UserName.Split(' ')[0]);
        }
        else
        {
            m_circle.SetDescription(m_characterData.Modify ? "Facebook" : string.Empty);
            Text.text = m_characterData.Modify ? "CONNECT" : "OK";
        }
        m_bInitialized = true;
        m_sliderStyle = ScreenManager.GetInstance().GetDefaultSkin().GetStyle("SliderBar");
        m_blobStyle = ScreenManager.GetInstance().GetDefaultSkin().GetStyle("SliderBlob");
        // The button and its text are detached so Update can place them at three times the card's
        // x.
        m_buttonRenderer.transform.parent = null;
        Text.transform.parent = null;
    }

    public void OnGUI()
    {
        if (FB.IsLoggedIn && Selected && m_characterData != null && m_characterData.Modify)
        {
        }
    }
    public override void Update()
    {
        base.Update();
        // The circle is kept 0.6 above the card.
        m_circle.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + 0.6f, 0);
        m_buttonRenderer.transform.position = new Vector3(this.transform.position.x * 3f, m_buttonRenderer.transform.position.y, 0);
        Text.transform.position = new Vector3(this.transform.position.x * 3f, Text.transform.position.y, -7);
        if (FB.IsLoggedIn&&m_bInitialized && !m_bAvatarSet && Selected && m_characterData != null && m_characterData.Modify && FacebookManager.GetInstance().ProfileImage != null)
        {
            m_bAvatarSet = true;
            Texture2D texture = FacebookManager.GetInstance().ProfileImage;
            // The profile picture is posterized, made the card's image and stored as
            // UserManager.Avatar before the caption changes to the first word of the user name.
            m_characterData.Image = texture.Posterize(1000).ToSprite();

            UserManager.Avatar = m_characterData.Image.texture;
            m_circle.SetColor(m_characterData.Image.texture);
            m_circle.SetDescription(FacebookManager.GetInstance().UserName.Split(' ','\n')[0]);
            Text.text = "OK";
        }
    }
	public override void Select () 
    {
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Button, "chr:" + m_characterData.Image.name);
        base.Select();
        if (!m_characterData.Modify)
        {
            // Plain avatars become the user avatar right away; the profile card relies on Update
            // having already set it.
            UserManager.Avatar = m_characterData.Image.texture;
            SaveTexture();
        }
        else if (FB.IsLoggedIn)
        {
            SaveTexture();
        }
        else
        {
            // While logged out the profile card only starts the login and stays on this screen.
            FacebookManager.GetInstance().CallFBLogin();
            return;
        }
        // Coming from settings clears the flag and returns to the main screen; otherwise the
        // challenge stored under key 0 starts.
        if (GenderScreen.FromSettings)
        {
            GenderScreen.FromSettings = false;
            ScreenManager.GetInstance().Go("MainScreen");
        }
        else
        {
            ((Challenge)ChallengeManager.GetInstance().GetChallenges()[0]).Play();
        }
    }

    void SaveTexture()
    {
        // The avatar's pixels are copied into a new ARGB32 texture, and that copy is the one
        // encoded to PNG.
        Texture2D texture = new Texture2D(UserManager.Avatar.width, UserManager.Avatar.height, TextureFormat.ARGB32, false);
        texture.SetPixels32(UserManager.Avatar.GetPixels32());
        texture.Apply();
        string pathString = Application.persistentDataPath + "/Resources";
        System.IO.DirectoryInfo dInfo = new System.IO.DirectoryInfo(pathString);
        if (!dInfo.Exists)
        {
            dInfo.Create();
        }
        string UserSaveData = Application.persistentDataPath + "/Resources/avatar.png";

        // FileMode.Create replaces any earlier avatar.png; the PNG bytes are written raw, so the
        // writer's UTF8 encoding does not affect them.
        FileStream file = File.Open(UserSaveData, FileMode.Create);

        BinaryWriter bw = new BinaryWriter(file, System.Text.Encoding.UTF8);

        bw.Write(texture.EncodeToPNG());

        file.Close();

    }
}
