/// <summary>
/// NONE marks an unused journal entry; WILDCARD matches any type when entries are compared.
/// </summary>
public enum EJournalTextEntryType
{
    NONE,
    WILDCARD,
    EVENT_DESCRIPTION,
    EVENT_EFFECT,
    CHARACTER_STATUS,
    EXPEDITION_DAMAGED_INVENTORY,
    EXPEDITION_REPORT,
    EXPEDITION_RETURN_MESSAGE,
    EXPEDITION_START_MESSAGE,
    OUTRO_TEXT,
    STORY_RECORD,
    SUPPLY_INFO
}
