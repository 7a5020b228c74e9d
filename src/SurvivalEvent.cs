/*
 * Holds one authored game event as a ScriptableObject: its day window, recurrence, tags,
 * conditions, text pools, and the pre, post, success, fail and delayed effect lists. Before use,
 * PreInitialize or Initialize copies the description and item lists into runtime lists and builds
 * a per-item count table; Initialize also resets delayed effects and runs initializers on this
 * event first. Test decides whether the event may fire on a day, and the Execute methods run
 * whichever effects pass their own tests. Each executed effect goes through
 * ProcessExecutionOutput, which writes journal text and supply icons through the controller's GUI
 * and clears the event manager's pending added/removed item lists.
 */
using UnityEngine;
using System.Collections.Generic;
using Settings;
using System;
using System.Linq;

[System.Serializable]
public class SurvivalEvent: ScriptableObject {

    /// <summary>
    /// Sizes the _tags array; TestTag scans every slot up to this length.
    /// </summary>
    private const int MAX_TAGS = 3;

    // pubblic settings
    [SerializeField]
    private string _name = string.Empty;

    /// <summary>
    /// Lower bound of the day window, inclusive in CanOccurOnDay.
    /// </summary>
    [SerializeField]
    private int _canOccurFromDay = 0;

    [SerializeField]
    private int _recurrence; // days

    [SerializeField]
    private bool _removeUsedItem = false;

    [SerializeField]
    private bool _damageUsedItem = false;

    [SerializeField]
    private bool _removeUnusedItems = false;

    [SerializeField]
    private bool _yesAndNoDecision = false;

    [SerializeField]
    private bool _canBeRandomlyChosen = true;

    [SerializeField]
    private bool _forceExpedition = false;

    [SerializeField]
    private bool _ignoreExpeditionEvent = false;

    [SerializeField]
    private bool _ignoreExpeditionRisks = false;

    [SerializeField]
    private bool _forceReturnFromExpedition = false;

    [SerializeField]
    private int _customExpeditionTime = 0;

    /// <summary>
    /// Story recording in TryToRecordGlobalStory and TryToRecordStory happens only when this is
    /// above 0.
    /// </summary>
    [SerializeField]
    private int _recordPriority = 0;

    /// <summary>
    /// Upper bound of the day window, inclusive in CanOccurOnDay and used by HasExpired.
    /// </summary>
    [SerializeField]
    private int _canOccurToDay = 99999;

    [SerializeField]
    private bool _ignoreInventoryChoice = true;

    [SerializeField]
    private string[] _tags = new string[MAX_TAGS];

    [SerializeField]
    private List<string> _globalShortSuccess = new List<string>();

    [SerializeField]
    private List<string> _globalShortFail = new List<string>();

    [SerializeField]
    private List<string> _description = new List<string>();

    [SerializeField]
    private List<string> _doodles = new List<string>();

    [SerializeField]
    private List<string> _items = new List<string>();

    [SerializeField]
    private List<EventCondition> _conditions = new List<EventCondition>();

    [SerializeField]
    private List<EventEffect> _successEffects = new List<EventEffect>();

    [SerializeField]
    private List<EventEffect> _failEffects = new List<EventEffect>();

    [SerializeField]
    private bool _removeAfterUse = true;

    [SerializeField]
    private bool _canExpire = true;

    [SerializeField]
    private List<EventEffect> _preEffects = new List<EventEffect>();

    [SerializeField]
    private List<EventEffect> _postEffects = new List<EventEffect>();

    [SerializeField]
    private List<EventEffect> _delayedEffects = new List<EventEffect>();

    [SerializeField]
    private List<EventInitializer> _eventInitializers = new List<EventInitializer>();


    // priv props
    private Dictionary<string, int> _itemsCounted = new Dictionary<string, int>();
    /// <summary>
    /// Runtime-only state, as it has no SerializeField. A value of 0 means no next day is
    /// scheduled, and CanOccurOnDay then places no restriction from it.
    /// </summary>
    private int _nextOcurrenceDay;
    private EEventDatabaseType _eventType;

    private SurvivalControl _survivalControl = null;
    /// <summary>
    /// Looks up the controller lazily and fetches it again when the cached one or its gameObject
    /// has been destroyed, since Unity's bool test on a destroyed object yields false.
    /// </summary>
    private SurvivalControl SurvivalControl {
        get {
            if (!_survivalControl
                || !_survivalControl.gameObject)
                _survivalControl = GlobalTools.GetController<SurvivalControl>();

            return _survivalControl;
        }
    }

