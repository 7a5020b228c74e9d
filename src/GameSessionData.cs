using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// The game being played, kept across scenes: its setup and difficulty, the day, the family's
/// items in stock and the conclusion being gathered.
/// </summary>
public class GameSessionData : MonoBehaviour, ISaveable
{
    [Serializable]
    public class GameSetup
    {
        [SerializeField]
        private EGameType _gameType = EGameType.SURVIVAL;

        public EGameType GameType
        {
            get { return _gameType; }
            set { _gameType = value; }
        }

        public bool IsChallengeGame()
        {
            return _gameType == EGameType.CHALLENGE_SCAVENGE || _gameType == EGameType.CHALLENGE_SURVIVAL;
        }

        /// <summary>
        /// Games played in the shelter, as opposed to scavenging only.
        /// </summary>
        public bool IsSurvivalGame()
        {
            return _gameType != EGameType.SCAVENGE && _gameType != EGameType.CHALLENGE_SCAVENGE;
        }
    }

    [Serializable]
    public class DifficultyValue
    {
        [SerializeField]
        private int _value;

        public DifficultyValue(int value)
        {
            _value = value;
        }

        public int Value
        {
            get { return _value; }
        }
    }

    /// <summary>
    /// The chances (in percent) that make expeditions harder or easier.
    /// </summary>
    [Serializable]
    public class DifficultySettings
    {
        [SerializeField]
        private EGameDifficulty _difficulty;

        [SerializeField]
        private DifficultyValue _expeditionSicknessFalloutChance;

        [SerializeField]
        private DifficultyValue _expeditionSicknessPostFalloutChance;

        [SerializeField]
        private DifficultyValue _expeditionRaidersFollowChance;

        [SerializeField]
        private DifficultyValue _expeditionInventoryDmgChance;

        public DifficultySettings(EGameDifficulty difficulty, int falloutSickness, int postFalloutSickness, int raidersFollow, int inventoryDamage)
        {
            _difficulty = difficulty;
            _expeditionSicknessFalloutChance = new DifficultyValue(falloutSickness);
            _expeditionSicknessPostFalloutChance = new DifficultyValue(postFalloutSickness);
            _expeditionRaidersFollowChance = new DifficultyValue(raidersFollow);
            _expeditionInventoryDmgChance = new DifficultyValue(inventoryDamage);
        }

        public EGameDifficulty Difficulty
        {
            get { return _difficulty; }
        }

        public DifficultyValue ExpeditionSicknessFalloutChance
        {
            get { return _expeditionSicknessFalloutChance; }
        }

        public DifficultyValue ExpeditionSicknessPostFalloutChance
        {
            get { return _expeditionSicknessPostFalloutChance; }
        }

        public DifficultyValue ExpeditionRaidersFollowChance
        {
            get { return _expeditionRaidersFollowChance; }
        }

        public DifficultyValue ExpeditionInventoryDmgChance
        {
            get { return _expeditionInventoryDmgChance; }
        }
    }

    [SerializeField]
    private GameSetup _setup = new GameSetup();

    [SerializeField]
    private EGameDifficulty _difficulty = EGameDifficulty.NORMAL;

    [SerializeField]
    private DifficultySettings[] _difficulties =
    {
        new DifficultySettings(EGameDifficulty.EASY, 70, 20, 10, 40),
        new DifficultySettings(EGameDifficulty.NORMAL, 100, 30, 15, 55),
        new DifficultySettings(EGameDifficulty.HARD, 100, 45, 25, 70)
    };

    [SerializeField]
    private string _customEventsPath = string.Empty;

    private Conclusion _conclusion = new Conclusion();
    private Dictionary<string, int> _items = new Dictionary<string, int>();
    private Dictionary<string, int> _damagedItems = new Dictionary<string, int>();
    private List<string> _reportedItems = new List<string>();
    private SurvivalControl _survivalControl;

    public static GameSessionData Instance { get; private set; }

    private SurvivalControl SurvivalControl
    {
        get
        {
            if (!_survivalControl)
                _survivalControl = GlobalTools.GetController<SurvivalControl>();
            return _survivalControl;
        }
    }

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public GameSetup Setup
    {
        get { return _setup; }
    }

    public EGameDifficulty Difficulty
    {
        get { return _difficulty; }
        set { _difficulty = value; }
    }

    public DifficultySettings GetCurrentDifficulty()
    {
        return _difficulties.First(settings => settings.Difficulty == _difficulty);
    }

    public Conclusion Conclusion
    {
        get { return _conclusion; }
    }

    /// <summary>
    /// Set when the saved game is to be continued instead of a new one begun.
    /// </summary>
    public bool ToLoad { get; set; }

    /// <summary>
    /// The Resources folder of a challenge's own events; empty for none.
    /// </summary>
    public string CustomEventsPath
    {
        get { return _customEventsPath; }
        set { _customEventsPath = value; }
    }

