// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: the interfaces that Google Play
// Games fills. Until a platform is activated, nobody can sign in.
using System;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Unity's ILocalUser also extends IUserProfile and has friends, underage and LoadFriends. This
    /// stub keeps only Authenticate and authenticated.
    /// </summary>
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface IAchievement
    {
        string id { get; }
        bool completed { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
    }

    class NoPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser { get { return this; } }
        public void Authenticate(Action<bool> callback) { callback(false); }
        public bool authenticated { get { return false; } }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { callback(false); }
        public void LoadAchievements(Action<IAchievement[]> callback) { callback(new IAchievement[0]); }
        public void ShowAchievementsUI() { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform active = new NoPlatform();

        public static ISocialPlatform Active { get { return active; } set { active = value ?? new NoPlatform(); } }
        public static ILocalUser localUser { get { return active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { active.ReportScore(score, board, callback); }
        public static void LoadAchievements(Action<IAchievement[]> callback) { active.LoadAchievements(callback); }
        public static void ShowAchievementsUI() { active.ShowAchievementsUI(); }
    }
}
