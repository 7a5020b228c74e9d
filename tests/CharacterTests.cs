using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The characters' days in the shelter scene, their deaths and revival, body parts and hats.
/// </summary>
public class CharacterTests
{
    private const string Quiet = "'_successEffects':[]";

    private static readonly string[] Deaths = { "thirsty", "hungry", "sick", "hurt", "crazy", "killed", "killed people", "killed creatures", "expedition", "expedition captured" };

    /// <summary>A game whose days bring quiet events; the extra events are only found by name.
    /// There is food and water for all.</summary>
    private static SurvivalControl Family(params string[] extra)
    {
        string folder = Path.Combine(Resources.Root, "Tests", "Family");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        for (int i = 0; i < 16; i++)
            Play.Asset<SurvivalEvent>("Family/" + i.ToString("D2"), "{'_name':'Day" + i + "'," + Quiet + "}");
        for (int i = 0; i < extra.Length; i++)
            Play.Asset<SurvivalEvent>("Family/z" + i, "{" + extra[i] + "}");
        SurvivalControl control = Play.NewGame(7, "Tests/Family");
        control.TheRationManager.ResetRations(true, true);
        control.TheRationManager.AddSupplies(30, 30);
        return control;
    }

    /// <summary>The next day, with food and water for everyone but the one named.</summary>
    private static void Day(SurvivalControl control, string noFood = "", string noWater = "")
    {
        foreach (Character c in control.TheCharacterManager.GetCharacters(false))
        {
            control.TheRationManager.PlanFood(c, c.Name != noFood);
            control.TheRationManager.PlanWater(c, c.Name != noWater);
        }
        Play.NextDay();
    }

    private static bool Visible(string name)
    {
        return GameObject.Find(name).GetComponent<dfControl>().IsVisible;
    }

    [Fact]
    public void WithoutWaterACharacterDiesOfThirstAfterTheTimeout()
    {
        SurvivalControl control = Family();
        CharacterManager family = control.TheCharacterManager;
        Character son = family.GetCharacter("son");
        family.GetCharacter("daughter").DaysSinceWater = family.ThirstDeathTimeout;
        for (int day = 0; day < family.ThirstDeathTimeout; day++)
            Day(control, noWater: "son");
        Assert.False(son.Dead);
        Day(control, noWater: "son");
        Assert.True(son.Dead);
        Assert.Equal(EDeathReason.THIRST, son.DeathReason);
        Assert.False(family.GetCharacter("daughter").Dead);
        Assert.Equal(0, family.GetCharacter("daughter").DaysSinceWater);
    }

    [Fact]
    public void StarvingWithoutHealthKillsUnlessAMealComes()
    {
        SurvivalControl control = Family();
        Character son = control.TheCharacterManager.GetCharacter("son");
        Character daughter = control.TheCharacterManager.GetCharacter("daughter");
        foreach (Character c in new[] { son, daughter })
        {
            c.HungerLevel = 40;
            c.Hunger = 0;
            c.Health = 1;
            c.DaysSinceFood = 5;
        }
        Day(control, noFood: "son");
        Assert.Equal(EDeathReason.HUNGER, son.DeathReason);
        Assert.False(daughter.Dead);
        Assert.Equal(control.TheCharacterManager.HungerIncreasePerMeal, daughter.Hunger);
        Assert.Equal(0, daughter.Health);
    }

    [Theory]
    [InlineData("Sick", EDeathReason.SICKNESS)]
    [InlineData("Hurt", EDeathReason.INJURIES)]
    public void SickOrHurtWithoutHealthDiesAfterTheTimeout(string state, EDeathReason reason)
    {
        SurvivalControl control = Family();
        CharacterManager family = control.TheCharacterManager;
        Character son = family.GetCharacter("son");
        Day(control);
        typeof(Character).GetProperty(state).SetValue(son, true);
        son.Health = 0;
        int timeout = state == "Sick" ? family.SicknessTimeout : family.HurtTimeout;
        for (int day = 1; day < timeout; day++)
            Day(control);
        Assert.False(son.Dead);
        Day(control);
        Assert.Equal(reason, son.DeathReason);
    }

    [Fact]
    public void InsanityRunsTheSabotageEventThenKills()
    {
        SurvivalControl control = Family("'_name':'CrazySabotageSon'," + Quiet);
        CharacterManager family = control.TheCharacterManager;
        SceneTools.Set(family, "_minInsanitySabotageTimeout", 1);
        SceneTools.Set(family, "_maxInsanitySabotageTimeout", 2);
        SceneTools.Set(family, "_minInsanityDeathTimeout", 3);
        SceneTools.Set(family, "_maxInsanityDeathTimeout", 4);
        Character son = family.GetCharacter("son");
        son.Sanity = 0;
        Day(control);
        Assert.True(son.Crazy);
        Assert.False(control.TheEventManager.WasEventRun("CrazySabotageSon"));
        Day(control);
        Assert.True(control.TheEventManager.WasEventRun("CrazySabotageSon"));
        Day(control);
        Assert.False(son.Dead);
        Day(control);
        Assert.Equal(EDeathReason.INSANITY, son.DeathReason);
        Assert.False(Visible("son"));
    }

    [Fact]
    public void FatigueComesOnceTheBarrierIsPassed()
    {
        SurvivalControl control = Family();
        Character dad = control.TheCharacterManager.GetCharacter("dad");
        dad.FatigueBarrier = 2;
        Day(control);
        Assert.False(dad.Fatigued);
        Day(control);
        Assert.True(dad.Fatigued);
    }

