using UnityEngine;

/// <summary>
/// An item the current event asks for, in the event's item panel: a click chooses it (or, clicked
/// again, takes the choice back) when the family has enough of it.
/// </summary>
public class EventItem : MonoBehaviour
{
    [SerializeField]
    private dfSprite _sprite;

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

    public string ItemName { get; set; }

    /// <summary>
    /// The item in stock that would be used; null for food, water, or an item the family lacks.
    /// </summary>
    public Item DecisionItem { get; set; }

    public dfSprite Sprite
    {
        get { return _sprite; }
    }

    public void Clear()
    {
        ItemName = null;
        DecisionItem = null;
        _sprite.SpriteName = string.Empty;
        Reset();
    }

    /// <summary>
    /// Shows the item as not chosen.
    /// </summary>
    public void Reset()
    {
        _selection.IsVisible = false;
    }

    /// <summary>
    /// Chooses the item, or takes the choice back; the ration panel shows the food and water
    /// left. A medkit planned for a character is not there to choose.
    /// </summary>
    private void OnClick()
    {
        if (string.IsNullOrEmpty(ItemName))
            return;
        EventManager eventManager = SurvivalControl.TheEventManager;
        RationManager rations = SurvivalControl.TheRationManager;
        if (_selection.IsVisible)
        {
            eventManager.LastItemUsed = null;
            eventManager.LastItemUsedFood = false;
            eventManager.LastItemUsedWater = false;
            Reset();
        }
        else
        {
            bool food = ItemName == "food";
            bool water = ItemName == "water";
            int needed = eventManager.CurrentEvent.GetItemCount(ItemName);
            bool medkitPlanned = ItemName == rations.MedkitItem && rations.MedkitTarget != null && SurvivalControl.Data.GetAvailableItemCount(ItemName) < 2;
            if (food ? rations.FoodWithConsumption < needed : water ? rations.WaterWithConsumption < needed : DecisionItem == null || medkitPlanned)
                return;
            eventManager.LastItemUsed = DecisionItem;
            eventManager.LastItemUsedFood = food;
            eventManager.LastItemUsedWater = water;
            SurvivalControl.TheSurvivalGUI.ShowEventItemDecisionPanel(true, true, DecisionItem, food, water);
            _selection.IsVisible = true;
        }
        SurvivalControl.TheSurvivalGUI.ShowRationPanel(true, rations.FoodWithConsumption, rations.WaterWithConsumption);
    }
}
