// Stand-in for Google Play Games' real-time rooms: two players meet in a room and their messages are relayed.
using System;
using System.Collections.Generic;
using System.Text.Json;

// /realtime/create?player=&name=&invite=0|1   quick match: joins a waiting quick room or opens one; invite=1 opens a
//                                             room for a friend -> {"room":"r1","invitation":"i1"}
// /realtime/accept?player=&name=&invitation=  joins the invited room -> {"room":"r1"} ("" when it is gone or full)
// /realtime/invitations?player=               open invitations from others -> [{"invitation":"i1","inviter":"..","inviterId":".."}]
// /realtime/send?room=&player=&data=<base64>  to every other player in the room
// /realtime/poll?room=&player=                -> {"players":[{"id":"..","name":".."}],"messages":[{"sender":"..","data":"<base64>"}]}
// /realtime/leave?room=&player=
public class Relay
{
	class Room
	{
		public string Id;
		public string Invitation;
		public bool Quick;
		public List<string[]> Players = new List<string[]>();
		public Dictionary<string, List<string[]>> Inbox = new Dictionary<string, List<string[]>>();
	}

	readonly List<Room> m_rooms = new List<Room>();
	int m_nextId = 1;

	public string Handle(string path, Dictionary<string, string> query)
	{
		string player = Get(query, "player");
		string name = Get(query, "name");
		Room room = m_rooms.Find(delegate(Room r) { return r.Id == Get(query, "room"); });
		switch (path.Substring("/realtime/".Length))
		{
			case "create":
				if (Get(query, "invite") != "1")
					room = m_rooms.Find(delegate(Room r) { return r.Quick && r.Players.Count == 1 && r.Players[0][0] != player; });
				if (room == null)
				{
					room = new Room();
					room.Id = "r" + m_nextId;
					room.Invitation = Get(query, "invite") == "1" ? "i" + m_nextId : "";
					room.Quick = room.Invitation == "";
					m_nextId++;
					m_rooms.Add(room);
				}
				Join(room, player, name);
				return JsonSerializer.Serialize(new Dictionary<string, string> { { "room", room.Id }, { "invitation", room.Invitation } });
			case "accept":
				room = m_rooms.Find(delegate(Room r) { return r.Invitation != "" && r.Invitation == Get(query, "invitation") && r.Players.Count == 1; });
				if (room != null)
					Join(room, player, name);
				return JsonSerializer.Serialize(new Dictionary<string, string> { { "room", room == null ? "" : room.Id } });
			case "invitations":
				List<object> invitations = new List<object>();
				foreach (Room r in m_rooms)
					if (r.Invitation != "" && r.Players.Count == 1 && r.Players[0][0] != player)
						invitations.Add(new Dictionary<string, string> { { "invitation", r.Invitation }, { "inviter", r.Players[0][1] }, { "inviterId", r.Players[0][0] } });
				return JsonSerializer.Serialize(invitations);
			case "send":
				if (room != null)
					foreach (string[] other in room.Players)
						if (other[0] != player)
							room.Inbox[other[0]].Add(new string[] { player, Get(query, "data") });
				return "";
			case "poll":
				List<object> players = new List<object>();
				List<object> messages = new List<object>();
				if (room != null && room.Inbox.ContainsKey(player))
				{
					foreach (string[] p in room.Players)
						players.Add(new Dictionary<string, string> { { "id", p[0] }, { "name", p[1] } });
					foreach (string[] m in room.Inbox[player])
						messages.Add(new Dictionary<string, string> { { "sender", m[0] }, { "data", m[1] } });
					room.Inbox[player].Clear();
				}
				return JsonSerializer.Serialize(new Dictionary<string, object> { { "players", players }, { "messages", messages } });
			case "leave":
				if (room != null)
				{
					room.Players.RemoveAll(delegate(string[] p) { return p[0] == player; });
					room.Inbox.Remove(player);
					room.Invitation = "";
					room.Quick = false;
					if (room.Players.Count == 0)
						m_rooms.Remove(room);
				}
				return "";
		}
		return "";
	}

	static void Join(Room room, string player, string name)
	{
		room.Players.Add(new string[] { player, name });
		room.Inbox[player] = new List<string[]>();
	}

	static string Get(Dictionary<string, string> query, string key)
	{
		return query.ContainsKey(key) ? query[key] : "";
	}
}
