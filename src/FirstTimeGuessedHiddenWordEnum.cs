/// <summary>
/// Three stages of the first hidden-word guess, kept in GameStateEntity.
/// </summary>
public enum FirstTimeGuessedHiddenWordEnum
{
    No,
    First,
    After
}
