using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of the day loop, played through the example's scene: a new game, the next day,
/// yes/no and item events, expeditions, rations and the journal.
/// </summary>
public class DayLoopTests
{
    /// <summary>
    /// An event with no success effects, used to fill days without changing anything.
    /// </summary>
    private const string Quiet = "'_successEffects':[]";

    [Fact]
    public void NewGameShowsDayOneAfterTheStartupEvent()
    {
        SurvivalControl control = Play.NewGame();
        Assert.Equal(1, control.Data.DaysSurvived);
        Assert.True(control.TheRationManager.Food > 0 && control.TheRationManager.Water > 0);
        Assert.Equal(0, control.Data.Conclusion.ItemsBroughtBack);
        Assert.True(control.TheEventManager.IsEventScheduled("RescueRadio"));
        Assert.True(control.TheEventManager.IsEventScheduled("RebuildCall"));
        Assert.NotEmpty(Play.Journal);
        // The startup event has already run, yet the title still shows day 1.
        Assert.Equal("Day 1", GameObject.Find("Title").GetComponent<dfLabel>().Text);
    }

    [Fact]
    public void NextDayWritesANewPage()
    {
        SurvivalControl control = Play.NewGame();
        string dayOne = Play.Journal;
        Play.NextDay();
        Assert.Equal(2, control.Data.DaysSurvived);
        Assert.NotEqual(dayOne, Play.Journal);
        Assert.Equal("Day 2", GameObject.Find("Title").GetComponent<dfLabel>().Text);
    }

    [Theory]
    [InlineData("ButtonYes", 4, "srv_test_yes")]
    [InlineData("ButtonNo", 1, "srv_test_no")]
    public void YesNoAnswerRunsItsEffectsTheNextDay(string button, int water, string text)
    {
        SurvivalControl control = Play.WithEvents("YesNo", "'_yesAndNoDecision':true,"
            + "'_successEffects':[{'_action':'ADD_WATER','_value':2,'_description':'srv_test_yes'}],"
            + "'_failEffects':[{'_action':'REMOVE_WATER','_value':1,'_description':'srv_test_no'}]");
        // Water starts at 2 and nobody is given a ration, so only the answer moves it: yes gives 2
        // + 2 = 4, no gives 2 - 1 = 1.
        control.TheRationManager.ResetRations(true, true);
        control.TheRationManager.AddSupplies(0, 2);
        // The first click brings up the yes/no event; its effects wait for the following day.
        Assert.NotNull(Game.Click("NextDayButton"));
        Play.Click(button);
        Play.NextDay();
        Assert.Equal(water, control.TheRationManager.Water);
        Assert.Contains(text, Play.Journal);
        // A yes is counted by the event manager, a no in the game's conclusion.
        Assert.Equal(button == "ButtonYes" ? 1 : 0, control.TheEventManager.YesDecisions);
        Assert.Equal(button == "ButtonNo" ? 1 : 0, control.Data.Conclusion.NoCount);
    }

    [Fact]
    public void EffectTextClosingThePageIsShown()
    {
        Play.WithEvents("Message", "'_successEffects':[{'_action':'MESSAGE','_description':'srv_test_message'}]");
        Play.NextDay();
        // The message effect's text is the last thing written on the page.
        Assert.EndsWith("srv_test_message", Play.Journal);
    }

    [Fact]
    public void ItemEventUsesTheChosenItemAndRemovesTheOthers()
    {
        SurvivalControl control = Play.WithEvents("Items", Quiet,
            "'_items':['axe','rifle','water'],'_removeUsedItem':true,'_removeUnusedItems':true,"
            + "'_successEffects':[{'_action':'ADD_FOOD','_value':1,'_description':'srv_test_used','_conditions':[{'_type':'WAS_ITEM_USED','_target':'axe'}]}]");
        GameSessionData data = control.Data;
        data.RemoveAllItems();
        data.AddAvailableItem("axe", 1, false);
        data.AddAvailableItem("rifle", 1, false);
        Play.NextDay();
        // Three items are listed, so the three-slot panel is used; Item3_1 is the axe.
        Assert.True(GameObject.Find("ItemPanel3").GetComponent<dfControl>().IsVisible);
        Play.Click("Item3_1");
        Play.NextDay();
        Assert.False(data.IsAvailable("axe", true));
        Assert.False(data.IsAvailable("rifle", true));
        Assert.Contains("srv_test_used", Play.Journal);
        // The rifle goes as an unused item and shows a minus icon. Using the axe satisfies the
        // WAS_ITEM_USED condition.
        Assert.Contains("[minus][1] [icon_rifle]", Play.Journal);
    }

