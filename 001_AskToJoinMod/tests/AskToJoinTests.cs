// Shared by the tests of both builds: starts the stand-in game for one build with a fresh settings folder, loading
// the mod from the mod folder as the game program does, and holds the tests of what both builds do alike.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test gets a new instance, so the constructor and Dispose run around each one: a fresh
/// settings folder, a restarted game and an empty message list. Tests run one at a time because the
/// console, the pawn table and Messages.kept are all static.
/// </summary>
public abstract class AskToJoinTests : IDisposable
{
    /// <summary>
    /// Worked out once per run by walking up from the folder of the test binaries to the first
    /// folder that holds About/About.xml.
    /// </summary>
    protected static readonly string ModRoot = FindModRoot();
    /// <summary>
    /// Each instance gets a new temporary folder, which Dispose deletes, so settings that one test
    /// writes never reach another.
    /// </summary>
    protected readonly string config = Directory.CreateTempSubdirectory("atj").FullName;
    readonly string version, rulesClass;
    /// <summary>
    /// Console output goes here from the constructor on. Run returns only the part added since it
    /// started.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    protected AskToJoinTests(string version, string rulesClass)
    {
        this.version = version;
        this.rulesClass = rulesClass;
        // This is set before Restart so that whatever the game start prints also lands in output.
        Console.SetOut(output);
        Restart();
        // Messages.kept is static and Begin leaves it alone, so this clears messages from earlier
        // tests and from the start itself.
        Messages.kept.Clear();
    }

    public void Dispose() => Directory.Delete(config, true);

