// Stand-in for the game's web servers: the answers to each request, from data files and in-memory stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

public class Backend
{
	public class Answer
	{
		public string Type;
		public byte[] Body;

		public Answer(string type, byte[] body)
		{
			Type = type;
			Body = body;
		}
	}

	class Score
	{
		public string Id;
		public string Name;
		public int Value;
		public bool Multiplayer;
		public DateTime Time;
	}

	// A 4x4 white PNG: every icon and texture the server hands out.
	static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAYAAACp8Z5+AAAAD0lEQVR42mP4jwYYSBcAAHg8P8HhlZXvAAAAAElFTkSuQmCC");

	readonly string m_dataPath;
	readonly byte[] m_achievementsZip;
	readonly object m_lock = new object();
	readonly List<string> m_log = new List<string>();
	readonly Dictionary<string, int> m_gifts = new Dictionary<string, int>();
	readonly Dictionary<string, string> m_userNames = new Dictionary<string, string>();
	readonly Dictionary<string, List<string[]>> m_themes = new Dictionary<string, List<string[]>>();
	readonly List<Score> m_scores = new List<Score>();
	readonly Relay m_relay = new Relay();

	public Backend(string dataPath)
	{
		m_dataPath = dataPath;
		m_achievementsZip = BuildIconZip();
	}

	byte[] BuildIconZip()
	{
		MemoryStream zip = new MemoryStream();
		using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
		{
			HashSet<string> names = new HashSet<string>();
			using JsonDocument list = JsonDocument.Parse(System.IO.File.ReadAllText(Path.Combine(m_dataPath, "achievements.json")));
			foreach (JsonElement achievement in list.RootElement.EnumerateArray())
			{
				string image = achievement.GetProperty("image").GetString();
				if (string.IsNullOrEmpty(image) || !names.Add(image))
					continue;
				using Stream entry = archive.CreateEntry(image + ".png").Open();
				entry.Write(BlankPng, 0, BlankPng.Length);
			}
		}
		return zip.ToArray();
	}

	public Answer Handle(string method, string url)
	{
		string path = new Uri(url).AbsolutePath;
		Dictionary<string, string> query = ParseQuery(url.Contains('?') ? url.Substring(url.IndexOf('?') + 1) : "");

		lock (m_lock)
		{
			if (path == "/admin/log")
				return Text("text/plain", string.Join("", m_log.ConvertAll(delegate(string l) { return l + "\n"; })));
			if (path == "/admin/gift")
			{
				string user = Get(query, "userid");
				m_gifts[user] = (m_gifts.ContainsKey(user) ? m_gifts[user] : 0) + int.Parse(Get(query, "coins"));
				return Text("text/plain", "OK\n");
			}
			if (path.StartsWith("/realtime/"))
				return Text("application/json", m_relay.Handle(path, query));
			m_log.Add(method + " " + url);

			if (path.EndsWith("/publishuser.php"))
			{
				m_userNames[Get(query, "id")] = Get(query, "name");
				return Text("text/plain", "");
			}
			if (path.EndsWith("/getcoins.php"))
			{
				string user = Get(query, "userid");
				int coins = m_gifts.ContainsKey(user) ? m_gifts[user] : 0;
				m_gifts.Remove(user);
				return Text("application/json", "{\"pending_coins\": " + coins + "}");
			}
			if (path.EndsWith("/getachievements.php"))
				return File("application/json", "achievements.json");
			if (path.EndsWith("/achievements.zip"))
				return new Answer("application/zip", m_achievementsZip);
			if (path.EndsWith("/themes.xml"))
				return File("text/xml", "themes.xml");
			if (path.EndsWith("/config.xml"))
				return File("text/xml", "config.xml");
			if (path.EndsWith("/promo.xml"))
				return File("text/xml", "promo.xml");
			if (path.EndsWith("/facebook/publishthemes.php"))
				return PublishTheme(query);
			if (path.EndsWith("/facebook/getthemes.php"))
				return GetThemes(query);
			if (path.EndsWith("/publishscore20.php"))
				return PublishScore(query);
			if (path.EndsWith("/getscore20.php"))
				return GetScores(query);
			if (path.EndsWith(".png") || path.EndsWith("/generator/swipeycircle.php"))
				return new Answer("image/png", BlankPng);
			return Text("text/plain", "");
		}
	}

