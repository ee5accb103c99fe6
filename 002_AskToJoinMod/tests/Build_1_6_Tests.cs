// The 1.6 build: choosing the option gives the colonist the job ATJ_AskToJoin; fights come at a chosen percentage.
using System.IO;
using RimWorld;
using Xunit;

public class Build_1_6_Tests : AskToJoinTests
{
    public Build_1_6_Tests() : base("1.6", "AskToJoinMod.AskToJoinUtility") { }

    /// <summary>
    /// 200 ticks let the job finish. 150 leave the talk still running (see the next test) and 50
    /// more end it.
    /// </summary>
    protected override void Ask(string asker, string target) => Run($"choose {asker} {target} Ask to join the colony", "tick 200");

    [Fact]
    public void The_ask_is_a_job_that_reserves_the_outsider_and_talks_facing_it_before_the_roll()
    {
        Run("settings Default", "pawn Ann colonist social=10", "bed Legendary", "pawn Bob", "opinion Ann Bob 50", "opinion Bob Ann 50",
            "pawn Cat colonist", "opinion Cat Bob 50", "choose Ann Bob Ask to join the colony", "choose Cat Bob Ask to join the colony", "tick 150");
        Assert.Null(P("Cat").jobs.curJob);
        Assert.Equal("ATJ_AskToJoin", P("Ann").jobs.curJob.def.defName);
        // At 150 ticks the talk is still going: Ann faces Bob and he is still an outsider, because
        // the roll comes only when the wait ends.
        Assert.Equal(P("Bob"), P("Ann").rotationTracker.facing);
        Assert.Equal(Faction.Outsiders, P("Bob").Faction);
        Run("tick 50");
        Assert.Null(P("Ann").jobs.curJob);
        Assert.Equal(Faction.OfPlayer, P("Bob").Faction);
    }

    [Fact]
    public void The_job_fails_without_spending_the_ask_when_the_outsider_is_downed_during_the_talk()
    {
        // Bob goes down after 50 ticks of the talk, and a fail condition ends the job before the
        // roll. That leaves no memory and keeps Bob askable.
        Run("pawn Ann colonist", "pawn Bob", "opinion Ann Bob 50", "choose Ann Bob Ask to join the colony", "tick 50", "pawn Bob downed", "tick 200");
        Assert.Null(P("Ann").jobs.curJob);
        Assert.Empty(Memories("Ann"));
        // The "pawn … downed" option only ever sets the flag, so it is cleared directly.
        P("Bob").Downed = false;
        Assert.True(Offered("Ann", "Bob"));
    }

    [Fact]
    public void Rejections_start_a_fight_at_100_percent_and_none_at_0_percent()
    {
        // The chance starts at 50%, and two clicks take it to 100%, so every rejection starts a
        // fight. One more click wraps it to 0%.
        Run("seed 1", "pawn Ann colonist", "settings 50%", "settings 75%");
        Assert.Equal(10, FightsInTenRejections("A"));
        Run("settings 100%");
        Assert.Equal(0, FightsInTenRejections("B"));
    }

    [Fact]
    public void Settings_fight_chance_cycles_in_steps_and_is_read_back_at_the_next_start()
    {
        // Four clicks go 50 → 75 → 100 → 0 → 25, and Restart reads 25 back.
        Run("settings 50%", "settings 75%", "settings 100%");
        Assert.Contains("[25%]", Run("settings 0%"));
        Restart();
        Assert.Contains("[25%]", Run("settings"));
    }

    [Fact]
    public void Settings_migrate_the_1_5_flag_once_and_round_a_stored_chance_up_to_a_step()
    {
        // The same path Mod reads settings from: the mod folder name and the mod class name.
        string file = Path.Combine(config, $"Mod_{Path.GetFileName(ModRoot)}_AskToJoin_Mod.xml");
        // A file that holds only the 1.5 flag, set to true, comes back as 0%.
        File.WriteAllText(file, "<SettingsBlock><socialFightOnRejection>true</socialFightOnRejection></SettingsBlock>");
        Restart();
        Assert.Contains("[0%]", Run("settings"));
        // Two clicks take 0% to 50%. Once written and read back, the old flag no longer decides
        // the value.
        Run("settings 0%", "settings 25%");
        Restart();
        Assert.Contains("[50%]", Run("settings"));
        // 60 is not a step, so it comes back as 75, the next step up.
        File.WriteAllText(file, "<SettingsBlock><socialFightChancePercent>60</socialFightChancePercent></SettingsBlock>");
        Restart();
        Assert.Contains("[75%]", Run("settings"));
    }
}
