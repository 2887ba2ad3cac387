/*
 * Loads a remote or bundled XML config and keeps its name/value pairs for lookup. Init builds the
 * request URL, clears the values and calls LoadXml, which either reads a local TextAsset at once
 * or fetches the server file. Every branch of LoadXml calls the Init callback, synchronously in
 * the local and offline cases. ParseXml picks a weighted random scenario, then folds the default
 * and chosen scenario blocks into the dictionary in document order. Get and the typed getters read
 * values afterwards, and SetStatics copies matching ones onto a type's static fields by
 * reflection.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

public class Wyvern : MonoBehaviour
{

    public enum BuildType : int
    {
        ANYTHING = 0,
        ANDROID = 1,
        IOS = 2,
        WP8 = 3,
        WEB_PLAYER = 4,
        UNITY_EDITOR = 5
    }

    private static Wyvern instance;

    public string LocalPath = "config";

    public string ServerRequest = string.Empty;

    public bool UseServerPath;

    public string RootElementName = "scroller";

    private string m_strVersion = string.Empty;

    private string m_strCurrentScenario = string.Empty;

    private Dictionary<string, string> m_arrValues;

    private Wyvern.BuildType m_currentBuild;

    private XmlDocument m_xmlDoc;

    private Util.GenericCallback m_cbInit;

    public Wyvern()
    {
    }

    public static Wyvern GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// The first instance becomes the singleton and survives scene loads; a later copy destroys
    /// only its own component.
    /// </summary>
    public void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(this);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this);
    }

    public void Init(Util.GenericCallback callback)
    {
        ServerRequest = this.GenerateRequest();
        this.m_cbInit = callback;
        // Values start empty on each Init. Every getter uses this dictionary, so none can be
        // called before Init.
        this.m_arrValues = new Dictionary<string, string>();
        this.LoadXml();
        // When the config comes from the server, this reports the scenario as it stands now;
        // ParseXml reports it again once one is chosen.
        this.SetVersion();
    }

    private string GenerateRequest()
    {
        string str = "https://config.example/config/training/config.xml";

        // Scores and size go in as plain numbers, while device and platform strings are escaped so
        // spaces or symbols stay valid in the query.
        str = str + "?total_score=" + PlayerPrefs.GetInt("TOTAL_SCORE", 0);
        str = str + "&max_score=" + PlayerPrefs.GetInt("MAX_SCORE", 0);

        str = str + "&size=" + Screen.width+"x"+Screen.height;
        str = str + "&device_name=" + WWW.EscapeURL(SystemInfo.deviceName);
        str = str + "&device_model=" + WWW.EscapeURL(SystemInfo.deviceModel);
        str = str + "&device_os=" + WWW.EscapeURL(SystemInfo.operatingSystem);
        str = str + "&platform=" + WWW.EscapeURL(string.Concat(string.Empty, Application.platform));


        return str;
    }

    public string GetVersion()
    {
        return "2.1 " + m_strCurrentScenario;
    }

    private void LoadXml()
    {
        this.m_xmlDoc = new XmlDocument();
        if (!this.UseServerPath)
        {
            // The local load is synchronous, so the callback runs before Init returns.
            TextAsset configAsset = (TextAsset)Resources.Load(this.LocalPath, typeof(TextAsset));
            this.m_xmlDoc.LoadXml(configAsset.text);
            this.ParseXml();
            if (this.m_cbInit != null)
            {
                this.m_cbInit();
            }
            return;
        }
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // The callback runs whether or not a request object came back, so a caller counting
            // completions is released either way.
            ConnectionManager.GetInstance().GetFile(this.ServerRequest, delegate(WWW webRequest)
            {
                if (webRequest != null)
                {
                    this.m_xmlDoc.LoadXml(webRequest.text);
                    this.ParseXml();
                    if (this.m_cbInit != null)
                    {
                        this.m_cbInit();
                    }
                }
                else if (this.m_cbInit != null)
                {
                    this.m_cbInit();
                }
            });
            return;
        }
        if (this.m_cbInit != null)
        {
            this.m_cbInit();
        }
    }

    private void ParseXml()
    {
        XmlNode rootNode = this.m_xmlDoc.DocumentElement;
        // A wrong root element logs an error and stops, leaving the dictionary empty and the
        // scenario unchanged.
        if (rootNode.Name != this.RootElementName)
        {
            Debug.LogError("XMLERROR: Wrong format! Expected " + this.RootElementName + ", received " + rootNode.Name);
            return;
        }
        this.m_strVersion = rootNode.Attributes["VER"].Value;
        foreach (XmlNode childNode in rootNode.ChildNodes)
        {

            // Nodes are handled in document order. A scenario block matches the chosen name only
            // if the scenarios block came before it, and later blocks override earlier values.
            if (childNode.Name == "scenarios")
            {
                this.ChooseScenario(childNode);
            }
            else if (childNode.Name == "scenario" && (childNode.Attributes["NAME"].Value == "default" || childNode.Attributes["NAME"].Value == this.m_strCurrentScenario))
            {
                this.ProcessScenario(childNode);
            }
        }
        this.SetVersion();
    }

    private void ChooseScenario(XmlNode childNode)
    {

        var intWeights = new List<int>();
        var strOptions = new List<string>();
        foreach (XmlNode optionNode in childNode.ChildNodes)
        {
            intWeights.Add(int.Parse(optionNode.Attributes["WEIGHT"].Value));
            strOptions.Add(optionNode.Attributes["NAME"].Value);
        }

        // Weights are read as percentages against a roll of 0 to 99.
        var randomNumber = UnityEngine.Random.Range(0, 100);
        var iterNumber = 0;
        var i = 0;


        // Advances while the roll reaches the running total. With weights 30 and 70, roll 45
        // passes 0 and 30, stops at index 2 and picks option 1; roll 10 passes only 0 and picks
        // option 0. If the weights sum to less than 100, high rolls fall to the last option.
        for (; (randomNumber >= iterNumber) && (i < intWeights.Count); iterNumber += intWeights[i], i++)
        {
        }

        m_strCurrentScenario = strOptions[i - 1];
    }

    private void ProcessScenario(XmlNode scenarioNode)
    {
        foreach (XmlNode xmlNode in scenarioNode.ChildNodes)
        {
            if (xmlNode.Name == "var")
            {
                this.ProcessVariable(xmlNode);
            }
            else if (xmlNode.Name == "platform")
            {
                // NAME must match a BuildType name; a value Enum.Parse rejects leaves the build
                // unchanged. The build carries over to the var nodes that follow, including those
                // in later blocks.
                string value = xmlNode.Attributes["NAME"].Value;
                try
                {
                    this.m_currentBuild = (Wyvern.BuildType)Enum.Parse(typeof(Wyvern.BuildType), value);
                }
                catch
                {
                }
            }
        }
    }

    private void ProcessVariable(XmlNode childNode)
    {
        // Variables are skipped while the current build is any platform other than ANYTHING or
        // ANDROID.
        if (this.m_currentBuild != Wyvern.BuildType.ANYTHING && this.m_currentBuild != Wyvern.BuildType.ANDROID)
        {
            return;
        }
        string name = childNode.Attributes["NAME"].Value;
        string value = childNode.Attributes["VALUE"].Value;
        // A repeated name replaces the earlier value, so the last definition read wins.
        if (this.m_arrValues.ContainsKey(name))
        {
            this.m_arrValues.Remove(name);
        }
        this.m_arrValues.Add(name, value);
    }

    private void SetVersion()
    {
        TrackingManager.GetInstance().SetAppVersion(m_strCurrentScenario);
    }

    public void SetStatics(Type constantType)
    {
        // Only public fields are listed, and values are written with a null target, that is, as
        // static fields.
        FieldInfo[] fields = constantType.GetFields();
        for (int i = 0; i < fields.Length; i++)
        {
            FieldInfo fieldInfo = fields[i];
            if (m_arrValues.ContainsKey(fieldInfo.Name))
            {
                // Int32, Single and Boolean fields get the parsed value and any other type gets
                // the raw string, e.g. a float field with the value 2.5 gets 2.5f.
                TypeCode typeCode = Type.GetTypeCode(fieldInfo.FieldType);
                switch (typeCode)
                {
                    case TypeCode.Int32:
                        fieldInfo.SetValue(null, this.GetInt(fieldInfo.Name));
                        break;
                    case TypeCode.Single:
                        fieldInfo.SetValue(null, this.GetFloat(fieldInfo.Name));
                        break;
                    case TypeCode.Boolean:
                        fieldInfo.SetValue(null, GetBool(fieldInfo.Name));
                        break;
                    default:
                        fieldInfo.SetValue(null, this.Get(fieldInfo.Name));
                        break;
                }
            }
        }
    }

    public Dictionary<string, string>.KeyCollection GetKeys()
    {
        // Returns the dictionary's live key view, not a copy.
        return this.m_arrValues.Keys;
    }

    public string Get(string name)
    {
        return (!this.m_arrValues.ContainsKey(name)) ? null : this.m_arrValues[name];
    }

    public float? GetFloat(string name)
    {
        if (!this.m_arrValues.ContainsKey(name))
        {
            return null;
        }
        float value;
        // Parsed with the invariant culture, so the dot is the decimal point and commas are
        // accepted as group separators, e.g. 1,000.5 gives 1000.5.
        if (!float.TryParse(this.m_arrValues[name], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value))
        {
            return null;
        }
        return new float?(value);
    }

    public int? GetInt(string name)
    {
        if (!this.m_arrValues.ContainsKey(name))
        {
            return null;
        }
        int value;
        // Uses the current culture's integer rules; non-numeric text gives null rather than an
        // exception.
        if (!int.TryParse(this.m_arrValues[name], out value))
        {
            return null;
        }
        return new int?(value);
    }

    public bool? GetBool(string name)
    {
        if (!this.m_arrValues.ContainsKey(name))
        {
            return null;
        }
        bool value;
        // Accepts true or false in any letter case; text such as 1 gives null.
        if (!bool.TryParse(this.m_arrValues[name], out value))
        {
            return null;
        }
        return new bool?(value);
    }
}
