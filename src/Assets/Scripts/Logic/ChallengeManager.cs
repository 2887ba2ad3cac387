/*
 * Builds the challenge list once, in the first instance's Awake, from an XML text resource. Each
 * element becomes a Challenge with defaults for missing attributes and saved bought or completed
 * state. The challenges sit in an OrderedDictionary keyed by id in file order. GetChallenges hands
 * out that dictionary and GetCompletedChallenges counts the completed entries.
 */
using UnityEngine;
using System;
using System.Collections.Specialized;
using System.Xml;

// Catalogue of the challenges, loaded from Resources/challenges; progress kept in PlayerPrefs "CH_<id>"
public class ChallengeManager : MonoBehaviour {

	private static ChallengeManager instance = null;

	/// <summary>
	/// Keys are ids and values are Challenge objects, in file order. A duplicate id makes Add
	/// throw, which stops loading the remaining entries.
	/// </summary>
	private OrderedDictionary m_challenges;

	public static ChallengeManager GetInstance()
	{
		return ChallengeManager.instance;
	}

	void Awake()
	{
		if(instance == null)
		{
			ChallengeManager.instance = this;
			DontDestroyOnLoad(this);
			LoadXml();
		}
		else
		{
			DestroyImmediate(this);
		}
	}

	// <challenges><challenge id="" type="ReachScore|ReachScoreInTime|None" title="" description="" popup="" image=""
	//   difficulty="0-3" price="" reward="" completedReward="" score="" time="" speed="" range="a,b|random"
	//   mask="a,b" age="18,30" stopOn="1,2" forced="Magnet" disabled="Slow" reversePsychology="" forcePowerups=""
	//   allowPurchases="" showAnchor=""/>...</challenges>
	private void LoadXml()
	{
		m_challenges = new OrderedDictionary();

		TextAsset asset = (TextAsset)Resources.Load(ConstantManager.LOCAL_CHALLENGE_PATH, typeof(TextAsset));
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(asset.text);

		// Only the root element's children are read. Comments and whitespace nodes are skipped.
		foreach(XmlNode node in xmlDoc.ChildNodes[0].ChildNodes) {
			if(node.NodeType != XmlNodeType.Element)
				continue;

			Challenge challenge = new Challenge();
			challenge.Id = Get(node, "id", string.Empty);
			// The count before Add is the 0-based position, so Index matches dictionary order.
			challenge.Index = m_challenges.Count;
			// Enum.Parse is case-sensitive here, and an unknown type name throws.
			challenge.Type = (ChallengeType)Enum.Parse(typeof(ChallengeType), Get(node, "type", "ReachScore"));
			challenge.Title = Get(node, "title", string.Empty);
			challenge.Description = Get(node, "description", string.Empty);
			challenge.Popup = Get(node, "popup", string.Empty);
			challenge.Difficulty = int.Parse(Get(node, "difficulty", "0"));
			challenge.Price = int.Parse(Get(node, "price", "0"));
			challenge.Reward = int.Parse(Get(node, "reward", "0"));
			challenge.CompletedReward = int.Parse(Get(node, "completedReward", "0"));
			// -1 marks that the challenge sets no score or time target.
			challenge.ScoreTarget = int.Parse(Get(node, "score", "-1"));
			challenge.TimeTarget = int.Parse(Get(node, "time", "-1"));
			// Invariant culture makes "1.5" parse the same on any device locale.
			challenge.Speed = float.Parse(Get(node, "speed", "-1"), System.Globalization.CultureInfo.InvariantCulture);
			// For example, range="3,7" gives {"3","7"}. A missing attribute gives an empty array,
			// not null.
			challenge.Range = Split(Get(node, "range", string.Empty));
			challenge.Mask = Split(Get(node, "mask", string.Empty));
			challenge.ReversePsychology = bool.Parse(Get(node, "reversePsychology", "false"));
			challenge.ForcePowerups = bool.Parse(Get(node, "forcePowerups", "false"));
			challenge.AllowPurchases = bool.Parse(Get(node, "allowPurchases", "true"));
			challenge.ShowAnchor = bool.Parse(Get(node, "showAnchor", "true"));
			challenge.ForcedPowerups = ToPowerups(Split(Get(node, "forced", string.Empty)));
			challenge.DisabledPowerups = ToPowerups(Split(Get(node, "disabled", string.Empty)));

			// Unlike range and mask, age and stopOn are left unset when the attribute is absent.
			if(node.Attributes["age"] != null) {
				challenge.AgeBracket = ToInts(Split(node.Attributes["age"].Value));
			}
			if(node.Attributes["stopOn"] != null) {
				challenge.StopOn = ToInts(Split(node.Attributes["stopOn"].Value));
			}
			if(node.Attributes["image"] != null) {
				challenge.Image = Resources.Load<Texture2D>(node.Attributes["image"].Value);
			}

			string state = PlayerPrefs.GetString("CH_" + challenge.Id, string.Empty);
			challenge.Completed = state == "COMPLETED";
			// A challenge counts as bought when it is completed, saved as bought, or free. For
			// example, price 0 with no saved state gives Bought true and Completed false.
			challenge.Bought = challenge.Completed || state == "BOUGHT" || challenge.Price <= 0;

			m_challenges.Add(challenge.Id, challenge);
		}
	}

	private static string Get(XmlNode node, string name, string defaultValue)
	{
		// An attribute that is present but empty returns "", not the default.
		return node.Attributes[name] != null ? node.Attributes[name].Value : defaultValue;
	}

	private static string[] Split(string value)
	{
		// "a,,b" gives {"a","b"} and "" gives an empty array. Spaces are not trimmed.
		return value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
	}

	private static int[] ToInts(string[] values)
	{
		int[] result = new int[values.Length];
		for(int i = 0; i < values.Length; i++) {
			result[i] = int.Parse(values[i]);
		}
		return result;
	}

	private static PowerupManager.PowerupType[] ToPowerups(string[] values)
	{
		PowerupManager.PowerupType[] result = new PowerupManager.PowerupType[values.Length];
		for(int i = 0; i < values.Length; i++) {
			result[i] = (PowerupManager.PowerupType)Enum.Parse(typeof(PowerupManager.PowerupType), values[i]);
		}
		return result;
	}

	public OrderedDictionary GetChallenges()
	{
		return m_challenges;
	}

	public int GetCompletedChallenges()
	{
		int nCompleted = 0;
		foreach(Challenge challenge in m_challenges.Values) {
			if(challenge.Completed) {
				nCompleted++;
			}
		}
		return nCompleted;
	}
}
