// Stand-in for the Google Play Games plug-in: real-time rooms and invitations, relayed through the stand-in server.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Participant
    {
        public Participant(string id, string displayName)
        {
            ParticipantId = id;
            DisplayName = displayName;
        }

        public string ParticipantId { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class Invitation
    {
        public Invitation(string id, Participant inviter)
        {
            InvitationId = id;
            Inviter = inviter;
        }

        public string InvitationId { get; private set; }
        public Participant Inviter { get; private set; }
    }

    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);
        void OnRoomConnected(bool success);
        void OnLeftRoom();
        void OnPeersConnected(string[] participantIds);
        void OnPeersDisconnected(string[] participantIds);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    public interface IRealTimeMultiplayerClient
    {
        void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener);
        void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener);
        void AcceptInvitation(string invitationId, RealTimeMultiplayerListener listener);
        void GetAllInvitations(Action<Invitation[]> callback);
        void SendMessageToAll(bool reliable, byte[] data);
        void LeaveRoom();
        List<Participant> GetConnectedParticipants();
        Participant GetSelf();
        bool IsRoomConnected();
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        const string Server = "http://games.example/realtime/";

        static PlayGamesPlatform s_instance;

        readonly RealTimeClient m_realTime = new RealTimeClient();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new PlayGamesPlatform();
                return s_instance;
            }
        }

        public IRealTimeMultiplayerClient RealTime
        {
            get { return m_realTime; }
        }

        internal static string Get(string query)
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            HttpClientHandler handler = new HttpClientHandler();
            handler.UseProxy = !string.IsNullOrEmpty(proxy);
            if (handler.UseProxy)
                handler.Proxy = new WebProxy(proxy);
            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(5);
                return client.GetStringAsync(Server + query).Result;
            }
        }
    }

    // One room at a time: a thread joins the room, sends what is queued and polls the server; the listener is called
    // on the game's thread, as the plug-in does.
    class RealTimeClient : IRealTimeMultiplayerClient
    {
        internal readonly string SelfId = Guid.NewGuid().ToString("N").Substring(0, 12);

        readonly object m_lock = new object();
        readonly Queue<string> m_outgoing = new Queue<string>();
        List<Participant> m_participants = new List<Participant>();
        RealTimeMultiplayerListener m_listener;
        string m_room;
        bool m_connected;
        volatile bool m_leaving;
        volatile bool m_inRoom;

        internal bool InRoom
        {
            get { return m_inRoom; }
        }

        /// <summary>
        /// Unlike the plug-in, this ignores the opponent counts and the variant and does no
        /// auto-matching. The room counts as connected once the server lists at least two players.
        /// </summary>
        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            Start("create?invite=0", listener);
        }

        /// <summary>
        /// Unlike the plug-in, this shows no invitation screen. It asks the server for a room with
        /// invite=1 and otherwise behaves like CreateQuickGame.
        /// </summary>
        public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            Start("create?invite=1", listener);
        }

        public void AcceptInvitation(string invitationId, RealTimeMultiplayerListener listener)
        {
            Start("accept?invitation=" + Uri.EscapeDataString(invitationId), listener);
        }

        // The open invitations from other players, oldest first; the callback runs on the game's thread.
        public void GetAllInvitations(Action<Invitation[]> callback)
        {
            PlayGamesHelperObject.Ensure();
            Thread thread = new Thread(delegate()
            {
                List<Invitation> invitations = new List<Invitation>();
                try
                {
                    using JsonDocument list = JsonDocument.Parse(PlayGamesPlatform.Get("invitations?player=" + Uri.EscapeDataString(SelfId)));
                    foreach (JsonElement item in list.RootElement.EnumerateArray())
                        invitations.Add(new Invitation(item.GetProperty("invitation").GetString(),
                            new Participant(item.GetProperty("inviterId").GetString(), item.GetProperty("inviter").GetString())));
                }
                catch (Exception)
                {
                }
                PlayGamesHelperObject.RunOnGameThread(delegate { callback(invitations.ToArray()); });
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The reliable flag is dropped here. The data is queued for the room thread, and receivers
        /// get it marked reliable, whereas the plug-in keeps each message's own flag.
        /// </summary>
        public void SendMessageToAll(bool reliable, byte[] data)
        {
            lock (m_lock)
                m_outgoing.Enqueue(Convert.ToBase64String(data));
        }

        public void LeaveRoom()
        {
            m_leaving = true;
        }

        public List<Participant> GetConnectedParticipants()
        {
            return new List<Participant>(m_participants);
        }

        public Participant GetSelf()
        {
            return new Participant(SelfId, Social.localUser.userName);
        }

        public bool IsRoomConnected()
        {
            return m_connected;
        }

        /// <summary>
        /// The plug-in's calls return at once, but this one blocks its caller until the thread of
        /// any room still open has stopped. That thread may still be sending queued messages and
        /// its leave request, and each request can take up to the 5-second timeout.
        /// </summary>
        void Start(string join, RealTimeMultiplayerListener listener)
        {
            m_leaving = true;
            while (m_inRoom)
                Thread.Sleep(5);
            PlayGamesHelperObject.Ensure();
            m_listener = listener;
            m_participants = new List<Participant>();
            m_connected = m_leaving = false;
            m_room = null;
            m_inRoom = true;
            lock (m_lock)
                m_outgoing.Clear();
            string request = join + "&player=" + Uri.EscapeDataString(SelfId) + "&name=" + Uri.EscapeDataString(Social.localUser.userName);
            Thread thread = new Thread(delegate() { Run(request, listener); });
            thread.IsBackground = true;
            thread.Start();
        }

        void Run(string join, RealTimeMultiplayerListener listener)
        {
            string ids = null;
            try
            {
                using (JsonDocument answer = JsonDocument.Parse(PlayGamesPlatform.Get(join)))
                    m_room = answer.RootElement.GetProperty("room").GetString();
                if (m_room == "")
                    throw new InvalidOperationException("no such room");
                PlayGamesHelperObject.RunOnGameThread(delegate { listener.OnRoomSetupProgress(20f); });
                string room = "room=" + m_room + "&player=" + Uri.EscapeDataString(SelfId);
                while (true)
                {
                    while (true)
                    {
                        string data;
                        lock (m_lock)
                        {
                            if (m_outgoing.Count == 0)
                                break;
                            data = m_outgoing.Dequeue();
                        }
                        PlayGamesPlatform.Get("send?" + room + "&data=" + Uri.EscapeDataString(data));
                    }
                    if (m_leaving)
                        break;
                    ids = Poll(room, listener, ids);
                    Thread.Sleep(20);
                }
                PlayGamesPlatform.Get("leave?" + room);
                PlayGamesHelperObject.RunOnGameThread(delegate { m_connected = false; listener.OnLeftRoom(); });
            }
            catch (Exception)
            {
                PlayGamesHelperObject.RunOnGameThread(delegate
                {
                    if (m_connected)
                        listener.OnPeersDisconnected(new string[0]);
                    else
                        listener.OnRoomConnected(false);
                    m_connected = false;
                });
            }
            m_inRoom = false;
        }

        // Returns the ids of the players now in the room; the listener hears who came and went, then the messages.
        string Poll(string room, RealTimeMultiplayerListener listener, string known)
        {
            List<Participant> players = new List<Participant>();
            List<KeyValuePair<string, byte[]>> messages = new List<KeyValuePair<string, byte[]>>();
            using (JsonDocument answer = JsonDocument.Parse(PlayGamesPlatform.Get("poll?" + room)))
            {
                foreach (JsonElement p in answer.RootElement.GetProperty("players").EnumerateArray())
                    players.Add(new Participant(p.GetProperty("id").GetString(), p.GetProperty("name").GetString()));
                foreach (JsonElement m in answer.RootElement.GetProperty("messages").EnumerateArray())
                    messages.Add(new KeyValuePair<string, byte[]>(m.GetProperty("sender").GetString(), Convert.FromBase64String(m.GetProperty("data").GetString())));
            }
            string ids = string.Join(",", players.ConvertAll(delegate(Participant p) { return p.ParticipantId; }).ToArray());
            if (ids != known || messages.Count > 0)
            {
                PlayGamesHelperObject.RunOnGameThread(delegate
                {
                    if (m_leaving)
                        return;
                    bool wasConnected = m_connected;
                    m_participants = players;
                    // OnPeersConnected is never called. When the room drops below two players,
                    // OnPeersDisconnected gets an empty array, where the plug-in passes the ids of
                    // the peers that came or went.
                    if (ids != known && players.Count >= 2 && !wasConnected)
                    {
                        m_connected = true;
                        listener.OnRoomConnected(true);
                    }
                    else if (ids != known && players.Count < 2 && wasConnected)
                    {
                        m_connected = false;
                        listener.OnPeersDisconnected(new string[0]);
                    }
                    foreach (KeyValuePair<string, byte[]> message in messages)
                        listener.OnRealTimeMessageReceived(true, message.Key, message.Value);
                });
            }
            return ids;
        }
    }

    // The plug-in's game-thread object: runs the callbacks queued by its threads and, while a room is open, holds the
    // frames to a device's 60 a second so that two games started side by side keep pace.
    public class PlayGamesHelperObject : MonoBehaviour
    {
        static PlayGamesHelperObject s_instance;
        static readonly Queue<Action> s_queue = new Queue<Action>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        long m_lastFrame;

        internal static void Ensure()
        {
            if (s_instance != null)
                return;
            GameObject go = new GameObject("PlayGamesHelperObject");
            s_instance = go.AddComponent<PlayGamesHelperObject>();
            DontDestroyOnLoad(go);
        }

        internal static void RunOnGameThread(Action action)
        {
            lock (s_queue)
                s_queue.Enqueue(action);
        }

        void Update()
        {
            if (((RealTimeClient)PlayGamesPlatform.Instance.RealTime).InRoom)
            {
                long wait = m_lastFrame + 16 - s_clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
            m_lastFrame = s_clock.ElapsedMilliseconds;
            while (true)
            {
                Action action;
                lock (s_queue)
                {
                    if (s_queue.Count == 0)
                        return;
                    action = s_queue.Dequeue();
                }
                action();
            }
        }
    }
}
