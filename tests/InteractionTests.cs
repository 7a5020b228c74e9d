/*
 * Drives the shelter scene of a new game through clicks and mouse messages and checks what each
 * interactor does. It covers the tooltips an interactor fills in, the sounds it prints to the
 * console, the state it changes, and how run, daily and sound-length limits stop it. Tip, Shown,
 * Flickers and Radio wrap the reads and clicks the tests repeat, and SceneTools' Get and Set reach
 * private fields to stage a state. Play.NewGame reseeds the random generator each time, so the
 * random picks repeat from run to run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneTools;

/// <summary>
/// The shelter's interactors, clicked in the example's scene: tooltips, sounds, the radio and its
/// achievement, the lights, fan, map, fly, random texts, hats and the pause menu.
/// </summary>
public class InteractionTests
{
    private static dfLabel Tip(int number)
    {
        // Tooltip1 carries the title and Tooltip2 the details, as the tests read them.
        return GameObject.Find("Tooltip" + number).GetComponent<dfLabel>();
    }

    private static bool Shown(string name)
    {
        return GameObject.Find(name).GetComponent<dfControl>().IsVisible;
    }

    /// <summary>Presses the lights' interactor: true when the lights went out at once (a flicker
    /// began); the flicker then plays out.</summary>
    private static bool Flickers()
    {
        GameObject.Find("Lights").SendMessage("OnMouseDown");
        // The lights control is hidden right after the press only when a flicker starts.
        // RunUntilIdle lets that flicker end, so the next call starts again from lit lights.
        bool flickered = !Shown("lights");
        Game.RunUntilIdle();
        return flickered;
    }

    /// <summary>Clicks the radio once the last broadcast (a second long) has ended.</summary>
    private static string Radio()
    {
        // The 33 frames let the previous broadcast finish, so that only the run and daily limits
        // can keep a click silent.
        Game.Frames(33);
        return Play.Printed(() => Play.Click("Radio"));
    }

    [Fact]
    public void SoupShelfReportsTheFoodLeftAfterThePlannedRations()
    {
        RationManager rations = Play.NewGame().TheRationManager;
        // Feeding dad plans a quarter can, which the shelf subtracts from the food: with 3 cans it
        // reads "Cans left: 2.75".
        Play.Click("GiveFood_dad");
        Play.Click("SoupShelf");
        Assert.Equal("Soup:", Tip(1).Text);
        Assert.Equal("Cans left: " + (rations.Food - 0.25f), Tip(2).Text);
        Assert.True(Tip(1).IsVisible && Tip(2).IsVisible);
        // Entering another interactor hides both tooltips.
        GameObject.Find("Door").SendMessage("OnMouseEnter");
        Assert.False(Tip(1).IsVisible || Tip(2).IsVisible);
    }

    [Fact]
    public void SingleClickReportsTheCharacterAndDoubleClickChangesTheHat()
    {
        Character dad = Play.NewGame().TheCharacterManager.GetCharacter("dad");
        dad.SetHat();
        dad.DaysSinceWater = 3;
        // A single click only shows the report and must leave the hat alone; three days without
        // water make that report Thirsty.
        string single = Play.Printed(() => Play.Click("Char_dad"));
        Assert.Null(dad.CurrentHat);
        Assert.DoesNotContain("~ sound: HatChange", single);
        Assert.Equal("Dad", Tip(1).Text);
        Assert.Equal("Thirsty\n", Tip(2).Text);
        // The second argument makes this a double click. It picks a hat, stores it in the profile
        // both in memory and on disk, plays HatChange and hides the details tooltip.
        string twice = Play.Printed(() => Play.Click("Char_dad", true));
        Assert.NotNull(dad.CurrentHat);
        Assert.Equal(dad.CurrentHat, Settings.Data.PlayerProfile.GetCurrentHat("dad"));
        Assert.Equal(dad.CurrentHat, Settings.PlayerProfile.Load().GetCurrentHat("dad"));
        Assert.Contains("~ sound: HatChange", twice);
        Assert.False(Tip(2).IsVisible);
    }

    /// <summary>
    /// The second row expects the milder word for each state and the third row the stronger one.
    /// Higher water and hunger counts and shorter timeouts choose the stronger word, for example
    /// Sick with _sicknessTimeout 2 reads "Very sick". A dead character gets no report at all.
    /// </summary>
    [Theory]
    [InlineData("", "")]
    [InlineData("DaysSinceWater=3 Hunger=20 Sick Hurt Crazy _crazyDeathTimeout=9 _crazySabotageTimeout=5 Tired",
        "Thirsty\nHungry\nSick\nHurt\nActing strange\nTired\n")]
    [InlineData("DaysSinceWater=5 Hunger=5 Sick _sicknessTimeout=2 Hurt _hurtTimeout=1 Crazy _crazyDeathTimeout=2 _crazySabotageTimeout=5 Fatigued",
        "Dehydrated\nStarving\nVery sick\nBadly hurt\nLosing it\nExhausted\n")]
    [InlineData("DaysSinceWater=5 Sick Dead", "")]
    public void CharacterReportNamesTheStrongerOfEachState(string state, string report)
    {
        Character son = Play.NewGame().TheCharacterManager.GetCharacter("son");
        // Each space-separated setting is Dead, an underscore field set through SceneTools.Set, or
        // a Character property. "Hunger=20" assigns the int 20, while a bare "Sick" assigns true.
        foreach (string setting in state.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] pair = setting.Split('=');
            if (pair[0] == "Dead")
                son.SetDead(EDeathReason.THIRST);
            else if (pair[0].StartsWith("_"))
                Set(son, pair[0], int.Parse(pair[1]));
            else
                typeof(Character).GetProperty(pair[0]).SetValue(son, pair.Length > 1 ? (object)int.Parse(pair[1]) : true);
        }
        Play.Click("Char_son");
        Assert.Equal("Son", Tip(1).Text);
        // An empty report means the details tooltip stays hidden, so only its visibility is
        // compared then.
        Assert.Equal(report != "", Tip(2).IsVisible);
        if (report != "")
            Assert.Equal(report, Tip(2).Text);
    }

    [Fact]
    public void RunLimitStopsAnInteractionAndADailyLimitLiftsTheNextDay()
    {
        Play.NewGame();
        // Three flickers use up the lights' run limit; the fourth press leaves the lights shown
        // and starts nothing.
        for (int i = 0; i < 3; i++)
            Assert.True(Flickers());
        Assert.True(Shown("lights"));
        Assert.False(Flickers());

        // The radio plays three times in a day, and a fourth click prints no sound at all. NextDay
        // lifts that daily limit.
        for (int i = 0; i < 3; i++)
            Assert.Contains("~ sound: Radio", Radio());
        Assert.DoesNotContain("~ sound:", Radio());
        Play.NextDay();
        Assert.Contains("~ sound: Radio", Radio());
    }

    [Theory]
    [InlineData("Door", "~ sound: Knocking")]
    [InlineData("Walls", "~ sound: Creak")]
    public void ClickWithinTheSoundsLengthDoesNothing(string interactor, string sound)
    {
        Play.NewGame();
        Assert.Contains(sound, Play.Printed(() => Play.Click(interactor)));
        // The second click comes while the first sound is still playing and is ignored. After 30
        // frames the sound is over and a click plays it again.
        Assert.DoesNotContain(sound, Play.Printed(() => Play.Click(interactor)));
        Game.Frames(30);
        Assert.Contains(sound, Play.Printed(() => Play.Click(interactor)));
    }

    [Fact]
    public void InteractorIsThereOnlyWhileItsBoundItemIsShown()
    {
        SurvivalControl control = Play.NewGame();
        // A non-null result from Game.Click means the click was not taken, while Play.Click
        // asserts null. The rat cannot be clicked until its bound item is shown.
        Assert.NotNull(Game.Click("Rat"));
        control.ShowItem("rat", true);
        Play.Click("Rat");
        // Clicking the shown rat makes the cockroach visible.
        Assert.True(Shown("cockroach"));
        control.ShowItem("rat", false);
        Assert.NotNull(Game.Click("Rat"));
    }

    [Fact]
    public void AlternativeTakesOverOnlyWhenTheInteractorDeclines()
    {
        Play.NewGame();
        Assert.Contains("~ sound: Knocking", Play.Printed(() => Play.Click("Hatch")));
        // The 30 frames let Knocking end, so only the hatch's own interactor can stop the next
        // one.
        Game.Frames(30);
        // While the hatch interactor is inactive, its alternative plays Knocking. Setting _active
        // makes the hatch take the click itself, so the alternative stays silent.
        Set(GameObject.Find("Hatch").GetComponent<SurvivalInteractor>(), "_active", true);
        Assert.DoesNotContain("~ sound: Knocking", Play.Printed(() => Play.Click("Hatch")));
    }

    [Fact]
    public void RadioPlaysEachBroadcastOnItsDayAndRunThenUnlocksTheAchievement()
    {
        Settings.PlayerProfile profile = Settings.Data.PlayerProfile;
        // The profile persists between tests, so the Pankrowa record and the achievement are
        // cleared first.
        Get<Dictionary<string, int>>(profile, "_records").Remove("Pankrowa");
        Get<HashSet<string>>(profile, "_achievements").Remove("ACH_PAN_KROWA");
        SurvivalControl control = Play.NewGame();
        Assert.Contains("~ sound: RadioStatic", Radio());
        // Two days later it is day 3 and the first news plays; a second click that day falls back
        // to static. Two more days bring the second news, which sets bit 11 of the Pankrowa record
        // and unlocks the achievement.
        Play.Days(2);
        Assert.Equal(3, control.Data.DaysSurvived);
        string news1 = Radio();
        Assert.Contains("~ sound: RadioNews1", news1);
        Assert.DoesNotContain("ACH_PAN_KROWA", news1);
        Assert.Contains("~ sound: RadioStatic", Radio());
        Play.Days(2);
        string news2 = Radio();
        Assert.Contains("~ sound: RadioNews2", news2);
        Assert.Contains("Achievement unlocked: ACH_PAN_KROWA", news2);
        Assert.True(profile.TestRecordBitfieldValue("Pankrowa", 11));
    }

    [Fact]
    public void FanTurnsOnAndOff()
    {
        SurvivalGUI gui = Play.NewGame().TheSurvivalGUI;
        Play.Click("Fan");
        Assert.True(gui.FanOn);
        // Turning the fan on also starts the fan_cycle tween.
        Assert.True(GameObject.Find("fan_cycle").GetComponent<dfTweenPlayableBase>().IsPlaying);
        Play.Click("Fan");
        Assert.False(gui.FanOn);
    }

    [Fact]
    public void MapMarkRaisesTheNextReturnChanceOnce()
    {
        EventManager events = Play.NewGame().TheEventManager;
        int bonus = events.NextExpeditionReturnChanceBonus;
        Play.Click("Map");
        Assert.True(Shown("marker"));
        // The map marker adds 7 to the next return chance bonus on its first click only; a second
        // click leaves the bonus as it is.
        Assert.Equal(bonus + 7, events.NextExpeditionReturnChanceBonus);
        Play.Click("Map");
        Assert.Equal(bonus + 7, events.NextExpeditionReturnChanceBonus);
    }

    [Fact]
    public void FlyStopsBuzzing()
    {
        Play.NewGame();
        Assert.Contains("~ sound stopped: FlyBuzz", Play.Printed(() => Play.Click("Fly")));
    }

    [Fact]
    public void RandomTextNeverRepeatsTwiceInARow()
    {
        Play.NewGame();
        var seen = new List<string>();
        // Twelve clicks of the window, each text compared with the one before.
        for (int i = 0; i < 12; i++)
        {
            Play.Click("Window");
            seen.Add(Tip(2).Text);
        }
        for (int i = 1; i < seen.Count; i++)
            Assert.NotEqual(seen[i - 1], seen[i]);
        Assert.DoesNotContain(seen, text => text.StartsWith("srv_"));
        // A collection of one text shows it again.
        SurvivalInteraction window = Get<SurvivalInteraction[]>(GameObject.Find("Window").GetComponent<SurvivalInteractor>(), "_interactions")[0];
        // Swapping _textData on the window's first interaction through SceneTools.Set changes the
        // collection the next clicks draw from.
        Set(window, "_textData", Play.Asset<TextCollection>("OneThought", "{'_entries':[{'_text':'srv_test_thought'}]}"));
        Play.Click("Window");
        Play.Click("Window");
        Assert.Equal("srv_test_thought", Tip(2).Text);
    }

    [Fact]
    public void PauseDisablesTheInteractionLayerAndUnpauseRestoresItUnlessLocked()
    {
        SurvivalControl control = Play.NewGame();
        Play.Click("PauseButton");
        // While paused, the shelf cannot be clicked. Unpausing restores it, but with
        // InteractionLock set the layer stays off after unpausing.
        Assert.NotNull(Game.Click("SoupShelf"));
        Play.Click("PauseButton");
        Play.Click("SoupShelf");
        control.InteractionLock = true;
        Play.Click("PauseButton");
        Play.Click("PauseButton");
        Assert.NotNull(Game.Click("SoupShelf"));
    }
}
