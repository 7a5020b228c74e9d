/*
 * Runs the shelter phase of the game. On Start it either restores the save file or begins a new
 * game. Each accepted NextDay call resolves the pending event, turns the day counter, updates
 * characters and absence, then either ends the game or prepares the next day, which rewrites the
 * journal and saves. SaveGame and LoadGame share one BinaryFormatter stream in a fixed order
 * (session data, rations, absence days, lock, each character, events, GUI), so the two must change
 * together. Day sounds are collected by priority between turns and played once per turn; the
 * remaining public members forward to the GUI.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Loading;
using UnityEngine;

/// <summary>
/// Runs the game in the shelter: it owns the managers, begins a new game or continues the saved
/// one, and plays out a day each time the player asks for the next one. The game is saved as soon
/// as each day is ready.
/// </summary>
public class SurvivalControl : MonoBehaviour
{
    /// <summary>
    /// Signature of the three day and destroy events, and of the callbacks handed to the temporary
    /// journal transitions.
    /// </summary>
    public delegate void CustomAction();

    [SerializeField]
    private EventManager _eventManager = new EventManager();

    [SerializeField]
    private SurvivalGUI _survivalGUI = new SurvivalGUI();

    [SerializeField]
    private CharacterManager _characterManager = new CharacterManager();

    [SerializeField]
    private ItemManager _itemManager = new ItemManager();

    [SerializeField]
    private RationManager _rationManager = new RationManager();

    [SerializeField]
    private dfControl _journal;

    [SerializeField]
    private dfControl _nextDayButton;

    [SerializeField]
    private dfControl _scene;

    /// <summary>
    /// Refreshed each time an item is shown or hidden and each time the day page is drawn.
    /// </summary>
    [SerializeField]
    private SurvivalInteractor[] _interactors = new SurvivalInteractor[0];

    /// <summary>
    /// FlickerLights calls ToggleLights this many times; with the defaults, 6 calls 0.1 s apart
    /// take about 0.6 s.
    /// </summary>
    [SerializeField]
    private int _lightFlickers = 6;

    [SerializeField]
    private float _lightFlickerTime = 0.1f;

    /// <summary>
    /// Passed unchanged as the chance to both doodle calls in OutputJournal.
    /// </summary>
    [SerializeField]
    private int _statusDoodleChance = 30;

    /// <summary>
    /// Seconds between EndGame and the start of loading the conclusion scene.
    /// </summary>
    [SerializeField]
    private float _conclusionDelay = 3f;

    /// <summary>
    /// Kept under Application.persistentDataPath and deleted by EndGame, so Start falls back to a
    /// new game afterwards.
    /// </summary>
    [SerializeField]
    private string _saveFileName = "survival.sav";

    /// <summary>
    /// Written to the save and restored through the InteractionLock property, so the GUI's
    /// interaction layer follows it.
    /// </summary>
    private bool _interactionLock;
    /// <summary>
    /// Set only by EndGame; from then on NextDay returns at once.
    /// </summary>
    private bool _gameEnded;
    /// <summary>
    /// Consecutive days with no one available at home while an expedition runs; reset to 0
    /// otherwise and kept in the save.
    /// </summary>
    private int _daysOfAbsence;
    /// <summary>
    /// Last interactor that reported focus, compared in ReportInteractorFocus to hide a stale
    /// tooltip.
    /// </summary>
    private SurvivalInteractor _focusedInteractor;
    /// <summary>
    /// Pending sound for the next turn of the day, with its priority; cleared after PlayDaySounds,
    /// so a new sound of any priority can then be kept.
    /// </summary>
    private AudioEntry _startDaySound;
    private int _startDaySoundPriority;
    private AudioEntry _endDaySound;
    private int _endDaySoundPriority;
    /// <summary>
    /// Reused buffer for WriteStatus; the character's name is always its first element.
    /// </summary>
    private readonly List<string> _statusParameters = new List<string>();

    /// <summary>
    /// Raised from OnDestroy before the GUI is cleaned up.
    /// </summary>
    public event CustomAction onDestroy;

    /// <summary>
    /// Raised in NextDay just after DaysSurvived is incremented, so handlers see the new day
    /// number.
    /// </summary>
    public event CustomAction OnDayStart;

    /// <summary>
    /// Raised in NextDay after the day's event has executed and before DaysSurvived is incremented.
    /// </summary>
    public event CustomAction OnDayEnd;

    public GameSessionData Data
    {
        get { return GameSessionData.Instance; }
    }

    public EventManager TheEventManager
    {
        get { return _eventManager; }
    }

    public CharacterManager TheCharacterManager
    {
        get { return _characterManager; }
    }

    public ItemManager TheItemManager
    {
        get { return _itemManager; }
    }

    public RationManager TheRationManager
    {
        get { return _rationManager; }
    }

    public SurvivalGUI TheSurvivalGUI
    {
        get { return _survivalGUI; }
    }

    /// <summary>
    /// The family members at home and alive.
    /// </summary>
    public int Headcount
    {
        // Counts the characters from GetCharacters(false) that pass IsCharAvailable; UpdateAbsence
        // treats zero as an empty shelter.
        get { return _characterManager.GetCharacters(false).FindAll(c => _characterManager.IsCharAvailable(c.Name)).Count; }
    }

    /// <summary>
    /// While locked the player cannot act in the shelter.
    /// </summary>
    public bool InteractionLock
    {
        get { return _interactionLock; }
        // The setter does more than store the value: it also switches the GUI layer, which is why
        // LoadGame assigns through the property.
        set
        {
            _interactionLock = value;
            if (value)
                _survivalGUI.DisableInteractionLayer();
            else
                _survivalGUI.EnableInteractionLayer();
        }
    }

    private string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, _saveFileName); }
    }

    /// <summary>
    /// Continuing is only attempted when a save file exists; otherwise a message is logged and a
    /// new game begins.
    /// </summary>
    private void Start()
    {
        Data.CurrentGameStage = ECurrentGameStage.SURVIVAL;
        if (Data.ToLoad && !File.Exists(SavePath))
        {
            Debug.Log("There is no saved game to continue: a new game begins.");
            Data.ToLoad = false;
        }
        if (Data.ToLoad)
            LoadGame();
        else
            NewGame();
        // Cleared in every case, so the request to continue is used only once.
        Data.ToLoad = false;
    }

    private void OnDestroy()
    {
        if (onDestroy != null)
            onDestroy();
        _survivalGUI.CleanUp();
    }

    /// <summary>
    /// Shared by both start paths; in LoadGame it runs before the loop over GetCharacters(true)
    /// that reads each character's saved state.
    /// </summary>
    private void InitializeManagers()
    {
        _characterManager.Initialize();
        _eventManager.Initialize();
    }

    private void InitializeGUI()
    {
        _survivalGUI.Initialize();
        _survivalGUI.EnableInteractionLayer(true, true);
    }

    /// <summary>
    /// Starts at day 1, writes the intro built from an empty parameter list, runs the "Startup"
    /// event for that day, then ends in PrepareDay, which saves, so a new game is on disk from its
    /// first day.
    /// </summary>
    private void NewGame()
    {
        Data.DaysSurvived = 1;
        InitializeManagers();
        InitializeGUI();
        _survivalGUI.AddTextEntry(_eventManager.GetIntroInfo(new List<string>()), EJournalTextEntryType.EVENT_DESCRIPTION, 2);
        _eventManager.ExecuteEvent(_eventManager.FindEvent("Startup"), Data.DaysSurvived, false, true);
        // What the family took down into the shelter is not brought back from outside.
        Data.Conclusion.ClearConclusionData();
        _eventManager.StartRescueStoryline();
        _eventManager.PostInitialize();
        PrepareDay();
    }

    /// <summary>
    /// Continues the saved game: the session's data and rations first, then the managers are
    /// readied as for a new game, and the characters, events and journal take their saved state
    /// before the GUI is readied with it.
    /// </summary>
    private void LoadGame()
    {
        // Reads must mirror SaveGame exactly; a value out of order is cast to the wrong type and
        // throws an InvalidCastException.
        using (FileStream file = File.OpenRead(SavePath))
        {
            var bf = new BinaryFormatter();
            Data.LoadGame(bf, file);
            _rationManager.LoadGame(bf, file);
            _daysOfAbsence = (int)bf.Deserialize(file);
            // The lock is held in a local and applied only after InitializeGUI, which enables the
            // interaction layer and would otherwise override the restored state.
            bool interactionLock = (bool)bf.Deserialize(file);
            InitializeManagers();
            foreach (Character character in _characterManager.GetCharacters(true))
                character.LoadGame(bf, file);
            _eventManager.LoadGame(bf, file);
            _survivalGUI.LoadGame(bf, file);
            InitializeGUI();
            InteractionLock = interactionLock;
        }
        // PostInitialize runs once the file is closed, as in NewGame after the storyline has been
        // set up.
        _eventManager.PostInitialize();
        // Same rule as PrepareDay: the next-day button stays hidden while a yes/no event is
        // pending.
        _nextDayButton.IsVisible = _eventManager.SurvivalEventType != ESurvivalEventType.YES_NO_EVENT;
        foreach (Character character in _characterManager.GetCharacters(true))
            character.Show();
        // The status text is rebuilt from the loaded state rather than through OutputJournal, then
        // page 0 and the day page are shown.
        _survivalGUI.SetStatusText();
        _survivalGUI.ProcessStatusTextPages();
        ShowStatusPage(0);
        ShowDayPage();
    }

    private void SaveGame()
    {
        // File.Create overwrites any earlier save; the write order below is the order LoadGame
        // reads.
        using (FileStream file = File.Create(SavePath))
        {
            var bf = new BinaryFormatter();
            Data.SaveGame(bf, file);
            _rationManager.SaveGame(bf, file);
            bf.Serialize(file, _daysOfAbsence);
            bf.Serialize(file, _interactionLock);
            foreach (Character character in _characterManager.GetCharacters(true))
                character.SaveGame(bf, file);
            _eventManager.SaveGame(bf, file);
            _survivalGUI.SaveGame(bf, file);
        }
    }

    /// <summary>
    /// Plays out the day: the chosen expedition leaves, the rations are given, yesterday's event
    /// is resolved with the player's decision, the day turns, and the characters live through it.
    /// Then the game ends, or the next day is made ready.
    /// </summary>
    public void NextDay()
    {
        // Ignored after the game has ended and while the button is hidden, as PrepareDay leaves it
        // for a yes/no event until InvokeShowNextButton shows it.
        if (_gameEnded || !_nextDayButton.IsVisible)
            return;
        // The event being resolved; it may be null, and SendExpedition and UseEventSupplies both
        // check for that.
        SurvivalEvent current = _eventManager.CurrentEvent;
        _survivalGUI.ShowEventItemDecisionPanel(false);
        _survivalGUI.ShowEventYesNoDecisionPanel(false);
        _survivalGUI.ShowEventExpeditionPanel(false);
        _survivalGUI.ClearStatusText();

        // The expedition leaves and the event's supplies are taken before the daily rations are
        // given.
        SendExpedition(current);
        UseEventSupplies(current);
        _rationManager.GiveRations(_characterManager, Data);
        // Set before the event runs; UpdateCharacters applies it to every character away on an
        // expedition and then clears it.
        if (current != null && current.ForceReturnFromExpedition)
            _eventManager.ForceReturnFromExpedition = true;
        // Sampled before the day's event and compared after the updates: true before and false
        // after counts as one defence of the bunker.
        bool protectedDay = _eventManager.CanUseProtection();
        _eventManager.ExecuteEvent(Data.DaysSurvived);
        if (OnDayEnd != null)
            OnDayEnd();
        Data.DaysSurvived++;
        if (OnDayStart != null)
            OnDayStart();
        // These run after the increment, so they work with the new day number.
        _eventManager.ExecuteDelayedEffectEvents();
        _eventManager.UpdateCountdown();
        UpdateCharacters();
        UpdateAbsence();
        if (protectedDay && !_eventManager.CanUseProtection())
            Data.Conclusion.TimesDefendedBunker++;
        PlayDaySounds();

        // Any one of the four conditions ends the game; otherwise the next day is prepared and
        // saved.
        if (_eventManager.GoalAchieved || _eventManager.GoalFailed || _eventManager.AbsenceFail || _characterManager.AreControlCharsDeadOrGone(false))
            EndGame();
        else
            PrepareDay();
    }

    private void SendExpedition(SurvivalEvent current)
    {
        Character explorer = _eventManager.LastExpeditionChar;
        // Nobody leaves unless an explorer is chosen, the event is an expedition event, the
        // manager allows it and the explorer is available.
        if (explorer == null || _eventManager.SurvivalEventType != ESurvivalEventType.EXPEDITION_EVENT
            || !_eventManager.CanRunExpedition() || !_characterManager.IsCharAvailable(explorer.Name))
            return;
        // A positive custom time from the event fixes the duration: with 3 the call receives (3,
        // 3, ...); otherwise the manager's min and max range is used.
        bool customTime = current != null && current.CustomExpeditionTime > 0;
        explorer.GoOnExpedition(customTime ? current.CustomExpeditionTime : _eventManager.MinExpeditionTime,
            customTime ? current.CustomExpeditionTime : _eventManager.MaxExpeditionTime,
            current != null && current.IgnoreExpeditionEvent, current != null && current.IgnoreExpeditionRisks, false);
        _survivalGUI.ResetExpeditionCustomCharText();
    }

    /// <summary>
    /// Food or water chosen for the event is taken from the rations; when it is no longer there,
    /// it counts as not used.
    /// </summary>
    private void UseEventSupplies(SurvivalEvent current)
    {
        if (current == null)
            return;
        // Food and water are consumed in separate calls, so food can be taken while water fails;
        // each failure clears only its own flag.
        if (_eventManager.LastItemUsedFood && !_rationManager.ConsumeSupplies(current.GetItemCount("food"), 0))
            _eventManager.LastItemUsedFood = false;
        if (_eventManager.LastItemUsedWater && !_rationManager.ConsumeSupplies(0, current.GetItemCount("water")))
            _eventManager.LastItemUsedWater = false;
    }

    private void UpdateCharacters()
    {
        List<Character> characters = _characterManager.GetCharacters(true);
        // First pass: every character is updated before anyone reacts, and a character away on an
        // expedition returns when its update asks for it or a return is forced.
        foreach (Character character in characters)
        {
            bool returns = false;
            character.Update(Data.DaysSurvived, _characterManager, ref returns);
            if (character.AwayOnExpedition && (returns || _eventManager.ForceReturnFromExpedition))
                character.ComeBackFromExpedition();
        }
        // Clearing here makes a forced return last for a single day.
        _eventManager.ForceReturnFromExpedition = false;
        // Second pass: deaths are handled only after all updates. Reactions come only on the day
        // of death (DeadChanged), from the living characters in GetCharacters(false).
        foreach (Character character in characters)
        {
            if (character.Dead && character.DeadChanged)
            {
                foreach (Character other in _characterManager.GetCharacters(false))
                {
                    if (other != character && !other.Dead)
                        other.ReactToDeath(character);
                }
            }
            WriteStatus(character);
            character.Show();
        }
    }

    /// <summary>
    /// Writes a journal line for each change in the character's state, and one for its death.
    /// </summary>
    private void WriteStatus(Character character)
    {
        // The flag lasts for a single update: it is cleared and ResetChanges is called, and no
        // journal line is written that day.
        if (character.IgnoreNextStatusUpdate)
        {
            character.IgnoreNextStatusUpdate = false;
            character.ResetChanges();
            return;
        }
        // A dead character writes only on the day it died, and a character that never got to the
        // bunker writes nothing.
        if ((character.Dead && !character.DeadChanged) || !character.GotToBunker)
            return;
        bool more = true;
        bool checkDead = true;
        // GenerateStatusConfiguration appends parameters after the name and returns whether more
        // lines follow; death is checked only in the first round. A round that adds nothing (the
        // list holds only the name) writes no entry.
        while (more)
        {
            _statusParameters.Clear();
            _statusParameters.Add(character.Name);
            more = character.GenerateStatusConfiguration(_statusParameters, checkDead);
            checkDead = false;
            if (_statusParameters.Count > 1)
                _survivalGUI.AddTextEntry(_eventManager.GetStatusInfo(_statusParameters), EJournalTextEntryType.CHARACTER_STATUS, 1);
        }
    }

    /// <summary>
    /// While everyone is away, the shelter is open to trouble; a padlock keeps it out once.
    /// </summary>
    private void UpdateAbsence()
    {
        // The count restarts whenever someone is home or no expedition is running.
        if (Headcount > 0 || !_eventManager.IsExpeditionRunning())
        {
            _daysOfAbsence = 0;
            return;
        }
        // The absence event receives the running count, e.g. 3 on the third empty day in a row.
        _daysOfAbsence++;
        bool guarded = _eventManager.IsProtectorItemActive();
        _eventManager.TryToRunAbsenceEvent(_daysOfAbsence, Data.DaysSurvived);
        // A protector item that becomes active during the absence event counts as one defence of
        // the bunker.
        if (!guarded && _eventManager.IsProtectorItemActive())
            Data.Conclusion.TimesDefendedBunker++;
        // A set "Absence" flag marks the failure, and NextDay then ends the game.
        if (_eventManager.GetFlag<bool>("Absence"))
            _eventManager.AbsenceFail = true;
    }

    /// <summary>
    /// Readies the new day: its event is chosen, the page is written, and the game is saved.
    /// </summary>
    private void PrepareDay()
    {
        // Saving comes last, so the file holds the day with its event already chosen, and LoadGame
        // shows it without choosing again.
        _eventManager.Reset();
        _eventManager.SelectEvent(false, false, Data.DaysSurvived, true);
        _nextDayButton.IsVisible = _eventManager.SurvivalEventType != ESurvivalEventType.YES_NO_EVENT;
        OutputJournal();
        ShowDayPage();
        SaveGame();
    }

    private void OutputJournal()
    {
        // Status output and paging come first, because the doodles and the page shown depend on
        // the pages.
        _survivalGUI.OutputStatus();
        _survivalGUI.ProcessStatusTextPages();
        _survivalGUI.ShowStatusDoodle3(_statusDoodleChance);
        _survivalGUI.ShowStatusDoodleLong3(_statusDoodleChance);
        ShowStatusPage(0);
    }

    /// <summary>
    /// Turns the journal to the next or the previous page.
    /// </summary>
    public void FlipStatusPage(bool forward)
    {
        // The target page is clamped: with 3 pages, moving forward from page 2 gives page 2 again,
        // so nothing is shown.
        int page = Mathf.Clamp(_survivalGUI.CurrentStatusPage + (forward ? 1 : -1), 0, _survivalGUI.StatusPages - 1);
        if (_survivalGUI.CanFlipStatusPage && page != _survivalGUI.CurrentStatusPage)
            ShowStatusPage(page);
    }

    private void ShowStatusPage(int page)
    {
        // The current page is set first; the scroll and doodle calls both use the label that is
        // currently in use.
        _survivalGUI.CurrentStatusPage = page;
        _survivalGUI.ScrollStatusPage(_survivalGUI.CurrentlyUsedStatusLabel, page > 0, page == 0);
        _survivalGUI.ShowActiveDoodles(page, _survivalGUI.CurrentlyUsedStatusLabel);
    }

    /// <summary>
    /// The day's title and timer, ration and event texts, the event's doodle, the expedition's
    /// outlook, the ration panel and the shelter's interactors.
    /// </summary>
    private void ShowDayPage()
    {
        // The shared builders are emptied by setting Length to 0 before each text is appended.
        _survivalGUI.DayText.Length = 0;
        _survivalGUI.DayText.AppendFormat(Settings.Data.LocalizationManager.GetValue("srv_day"), Data.DaysSurvivedStr);
        _survivalGUI.SetTitleText(_survivalGUI.DayText.ToString());
        _survivalGUI.ShowTimer(true);

        _survivalGUI.RationText.Length = 0;
        _eventManager.GetRationInfo(_survivalGUI.RationText);
        _survivalGUI.SetRationText(_survivalGUI.RationText.ToString());
        _survivalGUI.EventText.Length = 0;
        _eventManager.GetEventInfo(_survivalGUI.EventText);
        _survivalGUI.SetEventText(_survivalGUI.EventText.ToString());
        _survivalGUI.ShowEventPanel(true);
        // An empty doodle name is passed when no event is current.
        _survivalGUI.ShowEventDoodle(_eventManager.CurrentEvent != null ? _eventManager.CurrentEvent.GetRandomDoodle() : string.Empty);

        // Expedition text, including the per-character lines for the four names, is written only
        // for expedition events.
        if (_eventManager.SurvivalEventType == ESurvivalEventType.EXPEDITION_EVENT)
        {
            _survivalGUI.SetExpeditionText(_eventManager.GetExpeditionInfo(Data.DaysSurvived),
                _eventManager.GetExpeditionInfoCharacter("dad"), _eventManager.GetExpeditionInfoCharacter("mom"),
                _eventManager.GetExpeditionInfoCharacter("daughter"), _eventManager.GetExpeditionInfoCharacter("son"));
        }

        _survivalGUI.ShowRationPanel(true, _rationManager.FoodWithConsumption, _rationManager.WaterWithConsumption);
        _survivalGUI.RefreshRationCharacters();
        RefreshInteractors();
    }

    /// <summary>
    /// The game is over: the outro and the family's story close the journal, the conclusion is
    /// gathered, and the conclusion scene follows.
    /// </summary>
    private void EndGame()
    {
        // Marking the end and hiding the button first keeps NextDay from running again while the
        // conclusion scene is pending.
        _gameEnded = true;
        _nextDayButton.IsVisible = false;
        // The outro is generated before OutputJournal, so it is part of the journal that is
        // written out.
        _eventManager.GenerateOutroInfo();
        OutputJournal();

        Conclusion conclusion = Data.Conclusion;
        conclusion.GoalAchieved = _eventManager.GoalAchieved;
        conclusion.GoalFailed = _eventManager.GoalFailed;
        conclusion.Resolution = _eventManager.Resolution;
        conclusion.AbsenceFail = _eventManager.AbsenceFail;
        conclusion.DaysSurvived = Data.DaysSurvived;
        conclusion.ControlCharsAlive = !_characterManager.AreControlCharsDeadOrGone(true);
        conclusion.SurvivedChars.Clear();
        // A character counts as survived only when alive, not gone, at the bunker and not away on
        // an expedition.
        foreach (Character character in _characterManager.GetCharacters(true))
        {
            if (!character.Dead && !character.Gone && character.GotToBunker && !character.AwayOnExpedition)
                conclusion.SurvivedChars.Add(character.Name);
        }

        _survivalGUI.ShowEnd();
        // Removing the save means a finished game cannot be continued; Start begins a new one.
        File.Delete(SavePath);
        StartCoroutine(GoToConclusion());
    }

    private IEnumerator GoToConclusion()
    {
        // Waits the conclusion delay before the loader is pointed at the "conclusion" level.
        yield return new WaitForSeconds(_conclusionDelay);
        Loader.NextLevelName = "conclusion";
        Loader.GoToLoading(false);
    }

    /// <summary>
    /// The player's answer to a yes/no event.
    /// </summary>
    public void Decide(bool yes)
    {
        // Answers are ignored unless a yes/no event is pending; the recorded answer is resolved in
        // NextDay's ExecuteEvent.
        if (_eventManager.SurvivalEventType != ESurvivalEventType.YES_NO_EVENT)
            return;
        _eventManager.LastDecisionYes = yes ? EYesAndNoDecision.YES : EYesAndNoDecision.NO;
        // The chosen button and the other one get opposite visibility flags.
        _survivalGUI.ShowControl("ButtonYes", yes, 1f, 0.3f);
        _survivalGUI.ShowControl("ButtonNo", !yes, 1f, 0.3f);
    }

    /// <summary>
    /// Interactors are refreshed after each change of visibility, since they depend on which items
    /// are shown.
    /// </summary>
    public void ShowItem(string name, bool show, GameObject parent = null)
    {
        _survivalGUI.ShowItem(name, show, parent);
        RefreshInteractors();
    }

    public void ShowItem(GameObject item, bool show)
    {
        _survivalGUI.ShowItem(item, show);
        RefreshInteractors();
    }

    public bool IsItemVisible(GameObject item)
    {
        return _survivalGUI.IsItemVisible(item);
    }

    public bool IsShown(string name, GameObject parent)
    {
        return _survivalGUI.IsShown(name, parent);
    }

    /// <summary>
    /// An interactor is there only while one of the items it is bound to is shown.
    /// </summary>
    private void RefreshInteractors()
    {
        foreach (SurvivalInteractor interactor in _interactors)
            interactor.Refresh();
    }

    /// <summary>
    /// Each setter returns whether its sound was kept under the priority rule of SetDaySound.
    /// </summary>
    public bool SetStartDaySound(string name, int priority)
    {
        return SetDaySound(SoundManager.Instance.Load(name), priority, ref _startDaySound, ref _startDaySoundPriority);
    }

    public bool SetEndDaySound(string name, int priority)
    {
        return SetDaySound(SoundManager.Instance.Load(name), priority, ref _endDaySound, ref _endDaySoundPriority);
    }

    public bool SetStartDayGroupSound(string group, int priority)
    {
        return SetDaySound(SoundManager.Instance.LoadFromGroup(group), priority, ref _startDaySound, ref _startDaySoundPriority);
    }

    public bool SetEndDayGroupSound(string group, int priority)
    {
        return SetDaySound(SoundManager.Instance.LoadFromGroup(group), priority, ref _endDaySound, ref _endDaySoundPriority);
    }

    /// <summary>
    /// Keeps the sound for the turn of the day unless one of a higher priority is already kept.
    /// </summary>
    private static bool SetDaySound(AudioEntry sound, int priority, ref AudioEntry kept, ref int keptPriority)
    {
        // A missing clip never replaces the kept sound, and an equal priority keeps the first:
        // kept 2, new 2 is refused, new 3 replaces it. With nothing kept, any sound is taken.
        if (sound == null || (kept != null && keptPriority >= priority))
            return false;
        kept = sound;
        keptPriority = priority;
        return true;
    }

    public bool IsStartSound()
    {
        return _startDaySound != null;
    }

    public bool IsEndSound()
    {
        return _endDaySound != null;
    }

    private void PlayDaySounds()
    {
        // The end-of-day sound is played before the start-of-day sound; clearing both afterwards
        // limits each to one turn.
        GlobalTools.PlaySound(_endDaySound, false, 0f, float.MaxValue, float.MaxValue, null);
        GlobalTools.PlaySound(_startDaySound, false, 0f, float.MaxValue, float.MaxValue, null);
        _endDaySound = null;
        _startDaySound = null;
    }

    /// <summary>
    /// Adds the steps to the achievement's progress record.
    /// </summary>
    public void ProgressAchievement(string id, int value)
    {
        // Adds to the stored int: a record of 4 with value 2 becomes 6.
        Settings.Data.PlayerProfile.AddRecord(id, Settings.Data.PlayerProfile.GetRecord<int>(id, false) + value);
    }

    public void ToggleFan()
    {
        _survivalGUI.FanOn = !_survivalGUI.FanOn;
    }

    public void FlickerLightsGo()
    {
        StartCoroutine(FlickerLights());
    }

    private IEnumerator FlickerLights()
    {
        for (int i = 0; i < _lightFlickers; i++)
        {
            _survivalGUI.ToggleLights();
            yield return new WaitForSeconds(_lightFlickerTime);
        }
    }

    /// <summary>
    /// The pointer moved onto an interactor: another's tooltip is hidden.
    /// </summary>
    public void ReportInteractorFocus(SurvivalInteractor interactor)
    {
        // Repeated reports from the same interactor do nothing; only a change of focus hides the
        // tooltip.
        if (_focusedInteractor != interactor)
        {
            _focusedInteractor = interactor;
            _survivalGUI.ShowTooltip(false, null, null, Vector2.zero);
        }
    }

    public void ShowTooltip(bool show, string text1, string text2, Vector2 position)
    {
        _survivalGUI.ShowTooltip(show, text1, text2, position);
    }

    public void InvokeShowNextButton()
    {
        // Lets NextDay run again, for example after a yes/no answer.
        _nextDayButton.IsVisible = true;
    }

    public void InvokeShowJournal()
    {
        _journal.IsVisible = true;
        _survivalGUI.JournalHidden = false;
    }

    public void InvokeHideJournal()
    {
        _journal.IsVisible = false;
        _survivalGUI.JournalHidden = true;
    }

    /// <summary>
    /// Unlike InvokeShowJournal and InvokeHideJournal, the temporary variants leave JournalHidden
    /// unchanged and pass the callback to the GUI's transition coroutine.
    /// </summary>
    public void InvokeShowJournalTemp(CustomAction action)
    {
        _journal.IsVisible = true;
        StartCoroutine(_survivalGUI.TransitionJournalTemp(action));
    }

    public void InvokeHideJournalTemp(CustomAction action)
    {
        _journal.IsVisible = false;
        StartCoroutine(_survivalGUI.TransitionJournalTemp(action));
    }

    public void InvokeTimerFadeIn()
    {
        // Switches the GUI's timer text on or off directly.
        _survivalGUI._datTimerText.enabled = true;
    }

    public void InvokeTimerFadeOut()
    {
        _survivalGUI._datTimerText.enabled = false;
    }

    public void InvokeSceneFadeIn()
    {
        // Opacity 1 makes the scene fully visible; 0 hides it.
        _scene.Opacity = 1f;
    }

    public void InvokeSceneFadeOut()
    {
        _scene.Opacity = 0f;
    }
}
