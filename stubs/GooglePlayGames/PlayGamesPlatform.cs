// Stand-in for Google Play Games (sign-in, achievements, leaderboards, turn-based match server): a
// plain stand-in that keeps everything in memory. PlayGamesServer.SwitchPlayer changes the phone's
// Google account (host/'s `player NAME`); the invitation screen picks the player who signed in
// most recently before the current one.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        static PlayGamesPlatform instance = new PlayGamesPlatform();
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();

        public static PlayGamesPlatform Instance { get { return instance; } }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { instance.config = configuration; }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = instance;
            return instance;
        }

        public ITurnBasedMultiplayerClient TurnBased { get { return PlayGamesServer.Client; } }

        public ILocalUser localUser { get { return this; } }

        public bool authenticated { get { return PlayGamesServer.SignedIn; } }

        /// <summary>
        /// Sign-in always succeeds here with no screen, and queued invitations and match updates
        /// for this account go to the delegates right after the callback. In Play Games, sign-in
        /// can fail or be cancelled.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            PlayGamesServer.SignIn();
            callback(true);
            PlayGamesServer.Deliver(config);
        }

        internal void Deliver() { PlayGamesServer.Deliver(config); }

        public void SignOut() { PlayGamesServer.SignOut(); }

        /// <summary>
        /// Here an unknown ID or a signed-out player gives false, and progress below 100 changes
        /// nothing. Play Games instead reveals an achievement at zero progress and sets steps on
        /// incremental ones.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback(PlayGamesServer.Unlock(achievementID, progress));
        }

        /// <summary>
        /// A score is kept here only when it is higher than the player's best on that board, with
        /// no time spans. A Play Games board can instead be set so that lower scores rank first.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback) { callback(PlayGamesServer.Post(board, score)); }

        public void LoadAchievements(Action<IAchievement[]> callback) { callback(PlayGamesServer.LoadAchievements()); }

        /// <summary>
        /// No screen opens here: the text that would be shown goes to LastShown and the console.
        /// </summary>
        public void ShowAchievementsUI() { PlayGamesServer.Show(PlayGamesServer.AchievementsText()); }

        public void ShowLeaderboardUI(string leaderboardId) { PlayGamesServer.Show(PlayGamesServer.LeaderboardText(leaderboardId)); }

        /// <summary>
        /// Both delegates always get false here; Play Games passes true when the player opened the
        /// game from its notification.
        /// </summary>
        internal void Notify(Invitation invitation, TurnBasedMatch match)
        {
            if (invitation != null && config.invitationDelegate != null) config.invitationDelegate(invitation, false);
            if (match != null && config.matchDelegate != null) config.matchDelegate(match, false);
        }
    }

    /// <summary>The Play Games server and the phone's account, in memory.</summary>
    public static class PlayGamesServer
    {
        internal class Achievement : IAchievement
        {
            public string id { get; set; }
            public bool completed { get; set; }
        }

        internal class Match
        {
            public string Id;
            public uint Variant;
            public List<string> Players = new List<string>();
            public List<string> Joined = new List<string>();
            public bool OpenSlot;
            public byte[] Data;
            public string Pending;
            public TurnBasedMatch.MatchStatus Status = TurnBasedMatch.MatchStatus.Active;
            public MatchOutcome Outcome;
            public HashSet<string> Dismissed = new HashSet<string>();

            public string Pid(string player) { return "p_" + (Players.IndexOf(player) + 1); }
        }

        static List<string> achievementIds = new List<string>();
        static Dictionary<string, HashSet<string>> unlocked = new Dictionary<string, HashSet<string>>();
        static Dictionary<string, Dictionary<string, long>> scores = new Dictionary<string, Dictionary<string, long>>();
        static HashSet<string> signedIn = new HashSet<string>();
        static List<string> signIns = new List<string>();
        internal static List<Match> matches = new List<Match>();
        static Dictionary<string, List<Action>> waiting = new Dictionary<string, List<Action>>();
        static readonly TurnBasedClient client = new TurnBasedClient();

        public static string CurrentPlayer = "Player";

        /// <summary>What the last Play Games screen showed.</summary>
        public static string LastShown;

        internal static ITurnBasedMultiplayerClient Client { get { return client; } }

        internal static bool SignedIn { get { return signedIn.Contains(CurrentPlayer); } }

        /// <summary>The achievements as the Play Console lists them.</summary>
        public static void SetAchievements(IEnumerable<string> ids) { achievementIds = ids.ToList(); }

        /// <summary>The phone's Google account becomes this player.</summary>
        public static void SwitchPlayer(string name)
        {
            CurrentPlayer = name;
            PlayGamesPlatform.Instance.Deliver();
        }

        /// <summary>Forgets every player, match and score.</summary>
        public static void Reset()
        {
            unlocked.Clear();
            scores.Clear();
            signedIn.Clear();
            signIns.Clear();
            matches.Clear();
            waiting.Clear();
            CurrentPlayer = "Player";
            LastShown = null;
        }

        /// <summary>The outcome stored for a participant (by display name) of a finished match.</summary>
        public static MatchOutcome.ParticipantResult ResultOf(string matchId, string player)
        {
            Match m = matches.First(x => x.Id == matchId);
            return m.Outcome == null ? MatchOutcome.ParticipantResult.Unset : m.Outcome.GetResultFor(m.Pid(player));
        }

        internal static void SignIn()
        {
            signedIn.Add(CurrentPlayer);
            signIns.Remove(CurrentPlayer);
            signIns.Add(CurrentPlayer);
        }

        internal static void SignOut() { signedIn.Remove(CurrentPlayer); }

        internal static void Show(string text)
        {
            LastShown = text;
            Console.WriteLine(text);
        }

        static HashSet<string> Unlocked(string player)
        {
            if (!unlocked.ContainsKey(player)) unlocked[player] = new HashSet<string>();
            return unlocked[player];
        }

        internal static bool Unlock(string id, double progress)
        {
            if (!SignedIn || !achievementIds.Contains(id)) return false;
            if (progress >= 100) Unlocked(CurrentPlayer).Add(id);
            return true;
        }

        internal static IAchievement[] LoadAchievements()
        {
            if (!SignedIn) return null;
            return achievementIds.Select(a => (IAchievement)new Achievement { id = a, completed = Unlocked(CurrentPlayer).Contains(a) }).ToArray();
        }

        internal static string AchievementsText()
        {
            return "Achievements of " + CurrentPlayer + ": " + string.Join(", ", achievementIds.Select(a => a + (Unlocked(CurrentPlayer).Contains(a) ? " (unlocked)" : " (locked)")));
        }

        internal static bool Post(string board, long score)
        {
            if (!SignedIn) return false;
            if (!scores.ContainsKey(board)) scores[board] = new Dictionary<string, long>();
            long best;
            if (!scores[board].TryGetValue(CurrentPlayer, out best) || score > best) scores[board][CurrentPlayer] = score;
            return true;
        }

        internal static string LeaderboardText(string board)
        {
            Dictionary<string, long> s;
            scores.TryGetValue(board, out s);
            return "Leaderboard " + board + ": " + string.Join(", ", (s ?? new Dictionary<string, long>()).OrderByDescending(x => x.Value).Select(x => x.Key + " " + x.Value));
        }

        internal static TurnBasedMatch View(Match m, string player)
        {
            TurnBasedMatch.MatchTurnStatus turn = TurnBasedMatch.MatchTurnStatus.TheirTurn;
            if (m.Status == TurnBasedMatch.MatchStatus.Complete) turn = TurnBasedMatch.MatchTurnStatus.Complete;
            else if (!m.Joined.Contains(player)) turn = TurnBasedMatch.MatchTurnStatus.Invited;
            else if (m.Pending == player) turn = TurnBasedMatch.MatchTurnStatus.MyTurn;
            return new TurnBasedMatch
            {
                MatchId = m.Id,
                Data = m.Data == null ? null : (byte[])m.Data.Clone(),
                Participants = m.Players.Select(p => new Participant { ParticipantId = m.Pid(p), DisplayName = p }).ToList(),
                SelfParticipantId = m.Players.Contains(player) ? m.Pid(player) : null,
                AvailableAutomatchSlots = m.OpenSlot ? 1u : 0u,
                Status = m.Status,
                TurnStatus = turn,
            };
        }

        static Invitation InvitationOf(Match m)
        {
            return new Invitation { InvitationId = m.Id, Inviter = View(m, m.Players[0]).Participants[0] };
        }

        // Something of player's changed: the delegate hears of it when player is on the phone and
        // signed in, now or later.
        internal static void Changed(string player, Match m)
        {
            if (player == CurrentPlayer) return;
            if (!waiting.ContainsKey(player)) waiting[player] = new List<Action>();
            bool invited = !m.Joined.Contains(player) && m.Pending == player;
            waiting[player].Add(() =>
            {
                if (invited) PlayGamesPlatform.Instance.Notify(InvitationOf(m), null);
                else PlayGamesPlatform.Instance.Notify(null, View(m, player));
            });
        }

        internal static void Deliver(PlayGamesClientConfiguration config)
        {
            List<Action> list;
            if (!SignedIn || !waiting.TryGetValue(CurrentPlayer, out list)) return;
            waiting.Remove(CurrentPlayer);
            foreach (Action a in list) a();
        }

        internal static Match NewMatch(uint variant, string opponent, bool openSlot)
        {
            Match m = new Match { Id = "match-" + (matches.Count + 1), Variant = variant, OpenSlot = openSlot, Pending = CurrentPlayer };
            m.Players.Add(CurrentPlayer);
            m.Joined.Add(CurrentPlayer);
            if (opponent != null) m.Players.Add(opponent);
            matches.Add(m);
            return m;
        }

        internal static Match Find(TurnBasedMatch match) { return matches.First(x => x.Id == match.MatchId); }

        internal static string PlayerOf(Match m, string participantId) { return m.Players.FirstOrDefault(p => m.Pid(p) == participantId); }

        internal class TurnBasedClient : ITurnBasedMultiplayerClient
        {
            static void Answer(Action<bool> callback, bool ok)
            {
                if (callback != null) callback(ok);
            }

            static void Answer(Action<bool, TurnBasedMatch> callback, Match m)
            {
                callback(m != null, m == null ? null : View(m, CurrentPlayer));
            }

            // Two quick matches of the same variant are paired: the second player joins a match
            // whose first turn was taken and that waits for an opponent.
            public void CreateQuickMatch(uint minOpponents, uint maxOpponents, uint variant, Action<bool, TurnBasedMatch> callback)
            {
                if (!SignedIn)
                {
                    Answer(callback, null);
                    return;
                }
                Match m = matches.FirstOrDefault(x => x.OpenSlot && x.Variant == variant && x.Status == TurnBasedMatch.MatchStatus.AutoMatching && !x.Players.Contains(CurrentPlayer));
                if (m == null)
                {
                    m = NewMatch(variant, null, true);
                }
                else
                {
                    m.Players.Add(CurrentPlayer);
                    m.Joined.Add(CurrentPlayer);
                    m.OpenSlot = false;
                    m.Pending = CurrentPlayer;
                    m.Status = TurnBasedMatch.MatchStatus.Active;
                }
                Answer(callback, m);
            }

            /// <summary>
            /// No screen opens here, and minOpponents and maxOpponents are ignored: the match
            /// always has exactly two players. Play Games lets the player pick opponents within
            /// those bounds.
            /// </summary>
            public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, Action<bool, TurnBasedMatch> callback)
            {
                string friend = signIns.LastOrDefault(p => p != CurrentPlayer);
                Answer(callback, SignedIn && friend != null ? NewMatch(variant, friend, false) : null);
            }

            /// <summary>
            /// No inbox opens here: the first active match waiting on this player is taken, and
            /// accepted if it is still an invitation.
            /// </summary>
            public void AcceptFromInbox(Action<bool, TurnBasedMatch> callback)
            {
                Match m = matches.FirstOrDefault(x => x.Status == TurnBasedMatch.MatchStatus.Active && x.Pending == CurrentPlayer);
                if (m != null && !m.Joined.Contains(CurrentPlayer))
                {
                    AcceptInvitation(m.Id, callback);
                    return;
                }
                Answer(callback, SignedIn ? m : null);
            }

            public void AcceptInvitation(string invitationId, Action<bool, TurnBasedMatch> callback)
            {
                Match m = matches.FirstOrDefault(x => x.Id == invitationId && x.Status == TurnBasedMatch.MatchStatus.Active && x.Pending == CurrentPlayer);
                if (m != null) m.Joined.Add(CurrentPlayer);
                Answer(callback, m);
            }

            public void DeclineInvitation(string invitationId)
            {
                Match m = matches.FirstOrDefault(x => x.Id == invitationId && x.Pending == CurrentPlayer && !x.Joined.Contains(CurrentPlayer));
                if (m == null) return;
                m.Status = TurnBasedMatch.MatchStatus.Cancelled;
                Changed(m.Players[0], m);
            }

            public void GetAllInvitations(Action<Invitation[]> callback)
            {
                callback(matches.Where(m => SignedIn && m.Status == TurnBasedMatch.MatchStatus.Active && m.Pending == CurrentPlayer && !m.Joined.Contains(CurrentPlayer))
                    .Select(InvitationOf).ToArray());
            }

            public void GetAllMatches(Action<TurnBasedMatch[]> callback)
            {
                callback(matches.Where(m => SignedIn && m.Joined.Contains(CurrentPlayer) && !m.Dismissed.Contains(CurrentPlayer))
                    .Select(m => View(m, CurrentPlayer)).ToArray());
            }

            public void TakeTurn(TurnBasedMatch match, byte[] data, string pendingParticipantId, Action<bool> callback)
            {
                Match m = Find(match);
                if (m.Pending != CurrentPlayer || m.Status != TurnBasedMatch.MatchStatus.Active)
                {
                    Answer(callback, false);
                    return;
                }
                m.Data = data;
                m.Pending = PlayerOf(m, pendingParticipantId);
                if (m.Pending == null) m.Status = TurnBasedMatch.MatchStatus.AutoMatching;
                else Changed(m.Pending, m);
                Answer(callback, true);
            }

            public void Finish(TurnBasedMatch match, byte[] data, MatchOutcome outcome, Action<bool> callback)
            {
                Match m = Find(match);
                if (m.Pending != CurrentPlayer || m.Status != TurnBasedMatch.MatchStatus.Active)
                {
                    Answer(callback, false);
                    return;
                }
                m.Data = data;
                m.Outcome = outcome;
                m.Pending = null;
                m.Status = TurnBasedMatch.MatchStatus.Complete;
                foreach (string p in m.Joined) Changed(p, m);
                Answer(callback, true);
            }

            public void AcknowledgeFinished(TurnBasedMatch match, Action<bool> callback)
            {
                Answer(callback, Find(match).Status == TurnBasedMatch.MatchStatus.Complete);
            }

            public void LeaveDuringTurn(TurnBasedMatch match, string pendingParticipantId, Action<bool> callback)
            {
                Match m = Find(match);
                bool ok = m.Pending == CurrentPlayer && m.Status == TurnBasedMatch.MatchStatus.Active;
                if (ok)
                {
                    m.Status = TurnBasedMatch.MatchStatus.Cancelled;
                    m.Pending = null;
                    foreach (string p in m.Joined) Changed(p, m);
                }
                Answer(callback, ok);
            }

            // On a match that is over, Cancel takes it off the caller's list.
            public void Cancel(TurnBasedMatch match, Action<bool> callback)
            {
                Match m = Find(match);
                if (m.Status == TurnBasedMatch.MatchStatus.Active || m.Status == TurnBasedMatch.MatchStatus.AutoMatching)
                {
                    m.Status = TurnBasedMatch.MatchStatus.Cancelled;
                    foreach (string p in m.Joined) Changed(p, m);
                }
                else
                {
                    m.Dismissed.Add(CurrentPlayer);
                }
                Answer(callback, true);
            }

            /// <summary>
            /// Only a finished match with exactly two joined players can be rematched here. The new
            /// match has the caller moving first and the opponent invited; any other match answers
            /// false with null.
            /// </summary>
            public void Rematch(TurnBasedMatch match, Action<bool, TurnBasedMatch> callback)
            {
                Match old = Find(match);
                Match m = null;
                if (old.Status == TurnBasedMatch.MatchStatus.Complete && old.Joined.Count == 2)
                {
                    m = NewMatch(old.Variant, old.Players.First(p => p != CurrentPlayer), false);
                }
                Answer(callback, m);
            }
        }
    }
}
