using System;
using UnityEngine;

/// <summary>
/// An item template: the item's name in the game, its journal icon, and whether it can be left
/// damaged instead of used up.
/// </summary>
[Serializable]
public class Item
{
    [SerializeField]
    private string _survivalName = string.Empty;

    [SerializeField]
    private string _iconName = string.Empty;

    [SerializeField]
    private bool _canBeDamaged;

    public string SurvivalName
    {
        get { return _survivalName; }
    }

    public string IconName
    {
        get { return _iconName; }
    }

    public bool CanBeDamaged
    {
        get { return _canBeDamaged; }
    }
}
