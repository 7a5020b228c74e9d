using System;
using System.Collections.Generic;
using System.Linq;
using Settings;
using Xunit;

/// <summary>
/// The data layer: localization, texts, item stock, rations, journal entries, player profile.
/// </summary>
public class DataLayerTests
{
    [Fact]
    public void UnknownKeyIsGivenBackAndALanguageWithoutATableUsesEnglish()
    {
        string english = Data.LocalizationManager.GetValue("srv_day");
        // "XX" has no table, so lookups fall back to English.
        Data.CurrentLanguageCode = "XX";
        try
        {
            Assert.Equal(english, Data.LocalizationManager.GetValue("srv_day"));
            Assert.Equal("srv_no_such_key", Data.LocalizationManager.GetValue("srv_no_such_key"));
        }
        finally
        {
            // Restored in finally because the language is shared state. A failed assert would
            // otherwise leave later tests in "XX".
            Data.CurrentLanguageCode = "EN";
        }
        Assert.NotEqual("srv_day", english);
    }

    [Theory]
    [InlineData("dad hungry", "dad_hungry")]
    [InlineData("hungry dad sick", "dad_hungry")]
    [InlineData("dad sick", "dad")]
    [InlineData("son hungry", "")]
    [InlineData("srv_day", "srv_day")]
    public void MostSpecificEntryWhoseParametersAreAllGivenWins(string given, string expected)
    {
        // The given words may come in any order and extra words are ignored. "hungry dad sick"
        // picks dad_hungry (two parameters) over dad (one). "son hungry" matches nothing, since
        // mom_hungry also needs mom.
        TextCollection texts = Play.Asset<TextCollection>("Parametrised", "{'_entries':["
            + "{'_text':'dad','_parameters':['dad']},{'_text':'dad_hungry','_parameters':['dad','hungry']},"
            + "{'_text':'mom_hungry','_parameters':['mom','hungry']},{'_text':'srv_day','_parameters':['srv_day']}]}");
        // The same words go in twice: as a list plus a separate last word, then as one array with
        // the final flag set, which gives the localized text of the same pick.
        List<string> words = given.Split(' ').ToList();
        string last = words[words.Count - 1];
        words.RemoveAt(words.Count - 1);
        Assert.Equal(expected, texts.GetParametrisedEntry(words, last, null, false));
        Assert.Equal(Data.LocalizationManager.GetValue(expected), texts.GetParametrisedEntry(null, null, given.Split(' '), true));
    }

    [Theory]
    [InlineData("axe", true)]
    [InlineData("cards", false)]
    public void UsingWithDamageLeavesADamagedItemOnlyWhenItCanBeDamaged(string item, bool damaged)
    {
        GameSessionData data = Play.NewGame().Data;
        // Clears the stock and any damaged copy left over, so IsDamaged reflects only this use.
        data.RemoveAllItems();
        data.RemoveDamagedItem(item);
        data.AddAvailableItem(item, 1, false);
        Assert.True(data.UseAvailableItem(item, true));
        Assert.False(data.IsAvailable(item, true));
        Assert.Equal(damaged, data.IsDamaged(item));
        Assert.False(data.UseAvailableItem(item, true));
    }

    /// <summary>Mom leaves on an expedition carrying the item.</summary>
    private static void SendMomWith(SurvivalControl control, string item)
    {
        Character mom = control.TheCharacterManager.GetCharacter("mom");
        // The item goes into her inventory, not the shelter stock, so it counts only when
        // explorers are included.
        mom.AddToInventory(control.TheItemManager.GetItemTemplate(item));
        mom.GoOnExpedition(3, 3, true, true, true);
    }

    [Fact]
    public void ItemsCarriedOnAnExpeditionCountOnlyWithTheExplorers()
    {
        SurvivalControl control = Play.NewGame();
        GameSessionData data = control.Data;
        data.RemoveAllItems();
        data.AddAvailableItem("axe", 2, false);
        SendMomWith(control, "map");
        Assert.False(data.IsAvailable("map", false));
        Assert.True(data.IsAvailable("map", true));
        // Copies are counted, not kinds: 2 axes at home, plus the map with mom, gives 3.
        Assert.Equal(2, data.GetAvailableItemCount(false));
        Assert.Equal(3, data.GetAvailableItemCount(true));
        // RemoveAllItems clears only the shelter stock; mom's map still counts.
        data.RemoveAllItems();
        Assert.Equal(0, data.GetAvailableItemCount(false));
        Assert.Equal(1, data.GetAvailableItemCount(true));
    }

    [Fact]
    public void AddRandomItemAddsOnlyWhatTheFamilyLacks()
    {
        SurvivalControl control = Play.NewGame();
        GameSessionData data = control.Data;
        data.RemoveAllItems();
        // With the map carried by mom, the book is the only item the family lacks.
        foreach (string item in SurvivalScene.ItemNames.Except(new[] { "book", "map" }))
            data.AddAvailableItem(item, 1, false);
        SendMomWith(control, "map");
        // Cleared so that AddedItems holds only this pick.
        control.TheEventManager.ClearAddedItems();
        Item added = control.TheItemManager.AddRandomItem(true, false);
        Assert.Equal("book", added.SurvivalName);
        Assert.Equal(new[] { added }, control.TheEventManager.AddedItems);
        Assert.Equal(1, data.GetAvailableItemCount("book"));
        // Once nothing is lacking, the call returns null rather than adding a duplicate.
        Assert.Null(control.TheItemManager.AddRandomItem(true, false));
    }

