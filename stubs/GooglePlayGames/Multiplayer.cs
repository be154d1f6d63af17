// Stand-in for Google Play Games' turn-based multiplayer types (GooglePlayGames.BasicApi.Multiplayer):
// plain views of the matches that PlayGamesServer keeps in memory.
using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Participant
    {
        public string ParticipantId { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public class Invitation
    {
        public string InvitationId { get; internal set; }
        public Participant Inviter { get; internal set; }
    }

    public class TurnBasedMatch
    {
        public enum MatchStatus { Active, AutoMatching, Cancelled, Complete, Expired, Unknown, Deleted }

        public enum MatchTurnStatus { Complete, Invited, MyTurn, TheirTurn, Unknown }

        public string MatchId { get; internal set; }
        public byte[] Data { get; internal set; }
        public List<Participant> Participants { get; internal set; }
        public string SelfParticipantId { get; internal set; }
        public Participant Self { get { return Participants.Find(p => p.ParticipantId == SelfParticipantId); } }
        public uint AvailableAutomatchSlots { get; internal set; }
        public MatchStatus Status { get; internal set; }
        public MatchTurnStatus TurnStatus { get; internal set; }
    }

    public class MatchOutcome
    {
        public enum ParticipantResult { Unset = -1, None = 0, Win = 1, Loss = 2, Tie = 3 }

        internal Dictionary<string, ParticipantResult> results = new Dictionary<string, ParticipantResult>();

        /// <summary>
        /// The placement is ignored here, while the Play Games class keeps it and returns it from
        /// GetPlacementFor.
        /// </summary>
        public void SetParticipantResult(string participantId, ParticipantResult result, uint placement)
        {
            results[participantId] = result;
        }

        public ParticipantResult GetResultFor(string participantId)
        {
            ParticipantResult result;
            return results.TryGetValue(participantId, out result) ? result : ParticipantResult.Unset;
        }
    }

    public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);

    public interface ITurnBasedMultiplayerClient
    {
        void CreateQuickMatch(uint minOpponents, uint maxOpponents, uint variant, Action<bool, TurnBasedMatch> callback);
        void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, Action<bool, TurnBasedMatch> callback);
        void AcceptFromInbox(Action<bool, TurnBasedMatch> callback);
        void AcceptInvitation(string invitationId, Action<bool, TurnBasedMatch> callback);
        void DeclineInvitation(string invitationId);
        void GetAllInvitations(Action<Invitation[]> callback);
        void GetAllMatches(Action<TurnBasedMatch[]> callback);
        void TakeTurn(TurnBasedMatch match, byte[] data, string pendingParticipantId, Action<bool> callback);
        void Finish(TurnBasedMatch match, byte[] data, MatchOutcome outcome, Action<bool> callback);
        void AcknowledgeFinished(TurnBasedMatch match, Action<bool> callback);
        void LeaveDuringTurn(TurnBasedMatch match, string pendingParticipantId, Action<bool> callback);
        void Cancel(TurnBasedMatch match, Action<bool> callback);
        void Rematch(TurnBasedMatch match, Action<bool, TurnBasedMatch> callback);
    }
}

namespace GooglePlayGames.BasicApi
{
    using GooglePlayGames.BasicApi.Multiplayer;

    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    public class PlayGamesClientConfiguration
    {
        internal InvitationReceivedDelegate invitationDelegate;
        internal MatchDelegate matchDelegate;

        public class Builder
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();

            public Builder WithInvitationDelegate(InvitationReceivedDelegate invitationDelegate)
            {
                config.invitationDelegate = invitationDelegate;
                return this;
            }

            public Builder WithMatchDelegate(MatchDelegate matchDelegate)
            {
                config.matchDelegate = matchDelegate;
                return this;
            }

            public PlayGamesClientConfiguration Build() { return config; }
        }
    }
}
