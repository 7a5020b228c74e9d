using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The family (dad and mom are the control characters: the game goes on while one of them is
/// left), the special characters who may join them, and the rules' numbers for their days.
/// </summary>
[Serializable]
public class CharacterManager
{
    /// <summary>
    /// A character's room decorations, shown one by one as the character makes progress.
    /// </summary>
    [Serializable]
    public class CharacterDecor
    {
        [SerializeField]
        private string _character = string.Empty;

        [SerializeField]
        private string[] _decors = new string[0];

        public string Character
        {
            get { return _character; }
        }

        public string[] Decors
        {
            get { return _decors; }
        }
    }

    [SerializeField]
    private List<Character> _characters = new List<Character>
    {
        new Character("dad", false, true),
        new Character("mom", false, true),
        new Character("son", false, true),
        new Character("daughter", false, true)
    };

    [SerializeField]
    private List<Character> _specialCharacters = new List<Character>
    {
        new Character("cat", true, false, false)
    };

    [SerializeField]
    private string[] _controlCharacters = { "dad", "mom" };

    [SerializeField]
    private List<CharacterDecor> _decors = new List<CharacterDecor>();

    [SerializeField] private int _hungerIncreasePerMeal = 15;
    [SerializeField] private int _hungerFoodModifier = 5;
    [SerializeField] private int _thirstDeathTimeout = 6;
    [SerializeField] private int _starvationLevel = 10;
    [SerializeField] private int _verySickLevel = 2;
    [SerializeField] private int _veryHurtLevel = 2;
    [SerializeField] private int _veryCrazyLevel = 2;
    [SerializeField] private int _sickHealthDropMin = -15;
    [SerializeField] private int _sickHealthDropMax = -5;
    [SerializeField] private int _hurtHealthDropMin = -20;
    [SerializeField] private int _hurtHealthDropMax = -10;
    [SerializeField] private int _healthIncreaseMin = 5;
    [SerializeField] private int _healthIncreaseMax = 15;
    [SerializeField] private int _energyIncreaseMin = 5;
    [SerializeField] private int _energyIncreaseMax = 15;
    [SerializeField] private int _minInsanityDeathTimeout = 8;
    [SerializeField] private int _maxInsanityDeathTimeout = 14;
    [SerializeField] private int _minInsanitySabotageTimeout = 3;
    [SerializeField] private int _maxInsanitySabotageTimeout = 6;
    [SerializeField] private int _hurtTimeout = 5;
    [SerializeField] private int _sicknessTimeout = 5;
    [SerializeField] private int _expeditionSickHealthDecreaseMin = -40;
    [SerializeField] private int _expeditionSickHealthDecreaseMax = -20;
    [SerializeField] private int _expeditionChanceMin = -30;
    [SerializeField] private int _expeditionChanceMax = 10;

    private List<Character> _allCharacters;
    private SurvivalControl _survivalControl;

    private SurvivalControl SurvivalControl
    {
        get
        {
            if (!_survivalControl)
                _survivalControl = GlobalTools.GetController<SurvivalControl>();
            return _survivalControl;
        }
    }

    /// <summary>
    /// Readies every character: a new game gives them their starting state; each gets the body
    /// parts found under its scene object "Scene/&lt;name&gt;".
    /// </summary>
    public void Initialize()
    {
        bool newGame = !GameSessionData.Instance.ToLoad;
        foreach (Character character in GetCharacters(true))
        {
            if (newGame)
                character.Initialize();
            GameObject sceneObject = GameObject.Find("Scene/" + character.Name);
            if (sceneObject != null)
            {
                foreach (CharBodyPartData part in sceneObject.GetComponentsInChildren<CharBodyPartData>())
                    character.AddBodyPart(part);
            }
            if (newGame)
                character.Show();
        }
    }

    /// <summary>
    /// Bit flags of the states (crazy, dead, fatigued, hurt, sick, tired), the progress above them.
    /// </summary>
    public static int CalculateCharFlags(bool crazy, bool dead, bool fatigued, bool hurt, bool sick, bool tired, int progress)
    {
        int flags = (crazy ? 1 : 0) | (dead ? 2 : 0) | (fatigued ? 4 : 0) | (hurt ? 8 : 0) | (sick ? 16 : 0) | (tired ? 32 : 0);
        return flags | (progress << 6);
    }

    public Character GetCharacter(string name, bool includeSpecial = false)
    {
        Character character = _characters.Find(c => c.Name == name);
        if (character == null && includeSpecial)
            character = _specialCharacters.Find(c => c.Name == name);
        return character;
    }

    /// <summary>
    /// The family, alive or not; with includeSpecial the special characters follow them.
    /// </summary>
    public List<Character> GetCharacters(bool includeSpecial)
    {
        if (!includeSpecial)
            return _characters;
        if (_allCharacters == null)
        {
            _allCharacters = new List<Character>(_characters);
            _allCharacters.AddRange(_specialCharacters);
        }
        return _allCharacters;
    }

    /// <summary>
    /// A random member of the family at home (with onlyAtHome) or alive; null when there is none.
    /// </summary>
    public Character GetAnyCharacter(bool onlyAtHome)
    {
        List<Character> candidates = _characters.FindAll(c => onlyAtHome ? IsAvailable(c) : !c.Dead);
        return candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : null;
    }

    /// <summary>
    /// Alive, in the shelter, not gone and not away on an expedition.
    /// </summary>
    public bool IsCharAvailable(string name)
    {
        Character character = GetCharacter(name);
        return character != null && IsAvailable(character);
    }

    public bool IsSpecialCharAvailable(string name)
    {
        Character character = _specialCharacters.Find(c => c.Name == name);
        return character != null && IsAvailable(character);
    }

    private static bool IsAvailable(Character character)
    {
        return !character.Dead && character.GotToBunker && !character.Gone && !character.AwayOnExpedition;
    }

    /// <summary>
    /// True when at least one control character is at home.
    /// </summary>
    public bool AreControlCharsAvailable()
    {
        return Array.Exists(_controlCharacters, IsCharAvailable);
    }

    /// <summary>
    /// True when no control character is left; with includeAway those away on an expedition count
    /// as gone.
    /// </summary>
    public bool AreControlCharsDeadOrGone(bool includeAway)
    {
        return Array.TrueForAll(_controlCharacters, name =>
        {
            Character character = GetCharacter(name);
            return character == null || character.Dead || character.Gone || !character.GotToBunker || (includeAway && character.AwayOnExpedition);
        });
    }

    /// <summary>
    /// A decoration of the character's that is not shown yet; empty when all are.
    /// </summary>
    public string GetRandomCharDecor(string name)
    {
        CharacterDecor decor = _decors.Find(d => d.Character == name);
        if (decor == null)
            return string.Empty;
        string[] hidden = Array.FindAll(decor.Decors, d => !SurvivalControl.IsShown(d, null));
        return hidden.Length > 0 ? hidden[UnityEngine.Random.Range(0, hidden.Length)] : string.Empty;
    }

    public int HungerIncreasePerMeal { get { return _hungerIncreasePerMeal; } }
    public int HungerFoodModifier { get { return _hungerFoodModifier; } }
    public int ThirstDeathTimeout { get { return _thirstDeathTimeout; } }
    public int StarvationLevel { get { return _starvationLevel; } }
    public int VerySickLevel { get { return _verySickLevel; } }
    public int VeryHurtLevel { get { return _veryHurtLevel; } }
    public int VeryCrazyLevel { get { return _veryCrazyLevel; } }
    public int SickHealthDropMin { get { return _sickHealthDropMin; } }
    public int SickHealthDropMax { get { return _sickHealthDropMax; } }
    public int HurtHealthDropMin { get { return _hurtHealthDropMin; } }
    public int HurtHealthDropMax { get { return _hurtHealthDropMax; } }
    public int HealthIncreaseMin { get { return _healthIncreaseMin; } }
    public int HealthIncreaseMax { get { return _healthIncreaseMax; } }
    public int EnergyIncreaseMin { get { return _energyIncreaseMin; } }
    public int EnergyIncreaseMax { get { return _energyIncreaseMax; } }
    public int MinInsanityDeathTimeout { get { return _minInsanityDeathTimeout; } }
    public int MaxInsanityDeathTimeout { get { return _maxInsanityDeathTimeout; } }
    public int MinInsanitySabotageTimeout { get { return _minInsanitySabotageTimeout; } }
    public int MaxInsanitySabotageTimeout { get { return _maxInsanitySabotageTimeout; } }
    public int HurtTimeout { get { return _hurtTimeout; } }
    public int SicknessTimeout { get { return _sicknessTimeout; } }
    public int ExpeditionSickHealthDecreaseMin { get { return _expeditionSickHealthDecreaseMin; } }
    public int ExpeditionSickHealthDecreaseMax { get { return _expeditionSickHealthDecreaseMax; } }
    public int ExpeditionChanceMin { get { return _expeditionChanceMin; } }
    public int ExpeditionChanceMax { get { return _expeditionChanceMax; } }
}
