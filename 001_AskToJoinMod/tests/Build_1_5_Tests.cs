// The 1.5 build: choosing the option rolls at once; a checkbox disables fights.
using Xunit;

public class Build_1_5_Tests : AskToJoinTests
{
    public Build_1_5_Tests() : base("1.5", "AskToJoinMod.AskToJoinInitializer") { }

    /// <summary>
    /// Only the option is chosen; no ticks are run in this build.
    /// </summary>
    protected override void Ask(string asker, string target) => Run($"choose {asker} {target} Ask to join the colony");

    [Fact]
    public void Rejections_start_fights_only_while_fights_are_not_disabled()
    {
        Run("seed 1", "pawn Ann colonist");
        // Seed 1 fixes the draws. The range only asks that some rejections start fights and some
        // do not.
        Assert.InRange(FightsInTenRejections("A"), 1, 9);
        // Clicking the label toggles the checkbox on.
        Run("settings Disable social fights on rejection");
        Assert.Equal(0, FightsInTenRejections("B"));
    }

    [Fact]
    public void Settings_checkbox_toggles_and_is_read_back_at_the_next_start()
    {
        // The click toggles the box before its line is drawn, so the printed state is the new one.
        Assert.Contains("[x] Disable social fights on rejection", Run("settings Disable social fights on rejection"));
        Restart();
        Assert.Contains("[x] Disable social fights on rejection", Run("settings"));
        Assert.Contains("[ ] Disable social fights on rejection", Run("settings Disable social fights on rejection"));
    }
}
