/// <summary>
/// A yes-or-no answer, with NONE standing for no answer.
/// </summary>
public enum EYesAndNoDecision
{
    NONE,
    YES,
    NO
}
