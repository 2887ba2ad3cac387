// Stand-in for Unity's UnityEngine: Social and the UnityEngine.SocialPlatforms types, a local user kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static SocialPlatforms.Impl.LocalUser s_localUser = new SocialPlatforms.Impl.LocalUser();

        public static ILocalUser localUser
        {
            get { return s_localUser; }
        }

        internal static void SignOut()
        {
            s_localUser = new SocialPlatforms.Impl.LocalUser();
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (s_localUser.authenticated)
                Engine.ReportedScores[board] = score;
            if (callback != null)
                callback(s_localUser.authenticated);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (s_localUser.authenticated)
                Engine.ReportedProgress[achievementID] = progress;
            if (callback != null)
                callback(s_localUser.authenticated);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            List<IAchievement> achievements = new List<IAchievement>();
            if (s_localUser.authenticated)
                foreach (KeyValuePair<string, double> pair in Engine.ReportedProgress)
                    achievements.Add(new SocialPlatforms.Impl.Achievement(pair.Key, pair.Value));
            callback(achievements.ToArray());
        }

        public static void ShowAchievementsUI()
        {
            // No interface is shown; the request is only recorded in Engine.SocialUIShown, unlike
            // Unity, which opens the platform's achievements screen.
            Engine.SocialUIShown.Add("achievements");
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
    }

    public interface IAchievement
    {
        string id { get; }
        bool completed { get; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class LocalUser : ILocalUser
    {
        bool m_authenticated;

        public void Authenticate(Action<bool> callback)
        {
            // Authentication always succeeds at once and synchronously here, whatever the
            // platform, and the user gets the fixed name "Player" and id "1".
            m_authenticated = true;
            if (callback != null)
                callback(true);
        }

        public bool authenticated
        {
            get { return m_authenticated; }
        }

        public string userName
        {
            get { return m_authenticated ? "Player" : ""; }
        }

        public string id
        {
            get { return m_authenticated ? "1" : "0"; }
        }
    }

    public class Achievement : IAchievement
    {
        string m_id;
        double m_percentCompleted;

        public Achievement(string id, double percentCompleted)
        {
            m_id = id;
            m_percentCompleted = percentCompleted;
        }

        public string id
        {
            get { return m_id; }
        }

        public bool completed
        {
            get { return m_percentCompleted >= 100; }
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>
    /// This class is empty here, while Unity's GameCenterPlatform provides calls such as
    /// ShowDefaultAchievementCompletionBanner.
    /// </summary>
    public class GameCenterPlatform
    {
    }
}
