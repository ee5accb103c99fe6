// Stand-in for the game's own assemblies (not the game): jobs, their drivers and toils, run one tick at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse.AI;

namespace Verse
{
    public struct LocalTargetInfo
    {
        public Thing Thing;
        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo { Thing = thing };
    }

    public class ReservationLayerDef : Def { }
}

namespace Verse.AI
{
    public enum TargetIndex { None, A }
    public enum PathEndMode { Touch }
    public enum JobTag { Misc }
    public enum ToilCompleteMode { Instant, Delay, PatherArrival }
    public enum RandomSocialMode { Normal, Off }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;
        public LocalTargetInfo GetTarget(TargetIndex index) => index == TargetIndex.A ? targetA : default;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job { def = def, targetA = targetA };
    }

    /// <summary>What fail conditions can be added to: a job driver, or one of its toils.</summary>
    public interface IJobEndable
    {
        Pawn GetActor();
        void AddFailCondition(Func<bool> condition);
    }

    public class Toil : IJobEndable
    {
        public Pawn actor;
        public Action initAction, tickAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
        public int defaultDuration;
        public RandomSocialMode socialMode = RandomSocialMode.Normal;
        internal readonly List<Func<bool>> failConditions = new List<Func<bool>>();

        public Pawn GetActor() => actor;
        public void AddFailCondition(Func<bool> condition) => failConditions.Add(condition);
    }

    public abstract class JobDriver : IJobEndable
    {
        public Pawn pawn;
        public Job job;
        public int curToilIndex = -1;
        readonly List<Func<bool>> failConditions = new List<Func<bool>>();
        List<Toil> toils;
        int ticksLeft;

        public abstract bool TryMakePreToilReservations(bool errorOnFailed);
        protected abstract IEnumerable<Toil> MakeNewToils();
        public Pawn GetActor() => pawn;
        public void AddFailCondition(Func<bool> condition) => failConditions.Add(condition);

        internal void Start()
        {
            toils = MakeNewToils().ToList();
            NextToil();
        }

        internal void Tick()
        {
            Toil toil = toils[curToilIndex];
            if (failConditions.Concat(toil.failConditions).Any(failed => failed()))
            {
                pawn.jobs.EndCurrentJob("failed");
                return;
            }
            toil.tickAction?.Invoke();
            // The stand-in pawn reaches its target on the first tick.
            if (toil.defaultCompleteMode == ToilCompleteMode.PatherArrival || --ticksLeft <= 0)
                NextToil();
        }

        void NextToil()
        {
            if (++curToilIndex == toils.Count)
            {
                pawn.jobs.EndCurrentJob("succeeded");
                return;
            }
            Toil toil = toils[curToilIndex];
            toil.actor = pawn;
            ticksLeft = toil.defaultDuration;
            toil.initAction?.Invoke();
            if (toil.defaultCompleteMode == ToilCompleteMode.Instant)
                NextToil();
        }
    }

    public class Pawn_JobTracker
    {
        readonly Pawn pawn;
        public Job curJob;
        public JobDriver curDriver;
        public Pawn_JobTracker(Pawn pawn) { this.pawn = pawn; }

        public bool TryTakeOrderedJob(Job job, JobTag tag)
        {
            if (curJob != null)
                EndCurrentJob("interrupted");
            curJob = job;
            curDriver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
            curDriver.pawn = pawn;
            curDriver.job = job;
            if (!curDriver.TryMakePreToilReservations(true))
            {
                EndCurrentJob("failed");
                return false;
            }
            curDriver.Start();
            return true;
        }

        internal void EndCurrentJob(string how)
        {
            Log.Message($"{pawn}: job {curJob.def} {how}.");
            pawn.Map?.reservations.RemoveAll(r => r.job == curJob);
            curJob = null;
            curDriver = null;
        }

        internal void Tick() => curDriver?.Tick();
    }

    public static class ReservationUtility
    {
        public static bool Reserve(this Pawn claimant, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool errorOnFailed = true)
        {
            var reservations = claimant.Map.reservations;
            if (reservations.Count(r => r.target == target.Thing && r.claimant != claimant) >= maxPawns)
            {
                if (errorOnFailed)
                    Log.Error($"{claimant} could not reserve {target.Thing}: other pawns hold it.");
                return false;
            }
            reservations.Add((target.Thing, claimant, job));
            return true;
        }
    }

    public static class ToilFailConditions
    {
        static Thing TargetOf(IJobEndable f, TargetIndex index) => f.GetActor().jobs.curJob.GetTarget(index).Thing;

        public static T FailOn<T>(this T f, Func<bool> condition) where T : IJobEndable
        {
            f.AddFailCondition(condition);
            return f;
        }

        /// <summary>
        /// Only a missing or despawned target fails here. The game also fails when the target is
        /// forbidden to the actor.
        /// </summary>
        public static T FailOnDespawnedNullOrForbidden<T>(this T f, TargetIndex index) where T : IJobEndable =>
            f.FailOn(() => TargetOf(f, index)?.Spawned != true);

        public static T FailOnAggroMentalState<T>(this T f, TargetIndex index) where T : IJobEndable =>
            f.FailOn(() => (TargetOf(f, index) as Pawn)?.InAggroMentalState == true);

        /// <summary>
        /// This counts any other pawn whose current job targets the same thing. The game checks
        /// physical interaction reservations instead.
        /// </summary>
        public static T FailOnSomeonePhysicallyInteracting<T>(this T f, TargetIndex index) where T : IJobEndable =>
            f.FailOn(() =>
            {
                Pawn actor = f.GetActor();
                Thing target = TargetOf(f, index);
                return actor.Map.pawns.Any(other => other != actor && other.jobs.curJob?.targetA.Thing == target);
            });
    }

    public static class Toils_Goto
    {
        /// <summary>
        /// The index and path end mode are ignored and no path is made. In the game this toil walks
        /// the actor to the target.
        /// </summary>
        public static Toil GotoThing(TargetIndex index, PathEndMode peMode) => new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
    }

    public static class Toils_General
    {
        /// <summary>
        /// Only the wait length is used. The game can also make the actor face the target and show
        /// a progress bar.
        /// </summary>
        public static Toil WaitWith(TargetIndex targetInd, int ticks, bool useProgressBar = false, bool maintainPosture = false, bool maintainSleep = false, TargetIndex face = TargetIndex.None) =>
            new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };
    }
}
