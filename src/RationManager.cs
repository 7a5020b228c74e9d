using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// The family's food and water, and the rations planned for the day: a ration is a part of a
/// unit, so stocks are fractional. The medkit can be planned for one character.
/// </summary>
[Serializable]
public class RationManager : ISaveable
{
    [SerializeField]
    private float _food;

    [SerializeField]
    private float _water;

    [SerializeField]
    private float _foodRation = 0.25f;

    [SerializeField]
    private float _waterRation = 0.25f;

    [SerializeField]
    private string _medkitItem = "medkit";

    private readonly List<string> _plannedFood = new List<string>();
    private readonly List<string> _plannedWater = new List<string>();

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

    public float Food
    {
        get { return _food; }
    }

    public float Water
    {
        get { return _water; }
    }

    /// <summary>
    /// The food left once the food chosen for the event is taken and the planned rations are eaten.
    /// </summary>
    public float FoodWithConsumption
    {
        get { return _food - _plannedFood.Count * _foodRation - ChosenForEvent("food", SurvivalControl.TheEventManager.LastItemUsedFood); }
    }

    public float WaterWithConsumption
    {
        get { return _water - _plannedWater.Count * _waterRation - ChosenForEvent("water", SurvivalControl.TheEventManager.LastItemUsedWater); }
    }

    private int ChosenForEvent(string supply, bool chosen)
    {
        SurvivalEvent current = SurvivalControl.TheEventManager.CurrentEvent;
        return chosen && current != null ? current.GetItemCount(supply) : 0;
    }

    public string MedkitItem
    {
        get { return _medkitItem; }
    }

    public Character MedkitTarget { get; set; }

    public void AddSupplies(int food, int water)
    {
        _food += food;
        _water += water;
    }

    /// <summary>
    /// Takes the amounts; when either is short nothing is taken and the answer is false.
    /// </summary>
    public bool ConsumeSupplies(int food, int water)
    {
        if (_food < food || _water < water)
            return false;
        _food -= food;
        _water -= water;
        return true;
    }

    public void ResetRations(bool food, bool water)
    {
        if (food)
            _food = 0f;
        if (water)
            _water = 0f;
    }

    public bool IsFoodPlanned(Character character)
    {
        return _plannedFood.Contains(character.Name);
    }

    public bool IsWaterPlanned(Character character)
    {
        return _plannedWater.Contains(character.Name);
    }

    /// <summary>
    /// Plans or cancels the character's food ration for the day; false when there is not enough.
    /// </summary>
    public bool PlanFood(Character character, bool give)
    {
        return Plan(_plannedFood, FoodWithConsumption, _foodRation, character, give);
    }

    public bool PlanWater(Character character, bool give)
    {
        return Plan(_plannedWater, WaterWithConsumption, _waterRation, character, give);
    }

    private static bool Plan(List<string> planned, float left, float ration, Character character, bool give)
    {
        if (!give)
            return planned.Remove(character.Name);
        if (planned.Contains(character.Name) || left < ration)
            return false;
        planned.Add(character.Name);
        return true;
    }

    /// <summary>
    /// Gives the day's rations: those at home who get food or water eat or drink it, the others
    /// go one more day without; the medkit cures its target's sickness and injury and is used up.
    /// </summary>
    public void GiveRations(CharacterManager characters, GameSessionData data)
    {
        foreach (Character character in characters.GetCharacters(false))
        {
            if (!characters.IsCharAvailable(character.Name))
                continue;
            if (IsFoodPlanned(character) && _food >= _foodRation)
            {
                _food -= _foodRation;
                data.Conclusion.FoodConsumed += _foodRation;
                character.DaysSinceFood = 0;
            }
            else
            {
                character.DaysSinceFood++;
            }
            if (IsWaterPlanned(character) && _water >= _waterRation)
            {
                _water -= _waterRation;
                data.Conclusion.WaterConsumed += _waterRation;
                character.DaysSinceWater = 0;
            }
            else
            {
                character.DaysSinceWater++;
            }
        }
        if (MedkitTarget != null && !MedkitTarget.Dead && data.UseAvailableItem(_medkitItem))
        {
            // Full health cures the sickness at the character's next update.
            if (MedkitTarget.Sick)
                MedkitTarget.SetSick(false, true, true);
            MedkitTarget.Hurt = false;
        }
        MedkitTarget = null;
        _plannedFood.Clear();
        _plannedWater.Clear();
    }

    public void SaveGame(BinaryFormatter bf, FileStream file)
    {
        bf.Serialize(file, _food);
        bf.Serialize(file, _water);
    }

    public void LoadGame(BinaryFormatter bf, FileStream file)
    {
        _food = (float)bf.Deserialize(file);
        _water = (float)bf.Deserialize(file);
    }
}
