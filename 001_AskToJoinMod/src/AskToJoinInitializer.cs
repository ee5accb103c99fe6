/*
 * Adds an "Ask to join the colony" entry to the menu a player colonist gets on another pawn, by
 * patching Pawn.GetFloatMenuOptions with a Harmony postfix when the game starts. The postfix drops
 * unsuitable targets, then offers the entry only if the asker is blood family, a current or former
 * romantic partner, or holds an opinion above 20 of the target. Choosing the entry first records
 * the target in AskToJoin_WorldComponent, so the entry is not offered for that pawn again in that
 * world. It then rolls once against a base chance from the target's opinion and the difficulty
 * setting, plus an asker bonus, clamped to 0–1. Success moves the target into the player faction;
 * a refusal may start a social fight.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;
using UnityEngine;

namespace AskToJoinMod
{
    /// <summary>
    /// The static constructor runs once when the game starts up, which is when the patch is
    /// applied.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class AskToJoinInitializer
    {
        static AskToJoinInitializer()
        {
            var harmony = new Harmony("Peltario.AskToJoin");

            var original = AccessTools.Method(typeof(Pawn), "GetFloatMenuOptions");
            // The postfix is private, so it has to be looked up with NonPublic | Static flags.
            var postfix = new HarmonyMethod(typeof(AskToJoinInitializer).GetMethod(nameof(AddAskToJoinOption_Postfix), BindingFlags.NonPublic | BindingFlags.Static));

            harmony.Patch(original, postfix: postfix);
        }

        /// <summary>
        /// Harmony fills __result and __instance by name, and selPawn by matching the patched
        /// method's parameter name; __instance is the pawn that was clicked.
        /// </summary>
        private static void AddAskToJoinOption_Postfix(ref IEnumerable<FloatMenuOption> __result, Pawn __instance, Pawn selPawn)
        {
            Pawn targetPawn = __instance;

            if (selPawn == null || selPawn.Faction != Faction.OfPlayer || selPawn.interactions == null)
               return;

            // Clicking yourself or someone already in the colony gives no option.
            if (targetPawn == null || targetPawn == selPawn || targetPawn.Faction == Faction.OfPlayer)
                return;

            var worldComp = Find.World.GetComponent<AskToJoin_WorldComponent>();
            // A pawn that has been asked once, whatever the outcome, never gets the option again.
            if (worldComp.HasBeenAsked(targetPawn))
                return;

            // The target is excluded if it is a prisoner, a wild man, hostile, downed, unable to
            // talk, in an aggressive mental state, or a trader.
            if (targetPawn.IsPrisonerOfColony ||
                targetPawn.kindDef == DefDatabase<PawnKindDef>.GetNamed("WildMan") ||
                targetPawn.HostileTo(selPawn) ||
                targetPawn.Downed ||
                !targetPawn.health.capacities.CapableOf(PawnCapacityDefOf.Talking) ||
                targetPawn.InAggroMentalState ||
                targetPawn.trader != null && targetPawn.TraderKind != null)
                return;

            // Eligibility uses the asker's opinion of the target, while the success roll later
            // uses the target's opinion of the asker.
            int opinion = selPawn.relations.OpinionOf(targetPawn);
            bool isFamily = selPawn.relations.FamilyByBlood.Contains(targetPawn);
            bool isRomanticPartner = selPawn.relations.DirectRelations.Any(rel =>
                rel.otherPawn == targetPawn &&
                (rel.def == PawnRelationDefOf.Lover || rel.def == PawnRelationDefOf.Fiance || rel.def == PawnRelationDefOf.Spouse || rel.def == PawnRelationDefOf.ExLover ||
                rel.def == PawnRelationDefOf.ExSpouse));

            // Because isEligible ORs all three, an opinion above 20 alone is enough; 21 qualifies
            // and 20 does not.
            bool highOpinion = !isFamily && !isRomanticPartner && opinion > 20;
            bool isEligible = isFamily || isRomanticPartner || highOpinion;

            if (!isEligible)
                return;

            // The lambda runs only when the entry is clicked, so the settings and both opinions
            // are read at click time, not when the menu is built.
            FloatMenuOption option = new FloatMenuOption("Ask to join the colony", () =>
            {
                // Marking happens before the roll, so a refusal also uses up the one attempt.
                worldComp.MarkAsAsked(targetPawn);

                var settings = LoadedModManager.GetMod<AskToJoin_Mod>().GetSettings<AskToJoin_Settings>();

                int opinionVal = targetPawn.relations.OpinionOf(selPawn);
                float chance = GetBaseChance(opinionVal, settings.difficulty);
                float bonus = GetAskBonus(selPawn, targetPawn);
                // Example on Default difficulty: opinion 25 gives 0.82; Social 10 adds 0.05, a
                // free Good bed adds 0.05 and Kind adds 0.02, for 0.94. Clamping keeps large
                // penalties from going below 0 and bonuses from going above 1.
                float final = Mathf.Clamp(chance + bonus, 0f, 1f);

                bool success = Rand.Chance(final);

                if (success)
                {
                    targetPawn.SetFaction(Faction.OfPlayer, selPawn);
                    selPawn.needs.mood?.thoughts.memories.TryGainMemory(ThoughtDef.Named("AskToJoinAccepted"));
                    Messages.Message($"{targetPawn.LabelShort} has decided to join the colony at the request of {selPawn.LabelShort}!",
                        targetPawn, MessageTypeDefOf.PositiveEvent, historical: true);
                }
                else
                {
                    selPawn.needs.mood?.thoughts.memories.TryGainMemory(ThoughtDef.Named("AskToJoinRejected_Friend"));
                    Messages.Message($"{targetPawn.LabelShort} refused to join the colony when asked by {selPawn.LabelShort}.",
                        targetPawn, MessageTypeDefOf.NegativeEvent, historical: true);

                    // A fight can only happen while disableSocialFightOnRejection is false, and then
                    // on half of rejections.
                    if (!settings.disableSocialFightOnRejection && Rand.Chance(0.5f))
                    {
                        // The pawns are checked again here because their state may have changed
                        // between the menu opening and the click.
                        if (selPawn.interactions != null && targetPawn.interactions != null &&
                            !selPawn.Downed && !targetPawn.Downed)
                        {
                            selPawn.interactions.StartSocialFight(targetPawn, "MessageSocialFight");
                        }
                    }
                }
            });

            // The original result is copied into a list, the new option is added, and the list
            // replaces the result.
            var list = __result.ToList();
            list.Add(option);
            __result = list;
        }

        /// <summary>
        /// In each difficulty the thresholds are tested from highest down and the first match wins;
        /// exactly 0 has its own band, and -1 to -14 fall into the next.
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
                    return 0f;
                case RecruitmentDifficulty.UltraRare:
                    if (opinion >= 50) return 0.78f;
                    if (opinion >= 30) return 0.48f;
                    if (opinion >= 15) return 0.28f;
                    if (opinion >= 1) return 0.12f;
                    if (opinion == 0) return 0.08f;
                    if (opinion >= -14) return 0.03f;
                    if (opinion >= -29) return 0.00f;
                    if (opinion >= -49) return 0.00f;
                    return 0f;
                default:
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
        }

        /// <summary>
        /// Returns a signed adjustment that is added to the base chance, not multiplied with it.
        /// </summary>
        private static float GetAskBonus(Pawn asker, Pawn target)
        {
            float bonus = 0f;

            if (asker.skills != null)
                bonus += (asker.skills.GetSkill(SkillDefOf.Social).Level - 5) * 0.01f;

            bool foundUnownedBed = false;
            float bedBonus = 0f;

            if (asker.Map != null)
            {
                // Only beds without any owner count, and the best quality among them sets the
                // bonus, so more free beds do not add up.
                foreach (var bed in asker.Map.listerBuildings.AllBuildingsColonistOfClass<Building_Bed>())
                {
                    if (!bed.OwnersForReading.Any())
                    {
                        foundUnownedBed = true;
                        var comp = bed.TryGetComp<CompQuality>();
                        if (comp != null)
                        {
                            switch (comp.Quality)
                            {
                                case QualityCategory.Awful:
                                case QualityCategory.Poor:
                                    bedBonus = Mathf.Max(bedBonus, 0.02f);
                                    break;
                                case QualityCategory.Normal:
                                case QualityCategory.Good:
                                    bedBonus = Mathf.Max(bedBonus, 0.05f);
                                    break;
                                case QualityCategory.Excellent:
                                case QualityCategory.Masterwork:
                                case QualityCategory.Legendary:
                                    bedBonus = Mathf.Max(bedBonus, 0.10f);
                                    break;
                            }
                        }
                        else
                        {
                            // A free bed without a quality component counts like an Awful or Poor
                            // one.
                            bedBonus = Mathf.Max(bedBonus, 0.02f);
                        }
                    }
                }
            }

            // If the colony has no free bed, or the asker is not on a map, the result is a 0.05
            // penalty.
            if (foundUnownedBed)
                bonus += bedBonus;
            else
                bonus -= 0.05f;

            // Apply bonuses and penalties for specific traits
            foreach (var trait in asker.story?.traits?.allTraits ?? new List<Trait>())
            {
                switch (trait.def.defName)
                {
                    case "Beautiful": bonus += 0.07f; break;
                    case "Pretty": bonus += 0.03f; break;
                    case "Ugly": bonus -= 0.05f; break;
                    case "StaggeringlyUgly": bonus -= 0.10f; break;
                    case "CreepyBreathing": bonus -= 0.03f; break;
                    case "Kind": bonus += 0.02f; break;
                    case "AnnoyingVoice": bonus -= 0.02f; break;
                    case "TooSmart": bonus += 0.01f; break;
                }
            }

            return bonus;
        }
    }
}
