/*
 * Tests of Google Play sign-in, achievements, leaderboard and turn-based matches, driven by taps
 * on one game host that switches between players A and B. OnMatchesScreenAs brings a player to the
 * matches list from wherever the last step ended, PlayTurn finds words and lets the match clock
 * run out, and QuickMatch chains both into a finished match with A's turn first. NewPhone.State
 * reads the game state of whichever player is current.
 */
using System;
using System.Linq;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using Xunit;

public class MatchesTests
{
    /// <summary>
    /// Reads the first Text under the list item, which is named after the match or invitation id
    /// and reads like "B - Completed", opponent then status.
    /// </summary>
    static string ItemText(string id) { return GameObject.Find(id).GetComponentInChildren<UnityEngine.UI.Text>().text; }

    static void OnMatchesScreenAs(string player)
    {
        // A finished turn leaves MatchCompletedPopup open, so it is closed before switching, which
        // lets this helper follow PlayTurn.
        if (GameHost.Popup() == "MatchCompletedPopup") NewPhone.Tap("btnCloseMatchCompleted");
        GameHost.SwitchPlayer(player);
        // From any scene other than MainScreen, the way back goes through settings to the main
        // menu.
        if (Player.SceneName != "MainScreen")
        {
            NewPhone.Tap("btnOpenSettings");
            NewPhone.Tap("btnMainMenu");
        }
        NewPhone.Tap("btnMatches");
    }

    /// <summary>Plays the turn that is on screen: finds that many of its words, then lets the time run out.</summary>
    static int PlayTurn(int words)
    {
        if (GameHost.Popup() == "HelpMatchPopup") NewPhone.Tap("btnCloseHelp");
        Assert.Equal("GameScreenMatch", Player.SceneName);
        int points = 0;
        // Finds the first words of the match list and sums their points with the game's own
        // CalculatePointsWord, so the return matches the game's score; PlayTurn(0) finds nothing
        // and returns 0.
        foreach (string word in NewPhone.State.MatchWords.Take(words))
        {
            NewPhone.Drag(word);
            points += NewPhone.State.CalculatePointsWord(word);
        }
        // MatchTime is in ticks; its seconds plus one run the clock past the limit, so a 60-second
        // match runs 61 seconds, which must end the turn with MatchCompletedPopup.
        Player.Run((float)TimeSpan.FromTicks(NewPhone.State.GetCurrentMatchState().MatchTime).TotalSeconds + 1);
        Assert.Equal("MatchCompletedPopup", GameHost.Popup());
        return points;
    }

    static string QuickMatch(int wordsOfA, int wordsOfB)
    {
        OnMatchesScreenAs("A");
        NewPhone.Tap("btnQuickMatch");
        PlayTurn(wordsOfA);
        // After A's turn, the match waits for B and is not decided yet.
        Assert.Equal("Pending", NewPhone.Text("lblTurnCompleted"));
        OnMatchesScreenAs("B");
        NewPhone.Tap("btnQuickMatch");
        PlayTurn(wordsOfB);
        // B's turn completes the match, and its id is returned for lookups in the list and on the
        // server.
        return NewPhone.State.GetCurrentMatch().MatchId;
    }

    [Fact]
    public void GooglePlaySignInLeaderboardAchievementsAndSignOut()
    {
        NewPhone.Start();
        NewPhone.Tap("btnGooglePlay");
        Assert.Equal("GooglePlayPopup", GameHost.Popup());
        NewPhone.Tap("btnSignout");
        Assert.False(Social.localUser.authenticated);
        NewPhone.Play();
        // 99 placeholder words plus ATE make 100 found words, which earns the hundred-words
        // achievement while signed out.
        NewPhone.State.GameStateByLanguage.WordFoundStates.AddRange(Enumerable.Repeat("WORD", 99));
        NewPhone.Drag("ATE");
        NewPhone.Tap("btnGetAchievementCoins");
        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnMainMenu");

        NewPhone.Tap("btnGooglePlay");
        NewPhone.Tap("btnAchievements");
        // While signed out, the server still shows the achievement locked; after the host
        // restarts, it shows it unlocked.
        Assert.Contains(AchievementsConsts.OneHundred + " (locked)", PlayGamesServer.LastShown);
        GameHost.Start();
        NewPhone.Tap("btnGooglePlay");
        NewPhone.Tap("btnAchievements");
        Assert.Contains(AchievementsConsts.OneHundred + " (unlocked)", PlayGamesServer.LastShown);

        // Reward and offer dates set to now keep those popups from interrupting Play.
        NewPhone.State.GameState.LastDailyRewardDate = DateTime.Today.Ticks;
        NewPhone.State.GameState.LastDateAndTimeAskSuperOfferPack = DateTime.Now.Ticks;
        NewPhone.Play();
        foreach (string word in NewPhone.State.GetCurrentLevel().Words) NewPhone.Drag(word);
        NewPhone.Tap("btnNextLevel");
        NewPhone.Tap("btnOpenSettings");
        NewPhone.Tap("btnMainMenu");
        NewPhone.Tap("btnGooglePlay");
        NewPhone.Tap("btnLeaderboard");
        Assert.Equal("Leaderboard leaderboard_levels_english: Player 1", PlayGamesServer.LastShown);
    }

