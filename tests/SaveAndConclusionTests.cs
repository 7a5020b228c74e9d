/*
 * Plays games through saving and continuing, the end of a game and the conclusion scene, and
 * checks what comes back. State renders a running game as text, covering the day, rations,
 * characters, event manager lists, items, shown controls and journal. That lets a game taken
 * before saving be compared line by line with the same game after Play.Continue. Conclude stages a
 * Conclusion by hand and loads the conclusion scene while capturing the console. Jingles, Text and
 * Pictures then read the played jingles, the canvas texts and the enabled pictures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Saving and continuing, the end of the game, the conclusion screen and the circle fader,
/// played through the example's scenes.
/// </summary>
public class SaveAndConclusionTests
{
    /// <summary>
    /// An event without success effects, used to fill days that must change nothing.
    /// </summary>
    private const string Quiet = "'_successEffects':[]";

    private static string State(SurvivalControl control)
    {
        EventManager events = control.TheEventManager;
        GameSessionData data = control.Data;
        var lines = new List<string> { "day " + data.DaysSurvived, "rations " + control.TheRationManager.Food + "/" + control.TheRationManager.Water };
        // Every state a character has (ReportInventory is set and never read, and not saved).
        foreach (Character c in control.TheCharacterManager.GetCharacters(true))
            lines.Add(c.Name + ": " + string.Join(",", typeof(Character).GetProperties().Where(p => (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum) && p.Name != "ReportInventory")
                .Select(p => p.Name + "=" + p.GetValue(c))) + " [" + string.Join(",", c.Inventory) + "]");
        // The event manager's private lists are read by field name through SceneTools.Get.
        lines.Add("flags " + string.Join(",", SceneTools.Get<Dictionary<string, object>>(events, "_eventFlags").Select(f => f.Key + "=" + f.Value)));
        lines.Add("scheduled " + string.Join(",", SceneTools.Get<List<SurvivalEvent>>(events, "_scheduledEvents").Select(e => e.Name + "@" + e.NextOcurrenceDay)));
        lines.Add("delayed " + string.Join(",", SceneTools.Get<List<SurvivalEvent>>(events, "_delayedEffectEvents").Select(e => e.Name + "+" + e.GetDelayedEffectDelay(0))));
        // Past records are read as an untyped list, each one's _event, _success and _day by name.
        // The ?. operator leaves the name empty for a record with no event.
        lines.Add("past " + string.Join(",", SceneTools.Get<System.Collections.IList>(events, "_pastEvents").Cast<object>()
            .Select(p => SceneTools.Get<SurvivalEvent>(p, "_event")?.Name + ":" + SceneTools.Get<bool>(p, "_success") + "@" + SceneTools.Get<int>(p, "_day"))));
        lines.Add("items " + string.Join(",", data.GetAvailableItems().Select(i => i + "x" + data.GetAvailableItemCount(i))));
        lines.Add("damaged " + string.Join(",", SurvivalScene.ItemNames.Where(data.IsDamaged)));
        Transform scene = GameObject.Find("GUI/Scene").transform;
        // Names every visible child of GUI/Scene in child order.
        lines.Add("shown " + string.Join(",", Enumerable.Range(0, scene.childCount).Select(scene.GetChild).Where(t => t.GetComponent<dfControl>().IsVisible).Select(t => t.name)));
        // CurrentEvent and the expedition character may be null, and ?. prints nothing for them
        // then.
        lines.Add("event " + events.CurrentEvent?.Name + " " + events.SurvivalEventType + " yes " + data.Conclusion.YesCount + " expeditions " + data.Conclusion.ExpeditionCount + " " + events.CurrentExpeditionChar?.Name);
        lines.Add("journal " + Play.Journal);
        return string.Join("\n", lines);
    }

    private static SurvivalControl PlayTwoDaysAndContinue(out string state)
    {
        // The first event asks a yes/no question. Its effects set two flags, make dad sick, add
        // water, damage the gas mask, show the drawing and schedule Save3 for day 9. It also
        // delays 2 food by 3 to 4 days. The second event forces a 2-day expedition with the
        // inventory choice on and no risks. Four quiet events follow.
        SurvivalControl control = Play.WithEvents("Save", "'_yesAndNoDecision':true,'_successEffects':[{'_action':'SET_FLAG','_target':'saved','_value':1},"
            + "{'_action':'SET_FLAG_INT','_target':'count','_flagValue':'3'},{'_action':'SET_SICK','_target':'dad','_value':1},{'_action':'ADD_WATER','_value':3},"
            + "{'_action':'ADD_DAMAGED_ITEM','_target':'gasmask'},{'_action':'SHOW','_target':'drawing'},{'_action':'SCHEDULE_EVENT','_target':'Save3','_value':9}],"
            + "'_delayedEffects':[{'_action':'ADD_FOOD','_value':2,'_delayMin':3,'_delayMax':4,'_description':'srv_test_delayed'}]",
            "'_forceExpedition':true,'_customExpeditionTime':2,'_ignoreInventoryChoice':false,'_ignoreExpeditionRisks':true,'_ignoreExpeditionEvent':true",
            Quiet, Quiet, Quiet, Quiet);
        // Gives the forced expedition a map to take.
        control.Data.AddAvailableItem("map", 1, false);
        Play.Click("ButtonYes");
        Play.NextDay();
        Play.Click("Send_mom");
        Play.Click("Take_map");
        Play.NextDay();
        // The state is taken once the second day has ended, with mom away and the delayed food
        // pending. Continue then boots the game again from its save.
        state = State(control);
        control = Play.Continue();
        // Nothing breaks on the way back (a chance the test set, not part of the save).
        SceneTools.Set(control.TheEventManager, "_chanceToBreakExpeditionInventory", 0);
        return control;
    }

    [Fact]
    public void ContinueRestoresTheSavedGame()
    {
        string saved;
        SurvivalControl control = PlayTwoDaysAndContinue(out saved);
        // Any field the save loses shows up as a differing line.
        Assert.Equal(saved, State(control));
    }

    [Fact]
    public void ContinuedGamePlaysOnWithItsDelayedEffectsEventsAndExpedition()
    {
        string saved;
        SurvivalControl control = PlayTwoDaysAndContinue(out saved);
        float food = control.TheRationManager.Food;
        Play.NextDay();
        Assert.Contains("srv_test_delayed", Play.Journal);
        Assert.Equal(food + 2, control.TheRationManager.Food);
        Assert.Equal("Save4", control.TheEventManager.CurrentEvent.Name);
        Play.NextDay();
        // Mom is back from the expedition, and the map is available again because the break chance
        // was set to 0 after continuing.
        Assert.False(control.TheCharacterManager.GetCharacter("mom").AwayOnExpedition);
        Assert.True(control.Data.IsAvailable("map", false));
    }

    [Fact]
    public void ContinueReadsPastTheDelaysOfAnEventThatWasNeverRecorded()
    {
        // A day-end event is not recorded among the past events.
        SurvivalControl control = Play.WithEvents("Unrecorded", "'_name':'OnDayEnd','_delayedEffects':[{'_action':'ADD_FOOD','_value':2,'_delayMin':3,'_delayMax':4}]", Quiet, Quiet);
        Play.NextDay();
        // The delayed line is dropped from both states, so the rest of the game must come back
        // unchanged.
        Func<string, string> kept = state => string.Join("\n", state.Split('\n').Where(line => !line.StartsWith("delayed")));
        string saved = kept(State(control));
        Assert.Equal(saved, kept(State(Play.Continue())));
    }

    [Fact]
    public void ContinuedGameRunsTheDelayedEffectsPastAnEventNoLongerFound()
    {
        // The one-shot event run twice by EXECUTE_EVENT finds its asset for one record only.
        string again = "{'_action':'EXECUTE_EVENT','_target':'Twice2'}";
        Play.WithEvents("Twice", "'_successEffects':[" + again + "],'_delayedEffects':[{'_action':'ADD_FOOD','_value':2,'_delayMin':3,'_delayMax':3,'_description':'srv_test_delayed'}]",
            "'_successEffects':[" + again + "]", Quiet, Quiet, Quiet);
        Play.NextDay();
        Play.NextDay();
        // After continuing, the 3-day delay still runs: the next day adds the 2 food and writes
        // the description.
        SurvivalControl control = Play.Continue();
        float food = control.TheRationManager.Food;
        Play.NextDay();
        Assert.Contains("srv_test_delayed", Play.Journal);
        Assert.Equal(food + 2, control.TheRationManager.Food);
    }

    /// <summary>Each page of the journal with the status doodles shown on it.</summary>
    private static string Pages(SurvivalControl control)
    {
        var pages = new List<string>();
        // Reads each page and then presses PageNext, so the list follows the pages in order from
        // the one shown first.
        for (int page = 0; page < control.TheSurvivalGUI.StatusPages; page++)
        {
            pages.Add(page + ":" + string.Join(" ", GameObject.Find("StatusPanel").GetComponent<dfControl>().Controls.Where(c => c.name.StartsWith("doodle_") && c.IsVisible).Select(c => c.name)));
            Play.Click("PageNext");
        }
        return string.Join(",", pages);
    }

    [Fact]
    public void ContinuedDayKeepsItsPagesAndDoodles()
    {
        SurvivalControl control = Play.LongDay();
        // A doodle chance of 100 makes doodles certain. Comparing the pages after Continue then
        // shows whether their placement comes back unchanged.
        SceneTools.Set(control, "_statusDoodleChance", 100);
        Play.NextDay();
        string pages = Pages(control);
        Assert.Equal(2, control.TheSurvivalGUI.StatusPages);
        Assert.Contains("doodle_", pages);
        Assert.Equal(pages, Pages(Play.Continue()));
    }

    [Fact]
    public void ContinueKeepsTheDifficultysChances()
    {
        Play.NewGame();
        GameSessionData.Instance.Difficulty = EGameDifficulty.HARD;
        SceneManager.LoadScene("survival");
        Game.RunUntilIdle();
        EventManager events = Play.Continue().TheEventManager;
        // The continued game must keep HARD's values: 100 to get sick on fallout, 45 after
        // fallout, 70 to break expedition inventory and 25 added to the end countdown chance.
        Assert.Equal(new[] { 100, 45, 70, 25 }, new[] { events.ChanceToGetSickOnFallout, events.ChanceToGetSickAfterFallout,
            events.ChanceToBreakExpeditionInventory, SceneTools.Get<int>(events, "_endCountdownChanceIncrease") });
    }

    private static string Jingles(string printed)
    {
        // Keeps the lines starting with "~ sound: Jingle" and drops the 9-character prefix, so "~
        // sound: JingleArmy" gives "JingleArmy"; Trim removes trailing whitespace.
        return string.Join(",", printed.Split('\n').Where(l => l.StartsWith("~ sound: Jingle")).Select(l => l.Substring(9).Trim()));
    }

    private static string Text(string name)
    {
        return GameObject.Find("Canvas/" + name).GetComponent<UnityEngine.UI.Text>().text;
    }

    private static string Pictures()
    {
        // Lists the enabled pictures among Ted, Mom and Rocket in that order; none enabled gives
        // "".
        return string.Join(",", new[] { "Ted", "Mom", "Rocket" }.Where(p => GameObject.Find("Canvas/" + p).GetComponent<UnityEngine.UI.Image>().enabled));
    }

    [Fact]
    public void AchievedGoalEndsTheGameWithTheConclusion()
    {
        string printed = Play.Printed(() =>
        {
            // Answering yes counts one yes decision and gives the day 1 journal line. The second
            // event's ACHIEVE_GOAL effect wins the game.
            Play.WithEvents("Win", "'_yesAndNoDecision':true,'_recordPriority':1,'_globalShortSuccess':['srv_short_radio']," + Quiet,
                "'_successEffects':[{'_action':'ACHIEVE_GOAL','_value':1}]");
            Play.Click("ButtonYes");
            Play.NextDay();
            Play.NextDay();
        });
        Conclusion conclusion = GameSessionData.Instance.Conclusion;
        Assert.Equal("It is over. We made it out.\n\nDays survived: 3\n\nDay 1 - We answered the army's call on the radio.\nDay 3 - We made it out alive.", Play.Journal);
        Assert.True(conclusion.GoalAchieved);
        Assert.Equal(EGameResolution.ARMY_RESCUE, conclusion.Resolution);
        Assert.Equal(new[] { "dad", "mom", "son", "daughter" }, conclusion.SurvivedChars);
        Assert.Equal(3, conclusion.DaysSurvived);
        Assert.Equal(1, conclusion.YesCount);
        Assert.Equal("conclusion", SceneManager.ActiveSceneName);
        Assert.Equal("CHALLENGE WON", Text("Headline"));
        Assert.Equal("JingleArmy", Jingles(printed));
        // A won game leaves no survival.sav in the persistent data folder.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "survival.sav")));
    }

    [Fact]
    public void DeadParentsEndTheGame()
    {
        string printed = Play.Printed(() =>
        {
            // Both parents die on the first day; the children survive, yet the game ends as failed
            // with no pictures.
            Play.WithEvents("Dead", "'_successEffects':[{'_action':'SET_DEAD','_target':'dad','_value':1},{'_action':'SET_DEAD','_target':'mom','_value':1}]");
            Play.NextDay();
        });
        Conclusion conclusion = GameSessionData.Instance.Conclusion;
        Assert.Contains("Nobody is left to write in this journal.", Play.Journal);
        Assert.False(conclusion.ControlCharsAlive);
        Assert.Equal(new[] { "son", "daughter" }, conclusion.SurvivedChars);
        Assert.Equal("CHALLENGE FAILED", Text("Headline"));
        Assert.Equal("JingleDeath", Jingles(printed));
        Assert.Equal("", Pictures());
    }

    /// <summary>
    /// outcome is a set of words: win, fail, absence, alive and late each switch one flag, so "win
    /// alive late" sets GoalAchieved and ControlCharsAlive and clears GotToBunker. Only alive adds
    /// dad and mom to the survivors. stats then edits the conclusion before the scene loads and its
    /// console output is captured.
    /// </summary>
    private static string Conclude(EGameType type, string outcome = "win alive", EGameResolution resolution = EGameResolution.ARMY_RESCUE, string audio = null, Action<Conclusion> stats = null)
    {
        Play.NewGame();
        GameSessionData.Instance.Setup.GameType = type;
        Conclusion conclusion = GameSessionData.Instance.Conclusion;
        // Clearing first keeps values left by the new game out of the staged conclusion.
        conclusion.ClearConclusionData();
        conclusion.GoalAchieved = outcome.Contains("win");
        conclusion.GoalFailed = outcome.Contains("fail");
        conclusion.AbsenceFail = outcome.Contains("absence");
        conclusion.ControlCharsAlive = outcome.Contains("alive");
        GameSessionData.Instance.GotToBunker = !outcome.Contains("late");
        if (conclusion.ControlCharsAlive)
            conclusion.SurvivedChars.AddRange(new[] { "dad", "mom" });
        conclusion.Resolution = resolution;
        conclusion.CustomConclusionAudio = audio;
        if (stats != null)
            stats(conclusion);
        return Play.Printed(() =>
        {
            SceneManager.LoadScene("conclusion");
            Game.RunUntilIdle();
        });
    }

    /// <summary>
    /// A late arrival hides the pictures despite a win, CATS plays no jingle, and a custom audio
    /// replaces the army jingle.
    /// </summary>
    [Theory]
    [InlineData(EGameType.SURVIVAL, "win alive", EGameResolution.ARMY_RESCUE, null, "YOU SURVIVED", "JingleArmy", "Ted,Mom")]
    [InlineData(EGameType.SURVIVAL, "win alive", EGameResolution.ROCKET, null, "YOU SURVIVED", "JingleDoc", "Rocket")]
    [InlineData(EGameType.SURVIVAL, "fail alive", EGameResolution.RAIDERS, null, "YOU DID NOT SURVIVE", "JingleRaiders", "Ted,Mom")]
    [InlineData(EGameType.SURVIVAL, "fail alive", EGameResolution.CATS, null, "YOU DID NOT SURVIVE", "", "Ted,Mom")]
    [InlineData(EGameType.TUTORIAL, "dead", EGameResolution.NONE, null, "YOU DID NOT SURVIVE", "JingleDeath", "")]
    [InlineData(EGameType.SURVIVAL, "absence", EGameResolution.NONE, null, "THE SHELTER WAS LOST", "JingleAbsence", "")]
    [InlineData(EGameType.SCAVENGE, "alive", EGameResolution.NONE, null, "YOU SURVIVED", "JingleDeath", "Ted,Mom")]
    [InlineData(EGameType.CHALLENGE_SCAVENGE, "win alive", EGameResolution.NONE, null, "CHALLENGE WON", "JingleArmy", "Ted,Mom")]
    [InlineData(EGameType.CHALLENGE_SURVIVAL, "win alive late", EGameResolution.NONE, null, "CHALLENGE WON", "JingleArmy", "")]
    [InlineData(EGameType.SURVIVAL, "win alive", EGameResolution.ARMY_RESCUE, "JingleCat", "YOU SURVIVED", "JingleCat", "Ted,Mom")]
    public void HeadlineJingleAndPicturesFollowTheOutcome(EGameType type, string outcome, EGameResolution resolution, string audio, string headline, string jingle, string pictures)
    {
        string printed = Conclude(type, outcome, resolution, audio);
        Assert.Equal(headline, Text("Headline"));
        Assert.Equal(jingle, Jingles(printed));
        Assert.Equal(pictures, Pictures());
    }

    [Theory]
    [InlineData(EGameType.SURVIVAL, "Days survived: \nWater drunk: \nSoup eaten: \nTimes defended: \n", "12\n3.5\n2\n1\n",
        "Yes decisions: \nNo decisions: \nExpeditions: \nItems brought back: \n", "2\n1\n2/3\n4\n")]
    [InlineData(EGameType.SCAVENGE, "", "", "", "")]
    public void StatsSplitEachRecordIntoLabelAndValue(EGameType type, string leftLabels, string leftValues, string rightLabels, string rightValues)
    {
        // Expeditions print as successful over total, 2/3, and water keeps its fraction, 3.5. A
        // scavenge game shows no stats.
        Conclude(type, "alive", EGameResolution.NONE, null, conclusion =>
        {
            conclusion.DaysSurvived = 12;
            conclusion.WaterConsumed = 3.5f;
            conclusion.FoodConsumed = 2f;
            conclusion.TimesDefendedBunker = 1;
            conclusion.AddYesCount(2);
            conclusion.AddNoCount(1);
            conclusion.AddExpeditionCount(3);
            conclusion.AddSuccessfulExpeditions(2);
            conclusion.AddItemsBroughtBack(4);
        });
        Assert.Equal(new[] { leftLabels, leftValues, rightLabels, rightValues }, new[] { Text("LeftLabel"), Text("LeftValue"), Text("RightLabel"), Text("RightValue") });
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void KeyOrTouchFadesOutToTheMainMenu(bool touch)
    {
        Conclude(EGameType.SURVIVAL);
        // A touch or key press in one frame starts the fader, and the inputs are reset at once so
        // later frames see no press. The main menu is asked only when the fade has run out, and by
        // then the conclusion is cleared.
        Input.touches = new Touch[touch ? 1 : 0];
        Input.anyKey = !touch;
        Engine.Frame();
        Input.touches = new Touch[0];
        Input.anyKey = false;
        Assert.True(CircleFader.IsActive);
        Assert.False(Game.MainMenuAsked);
        Game.RunUntilIdle();
        Assert.True(Game.MainMenuAsked);
        Assert.False(GameSessionData.Instance.Conclusion.GoalAchieved);
        Assert.Empty(GameSessionData.Instance.Conclusion.SurvivedChars);
    }

    [Fact]
    public void LeavingTheConclusionStopsTheJingle()
    {
        Conclude(EGameType.SURVIVAL);
        // Leaving through a key press stops the jingle that Conclude started.
        Assert.Contains("~ sound stopped: JingleArmy", Play.Printed(Game.PressAnyKey));
    }

    [Fact]
    public void CircleFaderBlocksInputWhileClosed()
    {
        Play.NewGame();
        SceneManager.LoadScene("conclusion");
        // After the first frame the fader is closed and the event system is off. The first key
        // press only finishes opening it, without asking for the main menu. Once it is open, a
        // press in one frame closes it again and turns the event system off.
        Engine.Frame();
        EventSystem events = GameObject.Find("Canvas/EventSystem").GetComponent<EventSystem>();
        Assert.True(CircleFader.IsActive);
        Assert.False(events.enabled);
        Game.PressAnyKey();
        Assert.False(Game.MainMenuAsked);
        Assert.False(CircleFader.IsActive);
        Assert.True(events.enabled);
        Input.anyKey = true;
        Engine.Frame();
        Input.anyKey = false;
        Engine.Frame();
        Assert.False(events.enabled);
    }

    [Theory]
    [InlineData("JA", 43)]
    [InlineData("ZH", 40)]
    public void JapaneseAndChineseMoveAndResizeTheStatFields(string language, int maxTextSize)
    {
        Settings.Data.CurrentLanguageCode = language;
        // The language returns to EN even if Conclude throws, so later tests keep English texts.
        try { Conclude(EGameType.SURVIVAL); }
        finally { Settings.Data.CurrentLanguageCode = "EN"; }
        Wrapped left = GameObject.Find("Canvas/LeftLabel").GetComponent<Wrapped>();
        Wrapped right = GameObject.Find("Canvas/RightValue").GetComponent<Wrapped>();
        // Both languages give the stat fields the same size and position; only the largest text
        // size differs, 43 for JA and 40 for ZH.
        Assert.Equal(new Vector2(190f, 350f), left.rectTransform.sizeDelta);
        Assert.Equal(new Vector2(-440f, 270f), right.rectTransform.anchoredPosition);
        Assert.Equal(maxTextSize, left.resizeTextMaxSize);
        Assert.Equal(maxTextSize, right.resizeTextMaxSize);
    }
}