    [Theory]
    [InlineData(2, 1, false)]
    [InlineData(1, 4, false)]
    [InlineData(1, 3, true)]
    public void ConsumeSuppliesTakesNothingWhenEitherIsShort(int food, int water, bool enough)
    {
        var rations = new RationManager();
        // The stock is 1 food and 3 water. (2,1) is short of food and (1,4) is short of water, and
        // then neither is taken. (1,3) takes exactly all of it.
        rations.AddSupplies(1, 3);
        Assert.Equal(enough, rations.ConsumeSupplies(food, water));
        Assert.Equal(enough ? 0f : 1f, rations.Food);
        Assert.Equal(enough ? 0f : 3f, rations.Water);
    }

    [Fact]
    public void JournalBreaksLinesExceptBeforeSupplyIconsAndAfterTheLastEntry()
    {
        SurvivalGUI gui = Play.NewGame().TheSurvivalGUI;
        gui.ClearStatusText();
        // A page of old entries is cleared first, so none of it should reach the output.
        for (int i = 0; i < 8; i++)
            gui.AddTextEntry("old", EJournalTextEntryType.EVENT_DESCRIPTION);
        gui.ClearStatusText();
        gui.AddTextEntry("effect", EJournalTextEntryType.EVENT_EFFECT);
        gui.AddTextEntry("[+1]", EJournalTextEntryType.SUPPLY_INFO, 0, 1);
        gui.AddTextEntry("status", EJournalTextEntryType.CHARACTER_STATUS, 2);
        gui.AddTextEntry("last", EJournalTextEntryType.CHARACTER_STATUS, 3);
        // WILDCARD before CHARACTER_STATUS puts "any" just before the first status entry.
        gui.InsertTextEntry("any", EJournalTextEntryType.EXPEDITION_REPORT, 0, 0, EJournalTextEntryType.WILDCARD, EJournalTextEntryType.CHARACTER_STATUS);
        gui.OutputStatus();
        // There is no break before the supply entry, which keeps its one trailing space. "status"
        // is followed by two breaks, and nothing follows "last".
        Assert.Equal("effect[+1] <br>any<br>status<br><br>last", SurvivalScene.Journal.Text);
    }

    [Theory]
    [InlineData(101, true)]
    [InlineData(111, false)]
    public void BitfieldValueReadsDecimalDigitsAsBits(int value, bool set)
    {
        // Bits 0 and 2 are set, and the value's decimal digits name the bits asked for. 101 asks
        // for bits 0 and 2 and holds; 111 also asks for bit 1 and fails.
        Data.PlayerProfile.AddRecordBitfield("TestBits", 0);
        Data.PlayerProfile.AddRecordBitfield("TestBits", 2);
        Assert.Equal(set, Data.PlayerProfile.TestRecordBitfieldValue("TestBits", value));
    }

    [Fact]
    public void RecordKeepsItsHighestValue()
    {
        // 3 is lower and leaves 5 in place; 8 is higher and replaces it.
        Data.PlayerProfile.AddRecord("TestRecord", 5);
        Data.PlayerProfile.AddRecord("TestRecord", 3);
        Assert.Equal(5, Data.PlayerProfile.GetRecord<int>("TestRecord", true));
        Data.PlayerProfile.AddRecord("TestRecord", 8);
        Assert.Equal(8, Data.PlayerProfile.GetRecord<int>("TestRecord", true));
    }

    [Fact]
    public void AchievementIsUnlockedOnce()
    {
        string printed = Play.Printed(() =>
        {
            Data.PlayerProfile.UnlockAchievement("ACH_TEST_ONCE");
            Data.PlayerProfile.UnlockAchievement("ACH_TEST_ONCE");
        });
        // Only the first unlock prints; the second finds the achievement already unlocked.
        Assert.Single(printed.Split('\n'), line => line.Contains("ACH_TEST_ONCE"));
    }

    [Fact]
    public void UnlocksBelongToTheirOwnerInTheOrderOfTheTable()
    {
        GameUnlock[] hats;
        Assert.True(Data.PlayerProfile.GetUnlocks(EGameUnlockType.HAT, "son", out hats));
        // The order follows the unlock table. The third hat is still locked and carries its own
        // atlas parameter.
        Assert.Equal(new[] { "son_beanie", "son_propeller", "son_pirate" }, hats.Select(h => h.Id));
        Assert.Equal(new[] { true, true, false }, hats.Select(h => h.Unlocked));
        Assert.Equal("HatsAtlas2", hats[2].GetParameter("atlas"));
        // An owner without hats gives false and an empty array, not null.
        Assert.False(Data.PlayerProfile.GetUnlocks(EGameUnlockType.HAT, "cat", out hats));
        Assert.Empty(hats);
    }
}
