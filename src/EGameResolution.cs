/// <summary>
/// The numbers matter: ACHIEVE_GOAL and FAIL_GOAL effects cast their value to this type.
/// </summary>
public enum EGameResolution
{
    NONE = 0,
    ARMY_RESCUE = 1,
    RECONSTRUCTION = 2,
    ROCKET = 3,
    VIPBUNKER = 4,
    CATS = 5,
    RAIDERS = 6
}
