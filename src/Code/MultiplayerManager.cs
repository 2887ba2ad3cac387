/*
 * Kept as one instance across scenes. For the leaderboard, TriggerGetScore starts a coroutine, and
 * callers poll IsDataReady before reading GetScore. For a match, StartMatch passes this object to
 * the Play Games real-time API as its listener; the room callbacks set the connected and
 * opponent-left flags that Send, IsConnected and OpponentLeft read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;

// Online mode and the server leaderboard: the real-time match through Google Play Games (a room with one opponent,
// whose messages go to MultiplayerLogic.MessageQueue), and the leaderboard from the server.
public class MultiplayerManager : MonoBehaviour, RealTimeMultiplayerListener
{
    public enum MultiplayerMode { PlayFriend, QuickMatch, PlayBot }

    public class LeaderboardData
    {
        public int Index;
        public string Name;
        public int Score;
        public bool OwnPlayer;
    }

    /// <summary>
    /// The number of rows shown when the player's own row is beyond the top ones.
    /// </summary>
    private const int LEADERBOARD_ROWS = 8;

    private static MultiplayerManager instance = null;

    private List<LeaderboardData> m_arrScores = new List<LeaderboardData>();
    private bool m_bDataReady = false;
    private bool m_bConnected = false;
    private bool m_bOpponentLeft = false;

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
            // Only the duplicate component is removed; the first instance stays.
            DestroyImmediate(this);
        }
    }

    // Asks the server for the leaderboard of one mode and period (LeaderboardScreen.LeaderboardPeriod as text).
    // Answer: [{"rank":1,"id":"<UNIQUE_ID>","name":"...","score":12}, ...] best first.
    public void TriggerGetScore(bool multiplayer, string period)
    {
        // Stops a request still pending so it cannot overwrite the new result, and marks the data
        // as not ready until the new answer arrives.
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
        // A failed request still ends ready with an empty list, so polling callers do not wait
        // forever.
        if (string.IsNullOrEmpty(www.error))
        {
            string ownId = PlayerPrefs.GetString("UNIQUE_ID");
            // A null parse result is read as an empty list.
            foreach (JSONNode node in (JSON.Parse(www.text) ?? new JSONArray()).AsArray)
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
        // If the own row is not found or is among the first 8, the list is kept whole and may be
        // longer than 8. At rank 20 it becomes the first 6 rows, a gap, then the own row: 8 in
        // all.
        if (own >= LEADERBOARD_ROWS)
        {
            LeaderboardData ownRow = rows[own];
            rows.RemoveRange(LEADERBOARD_ROWS - 2, rows.Count - (LEADERBOARD_ROWS - 2));
            LeaderboardData gap = new LeaderboardData();
            // The gap row is marked by -1 in both Index and Score.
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

    // Quick match: any other waiting player; friend match: the invitation in MultiplayerLogic.InvitationId, or the
    // oldest open one, or a new room for a friend to join.
    public void StartMatch(MultiplayerMode mode)
    {
        // Flags from a previous match are reset before a new room is set up.
        m_bConnected = m_bOpponentLeft = false;
        if (mode == MultiplayerMode.QuickMatch)
        {
            // One opponent at least and at most, variant 0.
            PlayGamesPlatform.Instance.RealTime.CreateQuickGame(1, 1, 0, this);
        }
        else if (MultiplayerLogic.InvitationId != string.Empty)
        {
            PlayGamesPlatform.Instance.RealTime.AcceptInvitation(MultiplayerLogic.InvitationId, this);
            // Cleared once used, so the next friend match does not accept it again.
            MultiplayerLogic.InvitationId = string.Empty;
        }
        else
        {
            // Any mode other than QuickMatch comes here, PlayBot included.
            PlayGamesPlatform.Instance.RealTime.GetAllInvitations(delegate(Invitation[] invitations)
            {
                if (invitations.Length > 0)
                {
                    MultiplayerLogic.InvitationId = invitations[0].InvitationId;
                    // With InvitationId now set, the second call takes the accept branch.
                    StartMatch(mode);
                }
                else
                {
                    PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(1, 1, 0, this);
                }
            });
        }
    }

    public void Send(MultiplayerMessage message)
    {
        // Messages sent while not connected are dropped without notice.
        if (m_bConnected)
        {
            PlayGamesPlatform.Instance.RealTime.SendMessageToAll(true, message.ToByteArray());
        }
    }

    public void LeaveRoom()
    {
        m_bConnected = false;
        PlayGamesPlatform.Instance.RealTime.LeaveRoom();
    }

    public bool IsConnected()
    {
        return m_bConnected;
    }

    public bool OpponentLeft()
    {
        return m_bOpponentLeft;
    }

    public string GetOwnId()
    {
        return PlayGamesPlatform.Instance.RealTime.GetSelf().ParticipantId;
    }

    public void OnRoomSetupProgress(float percent)
    {
    }

    public void OnRoomConnected(bool success)
    {
        // A failed setup also counts as the opponent gone, so callers waiting on OpponentLeft
        // stop.
        m_bConnected = success;
        m_bOpponentLeft = !success;
    }

    public void OnLeftRoom()
    {
        m_bConnected = false;
    }

    public void OnPeersConnected(string[] participantIds)
    {
    }

    public void OnPeersDisconnected(string[] participantIds)
    {
        // Any peer leaving ends the match, since the room holds one opponent.
        m_bConnected = false;
        m_bOpponentLeft = true;
    }

    public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
    {
        try
        {
            MultiplayerLogic.MessageQueue.Add(new MultiplayerMessage(data));
        }
        catch (System.ArgumentException)
        {
            // A message whose constructor throws ArgumentException is logged by size and dropped,
            // and is not queued.
            Debug.LogWarning("Multiplayer message dropped: " + data.Length + " bytes");
        }
    }
}
