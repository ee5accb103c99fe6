// Stand-in for the game program (not the game): starts the game with the mod folder for one game version,
// then plays it from commands typed one a line, and prints what happens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

/// <summary>
/// Runs Begin once, then treats each input line as a command: text after '#' is dropped, and the
/// first remaining word picks the action. Pawns are looked up by name in a dictionary that Begin
/// empties after starting a new game. An exception from any command is printed as an error line and
/// does not stop the loop.
/// </summary>
public static class Program
{
    public static readonly Dictionary<string, Pawn> pawns = new Dictionary<string, Pawn>();

    public static void Main(string[] args)
    {
        Begin(args);
        for (string line; (line = Console.ReadLine()) != null;)
            Run(line);
    }

    public static void Begin(string[] args)
    {
        string version = "1.6", mod = ".", config = Path.Combine(Path.GetTempPath(), "AskToJoinStandIn", "Config");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--version") version = args[i + 1];
            else if (args[i] == "--mod") mod = args[i + 1];
            else if (args[i] == "--config") config = args[i + 1];
        }
        StandInGame.Start(Path.GetFullPath(mod), version, config);
        StandInGame.NewGame();
        pawns.Clear();
    }

    public static void Run(string line)
    {
        string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            if (words.Length > 0)
                Command(words[0], words.Skip(1).ToArray());
        }
        catch (Exception e)
        {
            Console.WriteLine($"error: {e.Message}");
        }
    }

    static Pawn P(string name) => pawns.TryGetValue(name, out Pawn pawn) ? pawn : throw new ArgumentException($"no pawn {name}");

    static void Command(string command, string[] w)
    {
        Map map = Find.CurrentMap;
        switch (command)
        {
            case "pawn":
                if (!pawns.TryGetValue(w[0], out Pawn pawn))
                    map.Spawn(pawns[w[0]] = pawn = new Pawn(w[0], Faction.Outsiders));
                foreach (string[] option in w.Skip(1).Select(o => o.Split('=')))
                    SetUp(pawn, option[0], option.ElementAtOrDefault(1));
                Show(pawn);
                break;
            case "opinion":
                P(w[0]).relations.opinions[P(w[1])] = int.Parse(w[2]);
                Console.WriteLine($"{w[0]}'s opinion of {w[1]}: {w[2]}");
                break;
            case "relation":
                var def = (PawnRelationDef)typeof(PawnRelationDefOf).GetField(w[2]).GetValue(null);
                P(w[0]).relations.DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = P(w[1]) });
                P(w[1]).relations.DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = P(w[0]) });
                Console.WriteLine($"{w[0]} and {w[1]}: {def}");
                break;
            case "family":
                P(w[0]).relations.FamilyByBlood.Add(P(w[1]));
                P(w[1]).relations.FamilyByBlood.Add(P(w[0]));
                Console.WriteLine($"{w[0]} and {w[1]}: family by blood");
                break;
            case "bed":
                var bed = new Building_Bed();
                foreach (string option in w)
                {
                    if (option.StartsWith("owner=")) bed.OwnersForReading.Add(P(option.Substring(6)));
                    else if (option != "plain") bed.comps.Add(new CompQuality { Quality = Enum.Parse<QualityCategory>(option) });
                }
                map.Spawn(bed);
                Console.WriteLine($"bed {bed.TryGetComp<CompQuality>()?.Quality.ToString() ?? "without quality"}, owners [{string.Join(", ", bed.OwnersForReading)}]");
                break;
            case "menu":
                var options = P(w[1]).GetFloatMenuOptions(P(w[0])).ToList();
                Console.WriteLine(options.Count == 0 ? "(no options)" : string.Join(Environment.NewLine, options.Select(o => o.Label)));
                break;
            case "choose":
                string label = string.Join(" ", w.Skip(2));
                FloatMenuOption chosen = P(w[1]).GetFloatMenuOptions(P(w[0])).FirstOrDefault(o => o.Label == label);
                if (chosen == null) Console.WriteLine($"not offered: {label}");
                else chosen.action();
                break;
            case "tick":
                StandInGame.Tick(int.Parse(w[0]));
                Console.WriteLine($"{w[0]} ticks");
                break;
            case "show":
                Show(P(w[0]));
                break;
            case "settings":
                StandInGame.OpenSettings(w.Length == 0 ? null : string.Join(" ", w)).ForEach(Console.WriteLine);
                break;
            case "save":
                StandInGame.Save(w[0]);
                Console.WriteLine($"saved {w[0]}");
                break;
            case "load":
                StandInGame.Load(w[0]);
                Console.WriteLine($"loaded {w[0]}");
                break;
            case "seed":
                Rand.Seed = int.Parse(w[0]);
                Console.WriteLine($"seed {w[0]}");
                break;
            default:
                Console.WriteLine($"unknown command: {command}");
                break;
        }
    }

    static void SetUp(Pawn pawn, string option, string value)
    {
        switch (option)
        {
            case "colonist": pawn.SetFaction(Faction.OfPlayer); break;
            case "hostile": pawn.SetFaction(Faction.Hostile); break;
            case "social": pawn.skills.GetSkill(SkillDefOf.Social).Level = int.Parse(value); break;
            case "trait": pawn.story.traits.allTraits.Add(new Trait(new TraitDef { defName = value })); break;
            case "kind": pawn.kindDef = DefDatabase<PawnKindDef>.GetNamed(value); break;
            // Prisoner, downed, dead and berserk are set here as plain flags. In RimWorld these
            // states are read-only and are worked out from the pawn's guest status, health and
            // mental state.
            case "prisoner": pawn.IsPrisonerOfColony = true; break;
            case "downed": pawn.Downed = true; break;
            case "mute": pawn.health.capacities.lost.Add(PawnCapacityDefOf.Talking); break;
            case "berserk": pawn.InAggroMentalState = true; break;
            case "trader": pawn.trader = new Pawn_TraderTracker { traderKind = new TraderKindDef { defName = "Caravan" } }; break;
            case "dead": pawn.Dead = true; break;
            case "gone": pawn.Map.pawns.Remove(pawn); pawn.Map = null; break;
            default: Console.WriteLine($"unknown: {option}"); break;
        }
    }

    static void Show(Pawn p)
    {
        JobDriver driver = p.jobs.curDriver;
        var states = new[] { p.Downed ? "downed" : null, p.Dead ? "dead" : null, p.Spawned ? null : "gone", p.InAggroMentalState ? "berserk" : null };
        Console.WriteLine($"{p}: {p.Faction}{string.Concat(states.Where(s => s != null).Select(s => ", " + s))}, " +
            $"job {(driver == null ? "none" : $"{p.jobs.curJob.def} toil {driver.curToilIndex}")}, facing {p.rotationTracker.facing?.ToString() ?? "nobody"}, " +
            $"memories [{string.Join(", ", p.needs.mood.thoughts.memories.Memories)}], social fight {p.socialFightWith?.ToString() ?? "none"}");
    }
}
