/// <summary>
/// A plain Text: the type of the survival scene's day timer and of the conclusion screen's texts.
/// It adds nothing to Text; breaking the lines of languages written without spaces at their
/// delimiters is left to the engine and the scene, not done here.
/// </summary>
public class Wrapped : UnityEngine.UI.Text
{
}
