using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// A text (usually a localization key) with the parameters it stands for.
/// </summary>
[Serializable]
public class TextEntry : ISaveable
{
    [SerializeField]
    private string _text = string.Empty;

    [SerializeField]
    private string[] _parameters = new string[0];

    public TextEntry()
    {
    }

    public TextEntry(string text, params string[] parameters)
    {
        _text = text;
        _parameters = parameters;
    }

    public string Text
    {
        get { return _text; }
    }

    public string[] Parameters
    {
        get { return _parameters; }
    }

    /// <summary>
    /// The parameter at the index, or null past the last one.
    /// </summary>
    public string GetParam(int index)
    {
        return index >= 0 && index < _parameters.Length ? _parameters[index] : null;
    }

    public void SaveGame(BinaryFormatter bf, FileStream file)
    {
        bf.Serialize(file, _text ?? string.Empty);
        bf.Serialize(file, _parameters);
    }

    public void LoadGame(BinaryFormatter bf, FileStream file)
    {
        _text = bf.Deserialize(file) as string;
        _parameters = (string[])bf.Deserialize(file);
    }
}
