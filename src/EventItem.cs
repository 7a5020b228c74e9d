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

    private void OnClick()
    {
        if (string.IsNullOrEmpty(ItemName))
            return;
        EventManager eventManager = SurvivalControl.TheEventManager;
        if (_selection.IsVisible)
        {
            eventManager.LastItemUsed = null;
            eventManager.LastItemUsedFood = false;
            eventManager.LastItemUsedWater = false;
            Reset();
            return;
        }
        bool food = ItemName == "food";
        bool water = ItemName == "water";
        int needed = eventManager.CurrentEvent.GetItemCount(ItemName);
        RationManager rations = SurvivalControl.TheRationManager;
        if (food ? rations.FoodWithConsumption < needed : water ? rations.WaterWithConsumption < needed : DecisionItem == null)
            return;
        eventManager.LastItemUsed = DecisionItem;
        eventManager.LastItemUsedFood = food;
        eventManager.LastItemUsedWater = water;
        SurvivalControl.TheSurvivalGUI.ShowEventItemDecisionPanel(true, true, DecisionItem, food, water);
        _selection.IsVisible = true;
    }
}