    [Fact]
    public void ProgressShowsADecorEachTimeAndTheGrownBody()
    {
        SurvivalControl control = Family();
        Character son = control.TheCharacterManager.GetCharacter("son");
        SceneTools.Set(son, "_progressMin", 1);
        SceneTools.Set(son, "_progressMax", 2);
        string[] decors = { "son_decor_1", "son_decor_2" };
        while (son.ProgressIndex == 0 && control.Data.DaysSurvived < 10)
        {
            Assert.DoesNotContain(decors, Visible);
            Day(control);
        }
        Assert.Single(decors, Visible);
        Day(control);
        Assert.Equal(2, son.ProgressIndex);
        Assert.All(decors, d => Assert.True(Visible(d)));
        Assert.True(Visible("son_body_grown"));
        Assert.False(Visible("son_body"));
    }

    [Theory]
    [InlineData(EDeathReason.THIRST, "thirsty", true)]
    [InlineData(EDeathReason.HUNGER, "hungry", true)]
    [InlineData(EDeathReason.SICKNESS, "sick", true)]
    [InlineData(EDeathReason.INJURIES, "hurt", true)]
    [InlineData(EDeathReason.KILLED, "killed", true)]
    [InlineData(EDeathReason.KILLED_BY_PEOPLE, "killed people", false)]
    [InlineData(EDeathReason.KILLED_BY_CREATURES, "killed creatures", false)]
    [InlineData(EDeathReason.INSANITY, "crazy", false)]
    [InlineData(EDeathReason.LOST_ON_EXPEDITION, "expedition", false)]
    [InlineData(EDeathReason.CAPTURED_ON_EXPEDITION, "expedition captured", false)]
    public void DeathWritesItsReasonAndLeavesABodyOnlyInTheShelter(EDeathReason reason, string words, bool body)
    {
        SurvivalControl control = Family();
        string json = string.Join(",", Deaths.Select(d => "{'_text':'son dead " + d + "','_parameters':['son','dead','" + d.Replace(" ", "','") + "']}"));
        TextCollection texts = Play.Asset<TextCollection>("Deaths", "{'_entries':[" + json + "]}");
        SceneTools.Set(control.TheEventManager, "_statusTexts", texts);
        SceneTools.Set(control.TheEventManager, "_shortTexts", texts);
        Character son = control.TheCharacterManager.GetCharacter("son");
        Assert.True(son.SetDead(reason));
        Day(control);
        Assert.Contains("son dead " + words + "\n", Play.Journal + "\n");
        Assert.Contains(control.TheEventManager.GetRecordedStory(0, false, false), e => e.Text == "son dead " + words);
        Assert.Equal(body, Visible("son_dead"));
        Assert.False(Visible("son_body"));
    }

    [Fact]
    public void SetAliveEffectBringsTheDeadBack()
    {
        SurvivalControl control = Play.WithEvents("Revival", Quiet, "'_successEffects':[{'_action':'SET_ALIVE','_target':'son'}]");
        Character son = control.TheCharacterManager.GetCharacter("son");
        son.SetDead(EDeathReason.THIRST);
        Play.NextDay();
        Assert.True(Visible("son_dead"));
        Play.NextDay();
        Assert.False(son.Dead);
        Assert.True(son.Tired);
        Assert.False(Visible("son_dead"));
        Assert.Contains(new[] { "son_body", "son_body_sick" }, Visible);
    }

    [Theory]
    [InlineData("", "son_body son_head son_hair", "son_body_sick son_head_sick son_eyelids son_layer_tired son_dead")]
    [InlineData("Sick", "son_body_sick son_head_sick", "son_body son_head")]
    [InlineData("Crazy", "son_body son_head_crazy", "son_head son_head_sick")]
    [InlineData("Tired", "son_layer_tired", "son_layer_bandage")]
    [InlineData("Hurt", "son_body son_layer_bandage", "son_body_sick son_layer_tired")]
    public void ShowPicksThePartsThatFitTheState(string state, string shown, string hidden)
    {
        Character son = Play.NewGame().TheCharacterManager.GetCharacter("son");
        if (state != "")
            typeof(Character).GetProperty(state).SetValue(son, true);
        son.Show();
        Assert.All(shown.Split(' '), p => Assert.True(Visible(p), p));
        Assert.All(hidden.Split(' '), p => Assert.False(Visible(p), p));
    }

    [Fact]
    public void ChangeHatCyclesThroughTheUnlockedHatsAndBackToNone()
    {
        Character dad = Play.NewGame().TheCharacterManager.GetCharacter("dad");
        dad.SetHat();
        GameUnlock[] hats;
        Settings.Data.PlayerProfile.GetUnlocks(EGameUnlockType.HAT, "dad", out hats);
        dfSprite sprite = GameObject.Find("dad_hat").GetComponent<dfSprite>();
        foreach (GameUnlock hat in hats.Where(h => h.Unlocked))
        {
            Assert.True(dad.ChangeHat());
            Assert.Equal(hat.Id, dad.CurrentHat);
            Assert.Equal(hat.Id + "_dad_head", sprite.SpriteName);
            Assert.Equal(hat.GetParameter("atlas"), sprite.Atlas == null ? null : sprite.Atlas.name);
            bool hair = true;
            hat.GetParameterBool("showhair", ref hair);
            Assert.Equal(hair, Visible("dad_hair"));
        }
        Assert.Equal(hats.Any(h => h.Unlocked), dad.ChangeHat());
        Assert.Null(dad.CurrentHat);
        Assert.Equal("", sprite.SpriteName);
        Assert.True(Visible("dad_hair"));
    }
}
