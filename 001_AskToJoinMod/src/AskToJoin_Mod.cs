/*
 * Registers the mod's settings page and keeps the loaded settings in a static field for the page
 * to draw from.
 */
using UnityEngine;
using Verse;

namespace AskToJoinMod
{
    public class AskToJoin_Mod : Mod
    {
        public static AskToJoin_Settings Settings;

        public AskToJoin_Mod(ModContentPack content) : base(content)
        {
            // Settings is set here, before the settings window can call DoSettingsWindowContents.
            Settings = GetSettings<AskToJoin_Settings>();
        }

        public override string SettingsCategory() => "Ask To Join";

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Settings.DoWindowContents(inRect);
        }
    }
}
