/// <summary>
/// Kinds of survival event: peace, expedition, yes-or-no and item events.
/// </summary>
public enum ESurvivalEventType
{
    NONE,
    PEACE_EVENT,
    EXPEDITION_EVENT,
    YES_NO_EVENT,
    ITEM_EVENT
}
