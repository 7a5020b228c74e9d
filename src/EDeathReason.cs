/// <summary>
/// The numbers matter: SET_DEAD effects cast their value to this type, and saves store it as int.
/// </summary>
public enum EDeathReason
{
    NONE = 0,
    HUNGER = 1,
    THIRST = 2,
    SICKNESS = 3,
    INJURIES = 4,
    INSANITY = 5,
    KILLED = 6,
    KILLED_BY_PEOPLE = 7,
    KILLED_BY_CREATURES = 8,
    LOST_ON_EXPEDITION = 9,
    CAPTURED_ON_EXPEDITION = 10
}
