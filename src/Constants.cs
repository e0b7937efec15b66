/// <summary>
/// Holds the starting coin count, the starting count of each power-up, and the leaderboard and
/// achievement identifiers used when scores and progress are reported; achievement names pair a
/// zombie type or power-up with the count that earns them.
/// </summary>
public static class Constants {
    public const int defaultCoins = 50;
    public const int defaultBombs = 3;
    public const int defaultMines = 3;
    public const int defaultTimes = 3;

    public const string gPlayLeaderboard = "leaderboard_total_score";

    //kills of zombie types 1, 2, 3 (50, 250), 5, 6, 7 (25, 100) and 8 (5, 50), then 10 bombs, mines and time stops
    public static readonly string[] gPlayAchievments = {
        "kill_type1_50", "kill_type1_250", "kill_type2_50", "kill_type2_250", "kill_type3_50", "kill_type3_250",
        "kill_type5_25", "kill_type5_100", "kill_type6_25", "kill_type6_100", "kill_type7_25", "kill_type7_100",
        "kill_type8_5", "kill_type8_50", "use_bombs_10", "use_mines_10", "use_timestop_10"
    };
}
