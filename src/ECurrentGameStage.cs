/// <summary>
/// Which stage the game is in, as stored in GameSessionData.CurrentGameStage.
/// </summary>
public enum ECurrentGameStage
{
    NONE,
    SURVIVAL,
    CONCLUSION
}
