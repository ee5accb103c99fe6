/*
 * At game startup, patches Pawn.GetFloatMenuOptions with a Harmony postfix that adds an "Ask to
 * join the colony" entry when a player pawn's menu is built for another, non-colonist pawn.
 * Picking the entry orders the selected pawn to take the ATJ_AskToJoin job on that pawn. The
 * postfix reads the world component's asked set, which TryAskToJoin fills, so a pawn that has been
 * asked once never gets the entry again.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;
using RimWorld.Planet;

namespace AskToJoinMod
{
    [StaticConstructorOnStartup]
    public static class AskToJoinInitializer
    {
        static AskToJoinInitializer()
        {
            var harmony = new Harmony("Peltario.AskToJoin");
            var method = AccessTools.Method(typeof(Pawn), nameof(Pawn.GetFloatMenuOptions));
            var postfix = new HarmonyMethod(typeof(AskToJoinInitializer), nameof(AddAskToJoinOption_Postfix));
            harmony.Patch(method, postfix: postfix);
        }

        /// <summary>
        /// Postfix for Pawn.GetFloatMenuOptions to add the "Ask to join" float menu option.
        /// </summary>
        private static void AddAskToJoinOption_Postfix(ref IEnumerable<FloatMenuOption> __result, Pawn __instance, Pawn selPawn)
        {
            Pawn targetPawn = __instance;
            // __instance is the pawn the menu is opened on and selPawn is the selected pawn. Only
            // player-faction pawns with an interactions tracker can ask.
            if (selPawn == null || selPawn.Faction != Faction.OfPlayer || selPawn.interactions == null)
                return;

            // Skip if targetPawn == selPawn (can't ask yourself)
            if (targetPawn == null || targetPawn == selPawn)
                return;
            // Only allow if targetPawn is not already a colonist
            if (targetPawn.Faction == Faction.OfPlayer)
                return;

            // This is the same set that TryAskToJoin fills through MarkAsAsked, so the entry
            // disappears after the first attempt, whether it succeeded or not.
            var worldComp = Find.World.GetComponent<AskToJoin_WorldComponent>();
            if (worldComp.HasBeenAsked(targetPawn)) // Only ask once per pawn
                return;

            // The usual restrictions stay, plus some new ones!
            if (!targetPawn.IsPrisonerOfColony
                && targetPawn.kindDef != DefDatabase<PawnKindDef>.GetNamed("WildMan")
                && !GenHostility.HostileTo(targetPawn, selPawn)
                && !targetPawn.Downed
                && targetPawn.health.capacities.CapableOf(PawnCapacityDefOf.Talking)
                && !targetPawn.InAggroMentalState
                && !(targetPawn.trader != null && targetPawn.TraderKind != null) // No traders!
            )
            {
                // Every value here is read from selPawn's side, as the asker's opinion of and
                // relations to the target.
                int opinion = selPawn.relations.OpinionOf(targetPawn);
                bool hasBloodTie = selPawn.relations.FamilyByBlood.Contains(targetPawn);
                // Ex-lovers and ex-spouses count as a romantic tie just like current partners.
                bool hasDirectRomance = selPawn.relations.DirectRelations.Any(rel =>
                    rel.otherPawn == targetPawn &&
                    (rel.def == PawnRelationDefOf.Lover ||
                     rel.def == PawnRelationDefOf.Fiance ||
                     rel.def == PawnRelationDefOf.Spouse ||
                     rel.def == PawnRelationDefOf.ExLover ||
                     rel.def == PawnRelationDefOf.ExSpouse)
                );
                // Any blood tie or romantic tie passes whatever the opinion is; otherwise the
                // opinion must be above 20. For example, opinion 20 with no relation hides the
                // entry and 21 shows it.
                bool opinionOk = !hasBloodTie && !hasDirectRomance && opinion > 20;
                if (!(hasBloodTie || hasDirectRomance || opinionOk))
                    return;

                var askOption = new FloatMenuOption(
                    "Ask to join the colony",
                    () =>
                    {
                        // Runs only when the player picks the entry. The job targets the pawn the
                        // menu was opened on.
                        var job = JobMaker.MakeJob(ATJ_DefOf.ATJ_AskToJoin, targetPawn);
                        selPawn.jobs.TryTakeOrderedJob(job, JobTag.Misc);
                    });
                // ToList copies the existing options into a new list, the new entry is appended,
                // and that list replaces the patched result.
                var options = __result.ToList();
                options.Add(askOption);
                __result = options;
            }
        }
    }
}
