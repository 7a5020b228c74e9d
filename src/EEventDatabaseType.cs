/// <summary>
/// Kinds of event database, from custom events through to absence events.
/// </summary>
public enum EEventDatabaseType
{
    CUSTOM,
    STORY,
    REGULAR,
    PEACE,
    POST_EXPEDITIONS,
    ABSENCE
}
