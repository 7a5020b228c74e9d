/*
 * Picks, shows, runs and records the survival events of each in-game day, and saves and loads that
 * progress. Initialize loads event assets from Resources into separate lists by kind. SelectEvent
 * and SelectEventWithExpeditionPlanning pick one event: a custom event first, then the first
 * scheduled event whose test passes, then a random decision, peace or expedition outcome whose
 * chances grow on days that miss. SetEvent stores the pick and opens the matching GUI panel.
 * ExecuteEvent works out success from the last yes/no answer or the item used, records a PastEvent
 * and queues delayed effects. SaveGame and LoadGame write and read one fixed sequence, storing
 * events, characters and items by name and resolving them again on load.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;

[Serializable]
public class EventManager : ISaveable
{
    /// <summary>
    /// Fixed parameter pairs passed as constParams to the ration texts by GetRationInfo, one pair
    /// for each family member who is very hungry.
    /// </summary>
    private string[] _dadHungryParams = { "dad", "hungry" };
    private string[] _momHungryParams = { "mom", "hungry" };
    private string[] _sonHungryParams = { "son", "hungry" };
    private string[] _daughterHungryParams = { "daughter", "hungry" };
    /// <summary>
    /// Status pairs that GetExpeditionInfo(int) chooses between, depending on whether the raiders
    /// countdown is over or the day falls in fallout.
    /// </summary>
    private string[] _raidersExpeditionParams = { "raiders", "status" };
    private string[] _noDangerExpeditionParams = { "nodanger", "status" };
    private string[] _falloutExpeditionParams = { "fallout", "status" };
    /// <summary>
    /// The expedition branch in SelectEvent opens only when DaysSurvived is greater than this
    /// value, so with 1 it first opens on day 2.
    /// </summary>
    [SerializeField]
    private int _daysWithoutExpeditions = 1;
    /// <summary>
    /// A decision event can be rolled only when DaysSurvived is greater than this value, in both
    /// selection methods.
    /// </summary>
    [SerializeField]
    private int _daysWithoutDecisions = 1;
    /// <summary>
    /// Percent chance of a decision event on a day. It drops back to _eventChanceLow after a
    /// decision and grows by _eventChanceIncrease after each day without one, so it runs 60, 75,
    /// 90, 105; from 100 up the roll always hits.
    /// </summary>
    [SerializeField]
    private int _eventChance;
    [SerializeField]
    private int _eventChanceLow = 60;
    [SerializeField]
    private int _eventChanceIncrease = 15;
    /// <summary>
    /// Starts at zero, so the first reported-item roll misses. Each miss adds
    /// _reportedEventChanceIncrease and each hit sets it back to zero.
    /// </summary>
    [SerializeField]
    private int _reportedEventChance;
    [SerializeField]
    private int _reportedEventChanceIncrease = 10;
    [SerializeField]
    private int _minExpeditionTime = 2;
    [SerializeField]
    private int _maxExpeditionTime = 6;
    /// <summary>
    /// Negative bounds of the energy change an expedition causes. They are only exposed through
    /// properties here.
    /// </summary>
    [SerializeField]
    private int _expeditionEnergyDropMin = -60;
    [SerializeField]
    private int _expeditionEnergyDropMax = -30;
    /// <summary>
    /// Bounds for the fallout end day. Random.Range with integers excludes the maximum, so the day
    /// falls between 5 and 20.
    /// </summary>
    [SerializeField]
    private int _minFalloutTime = 5;
    [SerializeField]
    private int _maxFalloutTime = 21;
    /// <summary>
    /// Absence trouble fires when a roll from 0 to 99 is at most start + increase × days away. For
    /// two days that is 20 + 30 = 50, which covers 51 of the 100 outcomes.
    /// </summary>
    [SerializeField]
    private int _absenceTroubleChanceIncrease = 15;
    [SerializeField]
    private int _absenceTroubleStartChance = 20;
    /// <summary>
    /// These inspector defaults are replaced in Initialize by values from the current difficulty.
    /// </summary>
    [SerializeField]
    private int _chanceToGetSickOnFallout = 100;
    [SerializeField]
    private int _chanceToGetSickAfterFallout = 30;
    [SerializeField]
    private int _chanceToBreakExpeditionInventory = 55;
    /// <summary>
    /// Countdown length bounds for StartCountdown(). The maximum is exclusive, so lengths run from
    /// 15 to 34 days.
    /// </summary>
    [SerializeField]
    private int _endCountdownTimeMin = 15;
    [SerializeField]
    private int _endCountdownTimeMax = 35;
    /// <summary>
    /// Days cut from a running countdown each time TryToStartCountdown is called again.
    /// </summary>
    [SerializeField]
    private int _endCountdownTimeDrop = 5;
    /// <summary>
    /// Starts at zero. It grows by _endCountdownChanceIncrease, which comes from the difficulty,
    /// after each failed start roll.
    /// </summary>
    [SerializeField]
    private int _endCountdownChance;
    [SerializeField]
    private int _endCountdownChanceIncrease = 15;
    /// <summary>
    /// Bounds for the day the rescue and rebuild storylines get scheduled. The late bound is
    /// exclusive.
    /// </summary>
    [SerializeField]
    private int _earlyStorylineStart = 7;
    [SerializeField]
    private int _lateStorylineStart = 15;
    /// <summary>
    /// Base percent for CanExpeditionDodgeBandits. It is saved and loaded, so its value carries
    /// across sessions.
    /// </summary>
    [SerializeField]
    private int _expeditionBanditDodgeChance = 25;
    [SerializeField]
    private int _expeditionChanceIncrease = 15;
    /// <summary>
    /// Events taken out of their databases by FindEvent(name, true), each with its NextOcurrenceDay
    /// set. Selection removes one-off events from this list when they fire or expire.
    /// </summary>
    private List<SurvivalEvent> _scheduledEvents = new List<SurvivalEvent>();
    [SerializeField]
    private int _recordedStoriesToReport = 13;
    [SerializeField]
    private string[] _expeditionChanceIncreasers;
    /// <summary>
    /// A non-empty value marks a protector item as in use. TryToRunAbsenceEvent sets it to
    /// "padlock".
    /// </summary>
    private string _currentProtectorItem = string.Empty;
    /// <summary>
    /// Set by AchieveGoal and FailGoal from the integer type they are given.
    /// </summary>
    private EGameResolution _resolution = EGameResolution.NONE;
    private bool _goalAchieved = false;
    private bool _goalFailed = false;
    private bool _endCountdownActive = false;
    /// <summary>
    /// While set, AchieveGoal and FailGoal both refuse to change the goal state.
    /// </summary>
    private bool _absenceFail;
    private int _endCountdownVal = 0;
    private int _falloutEndDay;
    /// <summary>
    /// Kept between 0 and 99 by ChangeProtection. UseProtection takes one point from it.
    /// </summary>
    private int _eventProtection;
    [SerializeField]
    private TextCollection _introTexts;
    [SerializeField]
    private TextCollection _outroTexts;
    [SerializeField]
    private TextCollection _rationTexts;
    [SerializeField]
    private TextCollection _statusTexts;
    [SerializeField]
    private TextCollection _shortTexts;
    [SerializeField]
    private TextCollection _eventTexts;
    [SerializeField]
    private TextCollection _expeditionTexts;
    /// <summary>
    /// The event picked for the day. ExecuteEvent(int, ...) runs it and then clears it. SaveGame
    /// stores only its name.
    /// </summary>
    private SurvivalEvent _currentEvent;
    /// <summary>
    /// SetEvent uses this to decide which panel to show. A PEACE_EVENT value set before SetEvent
    /// keeps an item event as a peace event.
    /// </summary>
    private ESurvivalEventType _survivalEventType = ESurvivalEventType.NONE;
    private Item _lastItemUsed;
    private bool _lastItemUsedFood;
    private bool _lastItemUsedWater;
    private bool _expeditionPlanned;
    private bool _forceReturnFromExpedition;
    /// <summary>
    /// The answer to the current yes/no event, read by ExecuteEvent. Reset sets it back to NONE.
    /// </summary>
    private EYesAndNoDecision _lastDecisionYes = EYesAndNoDecision.NONE;
    private Character _lastExpeditionChar;
    private Character _currentExpeditionChar;
    private Character _prevExpeditionChar;
    private int _nextExpeditionReturnChanceBonus = 0;
    private string _nextExpeditionReturnMsg;
    private string _nextExpeditionStartMsg;
    private int _yesDecisions;
    private int _noDecisions;
    /// <summary>
    /// The event pools loaded in Initialize. Removal by FindEvent or SelectNextEvent takes events
    /// out of these lists for the rest of the session.
    /// </summary>
    private List<SurvivalEvent> _storyEventDatabase = new List<SurvivalEvent>();
    private List<SurvivalEvent> _decisionEventDatabase = new List<SurvivalEvent>();
    private List<SurvivalEvent> _postExpeditionEventDatabase = new List<SurvivalEvent>();
    private List<SurvivalEvent> _peaceEventDatabase = new List<SurvivalEvent>();
    private List<SurvivalEvent> _absenceEventDatabase = new List<SurvivalEvent>();
    /// <summary>
    /// Loaded only when a custom events path is set. While it is non-empty, its first entry is
    /// always the next event picked.
    /// </summary>
    private List<SurvivalEvent> _customEvents = new List<SurvivalEvent>();
    /// <summary>
    /// History of executed events, oldest first. Used for repeat avoidance, success queries,
    /// delayed effect timing and restoring references on load.
    /// </summary>
    private List<PastEvent> _pastEvents = new List<PastEvent>();
    /// <summary>
    /// Each entry holds its text plus three parameters: insertion index, day and priority.
    /// </summary>
    private List<TextEntry> _recordedStory = new List<TextEntry>();
    /// <summary>
    /// Events whose delayed effects still have to run. ExecuteDelayedEffectEvents drops them once
    /// CanStillExecuteDelayed returns false.
    /// </summary>
    private List<SurvivalEvent> _delayedEffectEvents = new List<SurvivalEvent>();
    /// <summary>
    /// Named values of any type set by events. They are saved with BinaryFormatter, so each value
    /// must be serializable.
    /// </summary>
    private Dictionary<string, object> _eventFlags = new Dictionary<string, object>();
    private List<TextEntry> _approvedjournalEntries = new List<TextEntry>();
    /// <summary>
    /// Item templates gained or lost through events. They are saved by SurvivalName and emptied by
    /// ResetAddedAndRemoved.
    /// </summary>
    private List<Item> _addedItems = new List<Item>();
    private List<Item> _removedItems = new List<Item>();
    /// <summary>
    /// Running totals of food and water changed by events. ExecuteEvent lowers them by the amount
    /// an event asks for.
    /// </summary>
    private float _foodChange;
    private float _waterChange;
    private SurvivalControl _survivalControl;

    /// <summary>
    /// Field initializers run before this body, so the decision chance starts at _eventChanceLow,
    /// 60 by default.
    /// </summary>
    public EventManager()
    {
        _eventChance = _eventChanceLow;
    }

    /// <summary>
    /// Looked up on first use and cached. Unity's overloaded bool test treats a destroyed
    /// controller as false, so a lookup happens again after it is gone.
    /// </summary>
    private SurvivalControl SurvivalControl
    {
        get
        {
            if (!_survivalControl)
            {
                _survivalControl = GlobalTools.GetController<SurvivalControl>();
                if (_survivalControl)
                {
                    // Clears the cache when the controller is destroyed, so a new SurvivalControl
                    // gets picked up later.
                    _survivalControl.onDestroy += () => { _survivalControl = null; }; 
                }
            }
            return _survivalControl;
        }
    }

    /// <summary>
    /// Writes state in one fixed order, and LoadGame must read it back in exactly that order.
    /// Adding a field here means adding the matching read there at the same position.
    /// </summary>
    public void SaveGame(BinaryFormatter bf, FileStream file)
    {
        // An empty string stands for no current event. LoadGame turns it back into null.
        bf.Serialize(file, _currentEvent == null ? string.Empty : _currentEvent.Name);
        bf.Serialize(file, _daysWithoutExpeditions);
        bf.Serialize(file, _daysWithoutDecisions);
        bf.Serialize(file, _eventChance);
        bf.Serialize(file, _reportedEventChance);
        bf.Serialize(file, _endCountdownChance);
        bf.Serialize(file, _expeditionBanditDodgeChance);
        bf.Serialize(file, _expeditionPlanned);
        // Scheduled
        bf.Serialize(file, _scheduledEvents.Count);
        for (int i = 0; i < _scheduledEvents.Count; i++)
        {
            bf.Serialize(file, _scheduledEvents[i].Name);
            bf.Serialize(file, _scheduledEvents[i].NextOcurrenceDay);
        }
        // Countdown
        bf.Serialize(file, _goalAchieved);
        bf.Serialize(file, _goalFailed);
        bf.Serialize(file, _endCountdownActive);
        bf.Serialize(file, _endCountdownVal);
        bf.Serialize(file, _falloutEndDay);
        // Expedition
        bf.Serialize(file, _currentExpeditionChar == null ? string.Empty : _currentExpeditionChar.Name);
        bf.Serialize(file, _nextExpeditionReturnChanceBonus);
        // Decisions
        bf.Serialize(file, _yesDecisions);
        bf.Serialize(file, _noDecisions);
        // Protection
        bf.Serialize(file, _eventProtection);
        bf.Serialize(file, _currentProtectorItem);
        // Past events
        bf.Serialize(file, _pastEvents.Count);
        for (int i = 0; i < _pastEvents.Count; i++)
        {
            _pastEvents[i].SaveGame(bf, file);
        }
        // Record
        bf.Serialize(file, _recordedStory.Count);
        for (int i = 0; i < _recordedStory.Count; i++ )
        {
            _recordedStory[i].SaveGame(bf, file);
        }
        // Flags
        bf.Serialize(file, _eventFlags.Count);
        // Each flag is written as key then value object. The value's own type goes with it through
        // BinaryFormatter.
        foreach(string key in _eventFlags.Keys)
        {
            bf.Serialize(file, key);
            bf.Serialize(file, _eventFlags[key]);
        }
        // Items added
        bf.Serialize(file, _addedItems.Count);
        for (int i = 0; i < _addedItems.Count; i++)
        {
             bf.Serialize(file, _addedItems[i].SurvivalName);
        }
        // Items removed
        bf.Serialize(file, _removedItems.Count);
        for (int i = 0; i < _removedItems.Count; i++)
        {
             bf.Serialize(file, _removedItems[i].SurvivalName);
        }
        // Food and water changes
        bf.Serialize(file, _foodChange);
        bf.Serialize(file, _waterChange);
        // Next expedition messages
        bf.Serialize(file, string.IsNullOrEmpty(_nextExpeditionReturnMsg) ? string.Empty : _nextExpeditionReturnMsg);
        // The start message keeps null apart from empty. A bool goes first and the string only
        // follows when it is non-null.
        bool non_null = _nextExpeditionStartMsg != null;
        bf.Serialize(file, non_null);
        if (non_null)
        {
            bf.Serialize(file, string.IsNullOrEmpty(_nextExpeditionStartMsg) ? string.Empty : _nextExpeditionStartMsg);
        }
        // Delayed effects
        bf.Serialize(file, _delayedEffectEvents.Count);
        for (int i = 0; i < _delayedEffectEvents.Count; i++)
        {
            bf.Serialize(file, _delayedEffectEvents[i].Name);
            bf.Serialize(file, _delayedEffectEvents[i].DelayedEffectCount);
            for (int j = 0; j < _delayedEffectEvents[i].DelayedEffectCount; j++)
            {
                bf.Serialize(file, _delayedEffectEvents[i].GetDelayedEffectDelay(j));
            }
        }
		string prevExpChar = string.Empty;
		if (_prevExpeditionChar != null)
		{
			prevExpChar = _prevExpeditionChar.Name;
		}
        // _prevExpeditionChar
        bf.Serialize(file, prevExpChar);
    }

    /// <summary>
    /// Reads values in the order SaveGame wrote them, and adds to the existing lists. Events are
    /// looked up by name with removal on, so loaded one-off events leave their databases just as
    /// they did before saving.
    /// </summary>
    public void LoadGame(BinaryFormatter bf, FileStream file)
    {
        // Current event
        string eventName = bf.Deserialize(file) as string;
        if (string.IsNullOrEmpty(eventName))
        {
            _currentEvent = null;
        }
        else
        {
            // Removes the event from its database if RemoveAfterUse is set, so it cannot be picked
            // again in this session.
            _currentEvent = FindEvent(eventName, true);
        }
        _daysWithoutExpeditions = (int)bf.Deserialize(file);
        _daysWithoutDecisions = (int)bf.Deserialize(file);
        _eventChance = (int)bf.Deserialize(file);
        _reportedEventChance = (int)bf.Deserialize(file);
        _endCountdownChance = (int)bf.Deserialize(file);
        _expeditionBanditDodgeChance = (int)bf.Deserialize(file);
        _expeditionPlanned = (bool)bf.Deserialize(file);
        // Scheduled
        int schCount = (int)bf.Deserialize(file);
        for (int i = 0; i < schCount; i++)
        {
            string schName = bf.Deserialize(file) as string;
            SurvivalEvent schEvent = FindEvent(schName, true);
            // The current event may already have been taken out of its database just above. In
            // that case FindEvent misses it, so the same instance is reused when the names match.
            if (schEvent == null && _currentEvent != null)
            {
                if (_currentEvent.Name == schName)
                {
                    schEvent = _currentEvent;
                }
            }
            // The day is read even when the event was not found, so later reads stay aligned with
            // the saved sequence.
            int schDay = (int)bf.Deserialize(file);
            if (schEvent != null)
            {
                schEvent.NextOcurrenceDay = schDay;
                _scheduledEvents.Add(schEvent);
            }            
        }
        // Countdown
        _goalAchieved = (bool)bf.Deserialize(file);
        _goalFailed = (bool)bf.Deserialize(file);
        _endCountdownActive = (bool)bf.Deserialize(file);
        _endCountdownVal = (int)bf.Deserialize(file);
        _falloutEndDay = (int)bf.Deserialize(file);
        // Expedition
        string currentExpedition = bf.Deserialize(file) as string;
        if (!string.IsNullOrEmpty(currentExpedition))
        {
            // Character lookup goes through SurvivalControl, so the character manager has to be
            // ready before loading.
            _currentExpeditionChar = this.SurvivalControl.TheCharacterManager.GetCharacter(currentExpedition);
        }
        _nextExpeditionReturnChanceBonus = (int)bf.Deserialize(file);
        // Decisions
        _yesDecisions = (int)bf.Deserialize(file);
        _noDecisions = (int)bf.Deserialize(file);
        // Protection
        _eventProtection = (int)bf.Deserialize(file);
        _currentProtectorItem = bf.Deserialize(file) as string;
        // Past events
        int peCount = (int)bf.Deserialize(file);
        for (int pe_index = 0; pe_index < peCount; pe_index++)
        {
            // PastEvent.LoadGame calls FindEvent and falls back to FindScheduledEvent. It depends
            // on the scheduled list being filled earlier in this method.
            PastEvent pe = new PastEvent();
            pe.LoadGame(bf, file);
            _pastEvents.Add(pe);
        }   
        // Record
        int recStoryCount = (int)bf.Deserialize(file);
        for (int recStoryIndex = 0; recStoryIndex < recStoryCount; recStoryIndex++)
        {
            TextEntry entry = new TextEntry();
            entry.LoadGame(bf, file);
            _recordedStory.Add(entry);
        }
        // Flags
        int flagsCount = (int)bf.Deserialize(file);
        for (int flagsIndex = 0; flagsIndex < flagsCount; flagsIndex++)
        {
            string flagName = bf.Deserialize(file) as string;
            object flagVal = bf.Deserialize(file);
            _eventFlags.Add(flagName, flagVal);
        }
        ItemManager iManager = this.SurvivalControl.TheItemManager;
        int addedCount = (int)bf.Deserialize(file);
        for (int addedIndex = 0; addedIndex < addedCount; addedIndex++)
        {
            string addedName = bf.Deserialize(file) as string;
            // Saved names are turned back into item templates, not into inventory instances.
            Item addedItem = iManager.GetItemTemplate(addedName);
            if (addedItem != null)
            {
                _addedItems.Add(addedItem);
            }
        }
        int removedCount = (int)bf.Deserialize(file);
        for (int removedIndex = 0; removedIndex < removedCount; removedIndex++)
        {
            string removedName = bf.Deserialize(file) as string;
            Item removedItem = iManager.GetItemTemplate(removedName);
            if (removedItem != null)
            {
                _removedItems.Add(removedItem);
            }
        }
        _foodChange = (float)bf.Deserialize(file);
        _waterChange = (float)bf.Deserialize(file);
        _nextExpeditionReturnMsg = bf.Deserialize(file) as string;
        bool non_null = (bool)bf.Deserialize(file);
        if (non_null)
        {
            _nextExpeditionStartMsg = bf.Deserialize(file) as string;
        }
        int delayedCount = (int)bf.Deserialize(file);
        for (int delayedIndex = 0; delayedIndex < delayedCount; delayedIndex++)
        {
            string eName = bf.Deserialize(file) as string;
            int delayCount = (int)bf.Deserialize(file);
            // Delays are applied to the first recorded past event with the saved name. If none
            // matches, the loop ends with the index equal to the count.
            int pastEventIndex = 0;
            for (; pastEventIndex < _pastEvents.Count; pastEventIndex++)
            {
                if (_pastEvents[pastEventIndex].Event != null && _pastEvents[pastEventIndex].Event.Name == eName)
                {
                    SurvivalEvent pEvent = _pastEvents[pastEventIndex].Event;
                    _delayedEffectEvents.Add(pEvent);
                    for (int i = 0; i < delayCount; i++)
                    {
                        int delay = (int)bf.Deserialize(file);
                        // A negative saved delay leaves the event's own delay value unchanged.
                        if (delay >= 0)
                        {
                            pEvent.SetDelayedEffectDelay(i, delay);
                        }
                    }
                    break;
                }
            }        
            // An event that was never recorded (a day-start or day-end event) still has its
            // delays read, so what follows in the save is read in step.
            for (int i = 0; pastEventIndex == _pastEvents.Count && i < delayCount; i++)
                bf.Deserialize(file);
        }
		// _prevExpeditionChar
		string prevExpChar = bf.Deserialize(file) as string;
		// An empty name leaves _prevExpeditionChar at whatever value it had.
		if (!string.IsNullOrEmpty(prevExpChar))
		{
		    _prevExpeditionChar = this.SurvivalControl.TheCharacterManager.GetCharacter(prevExpChar);
		}
    }

    /// <summary>
    /// Fills the post-expedition pool. CanRunExpedition needs at least one entry here.
    /// </summary>
    private void LoadExpeditionEvents()
    {
        UnityEngine.Object[] expeditionEventResources = Resources.LoadAll("Events/PostExpeditions", typeof(SurvivalEvent));
        foreach (UnityEngine.Object resource in expeditionEventResources)
        {
            SurvivalEvent survEvent = resource as SurvivalEvent;
            _postExpeditionEventDatabase.Add(survEvent);
        }

    }

    /// <summary>
    /// Loads every event pool from Resources, applies difficulty values and hooks into the day
    /// start and end callbacks. It needs GameSessionData.Instance and a SurvivalControl to exist,
    /// and must run before selection or loading.
    /// </summary>
    public void Initialize()
    {
        UnityEngine.Object[] storyEventResources = Resources.LoadAll("Events/Story", typeof(SurvivalEvent));
        foreach (UnityEngine.Object resource in storyEventResources)
        {
            SurvivalEvent survEvent = resource as SurvivalEvent;
            _storyEventDatabase.Add(survEvent);

        }
        // PreInitialize is called on the story, regular and custom pools.
        PreInitializeEvents(_storyEventDatabase);
        UnityEngine.Object[] eventResources = Resources.LoadAll("Events/Regular", typeof(SurvivalEvent));
        foreach (UnityEngine.Object resource in eventResources)
        {
            SurvivalEvent survEvent = resource as SurvivalEvent;
            _decisionEventDatabase.Add(survEvent);
        }
        PreInitializeEvents(_decisionEventDatabase);
        LoadExpeditionEvents();
        UnityEngine.Object[] peaceEventResources = Resources.LoadAll("Events/Peace", typeof(SurvivalEvent));
        foreach (UnityEngine.Object resource in peaceEventResources)
        {
            SurvivalEvent survEvent = resource as SurvivalEvent;
            _peaceEventDatabase.Add(survEvent);
        }        
        UnityEngine.Object[] absEventResources = Resources.LoadAll("Events/Absence", typeof(SurvivalEvent));
        foreach (UnityEngine.Object resource in absEventResources)
        {
            SurvivalEvent survEvent = resource as SurvivalEvent;
            _absenceEventDatabase.Add(survEvent);
        }
        // Custom events load from a path chosen for the session. An empty path leaves the custom
        // list empty.
        string customEventsPath = GameSessionData.Instance.CustomEventsPath;
        if (!string.IsNullOrEmpty(customEventsPath))
        {
            UnityEngine.Object[] customEventResources = Resources.LoadAll(customEventsPath, typeof(SurvivalEvent));
            foreach (UnityEngine.Object resource in customEventResources)
            {
                SurvivalEvent survEvent = resource as SurvivalEvent;
                _customEvents.Add(survEvent);
            }
            PreInitializeEvents(_customEvents);
        }

        // Only new games roll a fallout end day. A loaded game gets it back from the save.
        if (!GameSessionData.Instance.ToLoad)
        {
            _falloutEndDay = UnityEngine.Random.Range(_minFalloutTime, _maxFalloutTime);
        }
        _chanceToGetSickOnFallout = GameSessionData.Instance.GetCurrentDifficulty().ExpeditionSicknessFalloutChance.Value;
        _chanceToGetSickAfterFallout = GameSessionData.Instance.GetCurrentDifficulty().ExpeditionSicknessPostFalloutChance.Value;
        _endCountdownChanceIncrease = GameSessionData.Instance.GetCurrentDifficulty().ExpeditionRaidersFollowChance.Value;
        _chanceToBreakExpeditionInventory = GameSessionData.Instance.GetCurrentDifficulty().ExpeditionInventoryDmgChance.Value;

        // These handlers run the special OnDayStart and OnDayEnd events each day.
        this.SurvivalControl.OnDayStart += OnDayStart;
        this.SurvivalControl.OnDayEnd += OnDayEnd;
    }

    private void PreInitializeEvents(List<SurvivalEvent> events)
    {
        for (int eventsIndex = 0; eventsIndex < events.Count; eventsIndex++)
        {
            events[eventsIndex].PreInitialize();
        }
    }

    /// <summary>
    /// On a loaded game, sends the restored current event through SetEvent again so its panel and
    /// event type are rebuilt. A null event opens the expedition panel.
    /// </summary>
    public void PostInitialize()
    {
        if (GameSessionData.Instance.ToLoad)
        {
            SetEvent(_currentEvent);
        }
    }

    /// <summary>
    /// Clears the per-day choice state. Resetting the event type stops a stale PEACE_EVENT from
    /// making SetEvent treat an item event as a peace event.
    /// </summary>
    public void Reset()
    {
        _survivalEventType = ESurvivalEventType.NONE;
        _lastDecisionYes = EYesAndNoDecision.NONE;
        _lastItemUsed = null;
        _lastItemUsedFood = false;
        _lastItemUsedWater = false;
        _lastExpeditionChar = null;
    }

    // START OF GAME RELATED

    public void StartRescueStoryline()
    {
        // Each storyline event gets its own random day, from 7 to 14 with the default bounds.
        ScheduleEvent("RescueRadio", UnityEngine.Random.Range(_earlyStorylineStart, _lateStorylineStart));
        ScheduleEvent("RebuildCall", UnityEngine.Random.Range(_earlyStorylineStart, _lateStorylineStart));
    }

    // Recorded stories, "reports"
    public void RecordStory(string txt, int day, int priority = 1)
    {
        // Null or empty text is ignored. The current count becomes the entry index, which the
        // chronological sort uses later.
        if (!string.IsNullOrEmpty(txt))
        {
            _recordedStory.Add(new TextEntry(txt, _recordedStory.Count.ToString(), day.ToString(), priority.ToString()));
            
        }
    }

    /// <summary>
    /// Copies the record and can sort it by ascending priority value. It keeps the first `entries`
    /// items when entries is positive and smaller than the count, and can then sort by insertion
    /// index. For example, with entries 2 and priorities 1, 100, 1, both priority-1 entries are
    /// kept.
    /// </summary>
    public TextEntry[] GetRecordedStory(int entries, bool prioritySort, bool chronologySort)
    {
        List<TextEntry> sortedOnPriority = new List<TextEntry>(_recordedStory);
        if (prioritySort)
        {
            sortedOnPriority.Sort(
            delegate(TextEntry x, TextEntry y)
            {
                int xPri = int.Parse(x.GetParam(2));
                int yPri = int.Parse(y.GetParam(2));
                return xPri.CompareTo(yPri);
            });
        }

        // A value of zero, a negative value or one at least the count keeps every entry.
        // GenerateOutroInfo passes -1.
        if (entries > 0 && entries < sortedOnPriority.Count)
        {
            sortedOnPriority.RemoveRange(entries, sortedOnPriority.Count - entries);
        }

        if (chronologySort)
        {
            sortedOnPriority.Sort(
            delegate(TextEntry x, TextEntry y)
            {
                int xIndex = int.Parse(x.GetParam(0));
                int yIndex = int.Parse(y.GetParam(0));
                return xIndex.CompareTo(yIndex);
            });
        }
        return sortedOnPriority.ToArray();
    }

    public static string GetStoryRecordText(TextEntry e, bool localized = true)
    {
        // The stored text is used as a localization key. A null entry gives null.
        if (e != null)
        {
            return Settings.Data.LocalizationManager.GetValue(e.Text);
        }
        return null;
    }

    public static string GetStoryRecordDay(TextEntry e)
    {
        if (e != null)
        {
            // Parameter 1 is the day string given to RecordStory.
            return e.GetParam(1);
        }
        return null;
    }

    // COUNTDOWN

    public bool TryToStartCountdown()
    {
        // Calling again while the countdown runs shortens it by _endCountdownTimeDrop and reports
        // true. When it is not running, a successful roll starts it, and a miss makes the next
        // attempt more likely.
        if (_endCountdownActive)
        {
            // Cut no further than the last day, so that UpdateCountdown ends it in the assault.
            if (!IsCountdownUp())
                _endCountdownVal = Math.Max(_endCountdownVal - _endCountdownTimeDrop, 1);
            return true;
        }
        // With the chance at 0, the first attempt always fails. With a difficulty increase of 15,
        // later attempts succeed 15%, then 30%, of the time, and so on.
        if ((UnityEngine.Random.Range(0, 100) < _endCountdownChance))
        {
            StartCountdown();
            return true;
        }
        _endCountdownChance += _endCountdownChanceIncrease;
        return false;
    }

    public void StartCountdown()
    {
        // Chooses a length from _endCountdownTimeMin up to, but not including,
        // _endCountdownTimeMax.
        StartCountdown(UnityEngine.Random.Range(_endCountdownTimeMin, _endCountdownTimeMax));
    }

    /// <summary>
    /// Starts or restarts the countdown at the given number of days. It does not check that the
    /// value is positive.
    /// </summary>
    public void StartCountdown(int val)
    {
        _endCountdownActive = true;
        _endCountdownVal = val;
    }

    public void UpdateCountdown()
    {
        // Counts down one day at a time. The moment it reaches zero, InvasionAssault is scheduled
        // for the current day, and after that the counter no longer changes.
        if (_endCountdownActive && !IsCountdownUp())
        {
            _endCountdownVal--;
            if (IsCountdownUp())
            {
                ScheduleEvent("InvasionAssault", -1);
            }
        }
    }

    public bool IsCountdownUp()
    {
        // True only while the countdown is running and at zero or below.
        return (_endCountdownActive && _endCountdownVal <= 0);
    }

    public bool IsCountdownActive()
    {
        return _endCountdownActive;
    }

    public bool CanExpeditionDodgeBandits(int chanceBonus)
    {
        // chanceBonus is added to the base. With 25 + 10 the dodge succeeds on rolls 0 to 34,
        // which is 35%.
        int bandDodgeChance = _expeditionBanditDodgeChance + chanceBonus;
        return UnityEngine.Random.Range(0, 100) < bandDodgeChance;
    }

    public bool AchieveGoal(int type)
    {
        // A failed goal or an absence failure blocks success. An already achieved goal can still
        // be overwritten with a new resolution.
        if (_goalFailed || _absenceFail)
        {
            return false;
        }
        _goalAchieved = true;
        _resolution = (EGameResolution)type;
        return true;
    }

    public bool FailGoal(int type)
    {
        // Does nothing once the goal has been achieved or absence has failed. Otherwise it records
        // the failure and the resolution.
        if (_absenceFail || _goalAchieved)
        {
            return false;
        }
        _goalFailed = true;
        _resolution = (EGameResolution)type;
        return true;
    }

    private void OnDayStart()
    {
        // The named event is looked up without removal. ExecuteEvent gets useDescriptionIfEffects
        // set, and ShouldEventBeRecorded leaves it out of the history.
        SurvivalEvent onDayStart = FindEvent("OnDayStart");
        ExecuteEvent(onDayStart, this.SurvivalControl.Data.DaysSurvived, false, true);
    }

    private void OnDayEnd()
    {
        SurvivalEvent onDayEnd = FindEvent("OnDayEnd");
        ExecuteEvent(onDayEnd, this.SurvivalControl.Data.DaysSurvived, false, true);
    }

    public bool IsEventScheduled(string name)
    {
        // Matches on event name and stops at the first hit.
        for (int i = 0; i < _scheduledEvents.Count; i++)
        {
            if (_scheduledEvents[i].Name == name)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsExpeditionRunning()
    {
        // An expedition counts as running while a character is assigned to it.
        return _currentExpeditionChar != null;
    }

    public SurvivalEvent SelectNextDecisionEvent(Item itemRequired = null)
    {
        // The reported item, if any, limits the choice to events that list it.
        return SelectNextEvent(_decisionEventDatabase, true, itemRequired);
    }

    public SurvivalEvent SelectNextExpeditionEvent()
    {
        return SelectNextEvent(_postExpeditionEventDatabase, true);
    }

    public SurvivalEvent SelectNextPeaceEvent()
    {
        return SelectNextEvent(_peaceEventDatabase, true);
    }

    /// <summary>
    /// A version of SelectEvent that shows no event while an expedition is planned. It sorts
    /// scheduled events by priority, expires only events that can expire, and has no expedition
    /// branch, so a day without a decision gets a peace event.
    /// </summary>
    public void SelectEventWithExpeditionPlanning(bool skipDecisions = false, int day = 0, bool preRun = false)
    {
        // First of all, if expedition is planned, boom - no event
        if (_expeditionPlanned)
        {
            SetEvent(null);
        }
        else
        {
            // The first custom event is always used, and it is dropped only if RemoveAfterUse is
            // set.
            if (CustomEvents.Count > 0)
            {
                SetEvent(_customEvents[0]);
                if (CustomEvents[0].RemoveAfterUse)
                {
                    CustomEvents.RemoveAt(0);
                }
            }
            else
            {
                bool firstEvent = true;
                // Sort
                _scheduledEvents.Sort(delegate(SurvivalEvent l, SurvivalEvent r)
                {
                    // Sorts by descending RecordPriority, so the highest-priority passing event
                    // becomes the day's event.
                    return -(l.RecordPriority.CompareTo(r.RecordPriority));
                });
                // Check the scheduled events
                for (int schedIndex = 0; schedIndex < _scheduledEvents.Count; schedIndex++)
                {
                    // Only the first passing event is shown. Later passing one-off events stay
                    // scheduled, and passing recurring events get their next occurrence set.
                    bool passed = _scheduledEvents[schedIndex].Test(_scheduledEvents[schedIndex], null, day);
                    bool scheduledEventRecurring = _scheduledEvents[schedIndex].IsRecurring();
                    if (passed)
                    {
                        if (firstEvent)
                        {
                            SetEvent(_scheduledEvents[schedIndex]);
                            firstEvent = false;
                            if (!scheduledEventRecurring)
                            {
                                // Stepping the index back after the removal makes the loop check
                                // the event that moved into this slot.
                                _scheduledEvents.RemoveAt(schedIndex);
                                schedIndex--;
                            }
                        }
                        if (scheduledEventRecurring)
                        {
                            _scheduledEvents[schedIndex].ScheduleRecurrence(day);
                        }
                    }
                }
                // Walks backwards so that removals do not shift entries that have not been checked
                // yet.
                for (int index = _scheduledEvents.Count - 1; index >= 0; index--)
                {
                    if (_scheduledEvents[index].CanExpire)
                    {
                        bool expired = _scheduledEvents[index].HasExpired(day);
                        if (expired)
                        {
                            _scheduledEvents.RemoveAt(index);
                        }
                    }
                }
                // If first event is not null, no need to check anymore
                if (firstEvent)
                {
                    // Try to get decision based event first
                    int roll = UnityEngine.Random.Range(0, 100);
                    // With no scheduled event, a decision event is tried from day 2 on. It needs a
                    // roll below _eventChance and skipDecisions to be false.
                    if (!skipDecisions && this.SurvivalControl.Data.DaysSurvived > _daysWithoutDecisions && roll < _eventChance)
                    {
                        _eventChance = _eventChanceLow;
                        Item reported = null;
                        List<string> reportedEvents = this.SurvivalControl.Data.ReportedItems;
                        if (reportedEvents != null && reportedEvents.Count > 0)
                        {
                            // A reported item is used only when its own roll hits. It then leaves
                            // the reported list and limits the decision to events that use it.
                            int reportRoll = UnityEngine.Random.Range(0, 100);
                            if (reportRoll < _reportedEventChance)
                            {
                                 _reportedEventChance = 0;
                                reported = this.SurvivalControl.TheItemManager.GetItemTemplate(reportedEvents[0]);
                                reportedEvents.RemoveAt(0);
                            }
                            else
                            {
                                _reportedEventChance += _reportedEventChanceIncrease;
                            }
                        }

                        // If no decision event fits, a peace event takes its place and is marked
                        // PEACE_EVENT before SetEvent.
                        SurvivalEvent next = SelectNextDecisionEvent(reported);
                        if (next == null)
                        {
                            // Either is not a decision event or you don't have the items
                            next = SelectNextPeaceEvent();
                            _survivalEventType = ESurvivalEventType.PEACE_EVENT;
                        }
                        SetEvent(next);
                    }
                    else
                    {
                        SurvivalEvent next = SelectNextPeaceEvent();
                        _survivalEventType = ESurvivalEventType.PEACE_EVENT;
                        SetEvent(next);
                        // Only the non-decision branch raises the decision chance for the next
                        // day.
                        _eventChance += _eventChanceIncrease;
                    }
                }
            }

            if (_currentEvent != null && preRun)
            {
                // Runs only when an event was set and preRun was asked for.
                _currentEvent.PreExecute();
            }
        }
    }

    /// <summary>
    /// Picks today's event. Order: the first custom event; the first scheduled event that passes; a
    /// decision event by roll; an expedition day if allowed; otherwise a peace event. Scheduled
    /// events are checked in list order and every scheduled event is tested for expiry.
    /// </summary>
    public void SelectEvent(bool skipDecisions = false, bool skipExpeditions = false, int day = 0, bool preRun = false)
    {
        GameSessionData data = this.SurvivalControl.Data;
        if (CustomEvents.Count > 0)
        {
            SetEvent(_customEvents[0]);
            if (CustomEvents[0].RemoveAfterUse)
            {
                CustomEvents.RemoveAt(0);
            }
        }
        else
        {
            bool firstEvent = true;
            
            // Check the scheduled events
            for (int schedIndex = 0; schedIndex < _scheduledEvents.Count; schedIndex++)
            {

                bool passed = _scheduledEvents[schedIndex].Test(_scheduledEvents[schedIndex], null, day);
                bool scheduledEventRecurring = _scheduledEvents[schedIndex].IsRecurring();

                if (passed)
                {
                    if (firstEvent)
                    {
                        SetEvent(_scheduledEvents[schedIndex]);
                        firstEvent = false;
                        if (!scheduledEventRecurring)
                        {
                            _scheduledEvents.RemoveAt(schedIndex);
                            schedIndex--;
                        }
                    }
                    if (scheduledEventRecurring)
                    {
                        _scheduledEvents[schedIndex].ScheduleRecurrence(day);
                    }
                }
            }
            for (int index = _scheduledEvents.Count - 1; index >= 0; index--)
            {
                // Unlike the planning version, every scheduled event is checked for expiry here,
                // whether or not its CanExpire flag is set.
                bool expired = _scheduledEvents[index].HasExpired(day);
                if (expired)
                {
                    _scheduledEvents.RemoveAt(index);
                }
            }
            // If first event is not null, no need to check anymore
            if (firstEvent)
            {
                // Try to get decision based event first
                int roll = UnityEngine.Random.Range(0, 100);
                if (!skipDecisions && data.DaysSurvived > _daysWithoutDecisions && roll < _eventChance)
                {
                    _eventChance = _eventChanceLow;
                    Item reported = null;
                    List<string> reportedEvents = data.ReportedItems;
                    if (reportedEvents != null && reportedEvents.Count > 0)
                    {
                        int reportRoll = UnityEngine.Random.Range(0, 100);
                        if (reportRoll < _reportedEventChance)
                        {
                             _reportedEventChance = 0;
                            reported = this.SurvivalControl.TheItemManager.GetItemTemplate(reportedEvents[0]);
                            reportedEvents.RemoveAt(0);
                        }
                        else
                        {
                            _reportedEventChance += _reportedEventChanceIncrease;
                        }
                    }

                    SurvivalEvent next = SelectNextDecisionEvent(reported);
                    if (next == null)
                    {
                        // Either is not a decision event or you don't have the items
                        next = SelectNextPeaceEvent();
                        _survivalEventType = ESurvivalEventType.PEACE_EVENT;
                    }
                    SetEvent(next);
                }
                else
                {
                    // Either is a peace event or an expedition
                    if (!skipExpeditions && data.DaysSurvived > _daysWithoutExpeditions && CanRunExpedition())
                    {
                        // A null event means an expedition day. SetEvent marks it as
                        // EXPEDITION_EVENT and opens the expedition panel.
                        SetEvent(null);
                    }
                    else
                    {
                        SurvivalEvent next = SelectNextPeaceEvent();
                        _survivalEventType = ESurvivalEventType.PEACE_EVENT;
                        SetEvent(next);
                    }
                    // Anyway, increase the event chance, raising the chance of decision next time
                    _eventChance += _eventChanceIncrease;
                }
            }
        }

        if (_currentEvent != null && preRun)
        {
            _currentEvent.PreExecute();
        }
    }

    public bool TryToRunAbsenceEvent(int daysOfAbsence, int daysSurvived)
    {
        int roll = UnityEngine.Random.Range(0, 100);
        // Uses <= on a 0–99 roll, so a total of 100 or more always triggers trouble.
        if (roll <= _absenceTroubleStartChance + (_absenceTroubleChanceIncrease * daysOfAbsence))
        {
            // An available padlock stops the event and is marked as the protector item, and the
            // method still returns false.
            if (this.SurvivalControl.Data.IsAvailable("padlock", false))
            {
                CurrentProtectorItem = "padlock";
            }
            else
            {
                return ExecuteAbsenceEvent(daysSurvived);
            }
        }
        return false;
    }

    /// <summary>
    /// Without a forced id, a random absence event is picked with its conditions checked. With an
    /// id, the first event of that name is used without any check. It runs at once with postRun
    /// set.
    /// </summary>
    public bool ExecuteAbsenceEvent(int daysSurvived, string forcedEventId = null)
    {
        SurvivalEvent absEvent = null;
        if (string.IsNullOrEmpty(forcedEventId))
        {
            absEvent = SelectNextEvent(_absenceEventDatabase, true);
        }
        else
        {
            absEvent = SelectNextEventByName(_absenceEventDatabase, forcedEventId);
        }
        if (absEvent != null)
        {
            ExecuteEvent(absEvent, daysSurvived, true);
            return true;
        }
        return false;
    }

    public void PlanExpedition(bool plan)
    {
        _expeditionPlanned = plan;
    }

    /// <summary>
    /// Always false in the tutorial. Otherwise it needs no running expedition, and a current event
    /// that neither forces nor plans an expedition.
    /// </summary>
    public bool CanPlanExpedition()
    {
		if (GameSessionData.Instance.Setup.GameType == EGameType.TUTORIAL)
		{
			return false;
		}
        bool notForced = true;
        if (_currentEvent != null)
        {
            notForced = !_currentEvent.ForceExpedition && !_currentEvent.PlansExpeditions;
        }
        // When an expedition is already planned, planning stays open only while a current event
        // exists.
        return CanRunExpedition() && ((!_expeditionPlanned) || (_expeditionPlanned && _currentEvent != null)) && notForced;
    }

    public bool CanRunExpedition()
    {
        // Requires day 2 or later and at least one post-expedition event loaded.
        return (_currentExpeditionChar == null && this.SurvivalControl.Data.DaysSurvived > 1 && _postExpeditionEventDatabase.Count > 0);
    }

    private SurvivalEvent FindEventInCollection(List<SurvivalEvent> events, EEventDatabaseType eventType, string name, bool remove = false)
    {
        // Marks the found event with the kind of database it came from.
        SurvivalEvent se = FindEventInCollection(events, name, remove);
        if (se != null)
        {
            se.SetEventType(eventType);
        }
        return se;
    }

    private SurvivalEvent FindEventInCollection(List<SurvivalEvent> events, string name, bool remove = false)
    {
        SurvivalEvent se = null;
        if (events != null)
        {
            // Takes the first event with a matching name. It is removed only if the caller asks
            // for removal and the event is flagged RemoveAfterUse.
            se = events.Find(x => x.Name == name);
            if (se != null)
            {
                if (remove && se.RemoveAfterUse)
                {
                    events.Remove(se);
                }
            }
        }
        return se;
    }

    private SurvivalEvent FindEventInCollection(List<SurvivalEvent> events, string tag1, string tag2, string tag3, bool remove = false)
    {
        SurvivalEvent se = null;
        // tag1 is required. tag2 and tag3 are checked only when given. The first match is taken
        // out of its list.
        if (events != null && !string.IsNullOrEmpty(tag1))
        {
            se = events.Find(x => x.TestTag(tag1) && (string.IsNullOrEmpty(tag2) || x.TestTag(tag2)) && (string.IsNullOrEmpty(tag3) || x.TestTag(tag3)));
            if (se != null)
            {
                events.Remove(se);
            }
        }
        return se;
    }

    /// <summary>
    /// Searches the pools in a fixed order: custom, story, regular, peace, post-expedition,
    /// absence. It returns the first match.
    /// </summary>
    public SurvivalEvent FindEvent(string tag1, string tag2, string tag3, bool remove = false)
    {
        SurvivalEvent se = null;

        se = FindEventInCollection(_customEvents, tag1, tag2, tag3, remove);
        if (se == null)
        {
            se = FindEventInCollection(_storyEventDatabase, tag1, tag2, tag3, remove);
            if (se == null)
            {
                se = FindEventInCollection(_decisionEventDatabase, tag1, tag2, tag3, remove);
                if (se == null)
                {
                    se = FindEventInCollection(_peaceEventDatabase, tag1, tag2, tag3, remove);
                    if (se == null)
                    {
                        se = FindEventInCollection(_postExpeditionEventDatabase, tag1, tag2, tag3, remove);
                        if (se == null)
                        {
                            se = FindEventInCollection(_absenceEventDatabase, tag1, tag2, tag3, remove);
                        }
                    }
                }
            }
        }
        return se;
    }

    public SurvivalEvent FindScheduledEvent(string name)
    {
        // Searches only the scheduled list, which holds events that FindEvent already took out of
        // their databases.
        for (int i = 0; i < _scheduledEvents.Count; i++)
        {
            if (_scheduledEvents[i].Name == name)
            {
                return _scheduledEvents[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search order as the tag version. It also stamps the event with its source database
    /// type.
    /// </summary>
    public SurvivalEvent FindEvent(string name, bool remove = false)
    {
        SurvivalEvent se = null;

        se = FindEventInCollection(_customEvents, EEventDatabaseType.CUSTOM, name, remove);
        if (se == null)
        {
            se = FindEventInCollection(_storyEventDatabase, EEventDatabaseType.STORY, name, remove);
            if (se == null)
            {
                se = FindEventInCollection(_decisionEventDatabase, EEventDatabaseType.REGULAR, name, remove);
                if (se == null)
                {
                    se = FindEventInCollection(_peaceEventDatabase, EEventDatabaseType.PEACE, name, remove);
                    if (se == null)
                    {
                        se = FindEventInCollection(_postExpeditionEventDatabase, EEventDatabaseType.POST_EXPEDITIONS, name, remove);
                        if (se == null)
                        {
                            se = FindEventInCollection(_absenceEventDatabase, EEventDatabaseType.ABSENCE, name, remove);
                        }
                    }
                }
            }
        }

        return se;
    }

    public bool ScheduleEvent(SurvivalEvent e, int day = -1)
    {
        // A null event is rejected and nothing is added. The same instance can be added more than
        // once.
        if (e != null)
        {
            _scheduledEvents.Add(e);
            // A negative day means now: a recurring event is set to the current day plus its
            // recurrence, and a one-off event is set to the current day.
            if (day < 0)
            {
                int currentDay = this.SurvivalControl.Data.DaysSurvived;
                if (e.IsRecurring())
                {
                    e.NextOcurrenceDay = currentDay + e.Recurrence;
                }
                else
                {
                    e.NextOcurrenceDay = currentDay;
                }
            }
            else
            {
                e.NextOcurrenceDay = day;
            }
            return true;
        }
        return false;
    }

    public bool DescheduleEvent(string name)
    {
        // Removes only the first entry with that name.
        for (int i = 0; i < _scheduledEvents.Count; i++)
        {
            if (_scheduledEvents[i].Name == name)
            {
                _scheduledEvents.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    public bool ScheduleEvent(string name, int day = -1)
    {
        if (!string.IsNullOrEmpty(name))
        {
            // Looks the event up with removal, so the scheduled instance leaves its database.
            return ScheduleEvent(FindEvent(name, true), day);
        }
        return false;
    }

    public bool ScheduleEvent(string name, int day = -1, int priority = -1)
    {
        if (!string.IsNullOrEmpty(name))
        {
            // The priority is stored on the event before scheduling. A name that is not found
            // still reaches ScheduleEvent(null), which returns false.
            SurvivalEvent e = FindEvent(name, true);
            if (e != null)
            {
                e.SetPriority(priority);
            }
            return ScheduleEvent(e, day);
        }
        return false;
    }

    public void SetEvent(SurvivalEvent e)
    {
        if (e != null)
        {
            // Every event is initialized each time it becomes the current event.
            e.Initialize();
        }
        // A null event keeps the previous _currentEvent. A forced-expedition event becomes
        // current. Both open the expedition panel.
        if (e == null || (e != null && e.ForceExpedition))
        {
            _survivalEventType = ESurvivalEventType.EXPEDITION_EVENT;
            if (e != null)
            { 
                _currentEvent = e;
            }
            this.SurvivalControl.TheSurvivalGUI.ShowEventExpeditionPanel(true);
        }
        else
        {
            _currentEvent = e;
            // Yes/no events open the decision panel. An event with no items, or one already marked
            // as peace by the caller, stays a peace event with no panel. Anything else is an item
            // event with its item panel filled in.
            if (e.YesAndNoDecision)
            {
                _survivalEventType = ESurvivalEventType.YES_NO_EVENT;
                this.SurvivalControl.TheSurvivalGUI.ShowEventYesNoDecisionPanel(true);
            }
            else if (_survivalEventType == ESurvivalEventType.PEACE_EVENT || e.ItemCount == 0)
            {
                _survivalEventType = ESurvivalEventType.PEACE_EVENT;
            }
            else
            {
                _survivalEventType = ESurvivalEventType.ITEM_EVENT;
                this.SurvivalControl.TheSurvivalGUI.PopulateEventItemPanel(e);
                this.SurvivalControl.TheSurvivalGUI.ShowEventItemDecisionPanel(true);
            }
        }
    }

    /// <summary>
    /// For each event waiting on delayed effects, finds its latest recorded day and works out the
    /// delay as days survived minus that day. It runs the effects or drops the event once they are
    /// finished, and returns how many effects ran.
    /// </summary>
    public int ExecuteDelayedEffectEvents()
    {
        int executedEffects = 0;
        for (int i = 0; i < _delayedEffectEvents.Count; i++)
        {
            SurvivalEvent ev = _delayedEffectEvents[i];
            int day = -1;
            // Searches from the newest record back, so a repeated event counts from its latest
            // run. For example, a run on day 4 seen on day 7 gives a delay of 3.
            for (int j = _pastEvents.Count - 1; j >= 0; j--)
            {
                if (_pastEvents[j].Event != null && _pastEvents[j].Event.Name == ev.Name)
                {
                    day = _pastEvents[j].Day;
                    break;
                }
            }
            // An event with no recorded run is neither executed nor removed, and stays in the
            // list.
            if (day >= 0)
            {
                int delay = GameSessionData.Instance.DaysSurvived - day;
                if (ev.CanStillExecuteDelayed(delay))
                {
                    executedEffects += ev.ExecuteDelayed(delay, false);
                }
                else
                {
                    _delayedEffectEvents.RemoveAt(i);
                    // Stepping back after the removal keeps the loop from skipping the next event.
                    i--;
                }
            }
        }
        return executedEffects;
    }

    /// <summary>
    /// Works out success, records the event, runs its effects and queues delayed effects. It
    /// returns the number of effects the event reports. postRun does nothing in this body. A null
    /// event gives 0.
    /// </summary>
    public int ExecuteEvent(SurvivalEvent e, int currentDay, bool postRun = false, bool useDescriptionIfEffects = false, bool protection = false, bool forceInitialize = false)
    {
        if (e != null)
        {
            if (forceInitialize)
            {
                e.Initialize();
            }
            bool lastUsedUpAnItemForQuest = false;
            bool success = false;
            int itemsRec = e.ItemCount;
            // items count is 0, need to check
            if (itemsRec == 0)
            {
                // if a yes or no event, is it a yes?
                if (e.YesAndNoDecision)
                {
                    // Each answered yes/no event also updates the conclusion tallies and this
                    // manager's counters.
                    success = _lastDecisionYes == EYesAndNoDecision.YES;
                    if (success)
                    {
                        GameSessionData.Instance.Conclusion.AddYesCount(1);
                        _yesDecisions++;
                    }
                    else
                    {
                        GameSessionData.Instance.Conclusion.AddNoCount(1);
                        _noDecisions++;
                    }
                }
                else if (e.ForceExpedition)
                {
                    // A forced-expedition event succeeds only if someone is actually out on an
                    // expedition.
                    success = _currentExpeditionChar != null;
                }
                else
                {
                    success = true;
                }
                // Events without items clear the last-used item state, so it does not carry over
                // to another event.
                _lastItemUsedFood = false;
                _lastItemUsedWater = false;
                _lastItemUsed = null;
            }
            else
            {
                // items count is greater than 0, with single or no item (the event counts journal entry should be 0 or 1)
                if (_lastItemUsed == null && !_lastItemUsedFood && !_lastItemUsedWater)
                {
                    // no item used
                    success = false;
                    // With no item chosen the event fails. If RemoveUnusedItems is set, each
                    // listed item that is still available is used up and logged as removed.
                    if (e.RemoveUnusedItems)
                    {
                        for (int i = 0; i < itemsRec; i++)
                        {
                            string itemName = e.GetItem(i);
                            if (this.SurvivalControl.Data.UseAvailableItem(itemName))
                            {
                                AddRemovedItem(this.SurvivalControl.TheItemManager.GetItemTemplate(itemName)); 
                                lastUsedUpAnItemForQuest = true;
                            }
                        }
                    }
                }
                else
                {
                    if (_lastItemUsed != null)
                    {
                        // item used has been recorded
                        for (int i = 0; i < itemsRec; i++)
                        {
                            // The chosen item gives success when the event lists it. Other listed
                            // items are used up only under RemoveUnusedItems.
                            if (e.GetItem(i) == _lastItemUsed.SurvivalName)
                            {
                                success = true;
                                if (e.RemoveUsedItem)
                                {
                                    AddRemovedItem(this.SurvivalControl.TheItemManager.GetItemTemplate(_lastItemUsed.SurvivalName));
                                    this.SurvivalControl.Data.UseAvailableItem(_lastItemUsed.SurvivalName, e.DamageUsedItem);
                                    lastUsedUpAnItemForQuest = true;
                                }
                            }
                            else if (e.RemoveUnusedItems)
                            {
                                if (this.SurvivalControl.Data.UseAvailableItem(e.GetItem(i)))
                                {
                                    AddRemovedItem(this.SurvivalControl.TheItemManager.GetItemTemplate(e.GetItem(i)));
                                    lastUsedUpAnItemForQuest = true;
                                }
                            }
                        }
                    }
                    // Food or water choices count as success. They subtract the event's requested
                    // amount from the running change totals.
                    if (_lastItemUsedFood)
                    {
                        success = true;
                        _foodChange -= e.GetItemCount("food");
                        lastUsedUpAnItemForQuest = true;
                    }
                    if (_lastItemUsedWater)
                    {
                        success = true;
                        _waterChange -= e.GetItemCount("water");
                        lastUsedUpAnItemForQuest = true;
                    }
                }
            }
            // OnDayStart, OnDayEnd and Startup are left out of the history.
            if (ShouldEventBeRecorded(e))
            {
                _pastEvents.Add(new PastEvent(e, success, currentDay, e.RemoveAfterUse));
            }
            // The success result, item name and food/water choices go to the event itself, which
            // applies its outcome.
            int executedEffects = e.Execute(success, _lastItemUsed == null ? null : _lastItemUsed.SurvivalName, _lastItemUsedFood, _lastItemUsedWater, lastUsedUpAnItemForQuest, useDescriptionIfEffects, protection);
            e.PostExecute(_lastItemUsed == null ? null : _lastItemUsed.SurvivalName);
            // Queued here so that ExecuteDelayedEffectEvents can time it against its PastEvent
            // record.
            if (e.HasDelayedEffects())
            {
                _delayedEffectEvents.Add(e);
            }
            return executedEffects;
        }
        return 0;
    }

    private bool ShouldEventBeRecorded(SurvivalEvent e)
    {
        if (e.Name == "Startup" || e.Name == "OnDayStart" || e.Name == "OnDayEnd")
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs the current event and then clears it, so the next day begins without one.
    /// </summary>
    public void ExecuteEvent(int currentDay, bool postRun = false, bool useDescriptionIfEffects = false)
    {
        ExecuteEvent(_currentEvent, currentDay, postRun, useDescriptionIfEffects);
        _currentEvent = null;
    }

    /// <summary>
    /// value is not used. Any recorded run with the name counts.
    /// </summary>
    public bool WasEventRun(string name, int value = 0)
    {
        for (int i = 0; i < _pastEvents.Count; i++)
        {
            if (_pastEvents[i] != null)
            {
                if (_pastEvents[i].Event != null)
                {
                    if (_pastEvents[i].Event.Name == name)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public bool WasEventSuccessful(string name)
    {
        // Returns the success of the oldest run with that name, or false if it never ran.
        for (int i = 0; i < _pastEvents.Count; i++)
        {
            if (_pastEvents[i] != null)
            {
                if (_pastEvents[i].Event != null)
                {
                    if (_pastEvents[i].Event.Name == name)
                    {
                        return _pastEvents[i].Success;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false if the event appears among the newest prevEventsTested + 1 records. With 10
    /// records and the default 3, indices 9 down to 6 are checked.
    /// </summary>
    private bool TestPreviousEvents(int prevEventsTested, SurvivalEvent e)
    {
        int lastIndex = _pastEvents.Count - 1;
        int minIndex = lastIndex - prevEventsTested;
        for (int i = lastIndex; i >= 0 && i >= minIndex; i--)
        {
            if (_pastEvents[i] != null)
            {
                if (_pastEvents[i].Event != null)
                {
                    if (e.Name == _pastEvents[i].Event.Name)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    public SurvivalEvent SelectNextEventByName(List<SurvivalEvent> events, string eventId)
    {
        // Exact name match, no condition test and no removal.
        if (events != null && events.Count > 0)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].Name == eventId)
                {
                    return events[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Starts at a random index and walks forward with wrap-around, trying each event at most once.
    /// It returns the first one that is not among the recent history, passes its test if asked,
    /// lists itemRequired if one is given, and can be chosen at random. For example, with 4 events
    /// and a start at 2, the order is 2, 3, 0, 1.
    /// </summary>
    public SurvivalEvent SelectNextEvent(List<SurvivalEvent> events, bool conditionCheck, Item itemRequired = null, int prevEventsTested = 3)
    {
        // With no history yet, the repeat check is skipped.
        bool checkPreviousEvents = true;

        if (_pastEvents.Count == 0)
        {
            // No previous events to check against
            checkPreviousEvents = false;
        }

        if (events != null && events.Count > 0)
        {
            int wrapArounds = 0;
            int currentDay = this.SurvivalControl.Data.DaysSurvived;
            int eventsTried = 0;
            bool selected = false;
            int ridx = UnityEngine.Random.Range(0, events.Count);
            while (!selected)
            {
                bool itemRequirementMet = (itemRequired == null);
                if (!itemRequirementMet)
                {
                    for (int j = 0; j < events[ridx].ItemCount; j++)
                    {
                        if (events[ridx].GetItem(j) == itemRequired.SurvivalName)
                        {
                            itemRequirementMet = true;
                            break;
                        }
                    }
                }
                if ((checkPreviousEvents && TestPreviousEvents(prevEventsTested, events[ridx])) || !checkPreviousEvents)
                {
                    if (!conditionCheck || events[ridx].Test(events[ridx], null, currentDay))
                    {
                        if (itemRequirementMet && events[ridx].CanBeRandomlyChosen)
                        {
                            SurvivalEvent e = events[ridx];
                            if (e.RemoveAfterUse)
                            {
                                // One-off events are removed here, so they can be picked only
                                // once.
                                events.RemoveAt(ridx);
                            }
                            return e;
                        }
                    }
                }
                ridx++;
                eventsTried++;

                // Stops after every event has been tried once and returns null.
                if (eventsTried >= events.Count)
                {
                    // No attempt succeeded, don't check it anymore!
                    break;
                }

                if (ridx >= events.Count)
                {
                    ridx = 0;
                    wrapArounds++;
                    if (wrapArounds > 1)
                    {
                        break;
                    }
                }
            }
        }
        return null;
    }

    private PastEvent GetLastEvent()
    {
        if (_pastEvents.Count > 0)
        {
            return _pastEvents[_pastEvents.Count - 1];
        }
        return null;
    }

    public string[] GetScheduledEventsList()
    {
        // Returns null, not an empty array, when nothing is scheduled. The other name-list methods
        // behave the same way.
        if (_scheduledEvents.Count > 0)
        {
            string[] eventsData = new string[_scheduledEvents.Count];
            for (int i = 0; i < _scheduledEvents.Count; i++)
            {
                eventsData[i] = _scheduledEvents[i].Name;
            }
            return eventsData;
        }
        return null;
    }

    public string[] GetStoryEventsList()
    {
        if (_storyEventDatabase.Count > 0)
        {
            string[] eventsData = new string[_storyEventDatabase.Count];
            for (int i = 0; i < _storyEventDatabase.Count; i++)
            {
                eventsData[i] = _storyEventDatabase[i].Name;
            }
            return eventsData;
        }
        return null;
    }

    public string[] GetDecisionEventsList()
    {
        if (_decisionEventDatabase.Count > 0)
        {
            string[] eventsData = new string[_decisionEventDatabase.Count];
            for (int i = 0; i < _decisionEventDatabase.Count; i++)
            {
                eventsData[i] = _decisionEventDatabase[i].Name;
            }
            return eventsData;
        }
        return null;
    }

    public string[] GetPeaceEventsList()
    {
        if (_peaceEventDatabase.Count > 0)
        {
            string[] eventsData = new string[_peaceEventDatabase.Count];
            for (int i = 0; i < _peaceEventDatabase.Count; i++)
            {
                eventsData[i] = _peaceEventDatabase[i].Name;
            }
            return eventsData;
        }
        return null;
    }

    /// <summary>
    /// Clears the per-day item and ration change tallies together.
    /// </summary>
    public void ResetAddedAndRemoved()
    {
        ClearAddedItems();
        ClearRemovedItems();
        _waterChange = 0f;
        _foodChange = 0f;
    }

    public void AddAddedItem(Item item)
    {
        _addedItems.Add(item);
    }

    public void ClearAddedItems()
    {
        _addedItems.Clear();
    }

    public void AddFoodChange(float delta)
    {
        _foodChange += delta;
    }

    public void AddWaterChange(float delta)
    {
        _waterChange += delta;
    }

    public void AddRemovedItem(Item item)
    {
        _removedItems.Add(item);
    }

    public void ClearRemovedItems()
    {
        _removedItems.Clear();
    }

    public string GetIntroInfo(List<string> parameters, bool localized = true)
    {
        return GetParametrisedJournalEntry(parameters, _introTexts, null, null, localized);
    }

    /// <summary>
    /// Adds outro text built from Conclusion.Parameters plus tags for lateness, death, goal result,
    /// countdown and game type. The outro is skipped when the Absence flag is set. After day 1 it
    /// records a closing short story and writes every recorded story to the journal in
    /// chronological order.
    /// </summary>
    public void GenerateOutroInfo()
    {
        List<string> parameters = GameSessionData.Instance.Conclusion.Parameters;
        // A missing Absence flag reads as false, so the outro is written.
        bool absence = this.GetFlag<bool>("Absence");
        if (!absence)
        {
            if (!this.SurvivalControl.Data.GotToBunker)
            {
                parameters.Add("late");
            }
            else if (this.SurvivalControl.TheCharacterManager.AreControlCharsDeadOrGone(true))
            {
                parameters.Add("dead");
            }
            if (GoalAchieved)
            {
                parameters.Add("goal");
                if (WasEventSuccessful("RescueTime"))
                {
                    parameters.Add("army");
                }
                else if (WasEventSuccessful("RebuildEnd"))
                {
                    parameters.Add("rebuild");
                }
            }
            else if (GoalFailed)
            {
                parameters.Add("nogoal");
                // The countdown tag is added only when the goal failed with the countdown active
                // and at zero or below.
                if (EndCountdownActive && EndCountdown <= 0)
                {
                    parameters.Add("countdown");
                }
            }

            if (GameSessionData.Instance.Setup.GameType == EGameType.TUTORIAL)
            {
                parameters.Add("tutorial");
            }
            else if (GameSessionData.Instance.Setup.GameType == EGameType.SCAVENGE)
            {
                parameters.Add("scavenge");
            }
            string entry = GetParametrisedJournalEntry(parameters, _outroTexts, null, null, true);
            this.SurvivalControl.TheSurvivalGUI.AddTextEntry(entry, EJournalTextEntryType.OUTRO_TEXT, 2, 0, false);
        }
        // The short story uses the parameters above. Its fallback text is still a key when passed
        // to RecordStory, and GetStoryRecordText later localizes it.
        if (this.SurvivalControl.Data.DaysSurvived > 1)
        {
            string shortDescription = GetParametrisedShortStoryEntry(parameters);
            if (string.IsNullOrEmpty(shortDescription))
            {
                shortDescription = Settings.Data.LocalizationManager.GetValue("srv_short_the_end");
            }
            RecordStory(shortDescription, this.SurvivalControl.Data.DaysSurvived, 100);
            // Clears the shared Conclusion parameter list after its last use in this method.
            parameters.Clear();
            TextEntry[] stories = GetRecordedStory(-1, false, true);
            // The days-survived template is filled through string.Format with DaysSurvivedStr as
            // argument 0.
            string finalTime = string.Format(GetParametrisedJournalEntry(null, _outroTexts, "dayssurvived", null, true),
                                    this.SurvivalControl.Data.DaysSurvivedStr);
            this.SurvivalControl.TheSurvivalGUI.AddTextEntry(finalTime, EJournalTextEntryType.STORY_RECORD, 2, 0, false);
            string separator = Settings.Data.LocalizationManager.GetValue("srv_story_sep");
            for (int i = 0; i < stories.Length; i++)
            {
                if (!string.IsNullOrEmpty(stories[i].Text))
                {
                    // Get formatted time
                    string storyTime = string.Format(Settings.Data.LocalizationManager.GetValue("srv_day"), GetStoryRecordDay(stories[i]));
                    // Get entry
                    string storyText = GetStoryRecordText(stories[i], true);
                    // Concatenate
                    string totalText = string.Format("{0}{1}{2}", storyTime, separator, storyText);
                    // Create text entry
                    this.SurvivalControl.TheSurvivalGUI.AddTextEntry(totalText, EJournalTextEntryType.STORY_RECORD, 1, 0, false);
                }
            }
        }
    }

    /// <summary>
    /// Builds parameters from the character's expedition status and looks up matching expedition
    /// text. An unknown name gives an empty string.
    /// </summary>
    public string GetExpeditionInfoCharacter(string characterName)
    {
        Character c = this.SurvivalControl.TheCharacterManager.GetCharacter(characterName);
        if (c != null)
        {
            List<string> parameters = new List<string>();
            c.GenerateStatusConfigurationExpedition(parameters);
            return GetParametrisedJournalEntry(parameters, _expeditionTexts, null, null);
        }
        return string.Empty;
    }

    public string GetExpeditionInfo(int day)
    {
        // Raiders text wins when the countdown is over and no protection is left. Otherwise
        // fallout text is used while the day is within fallout, and no-danger text after that.
        if (IsCountdownUp() && !CanUseProtection())
        {
            return GetParametrisedJournalEntry(null, _expeditionTexts, null, _raidersExpeditionParams);
        }
        else if (IsFallout(day))
        {
            return GetParametrisedJournalEntry(null, _expeditionTexts, null, _falloutExpeditionParams);
        }
        return GetParametrisedJournalEntry(null, _expeditionTexts, null, _noDangerExpeditionParams);
    }

    public string GetExpeditionInfo(string[] parameters, bool localized = true)
    {
        return GetParametrisedJournalEntry(null, _expeditionTexts, null, parameters, localized);
    }

    /// <summary>
    /// Adds a centred icon and the character's expedition status text as markup. The parameters
    /// list is cleared and reused. Unknown characters add nothing.
    /// </summary>
    private void GetCharacterExpeditionStatus(string charName, string icon, StringBuilder sb, List<string> parameters)
    {
        Character c = this.SurvivalControl.TheCharacterManager.GetCharacter(charName);
        if (c != null)
        {
            sb.AppendFormat("<p align=\"center\"><img color=\"white\" src=\"{0}\" height=\"40\">", icon);
            sb.Append("<br>");
            parameters.Clear();
            c.GenerateStatusConfigurationExpedition(parameters);
            sb.Append(GetParametrisedJournalEntry(parameters, _expeditionTexts, null, null));
            sb.Append("</p>");
        }
    }

    public string GetStatusInfo(string[] parameters, bool localized = true)
    {
        return GetParametrisedJournalEntry(null, _statusTexts, null, parameters, localized);
    }

    public string GetExpeditionEndInfo(string[] parameters, bool localized = true)
    {
        return GetParametrisedJournalEntry(null, _eventTexts, null, parameters, localized);
    }

    public string GetStatusInfo(string param, bool localized = true)
    {
        return GetParametrisedJournalEntry(null, _statusTexts, param, null, localized);
    }

    public string GetStatusInfo(List<string> parameters, bool localized = true)
    {
        return GetParametrisedJournalEntry(parameters, _statusTexts, null, null, localized);
    }

    public void GetRationInfo(StringBuilder sb)
    {
        RationManager rm = this.SurvivalControl.TheRationManager;
        // Zero food or water, checked with float tolerance, gives the "no" text. Below 3 gives the
        // "low" text. Each family member who is very hungry adds a line, and "full" is written
        // only if none are.
        if (UnityEngine.Mathf.Approximately(rm.Food, 0.0f))
        {
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, "nofood", null, true));
        }
        else if (rm.Food < 3)
        {
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, "lowfood", null, true));
        }
        if (UnityEngine.Mathf.Approximately(rm.Water, 0.0f))
        {
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, "nowater", null, true));
        }
        else if (rm.Water < 3)
        {
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, "lowwater", null, true));
        }
        CharacterManager cm = this.SurvivalControl.TheCharacterManager;
        bool good = true;
        Character dad = cm.GetCharacter("dad");
        if (dad != null && dad.IsVeryHungry())
        {
            good = false;
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, null, _dadHungryParams, true));
        }
        Character mom = cm.GetCharacter("mom");
        if (mom != null && mom.IsVeryHungry())
        {
            good = false;
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, null, _momHungryParams, true));
        }
        Character dau = cm.GetCharacter("daughter");
        if (dau != null && dau.IsVeryHungry())
        {
            good = false;
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, null, _daughterHungryParams, true));
        }
        Character son = cm.GetCharacter("son");
        if (son != null && son.IsVeryHungry())
        {
            good = false;
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, null, _sonHungryParams, true));
        }
        if (good)
        {
            sb.AppendLine(GetParametrisedJournalEntry(null, _rationTexts, "full", null, true));
        }
    }

    public void GetEventInfo(StringBuilder sb)
    {
        // A null current event here means an expedition day, which gets the generic expedition
        // text.
        if (_currentEvent == null)
        {
            sb.AppendLine(GetParametrisedJournalEntry(null, _eventTexts, "expedition", null, true));
        }
        else
        {
            sb.AppendLine(_currentEvent.GetRandomDescription(true));
        }
    }

    /// <summary>
    /// Short story entries are returned without localization.
    /// </summary>
    public string GetParametrisedShortStoryEntry(string[] parameters)
    {
        return GetParametrisedJournalEntry(null, _shortTexts, null, parameters, false);
    }

    public string GetParametrisedShortStoryEntry(List<string> parameters)
    {
        return GetParametrisedJournalEntry(parameters, _shortTexts, null, null, false);
    }

    /// <summary>
    /// Passes the lookup to the text collection. A null collection gives an empty string.
    /// </summary>
    public string GetParametrisedJournalEntry(List<string> modParameters, TextCollection entries, string singleParam = null, string[] constParams = null, bool localized = true)
    {
        if (entries != null)
        {
            return entries.GetParametrisedEntry(modParameters, singleParam, constParams, localized);
        }
        return string.Empty;
    }

    public void ChangeProtection(int delta)
    {
        _eventProtection += delta;
        // Clamped after adding, so the value stays between 0 and 99 whatever the delta.
        _eventProtection = Mathf.Clamp(_eventProtection, 0, 99);
    }

    public bool CanUseProtection()
    {
        return _eventProtection > 0;
    }

    /// <summary>
    /// Returns true if any protection is left. The point is spent only when consume is true.
    /// </summary>
    public bool UseProtection(bool consume = true)
    {
        if (CanUseProtection())
        {
            if (consume)
            {
                _eventProtection--;
            }
            return true;
        }
        return false;
    }

    public void ResetCurrentProtectorItem()
    {
        _currentProtectorItem = string.Empty;
    }

    public bool IsProtectorItemActive()
    {
        return !string.IsNullOrEmpty(_currentProtectorItem);
    }

    public bool IsFallout(int day)
    {
        // The end day itself still counts as fallout.
        return day <= FalloutEndDay;
    }

    public void SetFlag<T>(string name, T val)
    {
        // Replaces the value of an existing key, whatever its old type was.
        if (_eventFlags.ContainsKey(name))
        {
            _eventFlags[name] = val;
            return;
        }
        _eventFlags.Add(name, val);
    }

    public T GetFlag<T>(string name)
    {
        if (_eventFlags.ContainsKey(name))
        {
            // The stored value is cast directly. Reading with a type other than the stored one
            // throws InvalidCastException.
            return (T)_eventFlags[name];
        }
        return default(T);
    }

    public void IncrementFlag(string name)
    {
        if (!_eventFlags.ContainsKey(name))
        {
            // A missing flag starts at 0, so the first increment gives 1 and the first decrement
            // gives -1. A non-int flag is left as it is.
            SetFlag(name, 0);
        }
        if (_eventFlags[name] is int)
        {
            int val = (int)_eventFlags[name];
            _eventFlags[name] = ++val;
        }
    }

    public void DecrementFlag(string name)
    {
        if (!_eventFlags.ContainsKey(name))
        {
            SetFlag(name, 0);
        }
        if (_eventFlags[name] is int)
        {
            int val = (int)_eventFlags[name];
            _eventFlags[name] = --val;
        }
    }

    public int YesDecisions
    {
        get { return _yesDecisions; }
    }

    public int NoDecisions
    {
        get { return _noDecisions; }
    }

    public string NextExpeditionReturnMsg
    {
        get { return _nextExpeditionReturnMsg; }
        set { _nextExpeditionReturnMsg = value; }
    }

    public string NextExpeditionStartMsg
    {
        get { return _nextExpeditionStartMsg; }
        set { _nextExpeditionStartMsg = value; }
    }

    public int NextExpeditionReturnChanceBonus
    {
        get { return _nextExpeditionReturnChanceBonus; }
        set { _nextExpeditionReturnChanceBonus = value; }
    }

    public int ExpeditionEnergyDropMin
    {
        get { return _expeditionEnergyDropMin; }
    }

    public int ExpeditionEnergyDropMax
    {
        get { return _expeditionEnergyDropMax; }
    }

    public bool ExpeditionRunning
    {
        get { return _currentExpeditionChar != null; }
    }

    public int ChanceToGetSickOnFallout
    {
        get { return _chanceToGetSickOnFallout; }
    }

    public int ChanceToGetSickAfterFallout
    {
        get { return _chanceToGetSickAfterFallout; }
    }

    public int FalloutEndDay
    {
        get { return _falloutEndDay; }
    }

    public int ChanceToBreakExpeditionInventory
    {
        get { return _chanceToBreakExpeditionInventory; }
    }

    public ESurvivalEventType SurvivalEventType
    {
        get { return _survivalEventType; }
    }

    public EYesAndNoDecision LastDecisionYes
    {
        get { return _lastDecisionYes; }
        set
        {
            // Asks for the next button only when an answer is first given after NONE, not when an
            // answer changes.
            if (_lastDecisionYes == EYesAndNoDecision.NONE && value != EYesAndNoDecision.NONE)
            {
                this.SurvivalControl.InvokeShowNextButton();
            }
            _lastDecisionYes = value;
        }
    }

    public Character LastExpeditionChar
    {
        get { return _lastExpeditionChar; }
        set { _lastExpeditionChar = value; }
    }

    public Character PrevExpeditionChar
    {
        get { return _prevExpeditionChar; }
        set { _prevExpeditionChar = value; }
    }

    public Character CurrentExpeditionChar
    {
        get { return _currentExpeditionChar; }
        set { _currentExpeditionChar = value; }
    }

    public Item LastItemUsed
    {
        get { return _lastItemUsed; }
        set { _lastItemUsed = value; }
    }

    public bool LastItemUsedFood
    {
        get { return _lastItemUsedFood; }
        set { _lastItemUsedFood = value; }
    }

    public bool LastItemUsedWater
    {
        get { return _lastItemUsedWater; }
        set { _lastItemUsedWater = value; }
    }

    public SurvivalEvent CurrentEvent
    {
        get { return _currentEvent; }
    }

    public int MinExpeditionTime
    {
        get { return _minExpeditionTime; }
    }

    public int MaxExpeditionTime
    {
        get { return _maxExpeditionTime; }
    }

    public bool GoalAchieved
    {
        get { return _goalAchieved; }
        // Set directly, without the checks in AchieveGoal.
        set { _goalAchieved = value; }
    }

    public bool GoalFailed
    {
        get { return _goalFailed; }
    }

    public bool EndCountdownActive
    {
        get { return _endCountdownActive; }
    }

    public int EndCountdown
    {
        get { return _endCountdownVal; }
    }

    public List<Item> AddedItems
    {
        get { return _addedItems; }
    }

    public List<Item> RemovedItems
    {
        get { return _removedItems; }
    }

    public float FoodChange
    {
        get { return _foodChange; }
    }

    public float WaterChange
    {
        get { return _waterChange; }
    }

    public List<SurvivalEvent> StoryEventDatabase
    {
        get { return _storyEventDatabase; }
    }

    public List<SurvivalEvent> DecisionEventDatabase
    {
        get { return _decisionEventDatabase; }
    }

    public List<SurvivalEvent> PostExpeditionEventDatabase
    {
        get { return _postExpeditionEventDatabase; }
    }

    public List<SurvivalEvent> PeaceEventDatabase
    {
        get { return _peaceEventDatabase; }
    }

    public List<SurvivalEvent> AbsenceEventDatabase
    {
        get { return _absenceEventDatabase; }
    }

    public List<SurvivalEvent> CustomEvents
    {
        get { return _customEvents; }
    }

    public List<PastEvent> PastEvents
    {
        get { return _pastEvents; }
    }

    public EGameResolution Resolution
    {
        get
        {
            return _resolution;
        }
        set
        {
            _resolution = value;
        }
    }

    public bool AbsenceFail
    {
        get
        {
            return _absenceFail;
        }
        set
        {
            _absenceFail = value;
        }
    }

    public int PastEventCount
    {
        get
        {
            return _pastEvents.Count;
        }
    }

    public int RecordedStoryEvents
    {
        get
        {
            return _recordedStoriesToReport;
        }
    }

    public string CurrentProtectorItem
    {
        get { return _currentProtectorItem; }
        set { _currentProtectorItem = value; }
    }

    public string[] ExpeditionChanceIncreasers
    {
        get { return _expeditionChanceIncreasers; }
    }

    public int ExpeditionChanceIncrease
    {
        get { return _expeditionChanceIncrease; }
    }

    public bool ForceReturnFromExpedition
    {
        get { return _forceReturnFromExpedition; }
        set { _forceReturnFromExpedition = value; }
    }

    /// <summary>
    /// One saved entry of event history: the event, whether it succeeded, its day, and whether it
    /// was removed from its database.
    /// </summary>
    public class PastEvent : ISaveable
    {
        /// <summary>
        /// Static cache shared by all entries, cleared when the controller is destroyed.
        /// </summary>
        private static SurvivalControl _survivalControl = null;
        private SurvivalEvent _event;
        private bool _success;
        private int _day;
        private bool _deleted;

        public PastEvent()
        {
        }

        public PastEvent(SurvivalEvent survivalEvent, bool success, int day, bool deleted)
        {
            _event = survivalEvent;
            _success = success;
            _day = day;
            // deleted holds the event's RemoveAfterUse value at execution time, and loading uses
            // it to decide whether to remove the event again.
            _deleted = deleted;
        }

        private static SurvivalControl SurvivalControl
        {
            get
            {
                if (!_survivalControl)
                {
                    _survivalControl = GlobalTools.GetController<SurvivalControl>();
                    if (_survivalControl)
                    {
                        _survivalControl.onDestroy += () => { _survivalControl = null; }; 
                    }
                }
                return _survivalControl;
            }
        }

        public SurvivalEvent Event
        {
            get { return _event; }
            set { _event = value; }
        }

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }

        public int Day
        {
            get { return _day; }
            set { _day = value; }
        }

        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }

        public void SaveGame(BinaryFormatter bf, FileStream file)
        {
            // Only the event name is stored. A null event is saved as an empty string.
            bf.Serialize(file, _event == null ? string.Empty : _event.Name);
            bf.Serialize(file, _success);
            bf.Serialize(file, _day);
            bf.Serialize(file, _deleted);
        }

        /// <summary>
        /// Reads in the order SaveGame wrote. The event is looked up with removal when it was a
        /// one-off. If it is not in any database, the scheduled list is searched next, since
        /// scheduled events were already taken out.
        /// </summary>
        public void LoadGame(BinaryFormatter bf, FileStream file)
        {
            string name = bf.Deserialize(file) as string;
            _success = (bool)bf.Deserialize(file);
            _day = (int)bf.Deserialize(file);
            _deleted = (bool)bf.Deserialize(file);
            EventManager evManager = SurvivalControl.TheEventManager;
            _event = evManager.FindEvent(name, _deleted);
            if (_event == null)
            {
                // If neither search finds the name, _event stays null. History queries skip
                // entries whose event is null.
                _event = evManager.FindScheduledEvent(name);
            }
        }
    }
}
