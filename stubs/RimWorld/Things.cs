// Stand-in for the game's own assemblies (not the game): pawns, beds, factions and the map, as the mod calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public class Thing
    {
        public Map Map;
        public bool Spawned => Map != null;
    }

    public class Pawn : Thing
    {
        static int pawnsMade;
        readonly int idNumber = pawnsMade++;
        public readonly string Name;
        public PawnKindDef kindDef = DefDatabase<PawnKindDef>.GetNamed("Colonist");
        public bool Downed, Dead, IsPrisonerOfColony, InAggroMentalState;
        public Pawn socialFightWith;
        public Pawn_TraderTracker trader;
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_RelationsTracker relations = new Pawn_RelationsTracker();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public Pawn_SkillTracker skills = new Pawn_SkillTracker();
        public Pawn_StoryTracker story = new Pawn_StoryTracker();
        public Pawn_RotationTracker rotationTracker = new Pawn_RotationTracker();
        public readonly Pawn_InteractionsTracker interactions;
        public readonly Pawn_JobTracker jobs;

        public Pawn(string name, Faction faction)
        {
            Name = name;
            Faction = faction;
            interactions = new Pawn_InteractionsTracker(this);
            jobs = new Pawn_JobTracker(this);
        }

        public Faction Faction { get; private set; }
        public string LabelShort => Name;
        public TraderKindDef TraderKind => trader?.traderKind;
        public override string ToString() => Name;
        public string GetUniqueLoadID() => "Thing_Human" + idNumber;
        public void SetFaction(Faction newFaction, Pawn recruiter = null) => Faction = newFaction;

        /// <summary>The game's own options for this pawn: none here. Not inlined, so Harmony can patch it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn) => Enumerable.Empty<FloatMenuOption>();
    }

    public class Pawn_TraderTracker { public TraderKindDef traderKind; }
    public class Pawn_HealthTracker { public PawnCapacitiesHandler capacities = new PawnCapacitiesHandler(); }

    public class PawnCapacitiesHandler
    {
        public List<PawnCapacityDef> lost = new List<PawnCapacityDef>();
        public bool CapableOf(PawnCapacityDef capacity) => !lost.Contains(capacity);
    }

    public class Pawn_RelationsTracker
    {
        public Dictionary<Pawn, int> opinions = new Dictionary<Pawn, int>();
        public List<Pawn> FamilyByBlood = new List<Pawn>();
        public List<DirectPawnRelation> DirectRelations = new List<DirectPawnRelation>();
        /// <summary>
        /// The opinion is whatever was put in the dictionary, 0 if nothing was, while RimWorld
        /// derives it from the pawn's social thoughts.
        /// </summary>
        public int OpinionOf(Pawn other) => opinions.TryGetValue(other, out int opinion) ? opinion : 0;
    }

    public class DirectPawnRelation { public PawnRelationDef def; public Pawn otherPawn; }
    public class Pawn_NeedsTracker { public Need_Mood mood = new Need_Mood(); }
    public class Need_Mood { public ThoughtHandler thoughts = new ThoughtHandler(); }
    public class ThoughtHandler { public MemoryThoughtHandler memories = new MemoryThoughtHandler(); }

    public class MemoryThoughtHandler
    {
        public List<ThoughtDef> Memories = new List<ThoughtDef>();
        /// <summary>
        /// Every call adds an entry, duplicates included, whereas RimWorld's memories stack only up
        /// to each thought's limit.
        /// </summary>
        public void TryGainMemory(ThoughtDef def) => Memories.Add(def ?? throw new ArgumentNullException(nameof(def)));
    }

    public class Pawn_SkillTracker
    {
        public List<SkillRecord> skills = new List<SkillRecord>();

        public SkillRecord GetSkill(SkillDef def)
        {
            SkillRecord record = skills.FirstOrDefault(s => s.def == def);
            if (record == null)
                skills.Add(record = new SkillRecord { def = def });
            return record;
        }
    }

    public class SkillRecord { public SkillDef def; public int Level; }
    public class Pawn_StoryTracker { public TraitSet traits = new TraitSet(); }
    public class TraitSet { public List<Trait> allTraits = new List<Trait>(); }
    public class Pawn_RotationTracker { public Thing facing; public void FaceTarget(LocalTargetInfo target) => facing = target.Thing; }

    public class Pawn_InteractionsTracker
    {
        readonly Pawn pawn;
        public Pawn_InteractionsTracker(Pawn pawn) { this.pawn = pawn; }

        public void StartSocialFight(Pawn other, string messageKey)
        {
            // No mental state starts and the key goes into the message untranslated; in RimWorld
            // both pawns enter a social-fight mental state and the key is translated.
            pawn.socialFightWith = other;
            other.socialFightWith = pawn;
            Messages.Message($"{messageKey}: {pawn} and {other} are in a social fight.", pawn, MessageTypeDefOf.NegativeEvent);
        }
    }

    public class FloatMenuOption
    {
        public readonly string Label;
        public readonly Action action;
        public FloatMenuOption(string label, Action action) { Label = label; this.action = action; }
    }

    public class Map
    {
        public List<Pawn> pawns = new List<Pawn>();
        public ListerBuildings listerBuildings = new ListerBuildings();
        public List<(Thing target, Pawn claimant, Job job)> reservations = new List<(Thing, Pawn, Job)>();

        public void Spawn(Thing thing)
        {
            thing.Map = this;
            if (thing is Pawn pawn) pawns.Add(pawn);
            else listerBuildings.allBuildingsColonist.Add((Building)thing);
        }
    }

    public class ListerBuildings
    {
        public List<Building> allBuildingsColonist = new List<Building>();
        public IEnumerable<T> AllBuildingsColonistOfClass<T>() where T : Building => allBuildingsColonist.OfType<T>();
    }

    public static class GenCollection
    {
        public static bool Any<T>(this List<T> list) => list.Count > 0;
    }

    public class ThingComp { }

    public class Building : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();
        public T TryGetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
    }
}

namespace RimWorld
{
    using Verse;

    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction("Player", false), Outsiders = new Faction("Outsiders", false), Hostile = new Faction("Pirates", true);
        readonly string name;
        public readonly bool hostile;
        Faction(string name, bool hostile) { this.name = name; this.hostile = hostile; }
        public override string ToString() => name;
    }

    public static class GenHostility
    {
        /// <summary>
        /// Only the factions' fixed hostile flags decide here, while RimWorld goes by the relation
        /// between the two factions and by states of the pawns themselves.
        /// </summary>
        public static bool HostileTo(this Pawn a, Pawn b) => a.Faction != b.Faction && (a.Faction.hostile || b.Faction.hostile);
    }

    public class Trait { public TraitDef def; public Trait(TraitDef def) { this.def = def; } }
    public class Building_Bed : Building { public List<Pawn> OwnersForReading = new List<Pawn>(); }
    public class CompQuality : ThingComp { public QualityCategory Quality; }
    public enum QualityCategory { Awful, Poor, Normal, Good, Excellent, Masterwork, Legendary }
}
