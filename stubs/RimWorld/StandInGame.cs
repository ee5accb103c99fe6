// Stand-in for the game's own part (not the game): starts one mod folder for one game version as the game does,
// makes a new game, ticks it, saves and loads it, and opens the mod's settings window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;

namespace Verse
{
    public static class StandInGame
    {
        public static string ConfigFolder;
        public static Game Game;
        internal static readonly List<Def> defs = new List<Def>();
        static List<Type> modTypes;

        public static void Start(string modDir, string version, string configFolder)
        {
            ConfigFolder = configFolder;
            XElement about = XElement.Load(Path.Combine(modDir, "About", "About.xml"));
            var content = new ModContentPack(modDir, (string)about.Element("name"), (string)about.Element("packageId"));
            Console.WriteLine($"Mod {content.Name} ({content.PackageId}), game version {version}");

            defs.Clear();
            defs.Add(new PawnKindDef { defName = "WildMan" });
            defs.Add(new PawnKindDef { defName = "Colonist" });
            var typeFields = new List<Action>();
            // Abstract and ParentName attributes are not handled here, so every element becomes a
            // def of its own, unlike RimWorld, which merges inherited values and never makes
            // abstract entries into defs.
            foreach (string defsDir in new[] { modDir, Path.Combine(modDir, version) }.Select(d => Path.Combine(d, "Defs")).Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(defsDir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f))
                    foreach (XElement element in XElement.Load(file).Elements())
                        LoadDef(element, typeFields);

            // Assemblies are read only from the version folder, and Directory.GetFiles throws when
            // it has no Assemblies folder, whereas RimWorld simply skips a load folder without
            // one.
            modTypes = Directory.GetFiles(Path.Combine(modDir, version, "Assemblies"), "*.dll")
                .Select(Assembly.LoadFrom).SelectMany(a => a.GetTypes()).ToList();
            typeFields.ForEach(setField => setField());

            DefOfHelper.bindingNow = true;
            foreach (FieldInfo field in modTypes.Where(t => t.IsDefined(typeof(DefOf), false))
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)))
            {
                Def def = defs.FirstOrDefault(d => d.defName == field.Name && field.FieldType.IsInstanceOfType(d));
                if (def == null)
                    Log.Error($"No {field.FieldType.Name} named {field.Name} for {field.DeclaringType.Name}.");
                else
                    field.SetValue(null, def);
            }
            DefOfHelper.bindingNow = false;

            LoadedModManager.mods = Made<Mod>(content);
            foreach (Type type in modTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        static void LoadDef(XElement element, List<Action> typeFields)
        {
            Type type = typeof(Def).Assembly.GetTypes().FirstOrDefault(t => t.Name == element.Name.LocalName && typeof(Def).IsAssignableFrom(t));
            if (type == null)
            {
                Log.Error($"No def type {element.Name.LocalName}.");
                return;
            }
            var def = (Def)Activator.CreateInstance(type);
            // Only leaf elements are read, so list or nested fields of a def keep their defaults
            // in this stub, while RimWorld fills them from the XML as well.
            foreach (XElement child in element.Elements().Where(c => !c.HasElements))
            {
                FieldInfo field = type.GetField(child.Name.LocalName);
                if (field?.FieldType == typeof(Type))
                    typeFields.Add(() => field.SetValue(def, modTypes.FirstOrDefault(t => t.FullName == child.Value) ?? Type.GetType(child.Value)));
                else if (field != null)
                    field.SetValue(def, Scribe.Parse(child.Value, field.FieldType));
            }
            defs.Add(def);
        }

        static List<T> Made<T>(object argument) =>
            modTypes.Where(t => t.IsSubclassOf(typeof(T)) && !t.IsAbstract).Select(t => (T)Activator.CreateInstance(t, argument)).ToList();

        public static void NewGame()
        {
            MakeGameAndWorld();
            Find.CurrentMap = new Map();
        }

        static void MakeGameAndWorld()
        {
            Game = new Game();
            Game.components = Made<GameComponent>(Game);
            Find.World = new World();
            Find.World.components = Made<WorldComponent>(Find.World);
        }

        static IEnumerable<(string name, Action expose)> Components() =>
            Game.components.Select(c => (c.GetType().FullName, (Action)c.ExposeData))
                .Concat(Find.World.components.Select(c => (c.GetType().FullName, (Action)c.ExposeData)));

        public static void Save(string file) =>
            new XElement("savegame", Components().Select(c => Scribe.Write(c.name, c.expose)).ToList()).Save(file);

        /// <summary>Makes a new game and world and fills their components from the file; the map and its pawns stay.</summary>
        public static void Load(string file)
        {
            XElement save = XElement.Load(file);
            MakeGameAndWorld();
            foreach (var (name, expose) in Components())
                if (save.Element(name) is XElement saved)
                    Scribe.Read(saved, expose);
        }

        public static void Tick(int ticks)
        {
            // Only each pawn's job tracker is ticked; RimWorld also ticks the map, its things, and
            // the game and world components, which stay idle here.
            for (int i = 0; i < ticks; i++)
                foreach (Pawn pawn in Find.CurrentMap.pawns.ToList())
                    pawn.jobs.Tick();
        }

        /// <summary>Opens the mod's settings window, clicks the control with that label (if any), and closes the
        /// window, which writes the settings. Returns the window as it stood when closed.</summary>
        public static List<string> OpenSettings(string click)
        {
            Mod mod = LoadedModManager.mods.First(m => m.SettingsCategory() != "");
            var rect = new Rect();
            Listing_Standard.clicked = click;
            mod.DoSettingsWindowContents(rect);
            Listing_Standard.clicked = null;
            mod.DoSettingsWindowContents(rect);
            mod.WriteSettings();
            return new[] { mod.SettingsCategory() }.Concat(Listing_Standard.lastDrawn).ToList();
        }
    }
}
