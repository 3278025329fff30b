/*
 * Ability effect that starts the caster's belly laugh for the duration set in its properties. Both
 * validity checks ignore the target and only ask whether the caster can receive a laugh, so a
 * tired, downed or dead caster cannot use it.
 */
using RimWorld;
using Verse;

namespace MoodChainReaction;

public class CompAbilityEffect_BellyLaugh : CompAbilityEffect
{
    public new CompProperties_AbilityBellyLaugh Props => (CompProperties_AbilityBellyLaugh)props;

    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        base.Apply(target, dest);
        BellyLaughUtility.StartBellyLaugh(parent.pawn, Props.durationTicks);
    }

    public override bool CanApplyOn(LocalTargetInfo target, LocalTargetInfo dest)
    {
        return BellyLaughUtility.CanReceiveBellyLaugh(parent.pawn);
    }

    public override bool Valid(LocalTargetInfo target, bool throwMessages = false)
    {
        return BellyLaughUtility.CanReceiveBellyLaugh(parent.pawn);
    }
}
