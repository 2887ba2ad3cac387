// Stand-in for the old Mixpanel Unity client: it keeps the token and super properties and sends nothing.
using System.Collections.Generic;

public static class Mixpanel
{
    // Add sets the value, so that a second start of the game in one process does not throw on a known key.
    public class Properties : Dictionary<string, object>
    {
        public new void Add(string key, object value)
        {
            this[key] = value;
        }
    }

    public static string Token;
    public static Properties SuperProperties = new Properties();
    public static List<string> EventsNotSent = new List<string>();

    public static void SendEvent(string eventName)
    {
        EventsNotSent.Add(eventName);
    }
}
