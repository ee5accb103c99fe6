// Stand-in for the game's own assemblies (not the game): mods, their settings, saving and loading, and the settings window.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public readonly string RootDir, Name, PackageId;
        public ModContentPack(string rootDir, string name, string packageId) { RootDir = rootDir; Name = name; PackageId = packageId; }
        public string FolderName => Path.GetFileName(RootDir.TrimEnd('/', '\\'));
    }

    public abstract class ModSettings { public abstract void ExposeData(); }

    public abstract class Mod
    {
        ModSettings settings;
        public readonly ModContentPack Content;
        protected Mod(ModContentPack content) { Content = content; }

        string SettingsFile => Path.Combine(StandInGame.ConfigFolder, $"Mod_{Content.FolderName}_{GetType().Name}.xml");

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (settings == null)
            {
                settings = new T();
                if (File.Exists(SettingsFile))
                    Scribe.Read(XElement.Load(SettingsFile), settings.ExposeData);
            }
            return (T)settings;
        }

        public void WriteSettings()
        {
            Directory.CreateDirectory(StandInGame.ConfigFolder);
            Scribe.Write("SettingsBlock", settings.ExposeData).Save(SettingsFile);
        }

        public virtual string SettingsCategory() => "";

        /// <summary>A mod without a settings page of its own draws nothing here.</summary>
        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public static class LoadedModManager
    {
        internal static List<Mod> mods = new List<Mod>();
        public static T GetMod<T>() where T : Mod => mods.OfType<T>().FirstOrDefault();
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }
    public enum LookMode { Value }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement node;

        internal static XElement Write(string name, Action expose)
        {
            var element = new XElement(name);
            Run(LoadSaveMode.Saving, element, expose);
            return element;
        }

        internal static void Read(XElement element, Action expose) => Run(LoadSaveMode.LoadingVars, element, expose);

        static void Run(LoadSaveMode newMode, XElement element, Action expose)
        {
            mode = newMode;
            node = element;
            try { expose(); }
            finally { mode = LoadSaveMode.Inactive; node = null; }
        }

        internal static T Parse<T>(string text) => (T)Parse(text, typeof(T));

        internal static object Parse(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public static class Scribe_Values
    {
        /// <summary>
        /// Every value is written, even one equal to its default. The game skips such a value on
        /// saving unless forceSave is set.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
                Scribe.node.Add(new XElement(label, value));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
                value = Scribe.node.Element(label) is XElement saved ? Scribe.Parse<T>(saved.Value) : defaultValue;
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref HashSet<T> set, string label, LookMode lookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
                Scribe.node.Add(new XElement(label, set.Select(item => new XElement("li", item))));
            else if (Scribe.mode == LoadSaveMode.LoadingVars && Scribe.node.Element(label) is XElement saved)
                set = new HashSet<T>(saved.Elements("li").Select(li => Scribe.Parse<T>(li.Value)));
        }
    }

    /// <summary>Draws the window as lines of text. The control whose label is <see cref="clicked"/> takes the click.</summary>
    public class Listing_Standard
    {
        public static string clicked;
        public static List<string> lastDrawn = new List<string>();
        List<string> lines;

        public void Begin(Rect rect) => lines = new List<string>();
        public void End() => lastDrawn = lines;
        public void Label(string label) => lines.Add(label);
        public void Gap() => lines.Add("");

        public bool ButtonText(string label)
        {
            lines.Add($"[{label}]");
            return TakeClick(label);
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (TakeClick(label))
                checkOn = !checkOn;
            lines.Add((checkOn ? "[x] " : "[ ] ") + label);
        }

        static bool TakeClick(string label)
        {
            if (label != clicked)
                return false;
            clicked = null;
            return true;
        }
    }
}

namespace UnityEngine
{
    /// <summary>Where a window draws; the stand-in draws its windows as text, so a rect holds no place.</summary>
    public struct Rect { }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => a > b ? a : b;
    }
}
