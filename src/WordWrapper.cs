using System.Text;

/// <summary>
/// Texts of languages written without spaces (JA, ZH) carry a zero-width space where a line may
/// break.
/// </summary>
public class WordWrapper
{
    public const char Delimiter = '\u200B';

    private static readonly WordWrapper Instance = new WordWrapper();

    public static WordWrapper GetInstance()
    {
        return Instance;
    }

    /// <summary>
    /// The builder's text without the word-wrap delimiters.
    /// </summary>
    public StringBuilder ClearDelimiters(StringBuilder text)
    {
        return text.Replace(Delimiter.ToString(), string.Empty);
    }
}
