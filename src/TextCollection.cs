using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A collection of texts chosen by parameters, such as the journal's status lines ("dad",
/// "hungry") or the conclusion's headlines ("survival", "alive").
/// </summary>
public class TextCollection : ScriptableObject
{
    [SerializeField]
    private List<TextEntry> _entries = new List<TextEntry>();

    private readonly List<string> _parameters = new List<string>();

    private readonly List<TextEntry> _matches = new List<TextEntry>();

    /// <summary>
    /// Gathers the given parameters and returns the text of the entry that matches the most of
    /// them while asking for none that was not given; a random one among equals. Empty when no
    /// entry matches.
    /// </summary>
    public string GetParametrisedEntry(List<string> modParameters, string singleParam, string[] constParams, bool localized)
    {
        _parameters.Clear();
        if (modParameters != null)
            _parameters.AddRange(modParameters);
        if (!string.IsNullOrEmpty(singleParam))
            _parameters.Add(singleParam);
        if (constParams != null)
            _parameters.AddRange(constParams);

        _matches.Clear();
        int best = -1;
        for (int i = 0; i < _entries.Count; i++)
        {
            string[] wanted = _entries[i].Parameters;
            bool fits = true;
            for (int p = 0; p < wanted.Length && fits; p++)
                fits = _parameters.Contains(wanted[p]);
            if (!fits || wanted.Length < best)
                continue;
            if (wanted.Length > best)
            {
                best = wanted.Length;
                _matches.Clear();
            }
            _matches.Add(_entries[i]);
        }
        if (_matches.Count == 0)
            return string.Empty;
        string text = _matches[Random.Range(0, _matches.Count)].Text;
        return localized ? Settings.Data.LocalizationManager.GetValue(text) : text;
    }

    /// <summary>
    /// Whether some entry localizes to another text than the given one.
    /// </summary>
    public bool HasOtherText(string localized)
    {
        return _entries.Exists(entry => Settings.Data.LocalizationManager.GetValue(entry.Text) != localized);
    }

    /// <summary>
    /// Any entry of the collection; null when it is empty.
    /// </summary>
    public TextEntry GetRandomText()
    {
        return _entries.Count > 0 ? _entries[Random.Range(0, _entries.Count)] : null;
    }
}