	// publishthemes.php?fbid=&themeid=&default=0|1: the themes a Facebook user owns, one marked default.
	Answer PublishTheme(Dictionary<string, string> query)
	{
		string fbid = Get(query, "fbid");
		string themeId = Get(query, "themeid");
		bool isDefault = Get(query, "default") == "1";
		if (!m_themes.ContainsKey(fbid))
			m_themes[fbid] = new List<string[]>();
		List<string[]> owned = m_themes[fbid];
		owned.RemoveAll(delegate(string[] t) { return t[0] == themeId; });
		if (isDefault)
			owned.ForEach(delegate(string[] t) { t[1] = "0"; });
		owned.Add(new string[] { themeId, isDefault ? "1" : "0" });
		return Text("text/plain", "");
	}

	Answer GetThemes(Dictionary<string, string> query)
	{
		List<object> rows = new List<object>();
		string fbid = Get(query, "fbid");
		if (m_themes.ContainsKey(fbid))
		{
			foreach (string[] t in m_themes[fbid])
				rows.Add(new Dictionary<string, object> { { "themeid", t[0] }, { "default", int.Parse(t[1]) } });
		}
		return Text("application/json", JsonSerializer.Serialize(rows));
	}

	// publishscore20.php?id=<UNIQUE_ID>&name=&score=&multiplayer=0|1
	Answer PublishScore(Dictionary<string, string> query)
	{
		Score score = new Score();
		score.Id = Get(query, "id");
		score.Name = Get(query, "name");
		score.Value = int.Parse(Get(query, "score") == "" ? "0" : Get(query, "score"));
		score.Multiplayer = Get(query, "multiplayer") == "1";
		score.Time = DateTime.UtcNow;
		m_scores.Add(score);
		return Text("text/plain", "");
	}

	// getscore20.php?id=&multiplayer=0|1&period=Day|Week|AllTime: each player's best score, best first,
	// as [{"rank":1,"id":"..","name":"..","score":12}, ...].
	Answer GetScores(Dictionary<string, string> query)
	{
		bool multiplayer = Get(query, "multiplayer") == "1";
		string period = Get(query, "period");
		DateTime since = period == "Day" ? DateTime.UtcNow.AddDays(-1) : period == "Week" ? DateTime.UtcNow.AddDays(-7) : DateTime.MinValue;

		Dictionary<string, Score> best = new Dictionary<string, Score>();
		foreach (Score score in m_scores)
		{
			if (score.Multiplayer != multiplayer || score.Time < since)
				continue;
			if (!best.ContainsKey(score.Id) || score.Value > best[score.Id].Value)
				best[score.Id] = score;
		}
		List<Score> sorted = new List<Score>(best.Values);
		sorted.Sort(delegate(Score a, Score b) { return b.Value.CompareTo(a.Value); });

		List<object> rows = new List<object>();
		for (int i = 0; i < sorted.Count; i++)
		{
			string name = sorted[i].Name;
			if (name == "" && m_userNames.ContainsKey(sorted[i].Id))
				name = m_userNames[sorted[i].Id];
			rows.Add(new Dictionary<string, object> { { "rank", i + 1 }, { "id", sorted[i].Id }, { "name", name }, { "score", sorted[i].Value } });
		}
		return Text("application/json", JsonSerializer.Serialize(rows));
	}

	static Dictionary<string, string> ParseQuery(string query)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = pair.Split('=', 2);
			result[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
		}
		return result;
	}

	static string Unescape(string s)
	{
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}

	static string Get(Dictionary<string, string> query, string key)
	{
		return query.ContainsKey(key) ? query[key] : "";
	}

	Answer File(string type, string name)
	{
		return new Answer(type, System.IO.File.ReadAllBytes(Path.Combine(m_dataPath, name)));
	}

	static Answer Text(string type, string text)
	{
		return new Answer(type, Encoding.UTF8.GetBytes(text));
	}
}
