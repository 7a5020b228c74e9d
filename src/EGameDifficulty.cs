/// <summary>
/// Difficulty levels; GameSessionData keeps one DifficultySettings entry for each.
/// </summary>
public enum EGameDifficulty
{
    EASY,
    NORMAL,
    HARD
}
