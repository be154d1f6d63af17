/// <summary>
/// Google Play achievement ids, one per count of words found (placeholder ids).
/// </summary>
public static class AchievementsConsts
{
    /// <summary>
    /// Each id is "achievement_words_" followed by a count of words found.
    /// </summary>
    public const string OneHundred = "achievement_words_100";
    public const string TwoHundred = "achievement_words_200";
    public const string FiveHundred = "achievement_words_500";
    /// <summary>
    /// From here on the counts rise in steps of 500.
    /// </summary>
    public const string OneThousand = "achievement_words_1000";
    public const string OneThousandFiveHundred = "achievement_words_1500";
    public const string TwoThousand = "achievement_words_2000";
    public const string TwoThousandFiveHundred = "achievement_words_2500";
    public const string ThreeThousand = "achievement_words_3000";
    public const string ThreeThousandFiveHundred = "achievement_words_3500";
    public const string FourThousand = "achievement_words_4000";
    public const string FourThousandFiveHundred = "achievement_words_4500";
    public const string FiveThousand = "achievement_words_5000";
    public const string FiveThousandFiveHundred = "achievement_words_5500";
    public const string SixThousand = "achievement_words_6000";
    public const string SixThousandFiveHundred = "achievement_words_6500";
    public const string SevenThousand = "achievement_words_7000";
    public const string SevenThousandFiveHundred = "achievement_words_7500";
    public const string EightThousand = "achievement_words_8000";
    public const string EightThousandFiveHundred = "achievement_words_8500";
    public const string NineThousand = "achievement_words_9000";
    public const string NineThousandFiveHundred = "achievement_words_9500";
    /// <summary>
    /// The last of 22 public constants. GameHost.Start reads all of them by reflection and
    /// registers them with PlayGamesServer, so any constant added here becomes an achievement
    /// there.
    /// </summary>
    public const string TenThousand = "achievement_words_10000";
}