    [Fact]
    public void AQuickMatchBetweenTwoPlayers()
    {
        NewPhone.Start();
        OnMatchesScreenAs("A");
        NewPhone.Tap("btnQuickMatch");
        int pointsOfA = PlayTurn(2);
        Assert.Equal("Pending", NewPhone.Text("lblTurnCompleted"));
        OnMatchesScreenAs("B");
        NewPhone.Tap("btnQuickMatch");
        string matchId = NewPhone.State.GetCurrentMatch().MatchId;
        int pointsOfB = PlayTurn(1);
        // B found one word against A's two, so B loses, and the labels show each side's summed
        // points.
        Assert.Equal("You lose", NewPhone.Text("lblTurnCompleted"));
        Assert.Equal(pointsOfB.ToString(), NewPhone.Text("lblYourTotalPoints"));
        Assert.Equal(pointsOfA.ToString(), NewPhone.Text("lblOpponentTotalPoints"));
        Assert.Equal(MatchOutcome.ParticipantResult.Win, PlayGamesServer.ResultOf(matchId, "A"));
        Assert.Equal(MatchOutcome.ParticipantResult.Loss, PlayGamesServer.ResultOf(matchId, "B"));

        GameHost.SwitchPlayer("A");
        NewPhone.Tap("btnCloseMatchCompleted");
        // One second of play lets the list build before its item is read.
        Player.Run(1);
        Assert.Equal("B - Completed", ItemText(matchId));
        NewPhone.Tap(matchId);
        Assert.Equal("You win", NewPhone.Text("lblTurnCompleted"));
        Assert.Equal(pointsOfA.ToString(), NewPhone.Text("lblYourTotalPoints"));
    }

    [Fact]
    public void ThreeWinsOrLossesInARowChangeTheDifficultyAndAMatchCountsOnce()
    {
        NewPhone.Start();
        // A finds no word and B finds one, three times over, so B wins three in a row and B's
        // difficulty becomes medium.
        for (int i = 0; i < 3; i++) QuickMatch(0, 1);
        Assert.Equal((int)GameStateScript.GOOGLE_PLAY_VARIANT_MEDIUM, NewPhone.State.GameStateByLanguage.LastDifficulty);
        // Two B losses in a row count as -2. Reopening the first of them below leaves -2, so a
        // match counts once, and a third loss sets easy.
        string matchId = QuickMatch(1, 0);
        QuickMatch(1, 0);
        Assert.Equal(-2, NewPhone.State.GameStateByLanguage.LastDifficultyCountWinsLosesInRow);
        NewPhone.Tap("btnCloseMatchCompleted");
        NewPhone.Tap(matchId);
        Assert.Equal("You lose", NewPhone.Text("lblTurnCompleted"));
        Assert.Equal(-2, NewPhone.State.GameStateByLanguage.LastDifficultyCountWinsLosesInRow);
        QuickMatch(1, 0);
        Assert.Equal((int)GameStateScript.GOOGLE_PLAY_VARIANT_EASY, NewPhone.State.GameStateByLanguage.LastDifficulty);
    }

    [Fact]
    public void InvitationsCanBeAcceptedOrDeclined()
    {
        NewPhone.Start();
        OnMatchesScreenAs("B");
        // B opens the matches screen once before A sends two invitations, each played with one
        // word.
        OnMatchesScreenAs("A");
        NewPhone.Tap("btnInviteFriend");
        PlayTurn(1);
        NewPhone.Tap("btnCloseMatchCompleted");
        NewPhone.Tap("btnInviteFriend");
        PlayTurn(1);
        NewPhone.Tap("btnCloseMatchCompleted");

        GameHost.SwitchPlayer("B");
        Assert.Equal("AcceptDeclineInvitationPopup", GameHost.Popup());
        Assert.Equal("A challenges you to a match. Do you accept?", NewPhone.Text("lblMessage"));
        // One invitation is declined from the popup, and the list then holds exactly one, shown
        // with A's name.
        NewPhone.Tap("btnDeclineInvitation");
        OnMatchesScreenAs("B");
        Player.Run(1);
        string invitationId = NewPhone.State.AllInvitations.Single().InvitationId;
        Assert.Equal("A - Invitation", ItemText(invitationId));
        NewPhone.Tap(invitationId);
        NewPhone.Tap("btnAcceptInvitation");
        Assert.Equal("GameScreenMatch", Player.SceneName);
        PlayTurn(2);
        Assert.Equal("You win", NewPhone.Text("lblTurnCompleted"));
    }

    [Fact]
    public void RematchLeaveAndClearCompleted()
    {
        NewPhone.Start();
        string matchId = QuickMatch(1, 1);
        Assert.Equal("Tie", NewPhone.Text("lblTurnCompleted"));
        NewPhone.Tap("btnCloseMatchCompleted");
        Player.Run(1);
        NewPhone.Tap(matchId);
        NewPhone.Tap("btnRematch");
        Assert.Equal("GameScreenMatch", Player.SceneName);
        string rematchId = NewPhone.State.GetCurrentMatch().MatchId;
        Assert.NotEqual(matchId, rematchId);
        // Back leaves the rematch, after which both matches are listed as completed against A.
        GameHost.Back();
        Player.Run(1);
        Assert.Equal("MatchesScreen", Player.SceneName);
        Assert.Equal("A - Completed", ItemText(matchId));
        Assert.Equal("A - Completed", ItemText(rematchId));
        NewPhone.Tap("btnClearCompleted");
        // Two seconds of play let the clearing finish before the state and the list are checked.
        Player.Run(2);
        Assert.Empty(NewPhone.State.AllMatches);
        Assert.Null(GameObject.Find(matchId));
    }
}
