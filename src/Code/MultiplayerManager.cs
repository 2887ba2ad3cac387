using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

// Online mode and the server leaderboard. The real-time match (rooms, messages) is not here yet.
public class MultiplayerManager : MonoBehaviour
{
    public enum MultiplayerMode { PlayFriend, QuickMatch, PlayBot }

    public class LeaderboardData
    {
        public int Index;
        public string Name;
        public int Score;
        public bool OwnPlayer;
    }

    private const int LEADERBOARD_ROWS = 8;

    private static MultiplayerManager instance = null;

    private List<LeaderboardData> m_arrScores = new List<LeaderboardData>();
    private bool m_bDataReady = false;

    public static MultiplayerManager GetInstance()
    {
        return MultiplayerManager.instance;
    }

    void Awake()
    {
        if (instance == null)
        {
            MultiplayerManager.instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            DestroyImmediate(this);
        }
    }

    // Asks the server for the leaderboard of one mode and period (LeaderboardScreen.LeaderboardPeriod as text).
    // Answer: [{"rank":1,"id":"<UNIQUE_ID>","name":"...","score":12}, ...] best first.
    public void TriggerGetScore(bool multiplayer, string period)
    {
        StopAllCoroutines();
        m_bDataReady = false;
        m_arrScores = new List<LeaderboardData>();

        string url = ConstantManager.LEADERBOARD_REQUEST_PATH +
            "?id=" + WWW.EscapeURL(PlayerPrefs.GetString("UNIQUE_ID")) +
            "&multiplayer=" + (multiplayer ? 1 : 0) +
            "&period=" + WWW.EscapeURL(period);
        StartCoroutine(RequestScore(url));
    }

    private IEnumerator RequestScore(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        List<LeaderboardData> rows = new List<LeaderboardData>();
        if (string.IsNullOrEmpty(www.error))
        {
            string ownId = PlayerPrefs.GetString("UNIQUE_ID");
            foreach (JSONNode node in JSON.Parse(www.text).AsArray)
            {
                LeaderboardData row = new LeaderboardData();
                row.Index = node["rank"].AsInt;
                row.Name = node["name"].Value;
                row.Score = node["score"].AsInt;
                row.OwnPlayer = node["id"].Value == ownId;
                rows.Add(row);
            }
        }
        else
        {
            Debug.LogWarning("Leaderboard request failed: " + www.error);
        }

        // Keep the own row on screen: the top rows, a gap, then the own row
        int own = rows.FindIndex(delegate(LeaderboardData row) { return row.OwnPlayer; });
        if (own >= LEADERBOARD_ROWS)
        {
            LeaderboardData ownRow = rows[own];
            rows.RemoveRange(LEADERBOARD_ROWS - 2, rows.Count - (LEADERBOARD_ROWS - 2));
            LeaderboardData gap = new LeaderboardData();
            gap.Index = -1;
            gap.Score = -1;
            gap.Name = string.Empty;
            rows.Add(gap);
            rows.Add(ownRow);
        }

        m_arrScores = rows;
        m_bDataReady = true;
    }

    public bool IsDataReady()
    {
        return m_bDataReady;
    }

    public List<LeaderboardData> GetScore()
    {
        return m_arrScores;
    }
}
