/*
 * Drives a journal-style survival screen built from df controls. It toggles panels, fills ration
 * sprites and item choice slots, shows tooltips, doodles and hats, and routes show, hide and fade
 * requests to SurvivalControl. Status text flows from AddTextEntry and InsertTextEntry into a
 * reused list of JournalTextEntry objects. OutputStatus writes that list into _statusText, and
 * SetStatusText replaces "srv_" keys with localized text before putting it on every page label.
 * ProcessStatusTextPages then counts pages and pads the last one with "<br>" tags; the random
 * doodles are placed using that page count. SaveGame and LoadGame write and read a fixed sequence
 * of values with BinaryFormatter, so the two must stay in the same order.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Assets.Scripts.GUI;
using UnityEngine;

[System.Serializable]
public class SurvivalGUI : ISaveable
{
    #region Public fields

    /// <summary>
    /// Each direct child of this control is saved by name with its visibility, and restored by
    /// looking the name up again.
    /// </summary>
    [SerializeField] private dfControl _sceneControl;
    /// <summary>
    /// Receives the current content of DayText whenever ShowTimer is called with true.
    /// </summary>
    [SerializeField] public Wrapped _datTimerText;
    [SerializeField] private dfLabel _textTitleLabel;
    /// <summary>
    /// Indexed by label number in TryToShowActiveDoodle; doodle controls are found by name inside
    /// these panels.
    /// </summary>
    [SerializeField] private dfPanel[] _statusPanels; // One for each label
    /// <summary>
    /// Every label gets the same text. Element 0 alone supplies the size and font measurements used
    /// for paging and scrolling.
    /// </summary>
    [SerializeField] private dfRichTextLabel[] _statusPagesLabels; // 2 now - might have to use more at some point if we figure out a way to put a pause between splitting status
    [SerializeField] private dfRichTextLabel _expeditionStatusLabel;
    [SerializeField] private dfPanel _expeditionPanel;
    [SerializeField] private dfPanel _rationPanel;
    [SerializeField] private dfPanel _eventPanel;
    [SerializeField] private dfPanel _eventExpeditionPanel;
    [SerializeField] private dfLabel _eventExpeditionCharTextLabel;
    [SerializeField] private dfLabel _eventExpeditionCharCustomTextLabel;
    [SerializeField] private dfPanel _eventYesNoDecisionPanel;
    [SerializeField] private dfPanel _eventItemDecisionPanel1;
    [SerializeField] private dfPanel _eventItemDecisionPanel2;
    [SerializeField] private dfPanel _eventItemDecisionPanel3;
    [SerializeField] private dfPanel _eventItemDecisionPanel4;
    [SerializeField] private SurvivalInventoryItem[] _inventoryItems;
    [SerializeField] private dfPanel _endGui;
    [SerializeField] private dfLabel _expeditionDadLabel;
    [SerializeField] private dfLabel _expeditionMomLabel;
    [SerializeField] private dfLabel _expeditionSonLabel;
    [SerializeField] private dfLabel _expeditionDaughterLabel;
    [SerializeField] private dfControl[] _rationChars;
    /// <summary>
    /// One sprite per whole ration. The array length is the threshold above which the extra-rations
    /// label appears.
    /// </summary>
    [SerializeField] private dfSprite[] _waterRations;
    [SerializeField] private dfSprite[] _foodRations;
    [SerializeField] private dfLabel _waterExtraRations;
    [SerializeField] private dfLabel _foodExtraRations;
    /// <summary>
    /// Names of doodle controls picked at random. An empty entry means no doodle is shown for that
    /// pick.
    /// </summary>
    [SerializeField] private string[] _shortStatusDoodles;
    [SerializeField] private string[] _longStatusDoodles;
    /// <summary>
    /// ShowEventDoodle shows the one sprite whose object name matches and hides the rest.
    /// </summary>
    [SerializeField] private dfSprite[] _eventDoodles;
    [SerializeField] private dfSprite _lights;
    [SerializeField] private dfSprite _fly;
    [SerializeField] private GameObject _dust;
    /// <summary>
    /// _fanCycle is started when the fan is turned on, while _fanRunner is stopped when it is
    /// turned off.
    /// </summary>
    [SerializeField] private dfTweenPlayableBase _fanCycle;
    [SerializeField] private dfTweenPlayableBase _fanRunner;
    /// <summary>
    /// Their tooltips start as localization keys and are overwritten in place by
    /// InitializeInfoControls. Each call therefore looks up whatever tooltip text is currently
    /// stored.
    /// </summary>
    [SerializeField] private dfControl[] _infoControls;
    [SerializeField] private dfLabel _tooltip1;
    [SerializeField] private dfLabel _tooltip2;
    [SerializeField] private dfControl _interactionLayer;
    [SerializeField] private dfRichTextLabel _eventTextLabel;
    /// <summary>
    /// Searched by object name when a hat needs an atlas, and unloaded together in CleanUp.
    /// </summary>
    [SerializeField] private List<dfAtlas> _additionalContentAtlases = new List<dfAtlas>();
    #endregion Public fields

    #region Private fields

    private bool _journalHidden;
    /// <summary>
    /// Set by ShowJournalTemp so that a repeated hide or show request does not fire the
    /// SurvivalControl event twice.
    /// </summary>
    private bool _journalHiddenTemp;
    /// <summary>
    /// True during TransitionJournalTemp's one-second wait; ShowJournalTemp ignores all calls while
    /// it is set.
    /// </summary>
    private bool _journalTransitioning;
    private bool _fanOn;
    private bool _canFlipStatusPage = true;
    /// <summary>
    /// The remembered layer state that the parameterless EnableInteractionLayer restores after an
    /// unpause.
    /// </summary>
    private bool _interactionLayerActive;
    /// <summary>
    /// Empty height left at the bottom of the last status page at the most recent padding, in label
    /// units. ShowActiveDoodles shows the long doodle only when this exceeds half a page.
    /// </summary>
    private float _lastStatusDiff;
    /// <summary>
    /// Page count from the most recent ProcessStatusTextPages plus its pageAppend. It starts at 1
    /// and is reset to 1 by ResetStatus.
    /// </summary>
    private int _statusPages = 1;
    private int _currentStatusPage;
    private int _currentlyUsedStatusLabel;
    /// <summary>
    /// Localized text currently on the labels; the raw form below keeps the "srv_" keys and is what
    /// SaveGame stores.
    /// </summary>
    private string _currentStatusText = string.Empty;
    private string _currentStatusTextRaw = string.Empty;
    private string _currentEventText = string.Empty;
    private string _currentExpeditionText = string.Empty;
    private string _eventExpeditionCharCustomText = string.Empty;
    private string _activeStatusDoodle = string.Empty;
    /// <summary>
    /// -1 means no page, so TryToShowActiveDoodle never matches it.
    /// </summary>
    private int _activeStatusDoodlePage = -1;
    private string _activeLongStatusDoodle = string.Empty;
    private int _activeLongStatusDoodlePage = -1;
    // THE TEXTBOXES
    private StringBuilder _dayText = new StringBuilder();
    /// <summary>
    /// Receives the output of the text entries; ProcessStatusTextPages also rebuilds it from the
    /// localized text.
    /// </summary>
    private StringBuilder _statusText = new StringBuilder();
    private StringBuilder _rationText = new StringBuilder();
    private StringBuilder _eventText = new StringBuilder();
    private StringBuilder _expeditionText = new StringBuilder();
    #endregion

    #region Journal text entries

    /// <summary>
    /// Entries are reused rather than removed. Slots at or past _nextFreeTextEntry are reset
    /// objects waiting to be overwritten. The limit only sets the initial capacity, so Insert can
    /// grow the list beyond 50.
    /// </summary>
    private List<JournalTextEntry> _textEntries = new List<JournalTextEntry>(TextEntriesLimit);
    private const int TextEntriesLimit = 50;
    /// <summary>
    /// Number of live entries, and the index of the next slot AddTextEntry overwrites or appends.
    /// </summary>
    private int _nextFreeTextEntry;
    #endregion

    private SurvivalControl _survivalControl;
    /// <summary>
    /// Looks the controller up again when the cache is null or its game object has been destroyed,
    /// since Unity's overloaded null check treats destroyed objects as false.
    /// </summary>
    private SurvivalControl SurvivalControl
    {
        get
        {
            if (_survivalControl == null || !_survivalControl.gameObject)
                _survivalControl = GlobalTools.GetController<SurvivalControl>();
            return _survivalControl;
        }
    }

    /// <summary>
    /// _infoControls has no initializer, so InitializeInfoControls may find it null here and then
    /// does nothing.
    /// </summary>
    public SurvivalGUI()
    {
        InitializeInfoControls();
    }

    public void Initialize()
    {
        // Without a PauseMenuControl in the scene, the interaction layer is not toggled on pause
        // or unpause.
        var pauseMenuControl = Object.FindObjectOfType<PauseMenuControl>();
        if (pauseMenuControl != null)
        {
            pauseMenuControl.Pause += DisableInteractionLayer;
            pauseMenuControl.Unpause += EnableInteractionLayer;
        }

        switch (Settings.Data.CurrentLanguageCode)
        {
            // Japanese gets a fixed font size of 31 and a local y of 0.13 for the event text;
            // other languages keep the values set on the label.
            case "JA":
                _eventTextLabel.FontSize = 31;
                _eventTextLabel.transform.localPosition = new Vector3(_eventTextLabel.transform.localPosition.x, 0.13f, _eventTextLabel.transform.localPosition.z);
                break;
            default:
                break;
        }

        // Make sure the bottom text is correct (on localisation)
        SetExpeditionCustomLabel(_eventExpeditionCharCustomText);
    }

    public void CleanUp()
    {
        // GetAdditionalContentAtlas calls CreateMaterial again when an unloaded atlas is next used
        // for a hat.
        foreach (var atlas in _additionalContentAtlases)
        {
            atlas.UnloadAssets();
        }
    }

    /// <summary>
    /// The writes here form the save format. LoadGame reads the same values in the same order, so
    /// adding, removing or reordering a write must be mirrored there. Null strings are written as
    /// empty strings.
    /// </summary>
    public void SaveGame(BinaryFormatter bf, FileStream file)
    {
        bf.Serialize(file, _fanOn);
        // The count goes first so the loader knows how many name and visibility pairs follow.
        bf.Serialize(file, _sceneControl.transform.childCount);
        for (var i = 0; i < _sceneControl.transform.childCount; i++)
        {
            var child = _sceneControl.transform.GetChild(i);
            // The saved name and visibility come from the child's dfControl component.
            var control = child.GetComponent<dfControl>();
            bf.Serialize(file, control.name);
            bf.Serialize(file, control.IsVisible);
        }

        // Doodles
        bf.Serialize(file, _currentStatusTextRaw ?? string.Empty); // Let's not recalculate a lot of stuff after Load
        bf.Serialize(file, _activeLongStatusDoodle ?? string.Empty);
        bf.Serialize(file, _activeLongStatusDoodlePage);
        bf.Serialize(file, _activeStatusDoodle ?? string.Empty);
        bf.Serialize(file, _activeStatusDoodlePage);

        // End expedition custom label
        bf.Serialize(file, _eventExpeditionCharCustomText ?? string.Empty);
    }

    public void LoadGame(BinaryFormatter bf, FileStream file)
    {
        // Assigned through FanOn so the fan tweens start or stop to match the loaded state.
        FanOn = (bool)bf.Deserialize(file);

        var childCount = (int)bf.Deserialize(file);
        for (var i = 0; i < childCount; i++)
        {
            var name = bf.Deserialize(file) as string;
            var visible = (bool)bf.Deserialize(file);
            // A name with no matching control is skipped, but its two values were still read,
            // which keeps the stream aligned.
            var control = _sceneControl.Find(name);
            if (control != null)
                control.IsVisible = visible;
        }
        
        _currentStatusTextRaw = bf.Deserialize(file) as string;
        // Appended without clearing, so anything already in _statusText stays in front; the labels
        // are not updated here.
        _statusText.Append(_currentStatusTextRaw);
        _activeLongStatusDoodle = bf.Deserialize(file) as string;
        _activeLongStatusDoodlePage = (int)bf.Deserialize(file);
        _activeStatusDoodle = bf.Deserialize(file) as string;
        _activeStatusDoodlePage = (int)bf.Deserialize(file);

        _eventExpeditionCharCustomText = bf.Deserialize(file) as string;
    }

    public void ShowEnd()
    {
        if (_endGui != null)
            _endGui.IsVisible = true;
    }

    /// <summary>
    /// Shows val as whole sprites, one partly filled sprite and a "+n" overflow label. With 3
    /// sprites and val 2.5, sprites 0 and 1 are full and sprite 2 is filled to 0.5. With val 4.5,
    /// all three are full and the label reads "+1". With val 3.5, all three are full and the label
    /// reads "+". With val 3.0, the label stays hidden.
    /// </summary>
    private void ShowRationPanelValue(float val, dfSprite[] rations, dfLabel extraRations)
    {
        var fullVal = Mathf.FloorToInt(val);
        extraRations.IsVisible = false;
        for (var i = 0; i < rations.Length; i++)
        {
            rations[i].IsVisible = i < fullVal;
            // Resetting the fill keeps a partial fill from an earlier call off sprites that are
            // now whole.
            rations[i].FillAmount = 1;
        }

        extraRations.IsVisible = val > rations.Length;
        if (extraRations.IsVisible)
        {
            var extraVal = Mathf.FloorToInt(val - rations.Length);
            // An overflow under one whole ration shows "+" with no number.
            extraRations.Text = extraVal == 0 ? "+" + string.Empty : "+" + extraVal;
        }

        // Now do the partial rations
        var diff = val - fullVal;
        if (diff > 0)
        {
            // A fraction beyond the last sprite is expressed only through the extra label.
            if (fullVal >= rations.Length)
                extraRations.IsVisible = true;
            else if (rations.Length > fullVal)
            {
                rations[fullVal].IsVisible = true;
                rations[fullVal].FillAmount = diff;
            }
        }
    }

    public void ShowRationPanel(bool show, float food, float water)
    {
        // Hiding leaves the sprites and labels in their last state.
        _rationPanel.IsVisible = show;
        if (show)
        {
            ShowRationPanelValue(food, _foodRations, _foodExtraRations);
            ShowRationPanelValue(water, _waterRations, _waterExtraRations);
        }
    }

    public void RefreshRationCharacters()
    {
        for (var i = 0; i < _rationChars.Length; i++)
        {
            var rationChar = _rationChars[i].GetComponent<RationsCharacter>();
            // Every ration character except the current medkit target loses its medkit.
            if (rationChar != null && SurvivalControl.TheRationManager.MedkitTarget != rationChar.DecisionChar)
                rationChar.DeactivateMedkit();
        }
    }

    /// <summary>
    /// Null or empty text shows the default label and hides the custom one. "none" hides both,
    /// though it is still looked up and stored. Any other text is treated as a localization key for
    /// the visible custom label. The text is kept for saving and for Initialize.
    /// </summary>
    public void SetExpeditionCustomLabel(string text)
    {
        var referenceMissing = string.IsNullOrEmpty(text);
        _eventExpeditionCharCustomText = text;
        var deactivateLabel = text == "none";
        _eventExpeditionCharTextLabel.IsVisible = referenceMissing && !deactivateLabel;
        _eventExpeditionCharCustomTextLabel.IsVisible = !referenceMissing && !deactivateLabel;
        if (!referenceMissing)
            _eventExpeditionCharCustomTextLabel.Text = Settings.Data.LocalizationManager.GetValue(text);
    }

    public void ShowEventExpeditionPanel(bool show, bool showChar = false, Character character = null)
    {
        _eventExpeditionPanel.IsVisible = show;
        // Found by name under the expedition panel and used in both branches.
        var inventory = _eventExpeditionPanel.Find("InventoryPanel");
        if (show)
        {
            // Items are reset only when the inventory goes from hidden to shown, so choices made
            // while it was already open survive.
            if (inventory.IsVisible != show)
            {
                // Reset all the items and only show the required items
                for (var i = 0; i < inventory.transform.childCount; i++)
                {
                    var item = inventory.transform.GetChild(i).GetComponent<SurvivalInventoryItem>();
                    if (item != null)
                        item.Reset();
                }
            }
            inventory.IsVisible = show;

            var curEvent = SurvivalControl.TheEventManager.CurrentEvent;
            if (curEvent != null)
            {
                // An event that ignores the inventory choice hides the inventory again straight
                // after it was shown.
                inventory.IsVisible = !curEvent.IgnoreInventoryChoice;
            }


            var characterPanel = _eventExpeditionPanel.Find("CharacterPanel");
            for (var i = 0; i < characterPanel.transform.childCount; i++)
            {
                var expChar = characterPanel.transform.GetChild(i).GetComponent<ExpeditionCharacter>();
                // With showChar, every expedition character except the given one is reset; without
                // it, no character is touched.
                if (showChar && expChar != null && expChar.DecisionChar != character)
                    expChar.Reset();
            }
        }
        else
        {
            inventory.IsVisible = false;
        }
    }

    public void ShowEventYesNoDecisionPanel(bool show)
    {
        _eventYesNoDecisionPanel.IsVisible = show;
        // Both buttons get the hidden opacity of 0.3 whatever show is, and their visibility is
        // left unchanged.
        ShowControl("ButtonYes", false, 1, 0.3f);
        ShowControl("ButtonNo", false, 1, 0.3f);
    }

    public void PopulateEventItemPanel(SurvivalEvent e)
    {
        dfPanel panel = null;
        if (e == null)
            return;

        // Only events with 1 to 4 items have a panel; any other count leaves panel null and
        // returns below.
        switch (e.ItemCount)
        {
            case 1:
                panel = _eventItemDecisionPanel1;
                break;

            case 2:
                panel = _eventItemDecisionPanel2;
                break;

            case 3:
                panel = _eventItemDecisionPanel3;
                break;

            case 4:
                panel = _eventItemDecisionPanel4;
                break;

            default:
                break;
        }

        if (!panel)
            return;

        var eventItems = panel.GetComponentsInChildren<EventItem>();
        for (var i = 0; i < eventItems.Length; i++)
        {
            var eventItem = eventItems[i];
            // Every slot is cleared first, so slots past the item count or with an unknown
            // template stay empty.
            eventItem.Clear();
            if (e.ItemCount <= i) continue;

            var id = e.GetItem(i);
            var survivalItem = SurvivalControl.TheItemManager.GetItemTemplate(id);
            if (survivalItem == null) continue;

            eventItem.ItemName = survivalItem.SurvivalName;
            eventItem.DecisionItem = SurvivalControl.Data.GetAvailableItem(id);

            var iconName = survivalItem.IconName;
            var itemCount = e.GetItemCount(id);
            if (itemCount > 1)
                iconName = string.Format("{0}_{1}", iconName, itemCount);

            eventItem.Sprite.SpriteName = iconName;
        }
    }

    /// <summary>
    /// Returns the first index at or after startIndex whose entry type equals entryType and whose
    /// neighbours pass Compare with prevEntryType and nextEntryType; otherwise -1. Before index 0
    /// and after the last live entry there is no neighbour. Such an edge only passes when the
    /// requested neighbour type is NONE or WILDCARD. The scan runs over the whole list, reset slots
    /// included.
    /// </summary>
    private int FindTextEntryMatch(int startIndex, EJournalTextEntryType entryType, EJournalTextEntryType prevEntryType = EJournalTextEntryType.WILDCARD, EJournalTextEntryType nextEntryType = EJournalTextEntryType.WILDCARD)
    {
        var match = -1;
        for (var i = startIndex; i < _textEntries.Count; i++)
        {
            if (_textEntries[i].EntryType != entryType) continue; // We're looking for the other part
            var prevIndex = i - 1;
            if (prevIndex < 0)
            {
                if (prevEntryType != EJournalTextEntryType.NONE && prevEntryType != EJournalTextEntryType.WILDCARD) // The entry directly before must not be empty
                    continue; // The first item never has a "preceding item" -- so it counts as empty
            }
            else if (!_textEntries[prevIndex].Compare(prevEntryType))
                continue;

            var nextIndex = i + 1;
            if (nextIndex >= _nextFreeTextEntry)
            {
                if (nextEntryType != EJournalTextEntryType.NONE && nextEntryType != EJournalTextEntryType.WILDCARD) // The entry directly after must not be empty
                    continue; // If the list is not full, then empty string entries don't count
            }
            else if (!_textEntries[nextIndex].Compare(nextEntryType))
                continue;

            match = i;
            break;
        }

        return match;
    }

    public void ShowEventItemDecisionPanel(bool show, bool showItem = false, Item item = null, bool foodItem = false, bool waterItem = false)
    {
        dfPanel panel = null;
        var currentEvent = SurvivalControl.TheEventManager.CurrentEvent;
        // Yes/no events and events with other than 1 to 4 items leave all item panels untouched.
        if (currentEvent != null && !currentEvent.YesAndNoDecision)
        {
            switch (currentEvent.ItemCount)
            {
                case 1:
                    panel = _eventItemDecisionPanel1;
                    break;

                case 2:
                    panel = _eventItemDecisionPanel2;
                    break;

                case 3:
                    panel = _eventItemDecisionPanel3;
                    break;

                case 4:
                    panel = _eventItemDecisionPanel4;
                    break;

                default:
                    break;
            }

            if (panel != null)
            {
                // Open the correct item panel
                // Load up item names and check display flags - show only those required (check item, then flags)
                panel.IsVisible = show;
                if (!show) return;

                var eventItems = panel.GetComponentsInChildren<EventItem>();
                foreach (var eventItem in eventItems)
                {
                    // Without showItem, the panel is only shown and no slot is reset.
                    if (!showItem || eventItem == null) continue;
                    // Every slot except the chosen item is reset. The chosen one is also reset
                    // when foodItem or waterItem is set and its name is not "food" or "water"
                    // respectively.
                    if (eventItem.DecisionItem != item)
                        eventItem.Reset();
                    else if (foodItem && eventItem.ItemName != "food")
                        eventItem.Reset();
                    else if (waterItem && eventItem.ItemName != "water")
                        eventItem.Reset();
                }
            }
        }
    }

    public void ToggleLights()
    {
        // Flips the current state, so two calls restore it.
        if (_lights != null) _lights.IsVisible = !_lights.IsVisible;
    }

    public void EnableFly(bool enable)
    {
        if (_fly != null) _fly.gameObject.SetActive(enable);
    }

    public void EnableDust(bool enable)
    {
        if (_dust != null) _dust.SetActive(enable);
    }
    
    public void ShowEventPanel(bool show)
    {
        _eventPanel.IsVisible = show;
    }

    /// <summary>
    /// Returns false for a null object or one without a dfControl.
    /// </summary>
    public bool IsItemVisible(GameObject item)
    {
        if (item != null)
        {
            var control = item.GetComponent<dfControl>();
            if (control != null)
            {
                return control.IsVisible;
            }
        }

        return false;
    }

    public void ShowItem(GameObject item, bool show)
    {
        if (item != null)
        {
            var control = item.GetComponent<dfControl>();
            if (control != null)
            {
                if (!show)
                {
                    // Hiding also hides every direct child control. Showing leaves the children's
                    // own visibility as it was.
                    for (var i = 0; i < control.Controls.Count; i++)
                    {
                        control.Controls[i].IsVisible = show;
                    }
                }
                control.IsVisible = show;
            }
        }
    }

    /// <summary>
    /// Searches the parent's transform when a parent is given, otherwise uses GameObject.Find,
    /// which only sees active objects. Returns the object found, or null when nothing matched.
    /// </summary>
    public GameObject ShowItem(string name, bool show, GameObject parent = null)
    {
        if (parent != null)
        {
            var child = parent.transform.Find(name);
            if (child != null)
            {
                ShowItem(child.gameObject, show);
                return child.gameObject;
            }
        }
        else
        {
            var go = GameObject.Find(name);
            if (go != null)
            {
                ShowItem(go, show);
                return go.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Same lookup as ShowItem; returns false when no object is found.
    /// </summary>
    public bool IsShown(string name, GameObject parent = null)
    {
        if (parent != null)
        {
            var child = parent.transform.Find(name);
            if (child != null)
            {
                var control = child.GetComponent<dfControl>();
                return control.IsVisible;
            }
        }
        else
        {
            var go = GameObject.Find(name);
            if (go != null)
            {
                var control = go.GetComponent<dfControl>();
                return control.IsVisible;
            }
        }

        return false;
    }

    public void ShowJournal(bool show)
    {
        if (show)
            SurvivalControl.InvokeShowJournal();
        else
            SurvivalControl.InvokeHideJournal();
    }

    public void EnableInteractionLayer()
    {
        // Used as the unpause handler: it re-enables the layer only if the remembered state says
        // it was active.
        if (_interactionLayerActive)
            EnableInteractionLayer(true, true);
    }

    public void DisableInteractionLayer()
    {
        // Remembers nothing, so the state from before the pause is still there for the unpause.
        EnableInteractionLayer(false, false);
    }

    public void EnableInteractionLayer(bool enable, bool rememberState)
    {
        // While SurvivalControl.InteractionLock is set, enabling is refused and the remembered
        // state is left unchanged.
        if (enable && SurvivalControl.InteractionLock) return;
        if (_interactionLayer != null) _interactionLayer.gameObject.SetActive(enable);
        if (rememberState) _interactionLayerActive = enable;
    }

    /// <summary>
    /// Hiding the journal temporarily enables the interaction layer and showing it disables it;
    /// both record that state. A show only acts if the journal is hidden, and a hide only if it is
    /// shown.
    /// </summary>
    public void ShowJournalTemp(bool show, SurvivalControl.CustomAction action = null)
    {
        if (_journalTransitioning) return;

        if (show)
        {
            if (_journalHiddenTemp)
            {
                _journalHiddenTemp = false;
                SurvivalControl.InvokeShowJournalTemp(action);
                EnableInteractionLayer(false, true);
            }
        }
        else if (!_journalHiddenTemp)
        {
            _journalHiddenTemp = true;
            SurvivalControl.InvokeHideJournalTemp(action);
            EnableInteractionLayer(true, true);
        }
    }

    /// <summary>
    /// Only runs when started as a coroutine. It blocks ShowJournalTemp for one second, then calls
    /// the action if one was given.
    /// </summary>
    public IEnumerator TransitionJournalTemp(SurvivalControl.CustomAction action)
    {
        _journalTransitioning = true;
        yield return new WaitForSeconds(1.0f);
        _journalTransitioning = false;
        if (action != null) action();
    }

    public void ShowTimer(bool show)
    {
        if (show)
        {
            // The timer text is refreshed from DayText only on show; hiding just fades it out.
            _datTimerText.text = _dayText.ToString();
            SurvivalControl.InvokeTimerFadeIn();
        }
        else
        {
            SurvivalControl.InvokeTimerFadeOut();
        }
    }

    public void ShowScene(bool show)
    {
        if (_sceneControl != null)
        {
            if (show)
                _sceneControl.Show();
            else
                _sceneControl.Hide();
        }
    }

    public void FadeScene(bool fadeIn)
    {
        if (fadeIn)
            SurvivalControl.InvokeSceneFadeIn();
        else
            SurvivalControl.InvokeSceneFadeOut();
    }

    public void ShowControl(string name, bool show, float showVal, float hideVal, bool visibility = false)
    {
        // GameObject.Find sees only active objects; the result is used without a check.
        var ctrl = GameObject.Find(name).GetComponent<dfControl>();
        if (show)
            ctrl.Opacity = showVal;
        else
            ctrl.Opacity = hideVal;

        // By default only the opacity changes and the control keeps its visibility.
        if (visibility)
            ctrl.IsVisible = show;
    }

    public void ClearTexts()
    {
        // Clears day, status, entries, event and ration text. Expedition text and the text already
        // on labels are kept.
        DayText.Remove(0, DayText.Length);
        StatusText.Remove(0, StatusText.Length);
        ClearTextEntries();
        EventText.Remove(0, EventText.Length);
        RationText.Remove(0, RationText.Length);
    }

    public void SetTitleText(string text)
    {
        _textTitleLabel.Text = text;
    }

    public void SetExpeditionText(string text, string dadText, string momText, string daughterText, string sonText)
    {
        if (_expeditionStatusLabel != null)
        {
            // The current expedition text is stored only when the status label exists.
            _currentExpeditionText = text;
            _expeditionStatusLabel.Text = text;
        }

        if (_expeditionDadLabel != null)
            _expeditionDadLabel.Text = dadText;

        if (_expeditionMomLabel != null)
            _expeditionMomLabel.Text = momText;

        if (_expeditionSonLabel != null)
            _expeditionSonLabel.Text = sonText;

        if (_expeditionDaughterLabel != null)
            _expeditionDaughterLabel.Text = daughterText;
    }

    public void ClearExpeditionText()
    {
        // The labels keep showing the old text until SetExpeditionText is called.
        _expeditionText.Remove(0, _expeditionText.Length);
        _currentExpeditionText = string.Empty;
    }
    
    public void OutputStatus()
    {
        // Order matters: spacing is fixed first, then the entries are appended to _statusText,
        // which is not cleared here, then the result is localized and displayed. Clear the status
        // text beforehand to avoid repeating older output.
        ProcessTextEntries();
        OutputTextEntries(_statusText);
        SetStatusText();
    }

    public void SetStatusText(string text = null)
    {
        // Without text, the content of _statusText is displayed.
        if (string.IsNullOrEmpty(text))
            text = StatusText.ToString();
        if (_statusPagesLabels != null && _statusPagesLabels.Length > 0)
        {
            var localizedText = LocalizeText(text);
            // The raw and localized copies are stored only when there are page labels.
            _currentStatusTextRaw = text;
            _currentStatusText = localizedText;
            for (var i = 0; i < _statusPagesLabels.Length; i++)
            {
                _statusPagesLabels[i].Text = localizedText;
            }
        }
    }

    /// <summary>
    /// Each "srv_" key runs over letters, digits and underscores and is swapped for its localized
    /// value. A run stops early where another "srv_" begins, so "srv_asrv_b" yields the keys
    /// "srv_a" and "srv_b". Without keys, the text is returned unchanged.
    /// </summary>
    private string LocalizeText(string text)
    {
        if (!string.IsNullOrEmpty(text) && text.Length > 0)
        {
            var sbReplacedText = new StringBuilder(text);
            var start = 0;
            var escaped = false;
            while (start < text.Length && start >= 0)
            {
                start = text.IndexOf("srv_", start);
                if (start >= 0)
                {
                    // The search normally starts one past the key's own "s" so it is not split at
                    // once. After an early stop, the first loop step consumes that "s" by clearing
                    // escaped instead.
                    var end = escaped ? start : start + 1;
                    for (; end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'); end++)
                    {
                        if (escaped)
                            escaped = false;
                        else if (text[end] == "srv_"[0] && text.IndexOf("srv_", end) == end)
                        {
                            escaped = true;
                            break;
                        }
                    }

                    var key = text.Substring(start, end - start);
                    // Earlier replacements change the builder's length, so the key's position in
                    // the builder is its text index plus the length difference. If "srv_a" at
                    // index 2 became "Hi", a key at text index 10 sits at builder index 7.
                    sbReplacedText.Replace(key, Settings.Data.LocalizationManager.GetValue(key), start + sbReplacedText.Length - text.Length, key.Length);
                    // When no further key is found, start becomes -1 and the loop ends.
                    start = end;
                }
            }
            return sbReplacedText.ToString();
        }
        return text;
    }

    public void ClearStatusText()
    {
        // The labels and _currentStatusTextRaw keep their old content.
        _statusText.Remove(0, _statusText.Length);
        _currentStatusText = string.Empty;
        ClearTextEntries();
    }

    public void ResetExpeditionCustomCharText()
    {
        SetExpeditionCustomLabel(null);
    }

    public void ResetStatus()
    {
        // Only the page count and label text are reset; the builders and doodles stay.
        _statusPages = 1;
        if (_statusPagesLabels != null)
        {
            for (var i = 0; i < _statusPagesLabels.Length; i++)
            {
                _statusPagesLabels[i].Text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Splits the displayed status into label-height pages and pads the last page with "&lt;br&gt;"
    /// tags. It sets _statusPages, which the doodle pickers and LongStatus read. It must follow
    /// SetStatusText, because it rebuilds _statusText from the localized text.
    /// </summary>
    public void ProcessStatusTextPages(string append = null, int pageAppend = 0)
    {
        if (_statusPagesLabels != null && _statusPagesLabels.Length > 0)
        {
            // Split the text to separate pages, which I guess means measuring size against height of the element
            // We know we have to keep it in one tab each, so let's do just that
            _currentStatusPage = 0;
            _currentlyUsedStatusLabel = 0;

            // True when the content height is an exact multiple of the label height, e.g. 600 over
            // 200; then no padding is added.
            var allowEnds = _statusPagesLabels[0].ContentSize.y/_statusPagesLabels[0].Size.y%1f == 0f;
            var sliderHeight = _statusPagesLabels[0].Size.y;
            var fullHeight = _statusPagesLabels[0].ContentSize.y;
            var viewHeight = sliderHeight;

            var pageCount = 1; // We have the first one anyway

            _statusText.Remove(0, _statusText.Length);
            _statusText.Append(_currentStatusText);

            var breaks = 0;
            // Only the last 12 characters are searched. For text ending in "<br><br>", the first
            // search finds the break at length-8. Advancing by 4 finds it again, which prevIndex
            // skips. The next search finds length-4, giving 2 breaks.
            var searchIndex = _currentStatusText.Length - "<br>".Length*3; // We know that the last break is not used in counting
            if (searchIndex > 0)
            {
                var index = -1;
                var prevIndex = -1;
                while ((index = _currentStatusText.IndexOf("<br>", searchIndex)) >= 0)
                {
                    if (index != prevIndex)
                        breaks++;
                    searchIndex += "<br>".Length;
                    prevIndex = index;
                }
            }


            // We discount the last double <br> from the height count
            fullHeight -= _statusPagesLabels[0].FontSize*breaks;

            // Adds one label height per page until the text fits, e.g. height 200 and text 450
            // gives 3 pages with 150 empty. At FontSize 30, that pads 5 breaks. If the text never
            // fits, pageCount ends at 101.
            while (pageCount <= 100)
            {
                if (fullHeight <= viewHeight)
                {
                    // We have to scroll to bottom afterwards, moreover, dirty trick:
                    if (allowEnds) break;
                    var diff = viewHeight - fullHeight;
                    _lastStatusDiff = diff;
                    var numBreaks = Mathf.RoundToInt(diff/_statusPagesLabels[0].FontSize);
                    AddLineBreak(_statusText, numBreaks);
                    break;
                }
                viewHeight += sliderHeight;
                pageCount++;
            }

            if (!string.IsNullOrEmpty(append))
                _statusText.Append(append);

            // no more double breaks, but good to see the results always...
            if (Settings.Data.DoesCurrentLanguageWordwrap())
                _currentStatusText = _statusText.ToString().Replace(System.Environment.NewLine, string.Empty);
            else
                _currentStatusText = _statusText.ToString();

            for (var i = 0; i < _statusPagesLabels.Length; i++)
                _statusPagesLabels[i].Text = _currentStatusText;

            _statusPages = pageCount + pageAppend;

        }
    }

    /// <summary>
    /// pageIndex picks a label, not a page. Unless toEnd is set, both directions scroll to
    /// _currentStatusPage times the label height, e.g. page 2 at height 200 gives y 400.
    /// </summary>
    public void ScrollStatusPage(int pageIndex, bool down, bool toEnd = false)
    {
        if (_statusPagesLabels != null && _statusPagesLabels.Length > 0 && pageIndex >= 0 && pageIndex < _statusPagesLabels.Length)
        {
            if (down)
            {
                if (toEnd)
                    _statusPagesLabels[pageIndex].ScrollToBottom();
                else
                    _statusPagesLabels[pageIndex].ForceScrollPosition(new Vector2(0, _currentStatusPage*_statusPagesLabels[0].Size.y));
            }
            else
            {
                if (toEnd)
                    _statusPagesLabels[pageIndex].ScrollToTop();
                else
                    _statusPagesLabels[pageIndex].ForceScrollPosition(new Vector2(0, _currentStatusPage * _statusPagesLabels[0].Size.y));
            }
        }
    }

    public void SetRationText(string text)
    {
        // The label is found by name and cast, then used without a check.
        var textLabel = _rationPanel.Find("TextLabel") as dfRichTextLabel;
        textLabel.Text = text;

    }

    public void SetEventText(string text)
    {
        _eventTextLabel.Text = text;
        _currentEventText = text;
    }

    /// <summary>
    /// Removes breaks only within the last count × 4 characters, e.g. "abc&lt;br&gt;&lt;br&gt;"
    /// with count 2 becomes "abc". A builder made only of those breaks gives index 0 and is left as
    /// is.
    /// </summary>
    public static void RemoveLineBreak(StringBuilder sb, int count = 1)
    {
        if (sb != null && sb.Length > 0)
        {
            var index = sb.Length - "<br>".Length * count;
            if (index > 0)
            {
                sb.Replace("<br>", string.Empty, index, "<br>".Length * count);
            }
        }
    }

    public static void AddLineBreak(StringBuilder sb, int count = 1, bool testIfNotEmpty = true, bool append = true, int insertIndex = 0)
    {
        // With testIfNotEmpty, an empty builder gets no breaks. With append false, each break is
        // inserted at the same insertIndex.
        if (!testIfNotEmpty || sb.Length > 0)
        {
            // Add new line seem(s)
            for (var i = 0; i < count; i++)
            {
                if (append)
                {
                    sb.Append("<br>");
                }
                else
                {
                    sb.Insert(insertIndex, "<br>");
                }
            }
        }
        // Runs even when nothing was added. It deletes every run of four breaks anywhere in the
        // builder, in place, e.g. "<br><br>" plus two more vanishes entirely.
        sb = sb.Replace("<br><br><br><br>", string.Empty); // Replaces multiple instances as well
    }

    public void ShowActiveDoodles(int page, int label)
    {
        TryToShowActiveDoodle(page, label, _activeStatusDoodlePage, _activeStatusDoodle);
        // The long doodle needs more than half a page of empty space left on the last page, as
        // measured by the last padding.
        TryToShowActiveDoodle(page, label, _activeLongStatusDoodlePage, _activeLongStatusDoodle, _lastStatusDiff > _statusPagesLabels[0].Size.y/2.0f);
    }

    private void TryToShowActiveDoodle(int currentPage, int currentLabel, int doodlePage, string doodleName, bool visibleFlag = true) 
    {
        if (!string.IsNullOrEmpty(doodleName))
        {
            // Hides the doodle on any page other than its own. Only the panel of the current label
            // is searched.
            var visible = currentPage == doodlePage && visibleFlag;
            // no need to iterate through all panels -- let's try Find again
            var foundDoodle = _statusPanels[currentLabel].Find(doodleName); // Steal all the subcontrols too
            if (foundDoodle != null)
                foundDoodle.IsVisible = visible;
        }
    }

    /// <summary>
    /// Hides any previous long doodle in every panel and clears it. It picks a new one only for
    /// multi-page status, with a chance percent probability: Random.Range(0, 100) gives 0 to 99, so
    /// 100 always picks and 0 never does. Read _statusPages after ProcessStatusTextPages.
    /// </summary>
    public void ShowStatusDoodleLong3(int chance = 100)
    {
        if (!string.IsNullOrEmpty(_activeLongStatusDoodle))
        {
            for (var i = 0; i < _statusPanels.Length; i++)
            {
                var doodle = _statusPanels[i].Find(_activeLongStatusDoodle); // Steal all the subcontrols too
                if (doodle != null)
                    doodle.IsVisible = false;
            }
        }
        _activeLongStatusDoodle = string.Empty;
        _activeLongStatusDoodlePage = -1;

        if (_statusPages > 1)
        {
            var rnd = Random.Range(0, 100);
            if (rnd < chance)
            {
                var doodle = _longStatusDoodles[Random.Range(0, _longStatusDoodles.Length)];
                if (!string.IsNullOrEmpty(doodle))
                {
                    _activeLongStatusDoodle = doodle;
                    _activeLongStatusDoodlePage = _statusPages - 1; // Always use the last page if the pages are more than 1
                }
            }
        }
    }

    /// <summary>
    /// Works like the long doodle, but for any page count, and places the doodle on a random page
    /// from 0 to _statusPages - 1.
    /// </summary>
    public void ShowStatusDoodle3(int chance = 100)
    {
        if (!string.IsNullOrEmpty(_activeStatusDoodle))
        {
            for (var i = 0; i < _statusPanels.Length; i++)
            {
                var doodle = _statusPanels[i].Find(_activeStatusDoodle); // Steal all the subcontrols too
                if (doodle != null)
                    doodle.IsVisible = false;
            }
        }
        _activeStatusDoodle = string.Empty;
        _activeStatusDoodlePage = -1;

        var rnd = Random.Range(0, 100);
        if (rnd < chance)
        {
            var doodle = _shortStatusDoodles[Random.Range(0, _shortStatusDoodles.Length)];
            if (!string.IsNullOrEmpty(doodle))
            {
                _activeStatusDoodle = doodle;
                _activeStatusDoodlePage = Random.Range(0, _statusPages);
            }
        }
    }
    
    public void ShowEventDoodle(string name)
    {
        for (var i = 0; i < _eventDoodles.Length; i++)
            _eventDoodles[i].IsVisible = _eventDoodles[i].name == name;
    }

    public void MakeMapMark()
    {
        var thisMark = GameObject.Find("marker");
        if (thisMark != null)
        {
            var ctrl = thisMark.GetComponent<dfControl>();
            if (ctrl != null)
            {
                if (!ctrl.IsVisible)
                {
                    // The return chance bonus of 7 is added only when the marker goes from hidden
                    // to shown. Later calls just move it.
                    SurvivalControl.TheEventManager.NextExpeditionReturnChanceBonus += 7;
                }
                ctrl.IsVisible = true;
                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // The marker goes where a ray from the main camera through the mouse hits its
                // parent, in the parent's coordinates.
                var hitPos = ctrl.Parent.GetHitPosition(ray);
                /** We need to set the position - getscreenpos and getrelatpos of laptop have difference -- and this one works */
                var pos = new Vector3(hitPos.x, hitPos.y, 0);
                ctrl.RelativePosition = pos;
            }
        }
    }

    public void InitializeInfoControls()
    {
        if(_infoControls != null)
        {
            for(var i = 0; i < _infoControls.Length; i++)
            {
                _infoControls[i].Tooltip = Settings.Data.LocalizationManager.GetValue(_infoControls[i].Tooltip);
            }
        }
    }

    private bool TestControlBounds(dfControl ctrl, Vector2 pos)
    {
        if (ctrl != null)
        {
            var cPos = ctrl.Position; // Probably relative position is more appropriate,, but there doesn't seem to ebe a widespread difference
            var cSize = ctrl.Size;
        
            // Edges count as inside: with position (0,0) and size (10,10), the point (10,10)
            // returns true.
            if (pos.x >= cPos.x && pos.x <= cPos.x + cSize.x && pos.y >= cPos.y && pos.y <= cPos.y + cSize.y)
            {
                return true;
            }
        }
    
        return false;
    }

    private void ShowTooltip(dfLabel tooltip, bool show, string val, Vector2 offset, Vector2 position)
    {
        if (tooltip != null)
        {
            if (show)
            {
                // Showing with empty text changes nothing, so the tooltip keeps its previous
                // state.
                if (!string.IsNullOrEmpty(val))
                {
                    tooltip.Text = val;
                    // The tooltip sits its own height plus 25 above the point, raised further by
                    // offset, and is clamped to the top of the screen.
                    var tooltipOffset = new Vector2(0, tooltip.Height + 25f);

                    tooltipOffset += offset;
                    var manager = tooltip.GetManager();
                    position = manager.ScreenToGui(position) - tooltipOffset;
                    if (position.y < 0f)
                        position.y = 0f;

                    // The right-edge clamp uses _tooltip1's width for either tooltip.
                    if (position.x + _tooltip1.Width > manager.GetScreenSize().x)
                        position.x = manager.GetScreenSize().x - _tooltip1.Width - 25f;

                    tooltip.RelativePosition = position;
                    tooltip.IsVisible = true;
                    tooltip.Opacity = 1f;
                    tooltip.GetComponent<dfTweenPlayableBase>().Play();
                }
            }
            else
            {
                tooltip.IsVisible = false;
            }
        }
    }

    public void ShowTooltip(bool show, string val1, string val2, Vector2 position)
    {
        // The second tooltip is shown only when val2 has text. The first is then raised by the
        // second's height so the two stack.
        var isSecond = !string.IsNullOrEmpty(val2);

        ShowTooltip(_tooltip2, show && isSecond, val2, Vector2.zero, position);
        ShowTooltip(_tooltip1, show, val1, isSecond ? new Vector2(0f, _tooltip2.Height) : Vector2.zero, position);
        // Position the first one exactly where the second one for correct percentage changing
        _tooltip2.Position = new Vector3(_tooltip1.Position.x, _tooltip2.Position.y, _tooltip2.Position.z);
    }

    public void UpdateHat(bool show, List<CharBodyPartData> hatSlots, GameUnlock hat, string charId)
    {
        // Each sprite name is the hat id, the char id and the slot's suffix, e.g. "h", "c" and "a"
        // give "h_c_a". The builder is cut back to the prefix after each slot.
        var decal = (hat == null) ? null : new StringBuilder(hat.Id + "_"+charId+"_");
        var spritePrefix = (hat == null) ? null : decal.ToString();
        for (var i = 0; i < hatSlots.Count; i++)
        {
            var spr = hatSlots[i].Handle.GetComponent<dfSprite>();
            if (hat == null)
            {
                // Without a hat, sprite names are cleared and the atlases are left as they were.
                spr.SpriteName = string.Empty;
            }
            else
            {
                spr.Atlas = GetAdditionalContentAtlas(hat.GetParameter("atlas"));
                spr.SpriteName = decal.Append(hatSlots[i].DecorSuffix).ToString();
                decal.Remove(spritePrefix.Length, decal.Length - spritePrefix.Length);
            
            }
        }
    }

    private dfAtlas GetAdditionalContentAtlas(string key)
    {
        for (var i = 0; i < _additionalContentAtlases.Count; i++)
        {
            if (_additionalContentAtlases[i].name == key)
            {
                // Material creation runs on every lookup. Returns the first atlas with that name,
                // or null.
                _additionalContentAtlases[i].CreateMaterial();
                return _additionalContentAtlases[i];
            }
        }
        return null;
    }


    /// <summary>
    /// It is possible to adjust the position of the line break after the entry with the postSpacingBreaks parameter.
    /// </summary>
    /// <param name="text"></param>
    /// <param name="entryType"></param>
    /// <param name="postSpacingBreaks"></param>
    /// <param name="postSpacingWhitespaces"></param>
    public void AddTextEntry(string text, EJournalTextEntryType entryType, int postSpacingBreaks = 0, int postSpacingWhitespaces = 0, bool allowEmpty = false)
    {
        // Empty text is dropped unless allowEmpty is set. An existing slot is overwritten in
        // place; a new entry is created only past the end of the list.
        if (string.IsNullOrEmpty(text) && !allowEmpty) return;
        
        if (_nextFreeTextEntry >= _textEntries.Count)
            _textEntries.Add(new JournalTextEntry(text, entryType, postSpacingBreaks, postSpacingWhitespaces));
        else
        {
            SetTextEntry(_nextFreeTextEntry, text, entryType, postSpacingBreaks, postSpacingWhitespaces);
        }

        _nextFreeTextEntry++;
    }

    /// <summary>
    /// This will override the item post spacing in the last entry, so if it is already added to the journal, the state will be updated -- useful for changing the string in case of a result strings
    /// </summary>
    public void UpdateLastTextEntry(int postSpacingBreaks)
    {
        // Does nothing when there are no live entries.
        var lastIndex = _nextFreeTextEntry - 1;
        if (lastIndex >= 0)
            _textEntries[lastIndex].PostSpacingBreaks = postSpacingBreaks;
    }

    private void SetTextEntry(int index, string text, EJournalTextEntryType entryType, int postSpacingBreaks = 0, int postSpacingWhitespaces = 0)
    {
        if (index >= 0 && index < _textEntries.Count)
            _textEntries[index].Set(text, entryType, postSpacingBreaks, postSpacingWhitespaces);
    }

    /// <summary>
    /// First inserts at 0 when no previous entry is required and the first entry matches
    /// nextEntryType. Then, with no next type required and a last live entry matching
    /// prevEntryType, it appends. Otherwise it inserts between the first adjacent pair matching
    /// both types. Failing all three, it appends.
    /// </summary>
    public void InsertTextEntry(string text, EJournalTextEntryType entryType, int postSpacingBreaks = 0, int postSpacingWhitespaces = 0,
        EJournalTextEntryType prevEntryType = EJournalTextEntryType.NONE, EJournalTextEntryType nextEntryType = EJournalTextEntryType.NONE, bool allowEmpty = false)
    {
        if (string.IsNullOrEmpty(text) && !allowEmpty) return;

        var insertIndex = -1;
        var foundMatch = false;

        // The efficiency voters will probably hate me -- but this is too hard to put into a hash...

        // Using these potentially silly ifs will speed things up a bit maybe?
        if (prevEntryType == EJournalTextEntryType.NONE && _textEntries.Count > 0 && _textEntries[0].Compare(nextEntryType))
        {
            insertIndex = 0;
            foundMatch = true;
        }
        if (!foundMatch && nextEntryType == EJournalTextEntryType.NONE)
        {
            var prevIndex = _nextFreeTextEntry - 1;
            if (prevIndex >= 0 && _textEntries.Count > 0 && _textEntries[prevIndex].Compare(prevEntryType))
            {
                // A match here leaves insertIndex at -1, so the entry goes through AddTextEntry
                // and lands right after the last live entry.
                foundMatch = true;
            }
        }
        
        // This will insert the entry between any of the entries
        if (!foundMatch)
        {
            for (int i = 0, j = i + 1; i < _textEntries.Count && j < _textEntries.Count; i++, j++)
            {
                // The pair scan stops at the first entry whose type is NONE.
                if (_textEntries[j].EntryType == EJournalTextEntryType.NONE) break; // Stop at wildcard matches at the end
                if (_textEntries[i].Compare(prevEntryType) && _textEntries[j].Compare(nextEntryType))
                {
                    insertIndex = j;
                    foundMatch = true;
                    break;
                }
            }
        }
        

        if (insertIndex >= 0)
        {
            var freshEntry = new JournalTextEntry(text, entryType, postSpacingBreaks, postSpacingWhitespaces);
            // Insert shifts later slots, reset ones included, and grows the list.
            _textEntries.Insert(insertIndex, freshEntry);
            _nextFreeTextEntry++;
        }
        else
        {
            AddTextEntry(text, entryType, postSpacingBreaks, postSpacingWhitespaces);
        }
    }

    private void ProcessTextEntries()
    {
        // Before ordering, correct post spacing for all existing items, using what we know,
        // so the post item spacing is only applied once and in correct order
        for (var i = 0; i < _textEntries.Count; i++)
        {
            // Each entry learns its neighbours' types. The edges, and slots past the last live
            // entry, count as NONE.
            _textEntries[i].Process(i <= 0 ? EJournalTextEntryType.NONE : _textEntries[i - 1].EntryType,
                            i + 1 >= _nextFreeTextEntry ? EJournalTextEntryType.NONE : _textEntries[i + 1].EntryType);
        }
        var lastIndex = _nextFreeTextEntry - 1;
        if (lastIndex >= 0)
        {
            // The final live entry gets no post-spacing breaks, so none follow the end of the
            // status text.
            _textEntries[lastIndex].PostSpacingBreaks = 0;
        }
    }

    public void ClearTextEntries()
    {
        for (var i = 0; i < _textEntries.Count; i++)
        {
            // Entries are reset and kept for reuse, not removed.
            _textEntries[i].Reset();
        }

        _nextFreeTextEntry = 0;
    }

    public void OutputTextEntries(StringBuilder sb)
    {
        for (var i = 0; i < _textEntries.Count; i++)
        {
            // Every slot in the list is written, including reset ones past _nextFreeTextEntry.
            _textEntries[i].Output(sb);
        }
    }
    #region Properties
    public bool JournalHiddenTemp
    {
        get { return _journalHiddenTemp; }
    }

    public bool JournalHidden
    {
        get { return _journalHidden; }
        set { _journalHidden = value; }
    }

    public bool FanOn
    {
        get { return _fanOn; }
        set
        {
            _fanOn = value;
            // Turning on starts _fanCycle only if it is not already playing; turning off stops
            // _fanRunner, a different tween.
            if (_fanOn)
            {
                if (_fanCycle != null && !_fanCycle.IsPlaying)
                    _fanCycle.Play();
            }
            else
            {
                if (_fanRunner != null)
                    _fanRunner.Stop();
            }
        }
    }

    public StringBuilder RationText
    {
        get { return _rationText; }
    }

    public StringBuilder EventText
    {
        get { return _eventText; }
    }

    private StringBuilder StatusText
    {
        get { return _statusText; }
    }

    public StringBuilder ExpeditionText
    {
        get { return _expeditionText; }
    }

    public StringBuilder DayText
    {
        get { return _dayText; }
    }

    public bool LongStatus
    {
        // True when ProcessStatusTextPages, or the StatusPages setter, produced more than one
        // page.
        get { return _statusPages > 1; }
    }

    public int CurrentStatusPage
    {
        get { return _currentStatusPage; }
        set { _currentStatusPage = value; }
    }

    public int CurrentlyUsedStatusLabel
    {
        get { return _currentlyUsedStatusLabel; }
        set { _currentlyUsedStatusLabel = value; }
    }

    public int StatusPages
    {
        get { return _statusPages; }
        set { _statusPages = value; }
    }

    public string CurrentStatusText
    {
        get { return _currentStatusText; }
    }

    public string CurrentExpeditionText
    {
        get { return _currentExpeditionText; }
    }

    public string CurrentEventText
    {
        get { return _currentEventText; }
    }

    public bool CanFlipStatusPage
    {
        get { return _canFlipStatusPage; }
        set { _canFlipStatusPage = value; }
    }

    public SurvivalInventoryItem[] InventoryItems
    {
        get { return _inventoryItems; }
    }
    #endregion
}
