/// <summary>
/// A text that wraps the lines of languages written without spaces at their delimiters.
/// </summary>
public class Wrapped : UnityEngine.UI.Text
{
}
