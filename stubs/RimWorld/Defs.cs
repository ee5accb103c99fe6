// Stand-in for the game's own assemblies (not the game): defs, the def database, and the game's services.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public class Def
    {
        public string defName;
        public override string ToString() => defName;
    }

    public class PawnKindDef : Def { }
    public class PawnCapacityDef : Def { }
    public class MessageTypeDef : Def { }
    public class JobDef : Def { public Type driverClass; }

    public static class DefDatabase<T> where T : Def
    {
        public static T GetNamed(string defName)
        {
            T def = StandInGame.defs.OfType<T>().FirstOrDefault(d => d.defName == defName);
            if (def == null)
                Log.Error($"Failed to find {typeof(T).Name} named {defName}.");
            return def;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public static class Log
    {
        public static void Message(string text) => Console.WriteLine("[Log] " + text);
        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }

    public static class Messages
    {
        public static readonly List<string> kept = new List<string>();

        /// <summary>
        /// The message is kept and printed with its type name, and the look target and historical
        /// flag are ignored. The game instead shows it on screen and can keep it in its history.
        /// </summary>
        public static void Message(string text, Thing lookTarget, MessageTypeDef def, bool historical = true)
        {
            kept.Add($"{def}: {text}");
            Console.WriteLine("[Message] " + kept.Last());
        }
    }

    public static class Rand
    {
        static Random random = new Random();
        public static int Seed { set => random = new Random(value); }
        public static bool Chance(float chance) => chance > 0f && (chance >= 1f || random.NextDouble() < chance);
    }

    public static class Find
    {
        /// <summary>
        /// These are plain fields that are set here. In the game, World and CurrentMap are
        /// read-only properties taken from the running game.
        /// </summary>
        public static RimWorld.Planet.World World;
        public static Map CurrentMap;
    }

    public class Game { public List<GameComponent> components = new List<GameComponent>(); }
    public abstract class GameComponent { public abstract void ExposeData(); }
}

namespace RimWorld.Planet
{
    public class World
    {
        public List<WorldComponent> components = new List<WorldComponent>();
        public T GetComponent<T>() where T : WorldComponent => components.OfType<T>().FirstOrDefault();
    }

    public abstract class WorldComponent
    {
        public readonly World world;
        protected WorldComponent(World world) { this.world = world; }

        /// <summary>A world component holds nothing of its own to save; subclasses save their state.</summary>
        public virtual void ExposeData() { }
    }
}

namespace RimWorld
{
    using Verse;

    public class ThoughtDef : Def { public static ThoughtDef Named(string defName) => DefDatabase<ThoughtDef>.GetNamed(defName); }
    public class PawnRelationDef : Def { }
    public class SkillDef : Def { }
    public class TraitDef : Def { }
    public class TraderKindDef : Def { }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    public static class DefOfHelper
    {
        internal static bool bindingNow;

        public static void EnsureInitializedInCtor(Type defOf)
        {
            if (!bindingNow)
                Log.Warning($"Tried to use the DefOf {defOf.Name} before its defs were bound.");
        }
    }

    // The game's own defs that the mod names; the stand-in makes them itself.
    public static class PawnCapacityDefOf { public static readonly PawnCapacityDef Talking = new PawnCapacityDef { defName = "Talking" }; }
    public static class SkillDefOf { public static readonly SkillDef Social = new SkillDef { defName = "Social" }; }

    public static class MessageTypeDefOf
    {
        public static readonly MessageTypeDef PositiveEvent = new MessageTypeDef { defName = "PositiveEvent" },
            NegativeEvent = new MessageTypeDef { defName = "NegativeEvent" };
    }

    public static class PawnRelationDefOf
    {
        public static readonly PawnRelationDef Lover = new PawnRelationDef { defName = "Lover" },
            Fiance = new PawnRelationDef { defName = "Fiance" },
            Spouse = new PawnRelationDef { defName = "Spouse" },
            ExLover = new PawnRelationDef { defName = "ExLover" },
            ExSpouse = new PawnRelationDef { defName = "ExSpouse" };
    }
}
