/// <summary>
/// Choices of event initializer: none, or the trade-barter one.
/// </summary>
public enum EEventInitializer
{
    NONE,
    TRADE_BARTER
}
