/*
 * Checks when a survival event may occur on a given day and how its conditions, and the conditions
 * of its effects, combine. Each test writes an event asset named Rule to JSON through Play.Asset.
 * It then calls Test with the event itself, a null second argument and a day. CHANCE conditions
 * that pass, or fail when negated, stand in for any outcome.
 */
using Xunit;

/// <summary>
/// SurvivalEvent.Test and EventEffect.Test on assets read from JSON, with CHANCE conditions
/// (true, or false when negated) standing for any outcome.
/// </summary>
public class EventRulesTests
{
    /// <summary>
    /// Conditions with _exclusionCondition set to false are alternatives, so one passing one is
    /// enough. The Exclusive pair leaves the field out, and then each of them must pass.
    /// </summary>
    private const string Pass = "{'_type':'CHANCE','_exclusionCondition':false}";
    private const string Fail = "{'_type':'CHANCE','_negate':true,'_exclusionCondition':false}";
    private const string ExclusivePass = "{'_type':'CHANCE'}";
    private const string ExclusiveFail = "{'_type':'CHANCE','_negate':true}";

    /// <summary>
    /// The fields are appended after the name, so they must start with a comma. Play.Asset rewrites
    /// Rule.json on every call, so each test loads its own version.
    /// </summary>
    private static SurvivalEvent Event(string fields)
    {
        return Play.Asset<SurvivalEvent>("Rule", "{'_name':'Rule'" + fields + "}");
    }

    [Fact]
    public void DayWindowIncludesBothEnds()
    {
        SurvivalEvent e = Event(",'_canOccurFromDay':3,'_canOccurToDay':5");
        Assert.Equal(new[] { false, true, true, false }, new[] { e.Test(e, null, 2), e.Test(e, null, 3), e.Test(e, null, 5), e.Test(e, null, 6) });
    }

    [Fact]
    public void RecurrenceWaitsForTheNextOccurrenceDay()
    {
        SurvivalEvent e = Event(",'_recurrence':3");
        // With a recurrence of 3 scheduled from day 5, the next occurrence is day 8, so day 7 is
        // still refused.
        e.ScheduleRecurrence(5);
        Assert.False(e.Test(e, null, 7));
        Assert.True(e.Test(e, null, 8));
    }

    [Theory]
    [InlineData(Fail + "," + Pass, true)]
    [InlineData(Pass + "," + Fail, true)]
    [InlineData(Fail + "," + Fail, false)]
    [InlineData(ExclusivePass + "," + Fail, false)]
    [InlineData(ExclusiveFail + "," + Pass, false)]
    [InlineData(Pass + "," + ExclusiveFail, false)]
    [InlineData(ExclusivePass + "," + Pass, true)]
    [InlineData("", true)]
    public void ConditionsCombine(string conditions, bool expected)
    {
        // A failing exclusive condition vetoes the event even after a passing one. A passing
        // exclusive condition still needs a non-exclusive one to pass when there is one. An empty
        // list passes.
        SurvivalEvent e = Event(",'_conditions':[" + conditions + "]");
        Assert.Equal(expected, e.Test(e, null, 1));
    }

    [Theory]
    [InlineData(Fail + "," + Pass, true)]
    [InlineData(Pass + "," + Fail, true)]
    [InlineData(Fail, false)]
    [InlineData(ExclusiveFail + "," + Pass, false)]
    [InlineData("", true)]
    public void EffectConditionsCombine(string conditions, bool expected)
    {
        SurvivalEvent e = Event(",'_successEffects':[{'_action':'MESSAGE','_conditions':[" + conditions + "]}]");
        // Effect conditions follow the same rules, read here through the first success effect.
        Assert.Equal(expected, e.SuccessEffects[0].Test(e));
    }
}
