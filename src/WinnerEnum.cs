/// <summary>
/// Outcome of a game: Pending until decided, then Tie, You or Opponent.
/// </summary>
public enum WinnerEnum
{
    Pending,
    Tie,
    You,
    Opponent
}