	/// <summary>
	/// Unity calls this when the asset loads. Null lists are replaced so later loops can read Count
	/// without null checks. _conditions and _tags are not covered here.
	/// </summary>
	public void OnEnable() {
        if (_globalShortFail == null) _globalShortFail = new List<string>();
        if (_globalShortSuccess == null) _globalShortSuccess = new List<string>();
        if (_description == null) _description = new List<string>();
        if (_doodles == null) _doodles = new List<string>();
        if (_items == null) _items = new List<string>();
        if (_successEffects == null) _successEffects = new List<EventEffect>();
        if (_failEffects == null) _failEffects = new List<EventEffect>();
        if (_preEffects == null) _preEffects = new List<EventEffect>();
        if (_postEffects == null) _postEffects = new List<EventEffect>();
        if (_delayedEffects == null) _delayedEffects = new List<EventEffect>();
        if (_eventInitializers == null) _eventInitializers = new List<EventInitializer>();
    }

    // public

    /**
     * Initializes the event for use in an actual game.
     */
    public void PreInitialize()
    {
        // deep copy
        Descriptions = new List<string>(_description);
        // Items is a separate runtime list, so AddItem and initializers change it and leave the
        // serialized _items untouched.
        Items = new List<string>(_items);
        // Unlike Initialize, this skips delayed-effect setup and initializers.
        CountItems();
    }

    /**
     * Initializes the event, its delayed effects and runs its initializers.
     */
    public void Initialize()
    {
        // deep copy
        Descriptions = new List<string>(_description);
        Items = new List<string>(_items);

        // initialize all the delayed effects
        for(int i = 0; i < _delayedEffects.Count; i++) {
            // Delayed effects are initialized before initializers run, so an initializer sees them
            // already reset.
            _delayedEffects[i].Initialize();
        }

        // run all initializers
        if(_eventInitializers.Count > 0) {
            for(int i = 0; i < _eventInitializers.Count; i++) {
                // Initializers receive this event and may change it, for example its Items, before
                // the counts are built below.
                _eventInitializers[i].Run(this);
            }
        }

        // count all the items
        CountItems();
    }

    // count all occurrences of items for later use
    // (itemname, count)
    private void CountItems() {
        // Counts are built only once per instance; a second PreInitialize or Initialize, or a
        // later AddItem, leaves them unchanged. Example: Items ["rope", "rope", "knife"] gives
        // rope→2, knife→1.
        if (_itemsCounted.Count == 0) {
            for(int i = 0; i < Items.Count; i++) {
                string item = Items[i];
                if(!_itemsCounted.ContainsKey(item)) {
                    _itemsCounted.Add(item, 0);
                }
                _itemsCounted[item]++;
            }
        }
    }
    
	/////////////////////////
    // INSPECTOR RELATED
    /////////////////////////
    public void AddValue(List<string> vals)
    {
        // Inspector helper that appends an empty entry for the editor to fill.
        vals.Add(string.Empty);
    }
    public void RemoveValue(List<string> vals)
    {
        // Removes the last entry; on an empty list RemoveAt(-1) throws
        // ArgumentOutOfRangeException, as do the other last-entry removers below.
        vals.RemoveAt(vals.Count - 1);
    }
    /// <summary>
    /// Returns the new effect so the inspector can edit it right away.
    /// </summary>
    public EventEffect AddEffect(List<EventEffect> effects)
    {
        EventEffect newEffect = new EventEffect();
        effects.Add(newEffect);
        return newEffect;
    }
    public void RemoveEffect(List<EventEffect> effects)
    {
        effects.RemoveAt(effects.Count - 1);
    }
    /// <summary>
    /// Removes one specific effect by reference rather than the last one.
    /// </summary>
    public void RemoveEffect(List<EventEffect> effects, EventEffect e)
    {
        effects.Remove(e);
    }
    public void AddCondition() {
        _conditions.Add(new EventCondition());
    }
    public void RemoveCondition()
    {
        _conditions.RemoveAt(_conditions.Count - 1);
    }
    public void AddInitializer() {
        _eventInitializers.Add(new EventInitializer());
    }
    public void RemoveInitializer() {
        _eventInitializers.RemoveAt(_eventInitializers.Count - 1);
    }