    public ECurrentGameStage CurrentGameStage { get; set; }

    public bool GotToBunker { get; set; } = true;

    public int DaysSurvived { get; set; }

    public string DaysSurvivedStr
    {
        get { return DaysSurvived.ToString(); }
    }

    /// <summary>
    /// Items added with the report flag, oldest first: events that need them are preferred.
    /// </summary>
    public List<string> ReportedItems
    {
        get { return _reportedItems; }
    }

    /// <summary>
    /// How many of the item are in stock; for food and water, the whole units of the rations.
    /// </summary>
    public int GetAvailableItemCount(string name)
    {
        if (name == "food" || name == "water")
            return Mathf.FloorToInt(name == "food" ? SurvivalControl.TheRationManager.Food : SurvivalControl.TheRationManager.Water);
        return Count(name);
    }

    private int Count(string name)
    {
        int count;
        return _items.TryGetValue(name, out count) ? count : 0;
    }

    /// <summary>
    /// All items in stock, and with includeExplorers those carried on an expedition too.
    /// </summary>
    public int GetAvailableItemCount(bool includeExplorers)
    {
        return _items.Values.Sum() + (includeExplorers ? Explorers().Sum(c => c.Inventory.Count) : 0);
    }

    public List<string> GetAvailableItems()
    {
        return _items.Keys.ToList();
    }

    /// <summary>
    /// The item's template when it is in stock, otherwise null.
    /// </summary>
    public Item GetAvailableItem(string name)
    {
        return Count(name) > 0 ? SurvivalControl.TheItemManager.GetItemTemplate(name) : null;
    }

    public bool IsAvailable(string name, bool includeExplorers)
    {
        return Count(name) > 0 || (includeExplorers && Explorers().Any(c => c.HasInInventory(name)));
    }

    private IEnumerable<Character> Explorers()
    {
        return SurvivalControl.TheCharacterManager.GetCharacters(true).Where(c => c.AwayOnExpedition);
    }

    /// <summary>
    /// Takes one of the item from stock; with damage an item that can be damaged is left as a
    /// damaged one. False when there is none in stock.
    /// </summary>
    public bool UseAvailableItem(string name, bool damage = false)
    {
        int count = Count(name);
        if (count <= 0)
            return false;
        if (count == 1)
            _items.Remove(name);
        else
            _items[name] = count - 1;
        if (damage && CanBeDamaged(name))
            AddDamagedItem(name, 1);
        return true;
    }

    public void AddAvailableItem(string name, int count, bool report)
    {
        _items[name] = Count(name) + count;
        if (report)
            _reportedItems.Add(name);
    }

    public bool CanBeDamaged(string name)
    {
        Item template = SurvivalControl.TheItemManager.GetItemTemplate(name);
        return template != null && template.CanBeDamaged;
    }

    public void AddDamagedItem(string name, int count)
    {
        int damaged;
        _damagedItems.TryGetValue(name, out damaged);
        _damagedItems[name] = damaged + count;
    }

    public bool IsDamaged(string name)
    {
        return _damagedItems.ContainsKey(name);
    }

    public bool RemoveDamagedItem(string name)
    {
        return _damagedItems.Remove(name);
    }

    public void RemoveAllItems()
    {
        _items.Clear();
    }

    /// <summary>
    /// Takes a random item from stock and gives its name; null when there is none.
    /// </summary>
    public string RemoveRandomItem()
    {
        if (_items.Count == 0)
            return null;
        string name = _items.Keys.ElementAt(UnityEngine.Random.Range(0, _items.Count));
        UseAvailableItem(name);
        return name;
    }

    public void SaveGame(BinaryFormatter bf, FileStream file)
    {
        bf.Serialize(file, _setup.GameType);
        bf.Serialize(file, _difficulty);
        bf.Serialize(file, _customEventsPath ?? string.Empty);
        bf.Serialize(file, DaysSurvived);
        bf.Serialize(file, GotToBunker);
        bf.Serialize(file, _items);
        bf.Serialize(file, _damagedItems);
        bf.Serialize(file, _reportedItems);
        bf.Serialize(file, _conclusion);
    }

    public void LoadGame(BinaryFormatter bf, FileStream file)
    {
        _setup.GameType = (EGameType)bf.Deserialize(file);
        _difficulty = (EGameDifficulty)bf.Deserialize(file);
        _customEventsPath = bf.Deserialize(file) as string;
        DaysSurvived = (int)bf.Deserialize(file);
        GotToBunker = (bool)bf.Deserialize(file);
        _items = (Dictionary<string, int>)bf.Deserialize(file);
        _damagedItems = (Dictionary<string, int>)bf.Deserialize(file);
        _reportedItems = (List<string>)bf.Deserialize(file);
        _conclusion = (Conclusion)bf.Deserialize(file);
    }
}
