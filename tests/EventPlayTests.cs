/*
 * Plays whole days in the example's survival scene and checks what event conditions read and what
 * effects change. Each test passes event bodies to Play.WithEvents. The first body is already the
 * current event when that call returns, each Play.NextDay settles the current event and brings on
 * the next, and a click in between makes that event's choice. Probes turns condition cases into
 * SET_FLAG effects named after themselves, so AssertProbes can read every condition's outcome back
 * from the event manager's flags in one pass. Own clears the storyline and the random decisions
 * and expeditions so that only the test's own events fill the days.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The event rules in play, through the example's scene: every condition, the effects, scheduling,
/// delayed effects, the barter trade, absence, the countdown and the game's outro and story.
/// </summary>
public class EventPlayTests
{
    /// <summary>
    /// An event body with an empty success list. Tests pass it to fill a day with an event that
    /// changes nothing, which pushes a later body onto a later day.
    /// </summary>
    private const string Quiet = "'_successEffects':[]";

    /// <summary>Effects (in the list named) that each set a flag named after their case when its
    /// condition holds. A case is "+" or "-" (should it hold), "!" to negate, the condition type,
    /// then a target, a number for the value and "%n" for the chance.</summary>
    private static string Probes(string[] cases, string list = "_successEffects", string first = "")
    {
        // The optional first text is pasted in unchanged before the probes, so it must be whole
        // effects ending in a comma. It lets earlier effects, such as starting the countdown, run
        // before the conditions that read them.
        return "'" + list + "':[" + first + string.Join(",", cases.Select(c =>
        {
            // Dropping the sign and any '!' before the split makes words[0] always the condition
            // type; "+CHAR_PROGRESS_ABOVE mom 1" gives the words CHAR_PROGRESS_ABOVE, mom and 1.
            string[] words = c.Substring(1).TrimStart('!').Split(' ');
            // The target is the first later word that is not a number, a chance or a negative
            // value. A case with no such word, such as "+HEADCOUNT_BELOW 3", gets an empty target.
            string target = words.Skip(1).FirstOrDefault(w => !char.IsDigit(w[0]) && w[0] != '%' && w[0] != '-') ?? "";
            string value = words.Skip(1).FirstOrDefault(w => char.IsDigit(w[0]) || w[0] == '-') ?? "0";
            // "-!CHANCE %0" gives chance 0, value 0, an empty target and negate true. Without a
            // '%' word the chance is 100.
            string chance = words.Skip(1).FirstOrDefault(w => w[0] == '%')?.Substring(1) ?? "100";
            // The flag name is the whole case without its sign, keeping the '!' and the chance. So
            // "!IS_CHAR_DEAD dad" and "!IS_CHAR_DEAD dad %0" set different flags within the same
            // event.
            return "{'_action':'SET_FLAG','_target':'" + c.Substring(1) + "','_value':1,'_conditions':[{'_type':'" + words[0] + "','_target':'"
                + target + "','_value':" + value + ",'_chance':" + chance + ",'_negate':" + (c[1] == '!' ? "true" : "false") + "}]}";
        })) + "]";
    }

    private static void AssertProbes(SurvivalControl control, string[] cases)
    {
        // A '+' case expects its flag to read true and a '-' case expects false, so a '-' case
        // passes whenever the probe's condition did not let it set the flag. The message names
        // every wrong case at once.
        string[] wrong = cases.Where(c => control.TheEventManager.GetFlag<bool>(c.Substring(1)) != (c[0] == '+')).ToArray();
        Assert.True(wrong.Length == 0, "Not as expected: " + string.Join(", ", wrong));
    }

    /// <summary>Leaves the days to the test's own events: no storyline (but the scheduled events
    /// kept), no random decision or expedition (a quiet event comes instead).</summary>
    private static EventManager Own(SurvivalControl control, params string[] keep)
    {
        EventManager events = control.TheEventManager;
        // Except keeps the named storyline events scheduled, so Own(control, "RebuildCall") leaves
        // just that one.
        foreach (string name in new[] { "Bulletin", "Airdrop", "RescueRadio", "RebuildCall" }.Except(keep))
            events.DescheduleEvent(name);
        // Pushes both counters to 99 through SceneTools.Set, which is how this helper keeps the
        // random decision and the random expedition off the days.
        SceneTools.Set(events, "_daysWithoutDecisions", 99);
        SceneTools.Set(events, "_daysWithoutExpeditions", 99);
        return events;
    }

    private static Character Get(SurvivalControl control, string name)
    {
        return control.TheCharacterManager.GetCharacter(name);
    }

    private static string EventText
    {
        // Read through Game.Plain, so the barter text is compared in that form, which still keeps
        // its [icon_...] marks.
        get { return Game.Plain(GameObject.Find("EventText").GetComponent<dfRichTextLabel>().Text); }
    }

    [Fact]
    public void CharacterConditionsReadTheNamedCharacterOrAnyOfTheFamily()
    {
        string[] cases =
        {
            "+IS_CHAR_SICK dad", "-IS_CHAR_SICK mom", "+IS_CHAR_SICK ANY_CHAR_IN_SHELTER", "+IS_CHAR_HURT ANY_CHAR_IN_SHELTER",
            "-IS_CHAR_TIRED ANY_CHAR_IN_SHELTER", "-IS_CHAR_CRAZY ANY_CHAR_IN_SHELTER", "-IS_CHAR_FATIGUED ANY_CHAR_IN_SHELTER",
            "-IS_CHAR_SPECIAL ANY_CHAR_IN_SHELTER", "+IS_CHAR_GONE son", "-IS_CHAR_GONE dad", "+IS_CHAR_DEAD ANY_CHAR_IN_SHELTER",
            "-IS_CHAR_DEAD dad", "+IS_CHAR_STARVING dad", "-IS_CHAR_STARVING mom", "+IS_CHAR_HUNGRY ANY_CHAR_IN_SHELTER",
            "+IS_CHAR_THIRSTY mom", "-IS_CHAR_THIRSTY dad", "-IS_CHAR_DEHYDRATED ANY_CHAR_IN_SHELTER", "+IS_CHAR_AVAILABLE dad",
            "-IS_CHAR_AVAILABLE son", "+IS_CHAR_AVAILABLE ANY_CHAR_IN_SHELTER", "-IS_SPECIAL_CHAR_AVAILABLE cat",
            "+ARE_CONTROL_CHARS_AVAILABLE", "+WAS_CHAR_RESCUED dad", "+CHAR_PROGRESS_ABOVE mom 1", "-CHAR_PROGRESS_BELOW mom 2",
            "+HEADCOUNT_BELOW 3", "-HEADCOUNT_ABOVE 2", "+HEADCOUNT_ABOVE 1"
        };
        SurvivalControl control = Play.WithEvents("Chars", Probes(cases));
        CharacterManager family = control.TheCharacterManager;
        Get(control, "dad").Sick = true;
        Get(control, "dad").ChangeHunger(-100);
        Get(control, "mom").Hurt = true;
        // Progress 2 makes CHAR_PROGRESS_ABOVE mom 1 hold and CHAR_PROGRESS_BELOW mom 2 fail,
        // since 2 is not below 2.
        Get(control, "mom").ProgressIndex = 2;
        // One day short of half the thirst timeout, the cases expect mom to be thirsty and nobody
        // to be dehydrated.
        Get(control, "mom").DaysSinceWater = family.ThirstDeathTimeout / 2 - 1;
        Get(control, "son").Gone = true;
        Get(control, "daughter").SetDead(EDeathReason.KILLED);
        // With son gone and daughter dead, the headcount cases pin the count at 2 (above 1, not
        // above 2, below 3), which is dad and mom.
        Play.NextDay();
        AssertProbes(control, cases);
    }

    [Fact]
    public void RationConditionsSeeTheStockAfterTheDaysMeals()
    {
        string[] cases = { "+FOOD_EQUALS 3", "-FOOD_ABOVE 3", "+FOOD_ABOVE 2", "-FOOD_BELOW 3", "+FOOD_BELOW 4", "+WATER_EQUALS 2", "-WATER_EQUALS 3",
            "-WATER_ABOVE 2", "+WATER_ABOVE 1", "-WATER_BELOW 2", "+WATER_BELOW 3" };
        SurvivalControl control = Play.WithEvents("Stock", Probes(cases));
        // Empties both rations and adds 3 of each, so the day starts from a known 3 food and 3
        // water.
        control.TheRationManager.ResetRations(true, true);
        control.TheRationManager.AddSupplies(3, 3);
        // Water goes to each family member before the day ends. The cases then pin water at
        // exactly 2 and food at 3, the stock as it stands after that handout.
        foreach (string name in SurvivalScene.Family)
            Play.Click("GiveWater_" + name);
        Play.NextDay();
        AssertProbes(control, cases);
    }

    [Fact]
    public void ItemConditionsCountTheExplorersItemsAndReadTheDecision()
    {
        string[] stock =
        {
            "+HAS_ITEM_INCLUDING_EXPLORER map", "-HAS_ITEM_EXCLUDING_EXPLORER map", "+HAS_ITEM_EXCLUDING_EXPLORER rifle",
            "+IS_ITEM_ON_EXPEDITION map", "-IS_ITEM_ON_EXPEDITION axe", "+ITEM_COUNT_ABOVE 5", "-ITEM_COUNT_ABOVE 6",
            "-ITEM_COUNT_BELOW 6", "+ITEM_COUNT_BELOW 7", "+IS_ITEM_DAMAGED radio", "-IS_ITEM_DAMAGED axe"
        };
        // Nothing is clicked for this event, so its probes sit in the fail list.
        // HAS_EVENT_REQUIRED_ITEMS holds for 2 but not for 3 of rifle, axe and map, because the
        // map is in mom's inventory and not in the shelter stock. No decision removed any items.
        string[] ignored = { "+HAS_EVENT_REQUIRED_ITEMS 2", "-HAS_EVENT_REQUIRED_ITEMS 3", "-WERE_ITEMS_REMOVED_BY_DECISION" };
        string[] chosen = { "+WAS_ITEM_USED book", "-WAS_ITEM_USED cards", "+WERE_ITEMS_REMOVED_BY_DECISION" };
        string[] water = { "+WAS_ITEM_USED water", "-WAS_ITEM_USED food" };
        // The four bodies are settled by four consecutive NextDay calls, and each group of cases
        // is checked right after its own day.
        SurvivalControl control = Play.WithEvents("Stuff", Probes(stock),
            "'_items':['rifle','axe','map']," + Probes(ignored, "_failEffects"),
            "'_items':['book','cards'],'_removeUnusedItems':true," + Probes(chosen),
            "'_items':['food','water']," + Probes(water));
        GameSessionData data = control.Data;
        data.RemoveAllItems();
        data.AddAvailableItem("axe", 1, false);
        data.AddAvailableItem("rifle", 2, false);
        data.AddAvailableItem("book", 1, false);
        data.AddAvailableItem("cards", 1, false);
        data.AddDamagedItem("radio", 1);
        Get(control, "mom").AddToInventory(control.TheItemManager.GetItemTemplate("map"));
        // Mom leaves carrying the map, so HAS_ITEM_INCLUDING_EXPLORER and IS_ITEM_ON_EXPEDITION
        // find it while HAS_ITEM_EXCLUDING_EXPLORER does not.
        Get(control, "mom").GoOnExpedition(5, 5, true, true, true);
        Play.NextDay();
        // The count cases pin the item count at exactly 6: above 5, not above 6, not below 6 and
        // below 7.
        AssertProbes(control, stock);
        Play.NextDay();
        AssertProbes(control, ignored);
        // Item2_1 picks book, the first listed item. With _removeUnusedItems set, the unpicked
        // cards leave the stock, which WERE_ITEMS_REMOVED_BY_DECISION and the IsAvailable check
        // both see.
        Play.Click("Item2_1");
        Play.NextDay();
        AssertProbes(control, chosen);
        Assert.False(data.IsAvailable("cards", false));
        // Item2_2 picks water, the second of this event's two items.
        Play.Click("Item2_2");
        Play.NextDay();
        AssertProbes(control, water);
    }

    [Fact]
    public void RequiredItemsInStockIncludeFoodAndWater()
    {
        string[] cases = { "+HAS_EVENT_REQUIRED_ITEMS 1", "-HAS_EVENT_REQUIRED_ITEMS 2" };
        // Every item is removed, so only water can meet the list. The cases pin the required items
        // in stock at 1 of map and water.
        SurvivalControl control = Play.WithEvents("Needs", "'_items':['map','water']," + Probes(cases, "_failEffects"));
        control.Data.RemoveAllItems();
        // The water ration is still 4 after RemoveAllItems, which is what lets water count as in
        // stock.
        Assert.Equal(4, control.TheRationManager.Water);
        Play.NextDay();
        AssertProbes(control, cases);
    }

    [Fact]
    public void EventConditionsReadThePastTheScheduleTheCountdownAndProtection()
    {
        string[] cases =
        {
            "+WAS_EVENT Past0", "-WAS_EVENT Nothing", "-WAS_EVENT_SUCCESFUL Past0", "+WAS_EVENT_FAILED Past0",
            "+NO_DECISIONS_ABOVE 0", "-NO_DECISIONS_ABOVE 1", "-YES_DECISIONS_ABOVE 0", "+IS_EVENT_SCHEDULED RescueRadio",
            "-IS_EVENT_SCHEDULED Past0", "+IS_COUNTDOWN_ACTIVE", "-IS_COUNTDOWN_OVER", "+CAN_USE_PROTECTION",
            "-WAS_GOAL_ACHIEVED", "-WAS_GOAL_FAILED"
        };
        // The first body is a yes-or-no decision with nothing to do on success, and the cases read
        // it back as Past0. The second body starts the countdown and adds protection ahead of its
        // probes.
        SurvivalControl control = Play.WithEvents("Past", "'_yesAndNoDecision':true," + Quiet,
            Probes(cases, first: "{'_action':'START_COUNTDOWN'},{'_action':'CHANGE_PROTECTION','_value':1},"));
        // Answering No makes Past0 a failed event and records one No decision, so
        // NO_DECISIONS_ABOVE 0 holds and 1 does not. RescueRadio is still scheduled because Own is
        // never called here.
        Play.Click("ButtonNo");
        Play.NextDay();
        Play.NextDay();
        AssertProbes(control, cases);
    }

    [Fact]
    public void DaysPassedCompareTheDaysSurvived()
    {
        string[] cases = { "+DAYS_PASSED_ABOVE 3", "-DAYS_PASSED_ABOVE 5", "+DAYS_PASSED_BELOW 6", "-DAYS_PASSED_BELOW 4" };
        // Four quiet bodies push the probe event to the fifth NextDay, where the cases pin the
        // days passed at 4 or 5.
        SurvivalControl control = Play.WithEvents("Calendar", Quiet, Quiet, Quiet, Quiet, Probes(cases));
        Play.Days(5);
        AssertProbes(control, cases);
    }

    [Fact]
    public void ExpeditionConditionsFollowTheExplorerOutAndBack()
    {
        string[] away = { "+IS_THERE_ANY_EXPEDITION", "+IS_CHAR_ON_EXPEDITION mom", "-IS_CHAR_ON_EXPEDITION dad", "+WAS_CHAR_ON_EXPEDITION mom", "-WAS_CHAR_ON_EXPEDITION dad" };
        string[] back = { "+!IS_THERE_ANY_EXPEDITION", "+!IS_CHAR_ON_EXPEDITION mom", "+WAS_CHAR_ON_PREV_EXPEDITION mom", "-WAS_CHAR_ON_PREV_EXPEDITION dad", "+WAS_CHAR_ON_PREV_EXPEDITION ANY_CHAR_IN_SHELTER" };
        SurvivalControl control = Play.WithEvents("Trip", Probes(away), Probes(back));
        // After one day mom is out, so the first probes see her away. After the second she is
        // back, and only the past-tense conditions still name her, as the '!' cases show.
        Get(control, "mom").GoOnExpedition(1, 1, true, true, true);
        Play.NextDay();
        AssertProbes(control, away);
        Play.NextDay();
        AssertProbes(control, back);
    }

    [Fact]
    public void DifficultyConditionsReadTheSessionsDifficulty()
    {
        string[] cases = { "-IS_DIFFICULTY_EASY", "-IS_DIFFICULTY_NORMAL", "+IS_DIFFICULTY_HARD" };
        SurvivalControl control = Play.WithEvents("Hard", Probes(cases));
        // Set after the scene is built, and the conditions still see HARD when the day is played.
        control.Data.Difficulty = EGameDifficulty.HARD;
        Play.NextDay();
        AssertProbes(control, cases);
    }

    [Fact]
    public void FailedChanceRollFailsEvenANegatedCondition()
    {
        // A chance of 0 makes a condition fail even with '!' set, while "+!IS_CHAR_DEAD dad" holds
        // for the living dad. The failed roll is not flipped by the negation.
        string[] cases = { "+!IS_CHAR_DEAD dad", "-!IS_CHAR_DEAD dad %0", "-!CHANCE %0", "-IS_CHAR_DEAD dad", "+CHANCE %100" };
        SurvivalControl control = Play.WithEvents("Odds", Probes(cases));
        Play.NextDay();
        AssertProbes(control, cases);
    }

    [Fact]
    public void SoundSceneAndFlagConditionsSeeWhatEarlierEffectsDid()
    {
        string[] cases = { "+IS_START_SOUND", "-IS_END_SOUND", "+IS_SHOWN rat", "-IS_HIDDEN rat", "+IS_HIDDEN cockroach", "+TEST_FLAG door", "-TEST_FLAG never" };
        // The effects placed before the probes play a sound, show the rat and set the door flag,
        // and the conditions after them in the same list already see each change. The cockroach
        // was never shown.
        SurvivalControl control = Play.WithEvents("Scene", Probes(cases, first: "{'_action':'PLAY_SOUND_START','_target':'Knocking','_value':5},"
            + "{'_action':'SHOW','_target':'rat'},{'_action':'SET_FLAG','_target':'door','_value':1},"));
        Play.NextDay();
        AssertProbes(control, cases);
    }

    [Fact]
    public void StateEffectsChangeTheFamilyAtHomeButNotTheDeadOrTheExplorer()
    {
        SurvivalControl control = Play.WithEvents("States", "'_successEffects':["
            + "{'_action':'SET_TIRED','_target':'ALL_CHARS_IN_SHELTER','_value':1},{'_action':'SET_HURT','_target':'dad','_value':1},"
            + "{'_action':'SET_PROGRESS','_target':'son','_value':2},{'_action':'SET_SICK','_target':'ANY_CHAR_IN_SHELTER','_value':1},"
            + "{'_action':'SET_HURT','_target':'daughter','_value':1,'_setFlagName':'deadHurt'},{'_action':'SET_HURT','_target':'mom','_value':1},"
            + "{'_action':'SET_FATIGUED','_target':'mom','_value':1,'_canBeRunOnExpeditionChars':true}"
            + string.Concat(Enumerable.Range(1, 6).Select(i => ",{'_action':'CHANGE_ENERGY','_target':'ANY_CHAR_IN_SHELTER','_setFlagName':'any" + i + "'}")) + "]");
        // Six picks of anyone in the shelter: the explorer or the dead would refuse the effect.
        Character dad = Get(control, "dad"), mom = Get(control, "mom"), son = Get(control, "son"), daughter = Get(control, "daughter");
        // With the daughter dead and mom away on her expedition, dad and son are the only ones
        // ALL_CHARS_IN_SHELTER and ANY_CHAR_IN_SHELTER can reach.
        daughter.SetDead(EDeathReason.THIRST);
        mom.GoOnExpedition(3, 3, true, true, true);
        Play.NextDay();
        Assert.True(dad.Tired && son.Tired && dad.Hurt);
        Assert.Equal(2, son.ProgressIndex);
        // SET_SICK on ANY_CHAR_IN_SHELTER picks one character, so exactly one of dad and son ends
        // up sick.
        Assert.Single(new[] { dad, son }, c => c.Sick);
        Assert.All(Enumerable.Range(1, 6), i => Assert.True(control.TheEventManager.GetFlag<bool>("any" + i)));
        // _setFlagName is set only when its effect runs, so the refused effect on the dead
        // daughter leaves deadHurt false.
        Assert.False(daughter.Hurt || control.TheEventManager.GetFlag<bool>("deadHurt"));
        Assert.False(mom.Hurt);
        // _canBeRunOnExpeditionChars lets the fatigue reach mom while she is away, where SET_HURT
        // on her was refused.
        Assert.True(mom.Fatigued);
    }

    [Fact]
    public void RationEffectsChangeTheStockAndShowTheirIcons()
    {
        SurvivalControl control = Play.WithEvents("Meals", "'_successEffects':[{'_action':'ADD_FOOD','_value':2},{'_action':'REMOVE_WATER','_value':1},"
            + "{'_action':'REMOVE_FOOD','_value':9}]");
        // The rations start at 1 food and 3 water. Adding 2 food gives 3 and removing 1 water
        // gives 2, while removing 9 food from 3 is refused, leaving food at 3 and no [9] line in
        // the journal.
        control.TheRationManager.ResetRations(true, true);
        control.TheRationManager.AddSupplies(1, 3);
        Play.NextDay();
        Assert.Equal(new[] { 3f, 2f }, new[] { control.TheRationManager.Food, control.TheRationManager.Water });
        Assert.Contains("[plus][2] [icon_soup]", Play.Journal);
        Assert.Contains("[minus][1] [icon_bottle]", Play.Journal);
        Assert.DoesNotContain("[9]", Play.Journal);
    }

    [Fact]
    public void ItemEffectsChangeTheStockAndShowTheirIcons()
    {
        SurvivalControl control = Play.WithEvents("Gear", "'_successEffects':[{'_action':'ADD_ITEM','_target':'book'},"
            + "{'_action':'ADD_ITEM','_target':'axe'},{'_action':'USE_ITEM','_target':'rifle'},"
            + "{'_action':'DAMAGE_ITEM','_target':'radio'},{'_action':'ADD_DAMAGED_ITEM','_target':'gasmask'},"
            + "{'_action':'REMOVE_DAMAGED_ITEM','_target':'flashlight'},{'_action':'ADD_RANDOM_ITEM'}]");
        GameSessionData data = control.Data;
        data.RemoveAllItems();
        foreach (string item in new[] { "axe", "rifle", "radio" })
            data.AddAvailableItem(item, 1, false);
        data.AddDamagedItem("flashlight", 1);
        Play.NextDay();
        // Besides the added book, axe is the only earlier item still available, because rifle was
        // used up and radio is now damaged. So the single leftover name is whatever
        // ADD_RANDOM_ITEM gave.
        string extra = data.GetAvailableItems().Except(new[] { "axe", "book" }).Single();
        // The stock already held an axe, and the count stays 1 with no axe icon written.
        Assert.Equal(1, data.GetAvailableItemCount("axe"));
        Assert.Equal(new[] { true, true, false }, new[] { "radio", "gasmask", "flashlight" }.Select(data.IsDamaged));
        foreach (string icon in new[] { "[plus][1] [icon_book]", "[minus][1] [icon_rifle]", "[minus][1] [icon_radio]", "[plus][1] [icon_" + extra + "]" })
            Assert.Contains(icon, Play.Journal);
        Assert.DoesNotContain("[icon_axe]", Play.Journal);
    }

    [Fact]
    public void FlagEffectsSetCountAndMarkTheirSuccess()
    {
        SurvivalControl control = Play.WithEvents("Flags", "'_successEffects':[{'_action':'SET_FLAG','_target':'on','_value':1},"
            + "{'_action':'SET_FLAG','_target':'off','_value':1,'_flagValue':'False'},{'_action':'SET_FLAG_INT','_target':'count','_flagValue':'3'},"
            + "{'_action':'INCREMENT_FLAG','_target':'count'},{'_action':'DECREMENT_FLAG','_target':'debt'},"
            + "{'_action':'SET_FLAG_FLOAT','_target':'level','_flagValue':'2.5'},{'_action':'SET_FLAG_STRING','_target':'way','_flagValue':'north'},"
            + "{'_action':'INCREMENT_FLAG','_target':'way'},{'_action':'MESSAGE','_setFlagName':'said'},"
            + "{'_action':'REMOVE_WATER','_value':99,'_setFlagName':'drained'}]");
        EventManager events = control.TheEventManager;
        Play.NextDay();
        // count is set to 3 and then incremented to 4. debt was never set and decrements to -1.
        // Incrementing the string flag leaves it "north". said is set by a plain message effect,
        // while the refused removal of 99 water leaves drained false.
        Assert.Equal(new object[] { true, false, 4, -1, 2.5f, "north", true, false }, new object[] { events.GetFlag<bool>("on"), events.GetFlag<bool>("off"),
            events.GetFlag<int>("count"), events.GetFlag<int>("debt"), events.GetFlag<float>("level"), events.GetFlag<string>("way"),
            events.GetFlag<bool>("said"), events.GetFlag<bool>("drained") });
    }

    [Fact]
    public void ScheduleDescheduleAndExecuteEffectsPlanTheDays()
    {
        SurvivalControl control = Play.WithEvents("Plan", "'_successEffects':[{'_action':'SCHEDULE_EVENT','_target':'Plan1','_value':1,'_delayMin':2,'_delayMax':3},"
            + "{'_action':'SCHEDULE_EVENT','_target':'Plan3'},{'_action':'DESCHEDULE_EVENT','_target':'Plan3'},{'_action':'EXECUTE_EVENT','_target':'Plan2'}]",
            Quiet, "'_successEffects':[{'_action':'MESSAGE','_description':'srv_test_executed'}]", Quiet);
        // Own stops the storyline and the random events, so only the test's own events can fill
        // the days in the loop.
        EventManager events = Own(control);
        Play.NextDay();
        // EXECUTE_EVENT plays Plan2 within the same day, so its message is already in the journal.
        Assert.Contains("srv_test_executed", Play.Journal);
        Assert.True(events.IsEventScheduled("Plan1"));
        Assert.False(events.IsEventScheduled("Plan3"));
        var days = new List<string>();
        // The increment step calls NextDay after each check, so the first check reads the day
        // brought by the NextDay above.
        for (int day = 2; day <= 5; day++, Play.NextDay())
            days.Add(events.CurrentEvent?.Name == "Plan1" ? "Plan1" : "-");
        // Plan1 turns up once, on the third check only. Plan3 never shows because the effect right
        // after the one that scheduled it descheduled it again.
        Assert.Equal(new[] { "-", "-", "Plan1", "-" }, days);
    }

    [Fact]
    public void RecurringEventsComeBackAndMissedOnesExpire()
    {
        SurvivalControl control = Play.WithEvents("Cycle", "'_successEffects':[{'_action':'SCHEDULE_EVENT','_target':'Cycle1','_value':1},"
            + "{'_action':'SCHEDULE_EVENT','_target':'Cycle2','_value':1}]",
            "'_recurrence':2,'_successEffects':[{'_action':'INCREMENT_FLAG','_target':'rounds'}]",
            "'_conditions':[{'_type':'TEST_FLAG','_target':'never'}]," + Quiet);
        EventManager events = Own(control);
        var days = new List<string>();
        for (int day = 2; day <= 5; day++)
        {
            Play.NextDay();
            // Each entry records whether Cycle1 is current and whether Cycle2 is still scheduled.
            days.Add((events.CurrentEvent?.Name == "Cycle1" ? "Cycle1" : "-") + (events.IsEventScheduled("Cycle2") ? " Cycle2" : ""));
        }
        // Cycle2 needs the never flag, so it cannot play and is gone from the schedule after its
        // first day. Cycle1, with recurrence 2, comes back on the first and third checks.
        Assert.Equal(new[] { "Cycle1 Cycle2", "-", "Cycle1", "-" }, days);
        // Each Cycle1 increments rounds when the following NextDay settles it, so two showings
        // give 2.
        Assert.Equal(2, events.GetFlag<int>("rounds"));
    }

    [Fact]
    public void DelayedEffectsFireOnTheDayTheirDelaySays()
    {
        SurvivalControl control = Play.WithEvents("Later", "'_delayedEffects':[{'_action':'ADD_WATER','_value':1,'_delayMin':1,'_delayMax':2,'_description':'srv_test_soon'},"
            + "{'_action':'ADD_FOOD','_value':2,'_delayMin':3,'_delayMax':4,'_description':'srv_test_late'}]," + Quiet, Quiet, Quiet, Quiet);
        RationManager rations = control.TheRationManager;
        var days = new List<string>();
        for (int day = 2; day <= 4; day++)
        {
            Play.NextDay();
            // Joining with a space leaves a leading space on a day when neither message was
            // written, as in " 4/5".
            days.Add(string.Join(" ", new[] { "srv_test_soon", "srv_test_late" }.Where(Play.Journal.Contains)) + " " + rations.Food + "/" + rations.Water);
        }
        // The water delay of 1 to 2 fires on the first day and lifts water to 5. The food delay of
        // 3 to 4 fires on the third day and lifts food by 2 to 6.
        Assert.Equal(new[] { "srv_test_soon 4/5", " 4/5", "srv_test_late 6/5" }, days);
    }

    [Fact]
    public void ExclusiveEffectRunsOnlyFirstAndChanceZeroNever()
    {
        Play.WithEvents("Either", "'_successEffects':[{'_action':'MESSAGE','_description':'srv_test_never','_chance':0},"
            + "{'_action':'MESSAGE','_description':'srv_test_first','_exclusive':true},{'_action':'MESSAGE','_description':'srv_test_second','_exclusive':true},"
            + "{'_action':'MESSAGE','_description':'srv_test_always'}]");
        Play.NextDay();
        // Chance 0 never runs, and the first exclusive effect runs and blocks the second. The
        // effect without a flag still runs after them. Where keeps the listed order, so the check
        // also rules out anything extra.
        Assert.Equal(new[] { "srv_test_first", "srv_test_always" }, new[] { "srv_test_never", "srv_test_first", "srv_test_second", "srv_test_always" }.Where(Play.Journal.Contains));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void ProtectionRefusesDeathAndLossAfterAnExpedition(int protection)
    {
        SurvivalControl control = Play.WithEvents("Guard", "'_successEffects':[{'_action':'CHANGE_PROTECTION','_value':" + protection + "}]", Quiet);
        EventManager events = control.TheEventManager;
        // The post-expedition list is replaced by a single raid, so mom's return can only bring
        // that event. Play.Asset builds the raid from its body under the name GuardRaid.
        events.PostExpeditionEventDatabase.Clear();
        events.PostExpeditionEventDatabase.Add(Play.Asset<SurvivalEvent>("GuardRaid", "{'_name':'Raid','_successEffects':["
            + "{'_action':'SET_HURT','_target':'CURRENT_EXPEDITION_CHAR','_value':1},{'_action':'SET_GONE','_target':'son','_value':1},"
            + "{'_action':'SET_DEAD','_target':'CURRENT_EXPEDITION_CHAR','_value':7}]}"));
        Character mom = Get(control, "mom");
        mom.GoOnExpedition(1, 1, false, true, true);
        Play.NextDay();
        Assert.True(mom.Hurt);
        // The hurt lands either way, and protection refuses only the death and the son's loss.
        Assert.Equal(protection == 0 ? EDeathReason.KILLED_BY_PEOPLE : EDeathReason.NONE, mom.DeathReason);
        Assert.Equal(protection == 0, Get(control, "son").Gone);
        // With protection 1, protection can still be used after the raid it held off.
        Assert.Equal(protection == 1, events.CanUseProtection());
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void CountdownEndsInTheAssaultThatProtectionHolds(int protection)
    {
        SurvivalControl control = Play.WithEvents("Siege", "'_successEffects':[{'_action':'CHANGE_PROTECTION','_value':" + protection + "},{'_action':'START_COUNTDOWN'}]");
        EventManager events = Own(control);
        // A countdown of 1 to 2 days makes the assault the current event right after the first
        // NextDay.
        SceneTools.Set(events, "_endCountdownTimeMin", 1);
        SceneTools.Set(events, "_endCountdownTimeMax", 2);
        Play.NextDay();
        Assert.Equal("InvasionAssault", events.CurrentEvent.Name);
        Play.NextDay();
        GameSessionData data = control.Data;
        Assert.Equal(protection == 0, events.GoalFailed);
        Assert.Equal(protection, data.Conclusion.TimesDefendedBunker);
        // With protection, the assault counts as one defence and the 4 food and the axe are kept.
        if (protection == 1)
        {
            Assert.Contains("Our barricade held.", Play.Journal);
            Assert.Equal(4f, control.TheRationManager.Food);
            Assert.True(data.IsAvailable("axe", false));
            return;
        }
        // Without protection, the goal fails, the raiders take every item, and the story lines
        // close the journal.
        Assert.Equal(EGameResolution.RAIDERS, data.Conclusion.Resolution);
        Assert.Empty(data.GetAvailableItems());
        foreach (string line in new[] { "They broke through.", "[minus][4] [icon_soup]", "[minus][4] [icon_bottle]", "[minus][1] [icon_axe]",
            "The raiders came back in force.", "Day 2 - Raiders took the shelter.", "Day 3 - We lost everything." })
            Assert.Contains(line, Play.Journal);
    }

    [Fact]
    public void CountdownCutPastItsEndByAFollowedExplorerEndsInOneAssault()
    {
        SurvivalControl control = Play.WithEvents("Followed", "'_successEffects':[{'_action':'START_COUNTDOWN'}]");
        EventManager events = Own(control);
        SceneTools.Set(events, "_endCountdownTimeMin", 3);
        SceneTools.Set(events, "_endCountdownTimeMax", 4);
        // With _expeditionChanceMin at 100, mom's return after two days brings the assault ahead
        // of the 3 to 4 day countdown.
        SceneTools.Set(control.TheCharacterManager, "_expeditionChanceMin", 100);
        Get(control, "mom").GoOnExpedition(1, 1, true, false, true);
        Play.Days(2);
        Assert.False(Get(control, "mom").AwayOnExpedition);
        Assert.Equal("InvasionAssault", events.CurrentEvent.Name);
        // The assault is no longer scheduled, so it plays only once. After it, the countdown reads
        // 0 and the goal has failed.
        Assert.False(events.IsEventScheduled("InvasionAssault"));
        Play.NextDay();
        Assert.True(events.GoalFailed);
        Assert.Equal(0, events.EndCountdown);
    }

    [Fact]
    public void BarterOffersWhatTheFamilyLacksAndTheSameTradeAfterContinue()
    {
        SurvivalControl control = Play.WithEvents("Barter", "'_successEffects':[{'_action':'SCHEDULE_EVENT','_target':'Trader','_value':1}]");
        Own(control);
        control.Data.RemoveAllItems();
        // The stock holds eleven items but no book, and the trader offers book and water.
        foreach (string item in new[] { "axe", "rifle", "map", "flashlight", "cards", "checkers", "bugspray", "harmonica", "suitcase", "gasmask", "padlock" })
            control.Data.AddAvailableItem(item, 1, false);
        Play.NextDay();
        EventManager events = control.TheEventManager;
        Assert.Equal(new[] { "book", "water" }, new[] { 0, 1 }.Select(i => events.GetFlag<string>("TraderBarterOffered" + i)));
        string[] wanted = new[] { 0, 1 }.Select(i => events.GetFlag<string>("TraderBarterRequired" + i)).ToArray();
        string offer = EventText;
        // Each pairing reads the required icon, then " for ", then the offered icon, one pairing
        // per line. Water shows as the bottle icon.
        Assert.Contains("[icon_" + wanted[0] + "] for [icon_book]\n[icon_" + wanted[1] + "] for [icon_bottle]", offer);
        // Play.Continue gives a new control for the continued game. The text and the item slots
        // must come back unchanged, so the same pairings were kept and not drawn again.
        control = Play.Continue();
        Assert.Equal(offer, EventText);
        Assert.Equal(wanted, new[] { "Item2_1", "Item2_2" }.Select(i => GameObject.Find(i).GetComponent<EventItem>().ItemName));
        float water = control.TheRationManager.Water;
        // Clicking the first slot trades wanted[0] for the book. The second pairing is not taken,
        // so water stays the same.
        Play.Click("Item2_1");
        Play.NextDay();
        Assert.True(control.Data.IsAvailable("book", false));
        Assert.False(control.Data.IsAvailable(wanted[0], false));
        Assert.Equal(water, control.TheRationManager.Water);
        Assert.Contains("[plus][1] [icon_book]", Play.Journal);
    }

    [Fact]
    public void BarterWithTooFewCandidatesStopsWithFewerPairings()
    {
        // Flags from an initializer exist as soon as WithEvents returns, before any day passes.
        // They are named from the event Few0 followed by Barter.
        EventManager events = Play.WithEvents("Few", "'_eventInitializers':[{'_initializerType':'TRADE_BARTER','_parameters':['2','srv_ev_trader_pair','book','map']}]").TheEventManager;
        // With only book and map to pick from, just one pairing is made. OrderBy keeps the check
        // from depending on which side each item took.
        Assert.Equal(new[] { "book", "map" }, new[] { "Offered0", "Required0" }.Select(f => events.GetFlag<string>("Few0Barter" + f)).OrderBy(n => n));
        Assert.Null(events.GetFlag<string>("Few0BarterOffered1"));
    }

    [Fact]
    public void EmptyShelterIsLootedUnlessAPadlockGuardsItOnce()
    {
        SurvivalControl control = Play.WithEvents("Away", Quiet, Quiet, Quiet, Quiet);
        EventManager events = control.TheEventManager;
        // Absence trouble is forced to start, and Looters is the only event left to choose from.
        SceneTools.Set(events, "_absenceTroubleStartChance", 100);
        events.AbsenceEventDatabase.RemoveAll(e => e.Name != "Looters");
        GameSessionData data = control.Data;
        data.RemoveAllItems();
        foreach (string item in new[] { "padlock", "axe", "rifle" })
            data.AddAvailableItem(item, 1, false);
        // With the other three gone, mom's expedition leaves the shelter empty.
        foreach (string name in new[] { "dad", "son", "daughter" })
            Get(control, name).Gone = true;
        Character mom = Get(control, "mom");
        mom.GoOnExpedition(2, 2, true, true, true);
        float food = control.TheRationManager.Food;
        Play.NextDay();
        // On the first empty day the padlock guards the shelter, which counts as one defence and
        // costs no food.
        Assert.True(events.IsProtectorItemActive());
        Assert.Equal(1, data.Conclusion.TimesDefendedBunker);
        Assert.Equal(food, control.TheRationManager.Food);
        Play.NextDay();
        // The next day reports that the padlock held and spends it, so it is out of stock and no
        // longer guards.
        Assert.Contains("the padlock held", Play.Journal);
        Assert.Contains("[minus][1] [icon_padlock]", Play.Journal);
        Assert.False(data.IsAvailable("padlock", false) || events.IsProtectorItemActive());
        mom.GoOnExpedition(2, 2, true, true, true);
        Play.NextDay();
        // On the next empty day nothing stops the looters, so every item goes and food drops by 1.
        Assert.Contains("looters broke in", Play.Journal);
        Assert.Empty(data.GetAvailableItems());
        Assert.Equal(food - 1, control.TheRationManager.Food);
    }

    [Fact]
    public void TakeoverOfTheEmptyShelterEndsTheGameWithItsStory()
    {
        SurvivalControl control = Play.WithEvents("Takeover", Quiet, Quiet);
        EventManager events = control.TheEventManager;
        SceneTools.Set(events, "_absenceTroubleStartChance", 100);
        events.AbsenceEventDatabase.RemoveAll(e => e.Name != "Takeover");
        control.Data.RemoveAllItems();
        foreach (string name in new[] { "dad", "son", "daughter" })
            Get(control, name).Gone = true;
        Get(control, "mom").GoOnExpedition(3, 3, true, true, true);
        // Seeding Unity's random state makes this day's rolls the same on every run.
        UnityEngine.Random.InitState(5);
        Play.NextDay();
        Assert.True(control.Data.Conclusion.AbsenceFail);
        Assert.Contains("Strangers moved into our empty shelter", Play.Journal);
        // The $ anchor makes the absence line the last thing in the journal, right after a
        // days-survived count of 2.
        Assert.Matches(@"Days survived: 2\s+Day 2 - We lost the shelter while we were away\.$", Play.Journal);
    }

    [Fact]
    public void RebuildStorylineEndsWithItsOutroAndTheRecordedStory()
    {
        SurvivalControl control = Play.NewGame();
        EventManager events = Own(control, "RebuildCall");
        // Moves the call to the next day instead of waiting for its own schedule.
        events.FindScheduledEvent("RebuildCall").NextOcurrenceDay = 2;
        Play.NextDay();
        Assert.Equal("RebuildCall", events.CurrentEvent.Name);
        // Yes accepts the call. Four more days reach RebuildEnd, and the day after settles it into
        // the reconstruction ending.
        Play.Click("ButtonYes");
        Play.Days(4);
        Assert.Equal("RebuildEnd", events.CurrentEvent.Name);
        Play.NextDay();
        Assert.Equal(EGameResolution.RECONSTRUCTION, control.Data.Conclusion.Resolution);
        string journal = Play.Journal;
        string[] end = { "We climbed out to help rebuild the town.", "Days survived: 7", "Day 2 - We promised to help rebuild the town.",
            "Day 6 - We left to rebuild the town.", "Day 7 - We went to rebuild the town." };
        // Ordering by journal position and keeping only the lines present must give back the list
        // itself, so every line is there and in this order.
        Assert.Equal(end, end.OrderBy(line => journal.IndexOf(line)).Where(journal.Contains));
    }
}
