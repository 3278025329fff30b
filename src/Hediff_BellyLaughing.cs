/*
 * Hediff that runs a laughing fit. When added, it shows the overlay, plays the sound, forces the
 * laughing mental state and gives the starting thought. While ticking, it re-forces that state and
 * tries to spread the laugh every 60 ticks. When removed, it applies the end effects.
 */
using RimWorld;
using Verse;

namespace MoodChainReaction;

public class Hediff_BellyLaughing : HediffWithComps
{
    /// <summary>
    /// A value of -1 means no spread is scheduled yet; it is saved with the game.
    /// </summary>
    private int nextPropagationTick = -1;

    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Values.Look(ref nextPropagationTick, "nextPropagationTick", -1);
    }

    public override void PostAdd(DamageInfo? dinfo)
    {
        base.PostAdd(dinfo);
        nextPropagationTick = Find.TickManager.TicksGame + 60;
        BellyLaughUtility.SpawnAttachedLaughMote(pawn);
        BellyLaughUtility.PlayCategorySound(pawn);
        BellyLaughUtility.EnsureLaughMentalState(pawn);
        BellyLaughUtility.GiveStartThought(pawn);
    }

    public override void TickInterval(int delta)
    {
        base.TickInterval(delta);
        BellyLaughUtility.EnsureLaughMentalState(pawn);
        int ticksGame = Find.TickManager.TicksGame;
        // When nothing is scheduled, for example after loading a save without the value, this tick
        // only schedules a spread 60 ticks later.
        if (nextPropagationTick < 0)
        {
            nextPropagationTick = ticksGame + 60;
        }
        else if (ticksGame >= nextPropagationTick)
        {
            BellyLaughUtility.TryInfectNearby(pawn);
            nextPropagationTick = ticksGame + 60;
        }
    }

    public override void PostRemoved()
    {
        base.PostRemoved();
        BellyLaughUtility.GiveEndEffects(pawn);
    }
}
