using UnityEngine;

/// <summary>
/// A character in the expedition panel: a click chooses who goes (or, clicked again, nobody).
/// </summary>
public class ExpeditionCharacter : MonoBehaviour
{
    [SerializeField]
    private string _characterName = string.Empty;

    [SerializeField]
    private dfControl _selection;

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

    private void Start()
    {
        SurvivalControl.OnDayStart += Reset;
    }

    private void OnDestroy()
    {
        if (_survivalControl)
            _survivalControl.OnDayStart -= Reset;
    }

    public Character DecisionChar
    {
        get { return SurvivalControl.TheCharacterManager.GetCharacter(_characterName); }
    }

    /// <summary>
    /// Shows the character as not chosen, as nobody is on a new day.
    /// </summary>
    public void Reset()
    {
        _selection.IsVisible = false;
    }

    private void OnClick()
    {
        EventManager eventManager = SurvivalControl.TheEventManager;
        if (eventManager.LastExpeditionChar == DecisionChar)
        {
            eventManager.LastExpeditionChar = null;
            Reset();
            return;
        }
        if (!SurvivalControl.TheCharacterManager.IsCharAvailable(_characterName))
            return;
        eventManager.LastExpeditionChar = DecisionChar;
        SurvivalControl.TheSurvivalGUI.ShowEventExpeditionPanel(true, true, DecisionChar);
        _selection.IsVisible = true;
    }
}
