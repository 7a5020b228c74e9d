using UnityEngine;

/// <summary>
/// A character on the rations screen, with buttons that give it food, water or the medkit.
/// </summary>
public class RationsCharacter : MonoBehaviour
{
    [SerializeField]
    private string _characterName = string.Empty;

    [SerializeField]
    private dfControl _food;

    [SerializeField]
    private dfControl _water;

    [SerializeField]
    private dfControl _medkit;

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
        SurvivalControl.OnDayStart += Refresh;
    }

    private void OnDestroy()
    {
        if (_survivalControl)
            _survivalControl.OnDayStart -= Refresh;
    }

    public Character DecisionChar
    {
        get { return SurvivalControl.TheCharacterManager.GetCharacter(_characterName); }
    }

    public void ToggleFood()
    {
        RationManager rations = SurvivalControl.TheRationManager;
        if (Available())
            rations.PlanFood(DecisionChar, !rations.IsFoodPlanned(DecisionChar));
        Refresh();
    }

    public void ToggleWater()
    {
        RationManager rations = SurvivalControl.TheRationManager;
        if (Available())
            rations.PlanWater(DecisionChar, !rations.IsWaterPlanned(DecisionChar));
        Refresh();
    }

    /// <summary>
    /// Plans the medkit for this character (one character at most), or takes it back. A medkit
    /// chosen for the event is not there to give.
    /// </summary>
    public void ToggleMedkit()
    {
        RationManager rations = SurvivalControl.TheRationManager;
        Item eventItem = SurvivalControl.TheEventManager.LastItemUsed;
        int forEvent = eventItem != null && eventItem.SurvivalName == rations.MedkitItem ? 1 : 0;
        if (rations.MedkitTarget == DecisionChar)
            rations.MedkitTarget = null;
        else if (Available() && SurvivalControl.Data.GetAvailableItemCount(rations.MedkitItem) > forEvent)
            rations.MedkitTarget = DecisionChar;
        _medkit.IsVisible = rations.MedkitTarget == DecisionChar;
        SurvivalControl.TheSurvivalGUI.RefreshRationCharacters();
    }

    public void DeactivateMedkit()
    {
        _medkit.IsVisible = false;
    }

    private bool Available()
    {
        return SurvivalControl.TheCharacterManager.IsCharAvailable(_characterName);
    }

    /// <summary>
    /// Shows what the character is given (nothing once the day has turned), and the food and
    /// water left after the rations.
    /// </summary>
    public void Refresh()
    {
        RationManager rations = SurvivalControl.TheRationManager;
        _food.IsVisible = rations.IsFoodPlanned(DecisionChar);
        _water.IsVisible = rations.IsWaterPlanned(DecisionChar);
        SurvivalControl.TheSurvivalGUI.ShowRationPanel(true, rations.FoodWithConsumption, rations.WaterWithConsumption);
    }
}
