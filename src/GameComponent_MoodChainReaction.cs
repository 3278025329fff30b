/*
 * Every 120 game ticks, walks all spawned pawns on all maps and keeps each pawn's two belly-laugh
 * abilities in step with its traits. The same walk also attaches the hidden mood-chain hediff to
 * humanlike pawns. The trait defs are looked up by name once and cached in static fields. The
 * Joyous trait is only looked up while the Anomaly expansion is active, so without it the Joyous
 * ability is neither granted nor removed. The next scan tick is saved with the game.
 */
using System.Collections.Generic;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace MoodChainReaction;

public class GameComponent_MoodChainReaction : GameComponent
{
    private int nextTraitAbilityScanTick;

    private const int TraitAbilityScanIntervalTicks = 120;

    private static TraitDef _idiotTrait;

    private static TraitDef _joyousTrait;

    public GameComponent_MoodChainReaction(Game game)
    {
    }

    public override void GameComponentTick()
    {
        int ticksGame = Find.TickManager.TicksGame;
        // Example: a scan at tick 1000 sets the next scan to tick 1120, so ticks 1000 to 1119
        // return here.
        if (ticksGame < nextTraitAbilityScanTick)
        {
            return;
        }

        nextTraitAbilityScanTick = ticksGame + TraitAbilityScanIntervalTicks;
        SyncTraitAbilities();
    }

    private static void SyncTraitAbilities()
    {
        // A failed lookup leaves the field null, so the lookup is retried on every scan.
        if (_idiotTrait == null)
        {
            _idiotTrait = DefDatabase<TraitDef>.GetNamedSilentFail("MCR_Idiot");
        }

        if (_joyousTrait == null && ModsConfig.AnomalyActive)
        {
            _joyousTrait = DefDatabase<TraitDef>.GetNamedSilentFail("Joyous");
        }

        IReadOnlyList<Pawn> spawnedPawns = PawnsFinder.AllMaps_Spawned;
        int i = 0;
        while (i < spawnedPawns.Count)
        {
            Pawn pawn = spawnedPawns[i];
            // Pawns without a trait set or an ability tracker are skipped entirely, including the
            // hediff step.
            if (pawn?.story?.traits != null && pawn.abilities != null)
            {
                SyncAbility(pawn, _idiotTrait, MCRDefOf.MCR_BellyLaugh_Idiot);
                SyncAbility(pawn, _joyousTrait, MCRDefOf.MCR_BellyLaugh_Joyous);
                EnsureMoodChainHediff(pawn);
            }

            i++;
        }
    }

    private static void EnsureMoodChainHediff(Pawn pawn)
    {
        HediffDef watcherDef = MCRDefOf.MCR_MoodChainWatcher;
        // Non-humanlike pawns and pawns already carrying the watcher are skipped, so repeated
        // scans never add a second copy.
        if (watcherDef == null || pawn.health == null || (pawn.RaceProps == null || !pawn.RaceProps.Humanlike) || pawn.health.hediffSet.GetFirstHediffOfDef(watcherDef) != null)
        {
            return;
        }

        pawn.health.AddHediff(watcherDef);
    }

    private static void SyncAbility(Pawn pawn, TraitDef trait, AbilityDef ability)
    {
        if (trait == null || ability == null)
        {
            return;
        }

        // Grants the ability when the trait is present without it and removes it when the ability
        // is present without the trait. A null trait or ability def returns early, so an unloaded
        // def never strips abilities.
        bool hasTrait = pawn.story.traits.HasTrait(trait);
        bool hasAbility = pawn.abilities.GetAbility(ability) != null;
        if (hasTrait && !hasAbility)
        {
            pawn.abilities.GainAbility(ability);
        }
        else if (!hasTrait && hasAbility)
        {
            pawn.abilities.RemoveAbility(ability);
        }
    }

    public override void ExposeData()
    {
        base.ExposeData();
        // A save without this value loads as 0, so the first tick after loading scans at once.
        Scribe_Values.Look(ref nextTraitAbilityScanTick, "nextTraitAbilityScanTick", 0);
    }
}
