using UnityEngine;

/// <summary>
/// An item in the expedition panel: a click packs it for the expedition, or unpacks it.
/// </summary>
public class SurvivalInventoryItem : MonoBehaviour
{
    [SerializeField]
    private string _itemName = string.Empty;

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

    /// <summary>
    /// The item to take along; null when it is not packed.
    /// </summary>
    public Item ItemObject { get; private set; }

    /// <summary>
    /// The item was taken along: it is no longer offered.
    /// </summary>
    public void Clear()
    {
        ItemObject = null;
        _selection.IsVisible = false;
        GetComponent<dfControl>().IsVisible = false;
    }

    /// <summary>
    /// Unpacks the item and offers it when the family has it.
    /// </summary>
    public void Reset()
    {
        ItemObject = null;
        _selection.IsVisible = false;
        GetComponent<dfControl>().IsVisible = SurvivalControl.Data.IsAvailable(_itemName, false);
    }

    private void OnClick()
    {
        ItemObject = ItemObject == null ? SurvivalControl.Data.GetAvailableItem(_itemName) : null;
        _selection.IsVisible = ItemObject != null;
    }
}
