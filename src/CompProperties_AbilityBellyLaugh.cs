/*
 * Ability comp properties with a default laugh of 600 ticks, which XML can override, and
 * CompAbilityEffect_BellyLaugh bound as the effect class.
 */
using RimWorld;

namespace MoodChainReaction;

public class CompProperties_AbilityBellyLaugh : CompProperties_AbilityEffect
{
    public int durationTicks;

    public CompProperties_AbilityBellyLaugh()
    {
        durationTicks = 600;
        compClass = typeof(CompAbilityEffect_BellyLaugh);
    }
}
