using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The item templates of the game. Food and water have templates for their icons, but they are
/// rations, not items in stock.
/// </summary>
[Serializable]
public class ItemManager
{
    [SerializeField]
    private List<Item> _itemTemplates = new List<Item>();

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
    /// The template with the name, or null when there is none.
    /// </summary>
    public Item GetItemTemplate(string name)
    {
        return _itemTemplates.Find(item => item.SurvivalName == name);
    }

    /// <summary>
    /// Adds one item, chosen at random among those the family has nowhere, and returns it; null
    /// when they have every item already.
    /// </summary>
    /// <param name="notifyEventManager">Counts it among the items added for the journal's supply icons.</param>
    /// <param name="report">Reports it, so that events that need it become likelier.</param>
    public Item AddRandomItem(bool notifyEventManager, bool report)
    {
        GameSessionData data = SurvivalControl.Data;
        List<Item> missing = _itemTemplates.FindAll(item => item.SurvivalName != "food" && item.SurvivalName != "water" && !data.IsAvailable(item.SurvivalName, true));
        if (missing.Count == 0)
            return null;
        Item added = missing[UnityEngine.Random.Range(0, missing.Count)];
        data.AddAvailableItem(added.SurvivalName, 1, report);
        if (notifyEventManager)
            SurvivalControl.TheEventManager.AddAddedItem(added);
        return added;
    }
}
