/*
 * Stand-in for the game's Verse.AI: the mind state with its mental state handler and breaker,
 * mental states made from their def's stateClass, and the job tracker.
 */
using System;
using RimWorld;

namespace Verse.AI;

public class Pawn_MindState
{
    public readonly MentalStateHandler mentalStateHandler;

    public readonly MentalBreaker mentalBreaker = new MentalBreaker();

    public Pawn_MindState(Pawn pawn) => mentalStateHandler = new MentalStateHandler(pawn);
}

public class MentalBreaker
{
    public float BreakThresholdMinor = 0.35f;
}

public class MentalStateHandler
{
    private readonly Pawn pawn;

    public MentalState CurState;

    public MentalStateHandler(Pawn pawn) => this.pawn = pawn;

    /// <summary>
    /// Unlike the game, nothing checks whether the pawn is spawned or downed, or whether the def's
    /// worker allows the state, and forceWake is ignored.
    /// </summary>
    public bool TryStartMentalState(MentalStateDef stateDef, string reason = null, bool forced = false, bool forceWake = false)
    {
        if (CurState != null && !forced)
        {
            return false;
        }

        CurState = (MentalState)Activator.CreateInstance(stateDef.stateClass);
        CurState.def = stateDef;
        CurState.pawn = pawn;
        CurState.reason = reason;
        return true;
    }
}

public class MentalState
{
    public MentalStateDef def;

    public Pawn pawn;

    public string reason;

    public virtual RandomSocialMode SocialModeMax() => RandomSocialMode.Normal;

    public virtual void MentalStateTick(int delta)
    {
    }

    public void RecoverFromState() => pawn.mindState.mentalStateHandler.CurState = null;
}

public enum JobCondition
{
    InterruptForced
}

public class Pawn_JobTracker
{
    public string curJob;

    public void EndCurrentJob(JobCondition condition) => curJob = null;

    public void StopAll() => curJob = null;
}
