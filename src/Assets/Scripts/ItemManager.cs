using UnityEngine;
using System.Collections.Generic;
using System.Xml;

// Catalogue of the faces the circles carry, loaded from Resources/items
public class ItemManager : MonoBehaviour {

	private const string ITEMS_PATH = "items";

	public class Item {
		public int Index = -1;
		public string Name;
		public string Group;
		public int Age;
		public string Attributes = string.Empty;
		public Sprite Image;
	}

	private static ItemManager instance = null;

	private List<Item> m_arrItems;
	private List<string> m_arrGroupsGiven = new List<string>();

	public static ItemManager GetInstance()
	{
		return ItemManager.instance;
	}

	void Awake()
	{
		if(instance == null)
		{
			ItemManager.instance = this;
			DontDestroyOnLoad(this);
			LoadXml();
		}
		else
		{
			DestroyImmediate(this);
		}
	}

	// <items><item name="" group="man|woman|enemy" age="" image="" attributes=""/>...</items>
	private void LoadXml()
	{
		m_arrItems = new List<Item>();

		TextAsset asset = (TextAsset)Resources.Load(ITEMS_PATH, typeof(TextAsset));
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(asset.text);

		foreach(XmlNode node in xmlDoc.ChildNodes[0].ChildNodes) {
			if(node.NodeType != XmlNodeType.Element)
				continue;

			Item item = new Item();
			item.Name = node.Attributes["name"].Value;
			item.Group = node.Attributes["group"].Value;
			item.Age = node.Attributes["age"] != null ? int.Parse(node.Attributes["age"].Value) : 0;
			item.Attributes = node.Attributes["attributes"] != null ? node.Attributes["attributes"].Value : string.Empty;
			item.Image = Resources.Load<Sprite>(node.Attributes["image"].Value);
			m_arrItems.Add(item);
		}
	}

	// The items of a group, in catalogue order. The caller numbers them (Index); asking again for a group
	// already given out starts a new set, and the items of the previous set lose their numbers.
	public List<Item> GetItems(string group, int n)
	{
		if(m_arrGroupsGiven.Contains(group)) {
			m_arrGroupsGiven.Clear();
			foreach(Item item in m_arrItems) {
				item.Index = -1;
			}
		}
		m_arrGroupsGiven.Add(group);

		List<Item> items = new List<Item>();
		foreach(Item item in m_arrItems) {
			if(item.Group == group) {
				items.Add(item);
			}
		}
		return items;
	}

	public List<Item> GetAllItems()
	{
		return m_arrItems;
	}
}
