/*
 * Serializable data for the player's progress. GameStateScript exposes it as GameState, and
 * callers change a field and then call SaveGameState. It holds flags for one-time events,
 * counters, and long time values. The constructor sets defaults, and every field not set there
 * starts at false or zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the player's progress that does not depend on the language. A new player starts with
/// STARTING_COINS, sound and notifications on and every list empty.
/// </summary>
[Serializable]
public class GameStateEntity
{
    public GameStateEntity()
    {
        CurrentCoins = GameStateScript.STARTING_COINS;
        CurrentLanguage = SystemLanguage.English;
        SoundEnabled = true;
        NotificationsEnabled = true;
        // Ticks of the local clock at the moment the entity is created.
        InstallationDate = DateTime.Now.Ticks;
        AchievementsDone = new List<string>();
        AcknowledgeFinishedMatchIDs = new List<string>();
        // No is also the enum's first value, so this matches the default.
        FirstTimeGuessedHiddenWordDone = FirstTimeGuessedHiddenWordEnum.No;
    }
    public int CurrentCoins;
    public SystemLanguage CurrentLanguage;
    public bool SoundEnabled;
    public bool NotificationsEnabled;
    public long InstallationDate;
    public List<string> AchievementsDone;
    public List<string> AcknowledgeFinishedMatchIDs;
    public FirstTimeGuessedHiddenWordEnum FirstTimeGuessedHiddenWordDone;
    public bool FirstTimeShowHelpDone;
    public bool FirstTimeShowHelpMatchDone;
    public bool FirstInterationDone;
    public bool FirstLaunchDone;
    public bool ConsentDone;
    public bool PrivacyPolicyAccepted;
    public bool GooglePlayGamesAutologin;
    public bool RemoveAds;
    public bool OfferPackDone;
    public int CountRewardedVideos;
    public int LastDailyRewardDay;
    public int LastLevelSuggestRewardedVideo;
    public int NLevelsFromAskingRating;
    public long LastActionDateAndTime;
    public long LastCorrectWordDateAndTime;
    public long LastCountRewardedVideosResetDateAndTime;
    public long LastDailyRewardDate;
    public long LastDateAndTimeAskSuperOfferPack;
    public long LastRewardedVideoDateAndTime;
}
