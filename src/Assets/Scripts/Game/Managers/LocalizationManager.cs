/*
 * Loads a one-language string table from an XML text resource at startup and looks up display
 * strings by id. Awake registers the first instance as a persistent singleton, picks the language
 * code and then calls LoadXml to fill the dictionary that LocalizeString reads, so lookups work
 * only after Awake has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
	/// <summary>
	/// Only languages in this list are matched against the device language. Any other language
	/// falls back to "en".
	/// </summary>
	public static List<SystemLanguage> SUPPORTED_LANGUAGES;
	private static LocalizationManager instance;

	private Dictionary<string, string> m_arrTexts;
	private string m_strCurrentLanguage;

	static LocalizationManager()
	{
		LocalizationManager.SUPPORTED_LANGUAGES = new List<SystemLanguage>()
		{
			SystemLanguage.English, 
		};
		LocalizationManager.instance = null;
	}

	public static LocalizationManager GetInstance()
	{
		return LocalizationManager.instance;
	}

	private void Awake()
	{
		if (LocalizationManager.instance == null)
		{
			LocalizationManager.instance = this;
			DontDestroyOnLoad(this);
		}
		else
		{
			DestroyImmediate(this);
		}
		
		SystemLanguage systemLanguage = Application.systemLanguage;
		// The code is the first two letters of the enum name, lowercased: SystemLanguage.English
		// gives "en". It must equal the child element name used in the XML.
		this.m_strCurrentLanguage = LocalizationManager.SUPPORTED_LANGUAGES.Contains(systemLanguage) ? systemLanguage.ToString().Substring(0, 2).ToLower() : "en";
		this.m_arrTexts = new Dictionary<string, string>();
		this.LoadXml();
	}

	private void LoadXml()
	{
		TextAsset textAsset = (TextAsset)Resources.Load(ConstantManager.LOCALIZATION_PATH, typeof(TextAsset));
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.LoadXml(textAsset.text);
		// Walks the children of the document's first node. Each element named "element" needs an
		// "id" attribute and holds one child per language.
		foreach (XmlNode node in xmlDocument.ChildNodes[0].ChildNodes)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				string id;
				string value;
				if (!(node.Name == "element"))
				{
					// Other elements are stored under the empty-string key with an empty value, so
					// the first such element decides what an empty id maps to.
					id = string.Empty;
					value = string.Empty;
				}
				else
				{
					id = node.Attributes["id"].Value;
					value = string.Empty;
					foreach (XmlNode translation in node.ChildNodes)
					{
						// If several children match the language, the last one wins. Escaped "\n"
						// sequences in the text become real line breaks.
						if (translation.Name == this.m_strCurrentLanguage)
						{
							value = translation.InnerText;
							value = value.Replace("\\n", "\n");
						}
					}
				}
				// When an id appears twice, the first value read is kept.
				if (!this.m_arrTexts.ContainsKey(id))
				{
					this.m_arrTexts.Add(id, value);
				}
			}
		}
	}

	public string LocalizeString(string original)
	{
		string result = null;
		// With the debug flag on, every id is returned raw with a "^" prefix, so untranslated text
		// is easy to spot.
		if (DebugManager.LocShowTags)
		{
			result = "^" + original;
		}
		else
		{
			if (this.m_arrTexts.ContainsKey(original))
			{
				result = this.m_arrTexts[original];
			}
			else
			{
				// An empty id that is not in the table comes back unchanged. Any other unknown id
				// is wrapped, so "TXT_X" gives "?[TXT_X]".
				if (original == string.Empty)
				{
					return original;
				}
				result = "?[" + original + "]";
			}
		}
		return result;
	}
}
