using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;

namespace AskToJoinMod
{
    /// <summary>
    /// Walks to the target, faces it for the talk time, then runs a single ask attempt.
    /// </summary>
    public class JobDriver_AskToJoin : JobDriver
    {
        // Ticks the asker will spend "chatting" before asking (180 = 3 seconds, tweak as you like)
        private const int TalkDurationTicks = 180;

        private Pawn Initiator => pawn;
        private Pawn TargetPawn => job?.targetA.Thing as Pawn;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            if (pawn == null || job?.targetA.Thing == null)
            {
                Log.Warning("[ATJ] TryMakePreToilReservations aborted: pawn or target is null.");
                return false;
            }
            Log.Message("[ATJ] Reservation attempt: pawn=" + pawn.LabelShort + " target=" + (TargetPawn?.LabelShort ?? "null"));
            // Reserves the target for one pawn, so two colonists cannot ask the same pawn at once.
            return pawn.Reserve(job.targetA, job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            Log.Message("[ATJ] Starting MakeNewToils for AskToJoin.");

            // 1. Fail if target is gone/unavailable
            this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
            // These fail conditions are checked throughout every toil, not only at the start.
            this.FailOn(() => TargetPawn == null || TargetPawn.Dead || TargetPawn.Downed);
            this.FailOnAggroMentalState(TargetIndex.A);
            this.FailOn(() => Initiator == TargetPawn); // never ask yourself

            // 2. Go to target
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch)
                .FailOnSomeonePhysicallyInteracting(TargetIndex.A)
                .WithLog("[ATJ] Moving to target pawn.");

            // 3. "Talk" for a short time (simulates chatting and enforces a social interaction window)
            var wait = Toils_General.WaitWith(TargetIndex.A, TalkDurationTicks, true, true, false, TargetIndex.None);
            // Turns the asker to face the target on every tick of the wait.
            wait.tickAction = delegate
            {
                if (TargetPawn != null)
                    pawn.rotationTracker.FaceTarget(TargetPawn);
            };
            // Keeps the asker from starting random social interactions during the talk.
            wait.socialMode = RandomSocialMode.Off;
            yield return wait.WithLog("[ATJ] Waiting and facing target pawn.");

            // 4. When finished, run the ask logic
            yield return new Toil
            {
                initAction = delegate
                {
                    Log.Message($"[ATJ] Initiating AskToJoin on {TargetPawn?.LabelShort ?? "null"} by {Initiator?.LabelShort ?? "null"}");

                    try
                    {
                        // Only reached after the full wait. A job that fails earlier ends without
                        // spending the ask.
                        AskToJoinUtility.TryAskToJoin(Initiator, TargetPawn);
                    }
                    catch (System.Exception e)
                    {
                        Log.Error("[ATJ] Exception in final AskToJoin call: " + e);
                    }
                },
                defaultCompleteMode = ToilCompleteMode.Instant
            }.WithLog("[ATJ] Executing final join attempt.");
        }
    }

    // This helper lets you start logging for each toil block, so you can trace
    // exactly where the process might be stalling or failing.
    public static class ToilExtensions
    {
        /// <summary>
        /// The message is logged first, and then the toil's existing init action still runs.
        /// </summary>
        public static Toil WithLog(this Toil toil, string message)
        {
            var origInit = toil.initAction;
            toil.initAction = () =>
            {
                Log.Message(message);
                origInit?.Invoke();
            };
            return toil;
        }
    }
}