    [Fact]
    public void ExpeditionTakesTheCharacterAndItemsAwayAndBringsThemBack()
    {
        SurvivalControl control = Play.WithEvents("Expedition", Quiet,
            "'_forceExpedition':true,'_customExpeditionTime':2,'_ignoreInventoryChoice':false,'_ignoreExpeditionRisks':true,'_ignoreExpeditionEvent':true");
        // Without this, the carried map could break and not come back.
        SceneTools.Set(control.TheEventManager, "_chanceToBreakExpeditionInventory", 0);
        control.Data.RemoveAllItems();
        control.Data.AddAvailableItem("map", 1, false);
        Play.NextDay();
        Play.Click("Send_mom");
        Play.Click("Take_map");
        Play.NextDay();
        Character mom = control.TheCharacterManager.GetCharacter("mom");
        Assert.True(mom.AwayOnExpedition);
        // While mom is away, the map counts only together with the explorer.
        Assert.False(control.Data.IsAvailable("map", false));
        Assert.True(control.Data.IsAvailable("map", true));
        // The expedition is counted when she leaves; its success is counted only after her 2 days
        // away.
        Assert.Equal(1, control.Data.Conclusion.ExpeditionCount);
        Play.Days(2);
        Assert.False(mom.AwayOnExpedition);
        Assert.False(mom.Dead);
        Assert.True(control.Data.IsAvailable("map", false));
        Assert.Equal(1, control.Data.Conclusion.SuccessfulExpeditions);
    }

    [Fact]
    public void RationsFeedOnlyThoseWhoGetThem()
    {
        SurvivalControl control = Play.NewGame();
        RationManager rations = control.TheRationManager;
        float food = rations.Food, water = rations.Water;
        Play.Click("GiveFood_dad");
        Play.Click("GiveWater_dad");
        Play.Click("GiveWater_son");
        // One ration is 0.25, so the two water rations take 0.5 from the planned stock before the
        // day passes.
        Assert.Equal(water - 0.5f, rations.WaterWithConsumption);
        Play.NextDay();
        CharacterManager family = control.TheCharacterManager;
        Assert.Equal(0, family.GetCharacter("dad").DaysSinceFood);
        // Mom was given no food, so her count rose by one.
        Assert.Equal(1, family.GetCharacter("mom").DaysSinceFood);
        Assert.Equal(0, family.GetCharacter("son").DaysSinceWater);
        // Only dad's food ration was drawn, taking 0.25.
        Assert.Equal(food - 0.25f, rations.Food);
        Assert.Equal(water - 0.5f, rations.Water);
    }

    [Fact]
    public void OneMedkitServesTheEventOrACharacterNotBoth()
    {
        SurvivalControl control = Play.WithEvents("Medkit", Quiet, "'_items':['medkit'],'_removeUsedItem':true," + Quiet);
        control.Data.RemoveAllItems();
        control.Data.AddAvailableItem("medkit", 1, false);
        Play.NextDay();
        // With the only medkit chosen for the event, giving it to mom is refused.
        Play.Click("Item1_1");
        Play.Click("GiveMedkit_mom");
        Assert.Null(control.TheRationManager.MedkitTarget);
        // Unchoosing it frees the medkit for mom. Choosing it again is then refused, so
        // LastItemUsed stays null.
        Play.Click("Item1_1");
        Play.Click("GiveMedkit_mom");
        Play.Click("Item1_1");
        Assert.Null(control.TheEventManager.LastItemUsed);
        Assert.Same(control.TheCharacterManager.GetCharacter("mom"), control.TheRationManager.MedkitTarget);
    }