    static string FindModRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "About", "About.xml")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }

    /// <summary>
    /// Begin starts a new game and clears the pawn table but reuses the same config folder. Calling
    /// it again inside a test is how the tests check that settings are read back.
    /// </summary>
    protected void Restart() => Program.Begin(new[] { "--version", version, "--mod", ModRoot, "--config", config });

    /// <summary>Runs the lines as typed into the game program and returns what they printed.</summary>
    protected string Run(params string[] lines)
    {
        // The length before these lines run, so earlier output never reaches an assertion.
        // Program.Run catches exceptions and prints "error: …", so a bad command shows up in the
        // returned text instead of throwing here.
        int start = output.GetStringBuilder().Length;
        foreach (string line in lines)
            Program.Run(line);
        return output.ToString().Substring(start);
    }

    /// <summary>Chooses the option and lets the ask run to its end.</summary>
    protected abstract void Ask(string asker, string target);

    /// <summary>
    /// This matches against the printed menu labels. An error line therefore counts as not offered.
    /// </summary>
    protected bool Offered(string asker, string target) => Run($"menu {asker} {target}").Contains("Ask to join the colony");
    protected static Pawn P(string name) => Program.pawns[name];
    /// <summary>
    /// The defNames come back in order, so tests can compare them with an exact array.
    /// </summary>
    protected static string[] Memories(string name) => P(name).needs.mood.thoughts.memories.Memories.Select(d => d.defName).ToArray();

    /// <summary>Ann, a colonist with no bonus, asks an outsider that dislikes her: a sure no on Default.</summary>
    protected void Reject(string target)
    {
        // The "pawn" command makes a new name an outsider. The opinion of 50 gets the option
        // offered (21 is offered, 20 is not), and -60 sits below the lowest threshold, -49.
        Run($"pawn {target}", $"opinion Ann {target} 50", $"opinion {target} Ann -60");
        Ask("Ann", target);
    }

    /// <summary>
    /// The batch prefix gives fresh names (A0 … A9), because an outsider who has already been asked
    /// is no longer offered. Messages are cleared so that only this batch's fight messages are
    /// counted.
    /// </summary>
    protected int FightsInTenRejections(string batch)
    {
        Messages.kept.Clear();
        for (int i = 0; i < 10; i++)
            Reject(batch + i);
        return Messages.kept.Count(m => m.Contains("social fight"));
    }

    /// <summary>
    /// Calls a non-public static method of the build's rules class by reflection. A string second
    /// argument is parsed into the RecruitmentDifficulty value of that name, so tests can pass
    /// "Default" and the like.
    /// </summary>
    object Rule(string name, params object[] args)
    {
        Assembly mod = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "AskToJoinMod");
        if (args[1] is string difficulty)
            args[1] = Enum.Parse(mod.GetType("AskToJoinMod.RecruitmentDifficulty"), difficulty);
        return mod.GetType(rulesClass).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    }

    [Fact]
    public void Menu_offers_the_ask_to_a_liked_outsider_and_to_relatives_and_partners_at_any_opinion()
    {
        // Bob at 21 is just above Eve's 20, which is refused. Cid (family by blood) and Dee
        // (ex-spouse) are both at -80, so the opinion does not matter for them.
        Run("pawn Ann colonist", "pawn Bob", "opinion Ann Bob 21", "pawn Cid", "family Ann Cid", "opinion Ann Cid -80",
            "pawn Dee", "relation Ann Dee ExSpouse", "opinion Ann Dee -80");
        Assert.True(Offered("Ann", "Bob"));
        Assert.True(Offered("Ann", "Cid"));
        Assert.True(Offered("Ann", "Dee"));
    }

    [Fact]
    public void Menu_refuses_the_ask_to_outsiders_that_may_not_be_asked()
    {
        Run("pawn Ann colonist", "pawn Eve", "opinion Ann Eve 20");
        Assert.False(Offered("Ann", "Eve"));
        // The flag also serves as the pawn's name, so "kind=WildMan" makes a pawn named "kind".
        // Each one is liked at 50, so only the flag can cause the refusal, and the assert message
        // names the flag.
        string[] refused = { "prisoner", "kind=WildMan", "hostile", "downed", "mute", "berserk", "trader", "colonist" };
        foreach (string flag in refused)
        {
            string name = flag.Split('=')[0];
            Run($"pawn {name} {flag}", $"opinion Ann {name} 50");
            Assert.False(Offered("Ann", name), flag);
        }
        // Once rejected, Bob is not offered the ask again.
        Reject("Bob");
        Assert.False(Offered("Ann", "Bob"));
    }

    [Fact]
    public void A_sure_yes_makes_the_outsider_a_colonist_with_a_good_memory_and_a_positive_message()
    {
        // The difficulty starts at Default, and clicking the button that shows it moves it on, to
        // LowRisk, whose chance at every band is at least Default's.
        Run("settings Default", "pawn Ann colonist social=10", "bed Legendary", "pawn Bob", "opinion Ann Bob 50", "opinion Bob Ann 50");
        Ask("Ann", "Bob");
        Assert.Equal(Faction.OfPlayer, P("Bob").Faction);
        Assert.Equal(new[] { "AskToJoinAccepted" }, Memories("Ann"));
        Assert.Contains("PositiveEvent: Bob has decided to join the colony at the request of Ann!", Messages.kept);
    }

    [Fact]
    public void A_sure_no_leaves_the_outsider_with_a_bad_memory_and_a_negative_message()
    {
        // Three clicks leave the difficulty at UltraRare. There an opinion of -30 falls in the
        // band from -49 up, whose base chance is 0.
        Run("settings Default", "settings LowRisk", "settings HardRisk", "pawn Ann colonist", "pawn Bob", "opinion Ann Bob 50", "opinion Bob Ann -30");
        Ask("Ann", "Bob");
        Assert.Equal(Faction.Outsiders, P("Bob").Faction);
        Assert.Equal(new[] { "AskToJoinRejected_Friend" }, Memories("Ann"));
        Assert.Contains("NegativeEvent: Bob refused to join the colony when asked by Ann.", Messages.kept);
    }

    [Fact]
    public void The_asked_record_survives_save_and_load()
    {
        // The save sits in the config folder, so Dispose removes it.
        string save = Path.Combine(config, "save.xml");
        Run("pawn Ann colonist");
        Reject("Bob");
        Run($"save {save}", $"load {save}");
        Assert.False(Offered("Ann", "Bob"));
    }

    [Fact]
    public void Settings_difficulty_cycles_through_all_four_and_is_read_back_at_the_next_start()
    {
        Run("settings Default", "settings LowRisk");
        // After two clicks the difficulty is HardRisk; this third click shows UltraRare, the
        // fourth wraps back to Default, and the fifth leaves LowRisk for Restart to read back.
        Assert.Contains("[UltraRare]", Run("settings HardRisk"));
        Assert.Contains("[Default]", Run("settings UltraRare"));
        Run("settings Default");
        Restart();
        Assert.Contains("[LowRisk]", Run("settings"));
    }

    [Theory]
    [InlineData("Default", new[] { 0.98f, 0.93f, 0.82f, 0.62f, 0.51f, 0.41f, 0.21f, 0.07f, 0f })]
    [InlineData("LowRisk", new[] { 0.99f, 0.97f, 0.92f, 0.80f, 0.65f, 0.55f, 0.35f, 0.20f, 0.02f })]
    [InlineData("HardRisk", new[] { 0.93f, 0.78f, 0.60f, 0.38f, 0.28f, 0.16f, 0.04f, 0.01f, 0f })]
    [InlineData("UltraRare", new[] { 0.78f, 0.48f, 0.28f, 0.12f, 0.08f, 0.03f, 0f, 0f, 0f })]
    public void Base_chance_bands_run_from_each_threshold_up(string difficulty, float[] chances)
    {
        // Each value is meant to be the lowest opinion of its band, so a threshold that is off by
        // one moves an entry into the next band. -50 is below every threshold. The floats must
        // match exactly.
        int[] opinions = { 50, 30, 15, 1, 0, -14, -29, -49, -50 };
        Assert.Equal(chances, opinions.Select(opinion => (float)Rule("GetBaseChance", opinion, difficulty)));
    }

    [Fact]
    public void Bonus_adds_social_skill_the_best_free_bed_or_a_penalty_without_one_and_traits()
    {
        Run("pawn Ann colonist social=5", "pawn Bob");
        float Bonus() => (float)Rule("GetAskBonus", P("Ann"), P("Bob"));
        // Social 5 with no free bed, where the no-bed penalty brings the bonus to -0.05.
        Assert.Equal(-0.05f, Bonus(), 3);
        // A bed with an owner is not free, even when the owner is the pawn being asked, so the
        // penalty stays.
        Run("bed Legendary owner=Bob");
        Assert.Equal(-0.05f, Bonus(), 3);
        Run("bed plain");
        Assert.Equal(0.02f, Bonus(), 3);
        // Awful is no better than the plain bed, so the best free bed still gives 0.02.
        Run("bed Awful");
        Assert.Equal(0.02f, Bonus(), 3);
        Run("bed Good");
        Assert.Equal(0.05f, Bonus(), 3);
        Run("bed Masterwork");
        Assert.Equal(0.10f, Bonus(), 3);
        // Ten more Social levels add 0.10, which is 0.01 a level.
        Run("pawn Ann social=15");
        Assert.Equal(0.20f, Bonus(), 3);
        // Together the listed traits take 0.07 off the 0.20.
        Run("pawn Ann trait=Beautiful trait=Pretty trait=Ugly trait=StaggeringlyUgly trait=CreepyBreathing trait=Kind trait=AnnoyingVoice trait=TooSmart trait=Tough");
        Assert.Equal(0.13f, Bonus(), 3);
    }
}
