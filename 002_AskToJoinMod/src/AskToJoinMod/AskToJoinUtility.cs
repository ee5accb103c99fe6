/*
 * Resolves a single ask. It records the target in the world component, reads the mod settings, and
 * rolls acceptance. The chance is a base value set by the target's opinion of the asker and the
 * difficulty, plus a bonus from the asker's Social skill, free beds on the map and appearance or
 * manner traits. On success the target joins the player faction and the asker gains a positive
 * memory. On refusal the asker gains a rejection memory and may start a social fight at the
 * configured chance. Any exception is caught and logged, so a failed ask does not reach the
 * caller.
 */
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;
using System;

namespace AskToJoinMod
{
    public static class AskToJoinUtility
    {
        public static void TryAskToJoin(Pawn asker, Pawn target)
        {
            try
            {
                Log.Message($"[ATJ] TryAskToJoin: asker={asker?.LabelShort ?? "null"} target={target?.LabelShort ?? "null"}");

                if (asker == null || target == null)
                {
                    Log.Warning("[ATJ] Aborted: asker or target is null");
                    return;
                }

                AskToJoin_WorldComponent worldComp = Find.World?.GetComponent<AskToJoin_WorldComponent>();

                if (worldComp == null)
                {
                    Log.Warning("[ATJ] WorldComponent missing, proceeding without persistence.");
                }
                else
                {
                    if (worldComp.HasBeenAsked(target))
                    {
                        Log.Message("[ATJ] Target already asked, skipping.");
                        return;
                    }

                    // The target is marked before the roll, so it counts as asked whether it
                    // accepts or refuses. When the world component is missing nothing is recorded,
                    // and the same pawn can be asked again.
                    worldComp.MarkAsAsked(target);
                }

                // Get Difficulty Level
                AskToJoin_Mod modInstance = LoadedModManager.GetMod<AskToJoin_Mod>();
                // Falls back to new settings, with Default difficulty and a 50% fight chance, when
                // the mod instance is not found.
                AskToJoin_Settings settings = modInstance?.GetSettings<AskToJoin_Settings>() ?? new AskToJoin_Settings();

                // The direction is the reverse of the menu gate: this reads the target's opinion
                // of the asker. A missing relations tracker counts as opinion 0.
                int opinion = target.relations?.OpinionOf(asker) ?? 0;
                float baseChance = GetBaseChance(opinion, settings.difficulty);
                float bonus = GetAskBonus(asker, target);
                // Example: Default difficulty with opinion 35 gives a base of 0.93. Social 12 adds
                // 0.07 and a free Excellent bed adds 0.10, which makes 1.10, clamped to 1.
                float finalChance = Mathf.Clamp(baseChance + bonus, 0f, 1f);

                Log.Message($"[ATJ] Chance calc: opinion={opinion}, base={baseChance:F2}, bonus={bonus:F2}, final={finalChance:P0}");

                bool accepted = Rand.Chance(finalChance);

                if (accepted)
                {
                    target.SetFaction(Faction.OfPlayer, asker);
                    asker.needs?.mood?.thoughts?.memories?.TryGainMemory(ThoughtDef.Named("AskToJoinAccepted"));

                    Messages.Message(
                        target.LabelShort + " has decided to join the colony at the request of " + asker.LabelShort + "!",
                        target,
                        MessageTypeDefOf.PositiveEvent,
                        true
                    );

                    Log.Message("[ATJ] Result: JOIN");
                }
                else
                {
                    asker.needs?.mood?.thoughts?.memories?.TryGainMemory(ThoughtDef.Named("AskToJoinRejected_Friend"));

                    Messages.Message(
                        target.LabelShort + " refused to join the colony when asked by " + asker.LabelShort + ".",
                        target,
                        MessageTypeDefOf.NegativeEvent,
                        historical: true
                    );

                    Log.Message("[ATJ] Result: REJECT");

                    // At 0 no roll is made, so no fight can start.
                    float fightChance = Mathf.Clamp01(settings.SocialFightChanceFloat);
                    if (fightChance > 0f && Rand.Chance(fightChance))
                    {
                        // A rolled fight starts only if both pawns have interaction trackers and
                        // neither is downed. Otherwise nothing happens.
                        if (asker.interactions != null && target.interactions != null && !asker.Downed && !target.Downed)
                        {
                            asker.interactions.StartSocialFight(target, "MessageSocialFight");
                            Log.Message($"[ATJ] Social fight started (chance={fightChance:P0}).");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("[ATJ] Exception in TryAskToJoin: " + e);
            }
        }

        /// <summary>
        /// Opinion bands are checked from the top and the first match wins. Exactly 0 has its own
        /// band, and negative values fall through the lower bands. Example: HardRisk at opinion -20
        /// misses every band until "&gt;= -29" and returns 0.04. UltraRare has no band below -14,
        /// so any lower opinion returns 0. Default, or any value the switch does not list, uses the
        /// table after it.
        /// </summary>
        private static float GetBaseChance(int opinion, RecruitmentDifficulty difficulty)
        {
            switch (difficulty)
            {
                case RecruitmentDifficulty.LowRisk:
                    if (opinion >= 50) return 0.99f;
                    if (opinion >= 30) return 0.97f;
                    if (opinion >= 15) return 0.92f;
                    if (opinion >= 1) return 0.80f;
                    if (opinion == 0) return 0.65f;
                    if (opinion >= -14) return 0.55f;
                    if (opinion >= -29) return 0.35f;
                    if (opinion >= -49) return 0.20f;
                    return 0.02f;

                case RecruitmentDifficulty.HardRisk:
                    if (opinion >= 50) return 0.93f;
                    if (opinion >= 30) return 0.78f;
                    if (opinion >= 15) return 0.60f;
                    if (opinion >= 1) return 0.38f;
                    if (opinion == 0) return 0.28f;
                    if (opinion >= -14) return 0.16f;
                    if (opinion >= -29) return 0.04f;
                    if (opinion >= -49) return 0.01f;
                    return 0.00f;

                case RecruitmentDifficulty.UltraRare:
                    if (opinion >= 50) return 0.78f;
                    if (opinion >= 30) return 0.48f;
                    if (opinion >= 15) return 0.28f;
                    if (opinion >= 1) return 0.12f;
                    if (opinion == 0) return 0.08f;
                    if (opinion >= -14) return 0.03f;
                    return 0.00f;
            }

            // Default/fail-safe
            if (opinion >= 50) return 0.98f;
            if (opinion >= 30) return 0.93f;
            if (opinion >= 15) return 0.82f;
            if (opinion >= 1) return 0.62f;
            if (opinion == 0) return 0.51f;
            if (opinion >= -14) return 0.41f;
            if (opinion >= -29) return 0.21f;
            if (opinion >= -49) return 0.07f;
            return 0f;
        }
        /// <summary>
        /// Adds modifiers together as fractions of 1. The sum can be negative and is clamped only
        /// by the caller.
        /// </summary>
        private static float GetAskBonus(Pawn asker, Pawn target)
        {
            float bonus = 0f;
            // Social skill bonus: +/-1% per point above/below 5
            if (asker?.skills != null)
            {
                SkillRecord social = asker.skills.GetSkill(SkillDefOf.Social);
                // Example: Social 0 gives -0.05, Social 5 gives 0, and Social 20 gives +0.15.
                if (social != null)
                    bonus += (social.Level - 5) * 0.01f;
            }

            // Bed quality bonus
            bool hasFreeBed = false;
            float bedQualityBonus = 0f;
            if (asker?.Map != null)
            {
                // Only colony beds with no owners count. The bonus is the best tier among them,
                // not a sum.
                foreach (var bedObj in asker.Map.listerBuildings.AllBuildingsColonistOfClass<Building_Bed>())
                {
                    if (bedObj.OwnersForReading.Any())
                        continue;

                    hasFreeBed = true;
                    var qualComp = bedObj.TryGetComp<CompQuality>();
                    if (qualComp != null)
                    {
                        switch (qualComp.Quality)
                        {
                            case QualityCategory.Awful:
                            case QualityCategory.Poor:
                                bedQualityBonus = Mathf.Max(bedQualityBonus, 0.02f);
                                break;
                            case QualityCategory.Normal:
                            case QualityCategory.Good:
                                bedQualityBonus = Mathf.Max(bedQualityBonus, 0.05f);
                                break;
                            case QualityCategory.Excellent:
                            case QualityCategory.Masterwork:
                            case QualityCategory.Legendary:
                                bedQualityBonus = Mathf.Max(bedQualityBonus, 0.10f);
                                break;
                        }
                    }
                    else
                    {
                        // A free bed with no quality comp counts as the lowest tier.
                        bedQualityBonus = Mathf.Max(bedQualityBonus, 0.02f);
                    }
                }
            }
            // With no free bed, or when the asker is not on a map, 0.05 is subtracted instead.
            bonus += hasFreeBed ? bedQualityBonus : -0.05f;

            // Trait bonuses
            foreach (Trait trait in asker?.story?.traits?.allTraits ?? new System.Collections.Generic.List<Trait>())
            {
                switch (trait.def.defName)
                {
                    case "Beautiful":
                        bonus += 0.07f; break;
                    case "Pretty":
                        bonus += 0.03f; break;
                    case "Ugly":
                        bonus -= 0.05f; break;
                    case "StaggeringlyUgly":
                        bonus -= 0.10f; break;
                    case "CreepyBreathing":
                        bonus -= 0.03f; break;
                    case "Kind":
                        bonus += 0.02f; break;
                    case "AnnoyingVoice":
                        bonus -= 0.02f; break;
                    case "TooSmart":
                        bonus += 0.01f; break;
                }
            }
            return bonus;
        }
    }
}
