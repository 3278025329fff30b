/*
 * Helpers called by the laughing hediff, the ability and the mental state. StartBellyLaugh adds or
 * extends the laughing hediff. That hediff then calls the sound, overlay, mental-state and thought
 * helpers when it is added, TryInfectNearby and EnsureLaughMentalState while it ticks, and
 * GiveEndEffects when it is removed. The tired hediff added at the end makes CanReceiveBellyLaugh
 * return false while it is present, which blocks both new laughs and the ability.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace MoodChainReaction;

public static class BellyLaughUtility
{
    private const float InfectRadius = 7f;

    /// <summary>
    /// Passes only a living pawn with health that is not downed or deathresting, has a mental state
    /// handler and lacks the tired hediff. Race is not checked here.
    /// </summary>
    public static bool CanReceiveBellyLaugh(Pawn pawn)
    {
        if (pawn == null || pawn.Dead || pawn.health == null)
        {
            return false;
        }

        if (pawn.Downed || pawn.Deathresting)
        {
            return false;
        }

        if (pawn.health.hediffSet.HasHediff(MCRDefOf.MCR_TiredFromLaughing))
        {
            return false;
        }

        if (pawn.mindState?.mentalStateHandler == null)
        {
            return false;
        }


        return true;
    }

    public static void StartBellyLaugh(Pawn pawn, int durationTicks)
    {
        if (!CanReceiveBellyLaugh(pawn))
        {
            return;
        }

        // A new hediff takes its duration from the Disappears comp when its def has one; otherwise
        // the def's own settings decide.
        Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(MCRDefOf.MCR_BellyLaughingHediff);
        if (existing == null)
        {
            Hediff hediff = HediffMaker.MakeHediff(MCRDefOf.MCR_BellyLaughingHediff, pawn);
            HediffComp_Disappears disappears = hediff.TryGetComp<HediffComp_Disappears>();
            if (disappears != null)
            {
                disappears.ticksToDisappear = durationTicks;
            }

            pawn.health.AddHediff(hediff);
            return;
        }

        HediffComp_Disappears existingDisappears = existing.TryGetComp<HediffComp_Disappears>();
        if (existingDisappears != null)
        {
            // An existing laugh is only lengthened. Example: with 200 ticks left, a 600-tick call
            // sets 600; with 900 left, it stays at 900.
            existingDisappears.ticksToDisappear = Mathf.Max(existingDisappears.ticksToDisappear, durationTicks);
        }
    }

    public static void TryInfectNearby(Pawn sourcePawn)
    {
        // Held position and map are used, so a carried pawn spreads from its carrier's cell.
        if (sourcePawn?.MapHeld == null)
        {
            return;
        }

        // Collects distinct things within 7 cells, including the centre cell, then keeps only
        // pawns other than the source.
        foreach (Pawn nearbyPawn in from thing in GenRadial.RadialDistinctThingsAround(sourcePawn.PositionHeld, sourcePawn.MapHeld, InfectRadius, useCenter: true)
            select thing as Pawn into otherPawn
            where otherPawn != null && otherPawn != sourcePawn
            select otherPawn)
        {
            if (CanReceiveBellyLaugh(nearbyPawn))
            {
                // Pawns already laughing are skipped, so spreading never extends an existing
                // laugh; each new laugh lasts 600 ticks.
                if (!nearbyPawn.health.hediffSet.HasHediff(MCRDefOf.MCR_BellyLaughingHediff))
                {
                    StartBellyLaugh(nearbyPawn, 600);
                }
            }
        }
    }

    public static void EnsureLaughMentalState(Pawn pawn)
    {
        if (pawn?.mindState?.mentalStateHandler == null)
        {
            return;
        }

        // A dead, downed or deathresting pawn is taken out of the laughing state instead of being
        // put into it.
        if (pawn.Dead || pawn.Downed || pawn.Deathresting)
        {
            if (pawn.MentalStateDef == MCRDefOf.MCR_BellyLaughing)
            {
                pawn.MentalState?.RecoverFromState();
            }
        }
        else if (pawn.MentalStateDef != MCRDefOf.MCR_BellyLaughing)
        {
            // Undrafts the pawn and stops its jobs before forcing the state, so the laugh replaces
            // current work. forceWake also wakes a sleeping pawn.
            if (pawn.drafter != null && pawn.drafter.Drafted)
            {
                pawn.drafter.Drafted = false;
            }

            pawn.jobs?.EndCurrentJob(JobCondition.InterruptForced);
            pawn.jobs?.StopAll();
            pawn.mindState.mentalStateHandler.TryStartMentalState(MCRDefOf.MCR_BellyLaughing, "MCR_BellyLaughReason".Translate(), forced: true, forceWake: true);
        }
    }

    public static void GiveStartThought(Pawn pawn)
    {
        if (pawn?.needs?.mood != null)
        {
            pawn.needs.mood.thoughts.memories.TryGainMemory(MCRDefOf.MCR_CannotHelpLaughing);
        }
    }

    public static void PlayCategorySound(Pawn pawn)
    {
        if (pawn?.MapHeld == null)
        {
            return;
        }

        // Categories are checked in order: animal, then Anomaly entity, then Biotech child, then
        // mechanoid. The first match wins, and the default sound is used otherwise.
        SoundDef soundDef = MCRDefOf.MCR_BellyLaugh_Default;
        if (pawn.RaceProps.Animal)
        {
            soundDef = MCRDefOf.MCR_BellyLaugh_Animal;
        }
        else if (ModsConfig.AnomalyActive && pawn.RaceProps.IsAnomalyEntity)
        {
            soundDef = MCRDefOf.MCR_BellyLaugh_Entity;
        }
        else if (ModsConfig.BiotechActive && pawn.DevelopmentalStage.Child())
        {
            soundDef = MCRDefOf.MCR_BellyLaugh_Kid;
        }
        else if (pawn.RaceProps.IsMechanoid)
        {
            soundDef = MCRDefOf.MCR_BellyLaugh_Mech;
        }


        // A sound def that failed to load leaves this null, and playback is skipped.
        if (soundDef != null)
        {
            soundDef.PlayOneShot(SoundInfo.InMap(new TargetInfo(pawn.PositionHeld, pawn.MapHeld)));
        }
    }

    public static void SpawnAttachedLaughMote(Pawn pawn)
    {
        if (pawn?.MapHeld == null || MCRDefOf.Mote_MCR_BellyLaughAnimated == null)
        {
            return;
        }

        // Attaches the overlay with no offset at scale 1.
        MoteMaker.MakeAttachedOverlay(pawn, MCRDefOf.Mote_MCR_BellyLaughAnimated, Vector3.zero, 1f, -1f);
    }

    /// <summary>
    /// Runs when the laughing hediff is removed. It gives the afterwards thought, adds the tired
    /// hediff only if it is absent, and ends the laughing state if the pawn is still in it.
    /// </summary>
    public static void GiveEndEffects(Pawn pawn)
    {
        if (pawn == null || pawn.health == null)
        {
            return;
        }

        if (pawn.needs?.mood != null)
        {
            pawn.needs.mood.thoughts.memories.TryGainMemory(MCRDefOf.MCR_LaughedSoHard);
        }

        if (!pawn.health.hediffSet.HasHediff(MCRDefOf.MCR_TiredFromLaughing))
        {
            pawn.health.AddHediff(HediffMaker.MakeHediff(MCRDefOf.MCR_TiredFromLaughing, pawn));
        }

        if (pawn.MentalStateDef == MCRDefOf.MCR_BellyLaughing)
        {
            pawn.MentalState?.RecoverFromState();
        }
    }
}
