using System.Text;

/// <summary>
/// One entry of the journal page: its text, type, and the line breaks and spaces after it.
/// </summary>
public class JournalTextEntry
{
    private const string LineBreak = "<br>";

    private string _text;
    private EJournalTextEntryType _entryType;
    private int _postSpacingBreaks;
    private int _postSpacingWhitespaces;

    public JournalTextEntry(string text, EJournalTextEntryType entryType, int postSpacingBreaks, int postSpacingWhitespaces)
    {
        Set(text, entryType, postSpacingBreaks, postSpacingWhitespaces);
    }

    public EJournalTextEntryType EntryType
    {
        get { return _entryType; }
    }

    public int PostSpacingBreaks
    {
        get { return _postSpacingBreaks; }
        set { _postSpacingBreaks = value; }
    }

    /// <summary>
    /// WILDCARD matches any entry; NONE matches an unused one.
    /// </summary>
    public bool Compare(EJournalTextEntryType entryType)
    {
        return entryType == EJournalTextEntryType.WILDCARD || _entryType == entryType;
    }

    public void Set(string text, EJournalTextEntryType entryType, int postSpacingBreaks, int postSpacingWhitespaces)
    {
        _text = text;
        _entryType = entryType;
        _postSpacingBreaks = postSpacingBreaks;
        _postSpacingWhitespaces = postSpacingWhitespaces;
    }

    /// <summary>
    /// An entry without breaks of its own ends its line when another entry follows, unless that
    /// is a supply icon, which stays on the same line.
    /// </summary>
    public void Process(EJournalTextEntryType prevEntryType, EJournalTextEntryType nextEntryType)
    {
        if (_entryType != EJournalTextEntryType.NONE && _postSpacingBreaks == 0
            && nextEntryType != EJournalTextEntryType.NONE && nextEntryType != EJournalTextEntryType.SUPPLY_INFO)
        {
            _postSpacingBreaks = 1;
        }
    }

    public void Reset()
    {
        Set(string.Empty, EJournalTextEntryType.NONE, 0, 0);
    }

    public void Output(StringBuilder sb)
    {
        if (_entryType == EJournalTextEntryType.NONE)
            return;
        sb.Append(_text);
        sb.Append(' ', _postSpacingWhitespaces);
        for (int i = 0; i < _postSpacingBreaks; i++)
            sb.Append(LineBreak);
    }
}
