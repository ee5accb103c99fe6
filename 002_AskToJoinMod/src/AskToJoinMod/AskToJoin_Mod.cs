using UnityEngine;
using Verse;

namespace AskToJoinMod
{
    public class AskToJoin_Mod : Mod
    {
        /// <summary>
        /// Assigned in the constructor and read by the settings window.
        /// </summary>
        public static AskToJoin_Settings Settings;

        public AskToJoin_Mod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<AskToJoin_Settings>();
        }

        public override string SettingsCategory() => "Ask To Join";

        public override void DoSettingsWindowContents(Rect inRect)
        {
            base.DoSettingsWindowContents(inRect);
            Settings.DoWindowContents(inRect);
        }
    }

    // Enum for difficulty levels
    public enum RecruitmentDifficulty
    {
        /// <summary>
        /// Default has no case in GetBaseChance and uses its fallback table.
        /// </summary>
        Default,
        LowRisk,
        HardRisk,
        UltraRare
    }
    public class AskToJoin_Settings : ModSettings
    {
        public RecruitmentDifficulty difficulty = RecruitmentDifficulty.Default;

        // 0% = never, 100% = always. Default: 50 (50%).
        public int socialFightChancePercent = 50;

        // Kept for migration from older builds (not shown in UI)
        private bool disableSocialFightOnRejection = false;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref difficulty, "difficulty", RecruitmentDifficulty.Default);

            // Fight chance in 25% steps
            Scribe_Values.Look(ref socialFightChancePercent, "socialFightChancePercent", 50);

            // Legacy bool for migration
            Scribe_Values.Look(ref disableSocialFightOnRejection, "socialFightOnRejection", false);

            // Migrate older saves once on load:
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                // Runs only while loading. A stored true flag combined with the default 50 becomes
                // 0, and the flag is cleared so that it is migrated only once. Other values are kept.
                if (disableSocialFightOnRejection && socialFightChancePercent == 50)
                {
                    socialFightChancePercent = 0; // old "disabled"
                    disableSocialFightOnRejection = false;
                }
            }

            // Round up to the next 25% step to be safe
            socialFightChancePercent = ClampToSteps(socialFightChancePercent);
        }

        /// <summary>
        /// Rounds up to the next 25 step. For example, 30 becomes 50, negatives become 0, and
        /// anything above 75 becomes 100.
        /// </summary>
        private static int ClampToSteps(int v)
        {
            if (v <= 0) return 0;
            if (v <= 25) return 25;
            if (v <= 50) return 50;
            if (v <= 75) return 75;
            return 100;
        }

        public float SocialFightChanceFloat => socialFightChancePercent / 100f;

        public void DoWindowContents(Rect inRect)
        {
            Listing_Standard list = new Listing_Standard();
            list.Begin(inRect);
            list.Label("Recruitment Difficulty:");
            if (list.ButtonText(difficulty.ToString()))
            {
                int val = (int)difficulty;
                // Wraps over the four enum values, so the 4 must match the enum's count.
                val = (val + 1) % 4;
                difficulty = (RecruitmentDifficulty)val;
            }
            list.Gap();

            // Discrete 25% steps: 0,25,50,75,100
            list.Label($"Social fight chance on rejection: {socialFightChancePercent}%");
            if (list.ButtonText($"{socialFightChancePercent}%"))
            {
                int[] steps = { 0, 25, 50, 75, 100 };
                // A value not in steps gives -1 here, which restarts the cycle at 0.
                int idx = System.Array.IndexOf(steps, socialFightChancePercent);
                socialFightChancePercent = steps[(idx + 1 + steps.Length) % steps.Length];
            }
            list.Label("0% = never, 100% = always. Default is 50%.");
            list.Gap();

            list.End();
        }
    }
}
