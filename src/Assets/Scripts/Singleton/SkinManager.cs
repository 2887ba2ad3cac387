/*
 * Loads a skin package, a zip archive stored as a Resources text asset, into one static Skin that
 * the static getters read. LoadSkin walks the archive entries: XML entries are parsed into the
 * skin's named variables and colour lists, audio entries are skipped, and any other entry with a
 * dot in its name is decoded as a texture keyed by its name up to the first dot. Until a skin is
 * loaded, IsLoaded, HasVar, GetVar and HasColor report nothing, while the texture getters and
 * GetColor use the skin directly. Skin.Write turns the variables and colours back into XML in the
 * layout Init reads.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;

public class SkinManager : MonoBehaviour {
	#region ATTRIBUTES
	// INSTANCE 
	private static SkinManager instance;

	#endregion

	#region METHODS

	// SKIN INSTANCE
	private static Skin s_currentSkin = null;
	
	// MANAGER INSTANCE //
	public static SkinManager GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// The first instance becomes the shared instance and survives scene loads; a later instance
	/// leaves the existing one in place and returns.
	/// </summary>
	public void Awake() {

		// SINGLETON CONTROL //
		if(instance == null) {
			instance = this;
		} else {
			return;
		}
		
		DontDestroyOnLoad(this);			
	}	

	// INITIALIZATION //
	public void Init(Util.GenericCallback initCallback)
	{
		// Loading is synchronous, so the callback runs only after the whole archive has been read.
		LoadSkin("Skins/skin");
		initCallback();	
	}

	/// <summary>
	/// Each call replaces the current skin with a fresh one, so entries from an earlier archive are
	/// not kept.
	/// </summary>
	public void LoadSkin(string path) {
		TextAsset file = Resources.Load(path) as TextAsset;		
		// Sets SharpZipLib's static default code page, used when decoding entry names, before the
		// archive is opened.
		ZipConstants.DefaultCodePage = 0;		
		
		byte[] data = file.bytes;
		MemoryStream stream = new MemoryStream(data);
		stream.Seek(0, SeekOrigin.Begin);

		s_currentSkin = new Skin();
		
		ZipFile zip = new ZipFile(stream);	
		foreach (ZipEntry entry in zip) {	
			
			// Entries without a dot, such as folder entries, carry no file type and are skipped.
			if(!entry.Name.Contains("."))
				continue;
			
			
			// Matching is by substring, so "colors.xml" and "a.xml.bak" both take the XML branch,
			// and every XML entry merges into the same skin.
			if(entry.Name.Contains(".xml")) {
				ParseXml(zip, entry);
			} else {
				
				if(entry.Name.Contains(".wav") || entry.Name.Contains(".mp3")) {
					continue;
				}
				
				ParseTexture(zip, entry);
				
			}
		}		
		zip.Close();
	}

	public void ParseXml(ZipFile file, ZipEntry entry) {
		
		System.IO.Stream stream = file.GetInputStream(entry);		
 		XmlDocument doc = new XmlDocument();
		// With no resolver, external DTDs and entities referenced by the document are not fetched.
		doc.XmlResolver = null;
      	doc.Load(stream);
		stream.Close();

      	s_currentSkin.Init(doc);
	}

	public void ParseTexture(ZipFile file, ZipEntry entry) {
		System.IO.Stream stream = file.GetInputStream(entry);		
		// Buffer sized to the entry's uncompressed size.
		byte[] imgData = new byte[entry.Size];
		stream.Read(imgData, 0, imgData.Length);
		stream.Close();

		// A 4x4 linear ARGB32 texture without mipmaps; LoadImage replaces its size with that of
		// the decoded image data.
		Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false, true);		
        tex.LoadImage(imgData);
        
		// The key is the name before the first dot, folder path included: "ui/btn.play.png"
		// becomes "ui/btn". Two entries that map to the same key make Add throw.
		string texId = entry.Name.Substring(0, entry.Name.IndexOf("."));
		
        s_currentSkin.Textures.Add(texId, tex);
	}

	// SKIN HANDLING //
	public static bool IsLoaded() {
		return (s_currentSkin != null);
	}
	
	public static bool HasVar(string name) {
		if(s_currentSkin == null)
			return false;
		
		return s_currentSkin.Vars.ContainsKey(name);
	}
	
	public static string GetVar(string name)
	{
		if(s_currentSkin == null || !s_currentSkin.Vars.ContainsKey(name))
			return null;
		
		return s_currentSkin.Vars[name];
	}

	public static bool HasTexture(string texture)
	{
		return (s_currentSkin.Textures.ContainsKey(texture));
	}

	public static Texture2D GetTexture(string texture)
	{
		if(!s_currentSkin.Textures.ContainsKey(texture))
			return null;

		return s_currentSkin.Textures[texture];
	}

	/// <summary>
	/// Collects numbered textures mask+0, mask+1 and so on, stopping at the first missing number:
	/// with mask "coin" and textures coin0, coin1 and coin3 it returns two sprites.
	/// </summary>
	public static List<Sprite> GetAllSprites(string mask)
	{
		List<Sprite> arrRet = new List<Sprite>();

		int lastCount = 0;
		while(HasTexture(mask + lastCount)) {
			arrRet.Add(GetTexture(mask + lastCount).ToSprite());
			lastCount++;
		}

		return arrRet;
	}

	/// <summary>
	/// True when the colour list exists and index is below its length: a list of 3 colours gives
	/// true for 0 to 2 and false for 3.
	/// </summary>
	public static bool HasColor(string type, int index)
	{
		if (s_currentSkin == null)
			return false;

		if (!s_currentSkin.Colors.ContainsKey(type))
			return false;

		Color[] arrValues = s_currentSkin.Colors[type];

		if (arrValues.Length > index)
			return true;

		return false;
	}
	
	/// <summary>
	/// This is a containment test on the raw Features variable, so "Shop" also matches a value
	/// holding "ShopPro".
	/// </summary>
	public static bool HasFeature(string feature) {
		
		string value = GetVar("Features");
		if(value == null)
			return false;
		
		return value.Contains(feature);
	}
	
	public static Color GetColor(string type, int index)
	{
		return s_currentSkin.Colors[type][index];
	}

	/// <summary>
	/// A missing type, or no skin loaded, throws inside the try; the exception is swallowed, an
	/// error is logged and null is returned.
	/// </summary>
	public static Color[] GetColors(string type)
	{
		try {
			return s_currentSkin.Colors[type];
		} catch {
		}

		Debug.LogError("Couldn't find Skin Color: " + type);

		return null;
	}	
	#endregion

	#region STRUCT

	// SKIN SKINTECTURE //
	public class Skin {
				
		public string Id;
		public string Path;
		
		public Dictionary<string, Texture2D> Textures;
		public Dictionary<string, Color[]> Colors;
		public Dictionary<string, string> Vars;

		public Skin() {
			this.Textures = new Dictionary<string, Texture2D>();
			this.Colors = new Dictionary<string, Color[]>();
			this.Vars = new Dictionary<string, string>();
		}

		#region XML PARSING

		/// <summary>
		/// Reads the children of the document's first node. Each colors node adds one array under
		/// its ID attribute, dropping color entries that Util.FromHex cannot parse, and a repeated
		/// colors ID makes Add throw. Each var inside vars is stored under its ID; a repeated var
		/// ID is ignored, so the first value wins.
		/// </summary>
		public void Init(XmlDocument xmlDoc) {
			foreach (XmlNode skinNode in xmlDoc.ChildNodes[0].ChildNodes) {
				if(skinNode.Name == "colors") {
					
					string id = skinNode.Attributes["ID"].Value;
					List<Color> colorList = new List<Color>();
					
					foreach(XmlNode colorNode in skinNode.ChildNodes) {
						if(colorNode.Name == "color") {
							
							try {							
								Color color = Util.FromHex(colorNode.InnerText);
								colorList.Add(color);
							} catch {}
						}
					}
					
					Colors.Add(id, colorList.ToArray());
				}
				
				if(skinNode.Name == "vars") {
					
					foreach(XmlNode varNode in skinNode.ChildNodes) {
						if(varNode.Name == "var") {
							
							string id = varNode.Attributes["ID"].Value;
							
							try {			
								Vars.Add(id, varNode.InnerText);
							} catch {}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Compares each character with its upper-case form, so digits and underscores count as
		/// upper case and an empty string returns true.
		/// </summary>
		private static bool IsUpper(string s)
		{
			foreach (char c in s) {
				if ((c + string.Empty).ToUpper() != (c + string.Empty))
					return false;
			}

			return true;
		}
		
		/// <summary>
		/// Builds a skin root whose ID is the AppName variable (a missing AppName throws), then one
		/// vars block and one colors block per colour type, the layout Init reads.
		/// </summary>
		public XmlDocument Write() {
			
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement skinNode = xmlDoc.CreateElement(string.Empty, "skin", string.Empty);
			xmlDoc.AppendChild(skinNode);
			
			XmlAttribute skinAttr = xmlDoc.CreateAttribute("ID");
			skinAttr.Value = Vars["AppName"];
			skinNode.Attributes.Append(skinAttr);
			
			// VARS //
			
			string[] allKeys = new string[Vars.Count];
			Vars.Keys.CopyTo(allKeys, 0);
			List<string> lstKeys = new List<string>(allKeys);	
			
			// Keys that are entirely upper case sort after the rest, and each group is ordered by
			// CompareTo: keys URL, Zoom and bg come out as bg, Zoom, URL.
			lstKeys.Sort(new Comparison<string>((string a, string b) => {
				if (IsUpper(a) && !IsUpper(b))
					return 1;
				if (IsUpper(b) && !IsUpper(a))
					return -1;
				return a.CompareTo(b);
			}));
			
			XmlElement subVars = xmlDoc.CreateElement(string.Empty, "vars", string.Empty);
			skinNode.AppendChild(subVars);
			
			
			foreach (string var in lstKeys) {
				
				XmlElement varNode = xmlDoc.CreateElement(string.Empty, "var", string.Empty);
				
				XmlAttribute varAttr = xmlDoc.CreateAttribute("ID");
				varAttr.Value = var;
				varNode.InnerText = Vars[var];
				
				varNode.Attributes.Append(varAttr);
				subVars.AppendChild(varNode);
			}
			
			// COLORS //
			
			foreach (KeyValuePair<string, Color[]> colKVP in Colors) {					
				
				XmlElement subColors = xmlDoc.CreateElement(string.Empty, "colors", string.Empty);
				
				XmlAttribute colAttr = xmlDoc.CreateAttribute("ID");
				colAttr.Value = colKVP.Key;	
				
				subColors.Attributes.Append(colAttr);
				skinNode.AppendChild(subColors);
				
				foreach(Color c in colKVP.Value) {
					XmlElement colorEl = xmlDoc.CreateElement(string.Empty, "color", string.Empty);
					colorEl.InnerText = Util.ToHex(c);
					subColors.AppendChild(colorEl);
				}
			}	
			
			return xmlDoc;
		}
		
		
		#endregion
	}
	#endregion
}
