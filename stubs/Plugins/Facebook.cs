// Stand-in for the Facebook SDK for Unity (old FB API): a local user signs in when asked, and what the game posts is kept here.
using System.Collections.Generic;
using UnityEngine;

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isGameShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
    public string Error;
    public string Text;
    public Texture2D Texture;
}

namespace Facebook
{
    public enum HttpMethod { GET, POST }
}

public static class FB
{
    private const string LOCAL_USER_ID = "100000000000001";

    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get; private set; }
    public static string UserId { get; private set; } = string.Empty;
    public static string AccessToken { get; private set; } = string.Empty;

    public static List<Dictionary<string, string>> Posted = new List<Dictionary<string, string>>();
    public static string LocalUserName = "Player";

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        IsInitialized = true;
        if (onInitComplete != null)
        {
            onInitComplete();
        }
    }

    /// <summary>
    /// Signs in a fixed local user at once, with no login dialog and no request to Facebook as the
    /// SDK makes.
    /// </summary>
    public static void Login(string scope = "", FacebookDelegate callback = null)
    {
        FBResult result = new FBResult();
        if (!IsInitialized)
        {
            result.Error = "FB.Init() has not been called";
        }
        else
        {
            IsLoggedIn = true;
            UserId = LOCAL_USER_ID;
            AccessToken = "local-token-" + LOCAL_USER_ID;
            result.Text = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", UserId }, { "access_token", AccessToken } });
        }
        Answer(callback, result);
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        UserId = string.Empty;
        AccessToken = string.Empty;
    }

    /// <summary>
    /// Answers locally instead of sending the request to Facebook as the SDK does: a POST is only
    /// recorded in Posted, me gives the local user, a path ending in /picture gives a blank 128 by
    /// 128 texture, and any other GET gives an empty data list.
    /// </summary>
    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
    {
        FBResult result = new FBResult();
        string path = query.Split('?')[0].TrimEnd('/');
        if (!IsLoggedIn)
        {
            result.Error = "not logged in";
        }
        else if (method == Facebook.HttpMethod.POST)
        {
            Dictionary<string, string> post = formData != null ? new Dictionary<string, string>(formData) : new Dictionary<string, string>();
            post["kind"] = "api";
            post["query"] = query;
            Post(post);
            result.Text = "{\"success\":true}";
        }
        else if (path == "/me" || path == "me")
        {
            result.Text = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "id", UserId }, { "first_name", LocalUserName.Split(' ')[0] }, { "name", LocalUserName } });
        }
        else if (path.EndsWith("/picture"))
        {
            result.Texture = new Texture2D(128, 128);
            result.Texture.name = "facebook_picture";
            result.Text = string.Empty;
        }
        else
        {
            result.Text = "{\"data\":[]}";
        }
        Answer(callback, result);
    }

    /// <summary>
    /// Unlike the SDK, this shows no dialog: the fields are only recorded in Posted and the answer
    /// comes at once. AppRequest works the same way.
    /// </summary>
    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
    {
        FBResult result = new FBResult();
        if (!IsInitialized)
        {
            result.Error = "FB.Init() has not been called";
        }
        else
        {
            Post(new Dictionary<string, string> {
                { "kind", "feed" }, { "toId", toId }, { "link", link }, { "linkName", linkName }, { "linkCaption", linkCaption },
                { "linkDescription", linkDescription }, { "picture", picture }, { "mediaSource", mediaSource },
                { "actionName", actionName }, { "actionLink", actionLink }, { "reference", reference } });
            result.Text = "{\"id\":\"" + LOCAL_USER_ID + "_" + Posted.Count + "\"}";
        }
        Answer(callback, result);
    }

    public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
    {
        FBResult result = new FBResult();
        if (!IsInitialized)
        {
            result.Error = "FB.Init() has not been called";
        }
        else
        {
            Post(new Dictionary<string, string> {
                { "kind", "apprequest" }, { "message", message }, { "to", to != null ? string.Join(",", to) : string.Empty },
                { "filters", filters }, { "excludeIds", excludeIds != null ? string.Join(",", excludeIds) : string.Empty },
                { "maxRecipients", maxRecipients.HasValue ? maxRecipients.Value.ToString() : string.Empty }, { "data", data }, { "title", title } });
            result.Text = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "request", Posted.Count.ToString() }, { "to", to ?? new string[0] } });
        }
        Answer(callback, result);
    }

    private static void Post(Dictionary<string, string> post)
    {
        Posted.Add(post);
        List<string> fields = new List<string>();
        foreach (KeyValuePair<string, string> field in post)
        {
            if (!string.IsNullOrEmpty(field.Value))
            {
                fields.Add(field.Key + "=" + field.Value.Replace("\n", "\\n"));
            }
        }
        Debug.Log("Facebook received: " + string.Join(" ", fields));
    }

    private static void Answer(FacebookDelegate callback, FBResult result)
    {
        if (callback != null)
        {
            callback(result);
        }
    }
}
