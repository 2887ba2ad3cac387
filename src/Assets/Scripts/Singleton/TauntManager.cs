/*
 * Loads taunt lines from an XML resource, groups them by their type attribute and hands them out
 * in rotating order per type. Start loads the XML, then restores each type's position from
 * PlayerPrefs, or picks a random starting position when none is saved. Every GetTaunt call moves
 * that position and saves it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TauntManager : MonoBehaviour {

	// STRUCT //
	#region STRUCT
	
	public struct Taunt {
		public string Text;
		public int Size;
		public bool Apple;
		
		/// <summary>
		/// One-based position of the taunt within its type's list, as set by LoadXml.
		/// </summary>
		public int Index;
	}
	
	#endregion
	
	// DATA //
	#region DATA
	
	private static TauntManager instance;
	
	// TAUNTS //
	private Dictionary<string, List<Taunt>> m_arrTaunts;
	private Dictionary<string, int> m_arrIndices;
	
	#endregion
	
	#region METHODS
	
	// MANAGER INSTANCE //
	public static TauntManager GetInstance()
	{
		return instance;
	}
	
	// START //
	void Start()
	{		
		// SINGLETON CONTROL //
		if(instance == null) {
			instance = this;
		} else {
			return;
		}
		
		m_arrTaunts = new Dictionary<string, List<Taunt>>();
		m_arrIndices = new Dictionary<string, int>();
		
		// LOAD XML //
		LoadXml();
		
		// READ DICTIONARY //
		List<string> keys = new List<string>();
		// Keys are copied first because assigning dictionary entries while enumerating Keys would
		// invalidate the enumerator.
		foreach(string key in m_arrIndices.Keys) {
			keys.Add(key);
		}
		
		foreach (string key in keys) {
			m_arrIndices[key] = PlayerPrefs.GetInt("TAUNT" + key, UnityEngine.Random.Range(0, m_arrTaunts[key].Count));
		}
		
		DontDestroyOnLoad(this);
	}
	
	// XML //
	
	private void LoadXml()
	{
		// LOAD TEXT ASSET //
		TextAsset asset = (TextAsset)Resources.Load(ConstantManager.TAUNT_PATH, typeof(TextAsset));
		
		// LOAD XML //
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(asset.text);
		
		foreach(XmlNode node in xmlDoc.ChildNodes[0].ChildNodes) {
			
			if(node.NodeType != XmlNodeType.Element)
				continue;

			Taunt taunt = new Taunt();
			taunt.Text = node.InnerXml;
			// Layout whitespace in the markup is removed, and a pipe marks an intended line break.
			taunt.Text = taunt.Text.Replace("\n", string.Empty).Replace("\r", string.Empty).Replace("\t", string.Empty).Replace("|", "\n");
			// Size defaults to 30, apple to true and type to "default".
			taunt.Size = node.Attributes["size"] != null ? int.Parse(node.Attributes["size"].Value) : 30;
			taunt.Apple = node.Attributes["apple"] != null ? bool.Parse(node.Attributes["apple"].Value) : true;
			
			string type = node.Attributes["type"] != null ? node.Attributes["type"].Value : "default";
			
			// ADD IN DICTIONARY //
			if(!m_arrTaunts.ContainsKey(type)) {
				
				m_arrTaunts.Add(type, new List<Taunt>());
				m_arrIndices.Add(type, 0);
			}
			
			// INDEX //
			taunt.Index = m_arrTaunts[type].Count + 1;
			m_arrTaunts[type].Add(taunt);
		}		
	}
	
	// GETTERS //
	public Taunt[] GetTaunts() {
		 return m_arrTaunts["default"].ToArray();
	}
	
	public Taunt GetTaunt(string label) {
		return GetTaunt(label, 1);
	}
	
	public Taunt GetTaunt(string label, int inc) {
		
		// An unknown type yields an empty Taunt: null text, zero size and apple false.
		if(!m_arrTaunts.ContainsKey(label)) {
			return new Taunt();
		}
		
		// Wraps to 0 past the end and to the last entry below 0, without modulo: with 4 taunts at
		// position 2, inc 3 gives 0 and inc -3 gives 3.
		m_arrIndices[label] += inc;
		if(m_arrIndices[label] >= m_arrTaunts[label].Count) {
			m_arrIndices[label] = 0;
		}
		
		if(m_arrIndices[label] < 0) {
			m_arrIndices[label] = m_arrTaunts[label].Count - 1;
		}	
		
		PlayerPrefs.SetInt("TAUNT" + label, m_arrIndices[label]);
		return m_arrTaunts[label][m_arrIndices[label]];
	}
	
	public Taunt GetTaunt(int inc) {
		return GetTaunt("default", inc);
	}
	
	public Taunt GetTaunt() {
		return GetTaunt("default", 1);
	}
	
	public string GetCountString() {
		// Shows the one-based position of the last taunt returned: position 0 of 12 reads "1 /
		// 12".
		return string.Empty + (m_arrIndices["default"] + 1) + " / " + m_arrTaunts["default"].Count;
	}
	
	#endregion
}