    /// <summary>
    /// The int overload of Random.Range excludes its max, so the index lies in [0, Count). An empty
    /// pool for the chosen outcome returns String.Empty.
    /// </summary>
    public string GetRandomGlobalShort(bool success) {
        if (success && _globalShortSuccess.Count > 0) {
            return _globalShortSuccess[UnityEngine.Random.Range(0, _globalShortSuccess.Count)];
        } else if (!success && _globalShortFail.Count >0) {
            return _globalShortFail[UnityEngine.Random.Range(0, _globalShortFail.Count)];
        }
        return String.Empty;
    }

    public string GetRandomDescription(bool localized = true) {
        // Builds Descriptions on demand when neither initializer has run yet.
        if (Descriptions == null) Descriptions = new List<string>(_description);

        if (Descriptions.Count > 0) {
            string key = Descriptions[UnityEngine.Random.Range(0, Descriptions.Count)];
            // With localized false, the raw key is returned; ProcessExecutionOutput uses it that
            // way.
            if(localized)
                return Settings.Data.LocalizationManager.GetValue(key);
            return key;
        }

        return string.Empty;
    }

    public string GetRandomDoodle() {
        // Empty pool gives String.Empty; the pick is uniform over the list.
        if (_doodles.Count > 0) {
            return _doodles[UnityEngine.Random.Range(0, _doodles.Count)];
        }

        return String.Empty;
    }

    public string GetItem(int index) {
        // The index follows the count table's enumeration order, where each distinct item appears
        // once, so valid indexes are 0 to ItemCount-1. Out-of-range indexes return null.
        if (_itemsCounted.Count > index && index >= 0) {
            return _itemsCounted.ElementAt(index).Key;
        }

        return null;
    }

    public int GetItemCount(string item) {
        // Items absent from the table, or any item before counting has run, give 0.
        if (_itemsCounted.ContainsKey(item)) {
            return _itemsCounted[item];
        }
        return 0;
    }

