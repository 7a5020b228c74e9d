/// <summary>
/// Kinds of thing a game can unlock; hats are the only kind.
/// </summary>
public enum EGameUnlockType
{
    HAT
}
