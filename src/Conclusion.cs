/*
 * Collects the results shown when a game ends: properties set directly, counters that change only
 * through their Add methods, and the lists of survivors and outro words. ClearConclusionData puts
 * every one back to its empty state. GameSessionData writes and reads the whole object with
 * BinaryFormatter, which needs the Serializable mark.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// How the game ended and what the family did, for the conclusion screen.
/// </summary>
[Serializable]
public class Conclusion
{
    /// <summary>
    /// Names of surviving characters; HasSurvived matches them exactly, case included.
    /// </summary>
    private List<string> _survivedChars = new List<string>();
    /// <summary>
    /// AddParameter appends without checking, so the same word may appear more than once.
    /// </summary>
    private List<string> _parameters = new List<string>();

    public string CustomConclusionAudio { get; set; }
    public string CustomConclusionText { get; set; }
    public bool AbsenceFail { get; set; }
    public bool GoalAchieved { get; set; }
    public bool GoalFailed { get; set; }
    public bool ControlCharsAlive { get; set; }
    public EGameResolution Resolution { get; set; }
    public int DaysSurvived { get; set; }
    public float WaterConsumed { get; set; }
    public float FoodConsumed { get; set; }
    public int TimesDefendedBunker { get; set; }
    /// <summary>
    /// These counters have private setters, so only the Add methods change them. Each adds its
    /// count as given, so a negative count lowers a total.
    /// </summary>
    public int YesCount { get; private set; }
    public int NoCount { get; private set; }
    public int SuccessfulExpeditions { get; private set; }
    public int ExpeditionCount { get; private set; }
    public int ItemsBroughtBack { get; private set; }

    public List<string> SurvivedChars
    {
        get { return _survivedChars; }
    }

    /// <summary>
    /// Words that choose the outro text, added by events.
    /// </summary>
    public List<string> Parameters
    {
        get { return _parameters; }
    }

    public bool HasSurvived(string character)
    {
        return _survivedChars.Contains(character);
    }

    public void AddParameter(string parameter)
    {
        _parameters.Add(parameter);
    }

    public void AddExpeditionCount(int count)
    {
        ExpeditionCount += count;
    }

    public void AddSuccessfulExpeditions(int count)
    {
        SuccessfulExpeditions += count;
    }

    public void AddItemsBroughtBack(int count)
    {
        ItemsBroughtBack += count;
    }

    public void AddYesCount(int count)
    {
        YesCount += count;
    }

    public void AddNoCount(int count)
    {
        NoCount += count;
    }

    /// <summary>
    /// The lists are cleared in place, so lists taken earlier from SurvivedChars or Parameters are
    /// emptied too.
    /// </summary>
    public void ClearConclusionData()
    {
        CustomConclusionAudio = null;
        CustomConclusionText = null;
        AbsenceFail = false;
        GoalAchieved = false;
        GoalFailed = false;
        ControlCharsAlive = false;
        Resolution = EGameResolution.NONE;
        DaysSurvived = 0;
        WaterConsumed = 0f;
        FoodConsumed = 0f;
        TimesDefendedBunker = 0;
        YesCount = 0;
        NoCount = 0;
        SuccessfulExpeditions = 0;
        ExpeditionCount = 0;
        ItemsBroughtBack = 0;
        _survivedChars.Clear();
        _parameters.Clear();
    }
}