    [Fact]
    public void FoodChosenForTheEventIsNoRation()
    {
        SurvivalControl control = Play.WithEvents("Soup", Quiet, "'_items':['food']," + Quiet);
        RationManager rations = control.TheRationManager;
        // Leaves a single food ration in stock.
        rations.ResetRations(true, false);
        rations.AddSupplies(1, 0);
        Play.NextDay();
        Play.Click("Item1_1");
        // Choosing food for the event plans away the only ration, so dad can't have it.
        Assert.Equal(0f, rations.FoodWithConsumption);
        Play.Click("GiveFood_dad");
        Assert.False(rations.IsFoodPlanned(control.TheCharacterManager.GetCharacter("dad")));
        // Unchoosing returns the ration. Once it is planned for the family, the event can no
        // longer take food.
        Play.Click("Item1_1");
        foreach (string name in SurvivalScene.Family)
            Play.Click("GiveFood_" + name);
        Play.Click("Item1_1");
        Assert.False(control.TheEventManager.LastItemUsedFood);
        Play.NextDay();
        Assert.Equal(0, control.TheCharacterManager.GetCharacter("son").DaysSinceFood);
    }

    [Fact]
    public void RationPanelShowsFullPartialAndExtraRations()
    {
        SurvivalControl control = Play.NewGame();
        // 2.5 food shows three icons, with the third half filled and the fourth hidden. 6 water
        // shows "+2" beyond its icons, while food needs no extra label.
        control.TheSurvivalGUI.ShowRationPanel(true, 2.5f, 6f);
        dfSprite[] food = Enumerable.Range(1, 4).Select(i => GameObject.Find("Food" + i).GetComponent<dfSprite>()).ToArray();
        Assert.Equal(new[] { true, true, true, false }, food.Select(s => s.IsVisible).ToArray());
        Assert.Equal(0.5f, food[2].FillAmount);
        Assert.Equal("+2", GameObject.Find("WaterExtra").GetComponent<dfLabel>().Text);
        Assert.False(GameObject.Find("FoodExtra").GetComponent<dfLabel>().IsVisible);
    }

    [Fact]
    public void LongDayFlipsItsPagesWithPageNextAndPagePrev()
    {
        Play.LongDay();
        Play.NextDay();
        string first = Game.Show();
        Assert.Contains("(page 1 of 2)", first);
        Play.Click("PageNext");
        string second = Game.Show();
        Assert.Contains("(page 2 of 2)", second);
        // The two pages differ in more than their page number.
        Assert.NotEqual(first.Replace("page 1", "page 2"), second);
        Play.Click("PagePrev");
        // Going back shows page 1 exactly as before.
        Assert.Equal(first, Game.Show());
    }

    [Fact]
    public void JournalInsertsEntriesBetweenTheGivenTypes()
    {
        SurvivalGUI gui = Play.NewGame().TheSurvivalGUI;
        gui.ClearStatusText();
        gui.AddTextEntry("first", EJournalTextEntryType.EVENT_EFFECT);
        gui.AddTextEntry("last", EJournalTextEntryType.CHARACTER_STATUS);
        // "between" goes after the EVENT_EFFECT entry and before the CHARACTER_STATUS entry.
        gui.InsertTextEntry("between", EJournalTextEntryType.EXPEDITION_REPORT, 0, 0, EJournalTextEntryType.EVENT_EFFECT, EJournalTextEntryType.CHARACTER_STATUS);
        // NONE before EVENT_EFFECT puts "icon" at the very start, with its two trailing spaces.
        gui.InsertTextEntry("icon", EJournalTextEntryType.SUPPLY_INFO, 0, 2, EJournalTextEntryType.NONE, EJournalTextEntryType.EVENT_EFFECT);
        gui.OutputStatus();
        Assert.StartsWith("icon  <br>first<br>between<br>last", SurvivalScene.Journal.Text);
    }
}
