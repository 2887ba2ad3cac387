/*
 * Keeps a single persistent manager that loads theme definitions from XML, stores them by id and
 * exposes the selected theme's sprites and color arrays. The selected id is kept in PlayerPrefs
 * under "THEME". When offline, Init parses a stored or bundled file. When online, it starts an XML
 * download and also waits for a Facebook login whose reply lists bought themes and then triggers
 * the download again. In both cases WaitTheme polls every frame and runs the callback once loading
 * has finished and all four sprites exist. Each parse rebuilds the dictionary and applies the
 * theme whose id matches the current selection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class ThemeManager : MonoBehaviour
{

    /// <summary>
    /// Indexes into the AlternativeColors array, for example Sprite (2) picks the third color.
    /// </summary>
    public enum AltColor
    {
        Background = 0,
        Text = 1,
        Sprite = 2,
        Button = 3,
        ButtonBought = 4
    }

    public Color[] TextColors;
    public Color[] Colors;
    public Color[] BackgroundColors;
    
    /// <summary>
    /// Set by the first Awake; any later copy removes itself.
    /// </summary>
    private static ThemeManager instance = null;
    private string m_strThemeId = "default";
    private XmlDocument m_xmlDoc;
    private Color[] m_arrAlternativeColors;
    private Dictionary<string, Theme> m_arrThemes;
    /// <summary>
    /// Filled from the Facebook reply, read by ParseXml and then set back to null.
    /// </summary>
    private List<string> m_arrBoughtThemes;
    /// <summary>
    /// Becomes true only at the end of LoadStoredThemes(string), which unlocks the sprite and Id
    /// properties.
    /// </summary>
    private bool m_bInitiated;

    public static ThemeManager GetInstance()
    {
        return instance;
    }

    public Color[] AlternativeColors
    {
        get
        {
            // Falls back to BackgroundColors before initiation, or while the alternative array is
            // null or empty.
            return m_arrAlternativeColors == null || !m_bInitiated || m_arrAlternativeColors.Length == 0 ? BackgroundColors : m_arrAlternativeColors;
        }
        set
        {
            m_arrAlternativeColors = value;
        }
        
    }
    
    public Sprite LeftTemplate
    {
        get
        {
            // Null until initiated, and also null when the selected id is not among the loaded
            // themes; the other sprite properties follow the same rule.
            return !m_bInitiated || !m_arrThemes.ContainsKey(m_strThemeId) ? null : m_arrThemes[m_strThemeId].LeftTemplate;
        }

    }

    public Sprite RightTemplate
    {
        get
        {
            return !m_bInitiated || !m_arrThemes.ContainsKey(m_strThemeId) ? null : m_arrThemes[m_strThemeId].RightTemplate;
        }

    }

    public Sprite Background
    {
        get
        {
            return !m_bInitiated || !m_arrThemes.ContainsKey(m_strThemeId) ? null : m_arrThemes[m_strThemeId].Background;
        }
    }

    public Sprite GamePlayBackground
    {
        get
        {
            return !m_bInitiated || !m_arrThemes.ContainsKey(m_strThemeId) ? null : m_arrThemes[m_strThemeId].GameplayBackground;
        }
    }

    public string Id
    {
        get
        {
            return !m_bInitiated || !m_arrThemes.ContainsKey(m_strThemeId) ? null : m_arrThemes[m_strThemeId].Id;
        }

    }

    void Awake()
    {
        if (instance != null)
        {
            // Only this component is destroyed, and returning early leaves instance pointing at
            // the first manager.
            DestroyImmediate(this);
		    return;
		} 
        instance = this;

    	DontDestroyOnLoad(this);
    }

    public void Init(Util.GenericCallback callback)
    {
        // Uses the stored selection if there is one, otherwise keeps the current id ("default" at
        // start).
        m_strThemeId = PlayerPrefs.GetString("THEME", m_strThemeId);
        if (!ConnectionManager.HasConnection())
        {
            LoadStoredThemes();
        }
        else
        {
            DownloadXml();
            StartCoroutine(CoroutineGetFacebookThemes());
        }

        // Started on both paths; offline loading is synchronous, so the wait can end on its first
        // frame.
        StartCoroutine(WaitTheme(callback));
    }

    public bool SelectTheme(string id, Util.GenericCallback callback)
    {
        // Returns false when id is already selected or when the current id is not among the loaded
        // themes.
        if (m_strThemeId != id && m_arrThemes.ContainsKey(m_strThemeId))
        {
            // The id is saved and switched before Apply, then the theme's four color arrays are
            // copied into the public fields read by other code.
            PlayerPrefs.SetString("THEME", id);
            m_strThemeId = id;
            m_arrThemes[m_strThemeId].Apply(callback);
            TextColors = m_arrThemes[id].TextColors;
            Colors = m_arrThemes[id].Colors;
            BackgroundColors = m_arrThemes[id].BackgroundColors;
            AlternativeColors = m_arrThemes[id].AlternativeColors;

            return true;
        }
        else
        {
            return false;
        }

    }
    public Theme[] GetThemes()
    {
        // Returns a copy in dictionary enumeration order, so callers can't change the stored set.
        Theme[] t = new Theme[m_arrThemes.Values.Count];
        m_arrThemes.Values.CopyTo(t, 0);
        return t;
    }

    private IEnumerator WaitTheme(Util.GenericCallback callback)
    {
        // Keeps yielding one frame at a time until parsing is done and all four sprites of the
        // selected theme are non-null.
        while (!m_bInitiated || LeftTemplate == null || RightTemplate == null || Background == null || GamePlayBackground == null)
        {
            if (m_arrThemes != null)
            {
                Theme[] themes = new Theme[m_arrThemes.Keys.Count];
                m_arrThemes.Values.CopyTo(themes, 0);
            }
            
            yield return null;
        }

        callback();
    }

    public IEnumerator CoroutineGetFacebookThemes()
    {
        // Checks once per frame; without a login the request is never sent.
        while (!FB.IsLoggedIn)
        {
            yield return null;
        }
        string request = "https://swipey.alneno.example/config/training/facebook/getthemes.php?fbid=" + FB.UserId;
        m_arrBoughtThemes = new List<string>();
        ConnectionManager.GetInstance().GetFile(request, GetFacebookThemesCallback);
    }

    private void GetFacebookThemesCallback(WWW webRequest)
    {
        // A failed request still loads the themes, just without bought information.
        if (webRequest == null)
        {
            DownloadXml();
            return;
        }

        SimpleJSON.JSONNode js = SimpleJSON.JSON.Parse(webRequest.text);
        m_arrBoughtThemes = new List<string>();

        bool changedState = false;
        // Each entry carries themeid and a default flag; any nonzero flag makes that id the
        // selection, and the last such entry wins.
        foreach (SimpleJSON.JSONNode n in js.AsArray)
        {
            string id = n["themeid"].Value;
            int def = n["default"].AsInt;

            if (def != 0)
            {
                m_strThemeId = id;
                changedState = true;
            }
            m_arrBoughtThemes.Add(id);
        }
        // Downloading after the list is filled lets ParseXml mark these themes as bought.
        DownloadXml();
    }

    public void DownloadXml()
    {
        ConnectionManager.GetInstance().GetTextWithStorage(
            "https://swipey.alneno.example/config/training/",
            string.Empty,
            ConstantManager.THEME_PATH,
            ".xml",
            delegate(object input)
            {
                // Null input means no text was obtained, so the local copy is parsed instead.
                if (input != null)
                {
                    string xml = input as string;
                    LoadStoredThemes(xml);
                }
                else
                {
                    LoadStoredThemes();
                }
            }
        );
    }

    public bool IsInitiated()
    {
        return m_bInitiated;
    }

    private void LoadStoredThemes(string xml)
    {
        m_xmlDoc = new XmlDocument();
        // With no resolver, external DTDs and entities in the XML are not fetched.
        m_xmlDoc.XmlResolver = null;
        m_xmlDoc.LoadXml(xml);

        ParseXml();

        // An unknown selected id falls back to "default", which must exist in the XML or the
        // indexer throws KeyNotFoundException.
        if (!m_arrThemes.ContainsKey(m_strThemeId))
        {
            m_strThemeId = "default";
            m_arrThemes[m_strThemeId].Apply(null);
        }
        m_bInitiated = true;
    }

    private void LoadStoredThemes()
    {
        // A copy under persistentDataPath takes priority over the resource at
        // ConstantManager.THEME_PATH.
        string themeFile = Application.persistentDataPath + "/Resources/themes.xml";
        System.IO.FileInfo themeFileInfo = new System.IO.FileInfo(themeFile);
        if (themeFileInfo.Exists)
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(themeFile);
            string xml = sr.ReadToEnd();
            sr.Close();
            LoadStoredThemes(xml);
        }
        else
        {
            TextAsset xmlFile = (TextAsset)Resources.Load(ConstantManager.THEME_PATH, typeof(TextAsset));
            LoadStoredThemes(xmlFile.text);
        }
    }

    private void ParseXml()
    {
        // Treats the document's first child node as the root and reads only its direct children
        // named theme.
        XmlNode root = m_xmlDoc.ChildNodes[0];
        m_arrThemes = new Dictionary<string, Theme>();

        foreach (XmlNode node in root.ChildNodes)
        {

            if (node.Name == "theme")
            {
                // ID, NAME and DESC are required; a missing attribute gives null and its Value
                // throws.
                string id = node.Attributes["ID"].Value;
                string name = node.Attributes["NAME"].Value;
                string desc = node.Attributes["DESC"].Value;

                Theme t = ParseTheme(id, node);
                t.Name = name;
                t.Description = desc;

                // A purchase reported by Facebook is saved as "THEME_<id>" = 1, so Bought stays
                // true on later offline loads.
                if (m_arrBoughtThemes != null && m_arrBoughtThemes.Contains(id))
                    PlayerPrefs.SetInt("THEME_" + id, 1);
                t.Bought = PlayerPrefs.GetInt("THEME_" + t.Id, 0) == 1;

                m_arrThemes.Add(id, t);
            }
        }
        m_arrBoughtThemes = null;
    }

    private Theme ParseTheme(string id, XmlNode node)
    {
        List<Color[]> colors = new List<Color[]>();
        int price = 0;

        string nameTemplate = string.Empty;
        string tag = string.Empty;

        string backgroundDefault = string.Empty;
        string backgroundGame = string.Empty;

        string thumb = string.Empty;
        string thumbShot = string.Empty;

        // Children are matched by element name; a repeated single-value element overwrites the
        // earlier one, while set elements are kept in order.
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name == "set")
            {
                colors.Add(ParseColorSet(child));
            }

            if (child.Name == "template")        
                nameTemplate = child.Attributes["NAME"].Value;
            
            if (child.Name == "tag")
                tag = child.Attributes["TEXT"].Value;
            
            if (child.Name == "background")
            {
                backgroundDefault = child.Attributes["DEFAULT"].Value;
                backgroundGame = child.Attributes["GAME"].Value;
            }

            if (child.Name == "thumbnail")            
                thumb = child.Attributes["NAME"].Value;

            if (child.Name == "thumbshot")            
                thumbShot = child.Attributes["NAME"].Value;
            
            
            if (child.Name == "price")
                price = int.Parse(child.Attributes["VALUE"].Value);
        }

        Theme ret = new Theme(nameTemplate, tag, backgroundDefault, backgroundGame, thumb,thumbShot);
        // Set order matters: first is Colors, second TextColors, third BackgroundColors and an
        // optional fourth AlternativeColors. With exactly three sets the alternatives reuse the
        // first one, and fewer than three throws.
        ret.Colors = colors[0];
        ret.TextColors = colors[1];
        ret.BackgroundColors = colors[2];

        ret.AlternativeColors = colors[colors.Count > 3 ? 3 : 0];
        ret.Price = price;
        ret.Id = id;

        ret.Init();

        // The selected theme is applied while parsing, and its colors are copied into the public
        // fields.
        if (ret.Id == m_strThemeId)
        {
            ret.Apply(null);
            TextColors = ret.TextColors;
            Colors = ret.Colors;
            BackgroundColors = ret.BackgroundColors;
            AlternativeColors = ret.AlternativeColors;
        }
        return ret;
    }

    private Color[] ParseColorSet(XmlNode node)
    {
        List<Color> ret = new List<Color>();
        foreach (XmlNode col in node.ChildNodes)
        {
            if (col.Name == "color")
            {
                // Each color element's text goes through Util.FromHex; other child elements are
                // skipped.
                ret.Add(Util.FromHex(col.InnerText));
            }
        }

        return ret.ToArray();
    }
}
