// Stand-in for Stan's Assets "iOS Native" Game Center (GameCenterManager, GameCenterMultiplayer, CEvent): init signs the
// local user in; other events reach their listeners only when something calls dispatch.
using System;
using System.Collections.Generic;

public class CEvent
{
    public string name;
    public object data;

    public CEvent(string name, object data)
    {
        this.name = name;
        this.data = data;
    }
}

public class EventDispatcher
{
    private readonly Dictionary<string, List<Action<CEvent>>> m_listeners = new Dictionary<string, List<Action<CEvent>>>();

    public void addEventListener(string eventName, Action<CEvent> listener)
    {
        List<Action<CEvent>> list;
        if (!m_listeners.TryGetValue(eventName, out list))
        {
            list = new List<Action<CEvent>>();
            m_listeners[eventName] = list;
        }
        list.Add(listener);
    }

    public void dispatch(string eventName, object data = null)
    {
        List<Action<CEvent>> list;
        if (m_listeners.TryGetValue(eventName, out list))
        {
            CEvent e = new CEvent(eventName, data);
            foreach (Action<CEvent> listener in list.ToArray())
            {
                listener(e);
            }
        }
    }
}

public static class GameCenterManager
{
    public static readonly EventDispatcher dispatcher = new EventDispatcher();
    public static bool IsInitialized;

    // Signs the local user in, as Game Center does when asked.
    public static void init()
    {
        IsInitialized = true;
        UnityEngine.Social.localUser.Authenticate(delegate(bool ok)
        {
            dispatcher.dispatch(ok ? "game_center_player_authenticated" : "game_center_player_authentification_failed");
        });
    }
}

public class GameCenterMultiplayer : EventDispatcher
{
    public static readonly GameCenterMultiplayer instance = new GameCenterMultiplayer();
}
