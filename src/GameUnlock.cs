using System.Collections.Generic;

/// <summary>
/// Something the player can unlock, such as a hat, with its parameters ("atlas", "showhair").
/// </summary>
public class GameUnlock
{
    private readonly Dictionary<string, string> _parameters;

    public GameUnlock(string id, bool unlocked, Dictionary<string, string> parameters)
    {
        Id = id;
        Unlocked = unlocked;
        _parameters = parameters;
    }

    public string Id { get; private set; }

    public bool Unlocked { get; private set; }

    /// <summary>
    /// The parameter's text, or null when the unlock has no such parameter.
    /// </summary>
    public string GetParameter(string name)
    {
        string value;
        return _parameters.TryGetValue(name, out value) ? value : null;
    }

    /// <summary>
    /// Sets value from the parameter and says whether the parameter exists as a true/false value.
    /// </summary>
    public bool GetParameterBool(string name, ref bool value)
    {
        bool parsed;
        if (!bool.TryParse(GetParameter(name), out parsed))
            return false;
        value = parsed;
        return true;
    }
}