    /// <summary>
    /// Checks run in a fixed order: day window, then the forced-expedition block, then conditions.
    /// Any failure returns false before later checks run.
    /// </summary>
    public bool Test(SurvivalEvent parentEvent, string itemUsed, int day) {
        bool andEval = true;
        if(!CanOccurOnDay(day))
            return false;

        // An event that forces an expedition cannot fire while an expedition is already running.
        if(_forceExpedition && SurvivalControl.TheEventManager.ExpeditionRunning) {
            return false;
        }

        // result stays null until the first condition is tested, and that condition seeds it,
        // whether or not it is exclusive. Example: exclusive A=true seeds true, then the first
        // non-exclusive B=false turns it false, and the event fails unless a later non-exclusive
        // condition is true.
        bool? result = null;
        int conditionCount = 0;
        for (int i = 0; i < _conditions.Count; i++) {
            // parentEvent and itemUsed are handed to each condition unchanged.
            bool passed = _conditions[i].Test(parentEvent, itemUsed);

            if (result == null)  // first condition we test
                result = passed;
            
            if(_conditions[i].ExclusiveCondition) {
                // Any failed exclusive condition rejects the event at once, whatever the others
                // give.
                if (passed == false)
                    return false;
            } else {
                if (conditionCount == 0) {
                    // first condition we're evaluating
                    // For the first non-exclusive condition, a false outcome sets result to false,
                    // and a true outcome keeps the earlier value.
                    result = passed == true ? result : false;
                } else {
                    // not first
                    // After that, any true non-exclusive condition makes result true. For example,
                    // non-exclusive A=false then B=true gives false and then true, so the event
                    // passes.
                    result = passed == true ? true : result;
                }

                // Only non-exclusive conditions advance this counter, so exclusive ones never
                // count as the first.
                conditionCount++;
            }

        }

        // sanity check
        if (result == null)
            return true;

        // andEval is true throughout, so this passes exactly when result ended true.
        if (result == andEval)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Exact, case-sensitive match against every tag slot.
    /// </summary>
    public bool TestTag(string tag) {
        for(int i = 0; i < _tags.Length; i++) {
            if(tag == _tags[i]) {
                return true;
            }
        }
        return false;
    }

    #region EXECUTE_FUNCTIONS
    /// <summary>
    /// Records a random success or fail short under the current DaysSurvived. When the matching
    /// pool is empty, String.Empty is recorded.
    /// </summary>
    private void TryToRecordGlobalStory(bool success) {
        if(_recordPriority > 0) {
            SurvivalControl.TheEventManager.RecordStory(GetRandomGlobalShort(success), SurvivalControl.Data.DaysSurvived, _recordPriority);
        }
    }

    /// <summary>
    /// Records the effect's own short description with the same day and priority as the global
    /// short.
    /// </summary>
    private void TryToRecordStory(EventEffect effect) {
        if (_recordPriority > 0) {
            SurvivalControl.TheEventManager.RecordStory(effect.ShortDescription, SurvivalControl.Data.DaysSurvived, _recordPriority);
        }
    }

    /// <summary>
    /// Each effect is tested against this event first; Execute receives whether an earlier effect
    /// in this pass already ran. Nothing is written to the journal here, and the number of executed
    /// effects is returned.
    /// </summary>
    public int PreExecute() {
        int executedEvents = 0;
        for (int i = 0; i < _preEffects.Count; i++) {
            if (_preEffects[i].Test(this) && _preEffects[i].Execute(executedEvents > 0))
                executedEvents++;
        }

        return executedEvents;
    }

    /// <summary>
    /// Same as PreExecute, except each effect's test also receives the last used item.
    /// </summary>
    public int PostExecute(string lastItemUsed) {
        int executedEvents = 0;
        for(int i = 0; i < _postEffects.Count; i++) {
            if(_postEffects[i].Test(this, lastItemUsed) && _postEffects[i].Execute(executedEvents > 0))
                executedEvents++;
        }

        return executedEvents;
    }

    /// <summary>
    /// True when at least one delayed effect exists, regardless of its delay.
    /// </summary>
    public bool HasDelayedEffects() {
        if (_delayedEffects.Count > 0)
            return true;
        return false;
    }

    /// <summary>
    /// Returns -1 when the index is not below DelayedEffectCount.
    /// </summary>
    public int GetDelayedEffectDelay(int index) {
        if(DelayedEffectCount > 0 && index < DelayedEffectCount) {
            return _delayedEffects[index].Delay;
        }
        return -1;
    }

    /// <summary>
    /// Returns false without changing anything when the index is not below DelayedEffectCount.
    /// </summary>
    public bool SetDelayedEffectDelay(int index, int delay) {
        if (DelayedEffectCount > 0 && index < DelayedEffectCount) {
            _delayedEffects[index].Delay = delay;
            return true;
        }
        return false;
    }

    public int DelayedEffectCount {
        get {
            return _delayedEffects.Count;
        }
    }

    /// <summary>
    /// True while any delayed effect has a delay at or beyond the elapsed days. Example: delays 1
    /// and 3 with 2 days elapsed give true, because of the 3.
    /// </summary>
    public bool CanStillExecuteDelayed(int daysSinceEvent) {
        for(int i = 0; i < _delayedEffects.Count; i++) {
            if (_delayedEffects[i].Delay >= daysSinceEvent)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Called only after an effect's Execute returned true. The ref counters carry state across the
    /// calls of one pass: texts counts effects that printed text, iconsInLine counts icons, and
    /// useDescriptionIfEffects is cleared after its first use.
    /// </summary>
    private void ProcessExecutionOutput(EventEffect effect, ref int executedEvents, ref int texts, ref int iconsInLine, ref bool useDescriptionIfEffects, ref bool iconPrebreak)
    {

        // One GUI reference serves both the description and the effect text.
        var gui = SurvivalControl.TheSurvivalGUI;
        // The description is printed once, before the first effect, while no effect text has
        // been written yet.
        if (useDescriptionIfEffects && texts == 0)
        {
            // Cleared through the ref so later effects in the same pass never print the
            // description, even when it came out empty.
            useDescriptionIfEffects = false;
            // pre-print a description
            string description = GetRandomDescription(false);

            // The description goes to the journal as the unlocalized key, since it was fetched
            // with localized false.
            if (!string.IsNullOrEmpty(description))
            {
                gui.AddTextEntry(description, EJournalTextEntryType.EVENT_DESCRIPTION, 2);
            }
        }

        string desc = effect.Description;

        bool hasText = !String.IsNullOrEmpty(desc);
        if (hasText)
        {
            // Only effects with a non-empty Description raise texts, and only those are recorded
            // as stories.
            texts++;

            // prints the effect in the journal
            gui.AddTextEntry(desc, EJournalTextEntryType.EVENT_EFFECT);

            TryToRecordStory(effect);
        }

        // Icons are shown per effect, whether or not the effect printed text.
        bool gotIcon = TryToShowSupplyInfo(effect);
        if(gotIcon)
        {
            iconsInLine++;
        }
        // Incremented here, so the caller's next Execute call sees executedEvents > 0.
        executedEvents++;
    }
    private void FinalizeExecutionOutput()
    {
        // Prints and resets whatever food, water and item changes the event manager still holds
        // after the pass.
        TryToShowSupplyInfo();
    }

    /// <summary>
    /// Only effects whose Delay equals daysSinceEvent exactly run. Example: an effect with Delay 2
    /// runs when called with 2 and is skipped at 1 or 3.
    /// </summary>
    public int ExecuteDelayed(int daysSinceEvent, bool useDescriptionIfEffects = false) {
        int texts = 0;
        int iconsInLine = 0;
        bool iconPrebreak = false;
        int executedEvents = 0;

        for (int i = 0; i < _delayedEffects.Count; i++) {
            if (_delayedEffects[i].Delay == daysSinceEvent && _delayedEffects[i].Test(this) && _delayedEffects[i].Execute(executedEvents > 0)) {
                ProcessExecutionOutput(_delayedEffects[i], ref executedEvents, ref texts, ref iconsInLine, ref useDescriptionIfEffects, ref iconPrebreak);
            }
        }

        // Runs even when no effect executed, so pending supply totals are still printed and reset.
        FinalizeExecutionOutput();

        return executedEvents;
    }

    /// <summary>
    /// Keeps Items free of duplicates. The count table built by CountItems is not updated here.
    /// </summary>
    public void AddItem(Item item)
    {
        if (!Items.Contains(item.SurvivalName))
        {
            Items.Add(item.SurvivalName);
        }
    }

    /// <summary>
    /// Picks the success or fail list, runs each effect that passes its test, and prints its
    /// output. The number of executed effects is returned.
    /// </summary>
    public int Execute(bool success, string itemUsed, bool foodUsed,  bool waterUsed, bool itemsRemoved, bool useDescriptionIfEffects, bool protection) {

        int executedEvents = 0;
        int texts = 0;
        int iconsInLine = 0;
        bool iconPrebreak = false; // will put more icons on the next line
        // An empty itemUsed becomes "water" when water was used and "food" only otherwise, so
        // water wins when both flags are set.
        if (String.IsNullOrEmpty(itemUsed))
        {
            if (waterUsed)
            {
                itemUsed = "water";
            }
            else if(foodUsed)
            {
                itemUsed = "food";
            }
        }

        // The global short is recorded before any effect runs, and whether or not any effect
        // executes.
        TryToRecordGlobalStory(success);

        if (success) {
            for (int i = 0; i < _successEffects.Count; i++) {

                // && short-circuits, so Execute is called only for effects whose Test passed, and
                // ProcessExecutionOutput only when Execute returned true.
                if (_successEffects[i].Test(this, itemUsed, itemsRemoved) && _successEffects[i].Execute(executedEvents > 0, protection)) {
                    ProcessExecutionOutput(_successEffects[i], ref executedEvents, ref texts, ref iconsInLine, ref useDescriptionIfEffects, ref iconPrebreak);
                } 
            }
        } else {
            for (int i = 0; i < _failEffects.Count; i++) {
                if(_failEffects[i].Test(this, itemUsed,  itemsRemoved) && _failEffects[i].Execute(executedEvents > 0, protection)) {
                    ProcessExecutionOutput(_failEffects[i], ref executedEvents, ref texts, ref iconsInLine, ref useDescriptionIfEffects, ref iconPrebreak);
                }
            }
        }

        FinalizeExecutionOutput();

        return executedEvents;
    }

    /// <summary>
    /// Prints journal lines from the event manager's accumulated totals, then resets the added and
    /// removed items. Food and water changes within Mathf.Approximately of 0 are skipped.
    /// </summary>
    private bool TryToShowSupplyInfo()
    {
        var gui = SurvivalControl.TheSurvivalGUI;

        bool gotAny = false;
        // {0} takes the plus or minus image, {1} the amount and {2} the icon name, the last two
        // each as an img src.
        string str = "{0}<img color=\"white\" src=\"{1}\" height=\"40\"> <img color=\"white\" src=\"{2}\" height=\"40\">";
        List<Item> removedItems = SurvivalControl.TheEventManager.RemovedItems;
        List<Item> addedItems = SurvivalControl.TheEventManager.AddedItems;

        bool food = !Mathf.Approximately(SurvivalControl.TheEventManager.FoodChange, 0);
        bool water = !Mathf.Approximately(SurvivalControl.TheEventManager.WaterChange, 0);

        if (food) {
            if (SurvivalControl.TheEventManager.FoodChange > 0) {
                // The amount is ceiled and then made absolute. Example: FoodChange 1.2 gives 2
                // with a plus, and -2.4 gives Ceil -2, so 2 with a minus.
                gui.AddTextEntry(String.Format(str,
                    "<img color=\"white\" src=\"plus\" height=\"40\">",
                    Mathf.Abs(Mathf.Ceil(SurvivalControl.TheEventManager.FoodChange)),
                    "icon_soup"), EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
            } else {
                gui.AddTextEntry(String.Format(str,
                    "<img color=\"white\" src=\"minus\" height=\"40\">",
                    Mathf.Abs(Mathf.Ceil(SurvivalControl.TheEventManager.FoodChange)),
                    "icon_soup"),
                    EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
            }
            gotAny = true;
        }

        if (water) {
            if (SurvivalControl.TheEventManager.WaterChange > 0) {
                gui.AddTextEntry(String.Format(str,
                    "<img color=\"white\" src=\"plus\" height=\"40\">",
                    Mathf.Abs(Mathf.Ceil(SurvivalControl.TheEventManager.WaterChange)),
                    "icon_bottle"), EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
            } else {
                gui.AddTextEntry(String.Format(str,
                    "<img color=\"white\" src=\"minus\" height=\"40\">",
                    Mathf.Abs(Mathf.Ceil(SurvivalControl.TheEventManager.WaterChange)),
                    "icon_bottle"),
                    EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
            }
            gotAny = true;
        }

        // Each removed item gets its own line with an amount of 1; repeats of an item give
        // repeated lines.
        for (int i = 0; i < removedItems.Count; i++) {
            gui.AddTextEntry(String.Format(str,
                "<img color=\"white\" src=\"minus\" height=\"40\">",
                1,
                removedItems[i].IconName),
                EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);

            gotAny = true;
        }

        // Added items are printed the same way, each with a plus and an amount of 1.
        for (int i = 0; i < addedItems.Count; i++) {
            gui.AddTextEntry(String.Format(str,
                "<img color=\"white\" src=\"plus\" height=\"40\">",
                1,
                addedItems[i].IconName),
                EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
        }

        // reset added and removed
        SurvivalControl.TheEventManager.ResetAddedAndRemoved();
        
        return gotAny;
    }

    /// <summary>
    /// Maps the effect's action to a sign and icon and prints one line from effect.Value. Actions
    /// with no case here print nothing and return false.
    /// </summary>
    private bool TryToShowSupplyInfo(EventEffect effect)
    {
        bool gotIcon = false;
        var gui = SurvivalControl.TheSurvivalGUI;

        string str = "{0}<img color=\"white\" src=\"{1}\" height=\"40\"> <img color=\"white\" src=\"{2}\" height=\"40\">";

        string mark = string.Empty;
        int value = effect.Value;
        string icon = string.Empty;
        bool ignoreItem = false;
        // Random and remove-all actions cannot name their items from the effect alone, so they set
        // ignoreItem and print from the event manager's totals instead.
        switch(effect.Action) {
            case EEventEffectAction.ADD_FOOD:
            case EEventEffectAction.REMOVE_FOOD:
                gotIcon = true;
                if(effect.Action == EEventEffectAction.ADD_FOOD) {
                    mark = "<img color=\"white\" src=\"plus\" height=\"40\">";
                } else {
                    mark = "<img color=\"white\" src=\"minus\" height=\"40\">";
                }
                icon = "icon_soup";
                break;
            case EEventEffectAction.ADD_WATER:
            case EEventEffectAction.REMOVE_WATER:
                gotIcon = true;
                if (effect.Action == EEventEffectAction.ADD_WATER) {
                    mark = "<img color=\"white\" src=\"plus\" height=\"40\">";
                } else {
                    mark = "<img color=\"white\" src=\"minus\" height=\"40\">";
                }
                icon = "icon_bottle";
                break;
            case EEventEffectAction.ADD_ITEM:
            case EEventEffectAction.USE_ITEM:
                gotIcon = true;
                if(effect.Action == EEventEffectAction.ADD_ITEM) {
                    mark = "<img color=\"white\" src=\"plus\" height=\"40\">";
                }else {
                    mark = "<img color=\"white\" src=\"minus\" height=\"40\">";
                }
                // The icon comes from the item template named by effect.Target.
                icon = SurvivalControl.TheItemManager.GetItemTemplate(effect.Target).IconName;
                break;
            case EEventEffectAction.REMOVE_ALL_ITEMS:
                gotIcon = true;
                ignoreItem = true;
                break;
            case EEventEffectAction.REMOVE_RANDOM_ITEM:
                gotIcon = true;
                ignoreItem = true;
                break;
            case EEventEffectAction.ADD_RANDOM_ITEM:
                gotIcon = true;
                ignoreItem = true;
                break;
            // Damage always shows a minus with the target item's icon.
            case EEventEffectAction.DAMAGE_ITEM:
                gotIcon = true;
                mark = "<img color=\"white\" src=\"minus\" height=\"40\">";
                icon = SurvivalControl.TheItemManager.GetItemTemplate(effect.Target).IconName;
                break;
        }

        if (gotIcon)
        {
            bool printedText = false;
            // Repeats the accumulated-total printing of the parameterless overload and resets the
            // same lists, so FinalizeExecutionOutput then finds nothing left to print for them.
            if (ignoreItem)
            {

                bool food = !Mathf.Approximately(SurvivalControl.TheEventManager.FoodChange, 0);
                bool water = !Mathf.Approximately(SurvivalControl.TheEventManager.WaterChange, 0);

                if (food)
                {
                    if (SurvivalControl.TheEventManager.FoodChange > 0)
                    {
                        mark = "<img color=\"white\" src=\"plus\" height=\"40\">";
                    }else
                    {
                        mark = "<img color=\"white\" src=\"minus\" height=\"40\">";
                    }

                    gui.AddTextEntry(String.Format(str,
                        mark,
                        Mathf.Abs(Mathf.Ceil(SurvivalControl.TheEventManager.FoodChange)),
                        "icon_soup"), EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
                }

                if (water)
                {
                    if (SurvivalControl.TheEventManager.WaterChange > 0)
                    {
                        mark = "<img color=\"white\" src=\"plus\" height=\"40\">";
                    }
                    else
                    {
                        mark = "<img color=\"white\" src=\"minus\" height=\"40\">";
                    }
                    gui.AddTextEntry(String.Format(str,
                        mark,
                        Mathf.Abs(Mathf.Ceil(SurvivalControl.TheEventManager.WaterChange)),
                        "icon_bottle"), EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
                }

                List<Item> removedItems = SurvivalControl.TheEventManager.RemovedItems;
                mark = "<img color=\"white\" src=\"minus\" height=\"40\">";
                for (int i = 0; i < removedItems.Count; i++)
                {

                    gui.AddTextEntry(String.Format(str,
                        mark, // minus
                        1,
                        removedItems[i].IconName),
                        EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
                }

                mark = "<img color=\"white\" src=\"plus\" height=\"40\">";
                List<Item> addedItems = SurvivalControl.TheEventManager.AddedItems;
                for (int i = 0; i < addedItems.Count; i++)
                {
                    gui.AddTextEntry(String.Format(str,
                        mark, // plus
                        1,
                        addedItems[i].IconName),
                        EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);
                }

                // reset added and removed
                SurvivalControl.TheEventManager.ResetAddedAndRemoved();
                
            } else
            {
                // show an icon
                if (value == 0)
                {
                    value = 1; // assume an item was added if 0
                }
                // Prints effect.Value directly, with no rounding, using the sign and icon chosen
                // in the switch.
                gui.AddTextEntry(String.Format(str,
                        mark,
                        value,
                        icon), EJournalTextEntryType.SUPPLY_INFO, 0, "  ".Length);

            }
        }

        return gotIcon;
    }
    #endregion

    public void ScheduleRecurrence(int day) {
        // Example: day 5 with recurrence 3 schedules day 8.
        _nextOcurrenceDay = day + _recurrence;
    }

    public bool HasExpired(int day) {
        // && binds tighter than ||. Expired means the day is past both bounds, or the event is not
        // recurring and its scheduled day is set and earlier than today. Example: window 2–10 on
        // day 11 is expired. Events with _canExpire false never expire.
        if(_canExpire)
            return day > _canOccurFromDay && day > _canOccurToDay || (!IsRecurring() && _nextOcurrenceDay != 0 && _nextOcurrenceDay < day);
        return false;
    }

    public bool CanOccurOnDay(int day) {
        // The window is inclusive at both ends, and a scheduled day blocks only until it arrives.
        // Example: next day 8 gives false on day 7 and true on day 8.
        return day >= _canOccurFromDay && day <= _canOccurToDay && ((_nextOcurrenceDay == 0) || !(_nextOcurrenceDay > day));
    }

    public void SetPriority(int priority) {
        // Setting 0 or less turns off story recording for this event.
        _recordPriority = priority;
    }

    public void SetEventType(EEventDatabaseType eventType) {
        _eventType = eventType;
    }

    public EEventDatabaseType GetEventType() {
        return _eventType;
    }

    public bool IsRecurring() {
        // A recurrence of 0 or less means the event is not recurring.
        return _recurrence > 0;
    }

    /////////////////////////
    // PROPS
    /////////////////////////

	// gid
    public string Name {
        get { return _name; }
        set { _name = value; }
    }

    public int Recurrence {
        get { return _recurrence; }
        set { _recurrence = value; }
    }

    // min day
    public int CanOccurFromDay {
        get { return _canOccurFromDay; }
        set { _canOccurFromDay = value; }
    }

    // max day
    public int CanOccurToDay {
        get { return _canOccurToDay; }
        set { _canOccurToDay = value; }
    }

    public bool RemoveUsedItem {
        get { return _removeUsedItem; }
    }

    public bool DamageUsedItem {
        get { return _damageUsedItem; }
    }

    public bool RemoveUnusedItems {
        get { return _removeUnusedItems; }
    }

    public bool YesAndNoDecision {
        get { return _yesAndNoDecision; }
    }

    public bool RemoveAfterUse {
        get { return _removeAfterUse; }
    }

    public bool ForceExpedition {
        get { return _forceExpedition; }
    }

    public bool PlansExpeditions {
        get {
            // Only the success and fail lists are scanned; expedition effects in the pre, post or
            // delayed lists are not counted.
            foreach(EventEffect effect in _successEffects) {
                if (effect.Action == EEventEffectAction.SEND_EXPEDITION) {
                    return true;
                }
            }

            foreach (EventEffect effect in _failEffects) {
                if (effect.Action == EEventEffectAction.SEND_EXPEDITION) {
                    return true;
                }
            }

            return false;
        }
    }

    public bool IgnoreExpeditionEvent {
        get { return _ignoreExpeditionEvent; }
    }

    public bool IgnoreExpeditionRisks {
        get { return _ignoreExpeditionRisks; }
    }

    public bool ForceReturnFromExpedition {
        get { return _forceReturnFromExpedition; }
    }

    public int CustomExpeditionTime {
        get { return _customExpeditionTime; }
    }

    public int RecordPriority {
        get { return _recordPriority; }
    }

    public int NextOcurrenceDay {
        get { return _nextOcurrenceDay; }
        set { _nextOcurrenceDay = value; }
    }

    public bool CanBeRandomlyChosen {
        get { return _canBeRandomlyChosen; }
    }

    public List<EventEffect> PreEffects {
        get { return _preEffects; }
    }

    public List<EventEffect> PostEffects {
        get { return _postEffects; }
    }

    public List<EventEffect> SuccessEffects {
        get { return _successEffects; }
    }

    public List<EventEffect> FailEffects {
        get { return _failEffects; }
    }

    /// <summary>
    /// Null until PreInitialize, Initialize or GetRandomDescription builds it.
    /// </summary>
    public List<string> Descriptions { get; private set;  }

    /// <summary>
    /// Null until PreInitialize or Initialize runs; CountItems and AddItem read it.
    /// </summary>
    public List<string> Items { get; private set; }

    public bool IgnoreInventoryChoice {
        get { return _ignoreInventoryChoice; }
    }

    /// <summary>
    /// Counts distinct item names, not total occurrences; with rope twice and a knife once, this
    /// gives 2.
    /// </summary>
    public int ItemCount {
        get { return _itemsCounted.Count; }
    }

    public bool CanExpire {
        get { return _canExpire; }
    }

    /// <summary>
    /// Returns an empty list when _conditions is null, with one string per condition otherwise.
    /// </summary>
    public List<string> GetConditionsStr() {
        List<string> ret = new List<string>();

        if(_conditions != null) {
            foreach(EventCondition condition in _conditions) {
                ret.Add(condition.GetStr());
            }
        }

        return ret;
    }
}
