/*
 * Holds the difficulty level and the social-fight switch, saves both with the mod's settings, and
 * draws the page where they are changed.
 */
using UnityEngine;
using Verse;

namespace AskToJoinMod
{
    public enum RecruitmentDifficulty
    {
        Default,
        LowRisk,
        HardRisk,
        UltraRare
    }

    public class AskToJoin_Settings : ModSettings
    {
        public RecruitmentDifficulty difficulty = RecruitmentDifficulty.Default;
        public bool disableSocialFightOnRejection = false;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref difficulty, "difficulty", RecruitmentDifficulty.Default);
            // The saved key is "socialFightOnRejection", and the default is false when the key is
            // missing.
            Scribe_Values.Look(ref disableSocialFightOnRejection, "socialFightOnRejection", false);
        }

        public void DoWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            listing.Label("Recruitment Difficulty:");
            // Each click moves to the next difficulty in declaration order.
            if (listing.ButtonText(difficulty.ToString()))
            {
                int next = (int)difficulty + 1;
                // Wraps around after UltraRare (3 + 1 = 4, which becomes 0) back to Default.
                next %= 4;
                difficulty = (RecruitmentDifficulty)next;
            }

            listing.CheckboxLabeled("Disable social fights on rejection", ref disableSocialFightOnRejection);

            listing.End();
        }
    }
}
