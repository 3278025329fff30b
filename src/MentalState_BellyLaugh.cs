/*
 * Laughing mental state at maximum social activity that ends itself once the laughing hediff is
 * gone, so it cannot outlast the hediff.
 */
using RimWorld;
using Verse.AI;

namespace MoodChainReaction;

public class MentalState_BellyLaugh : MentalState
{
    public override RandomSocialMode SocialModeMax()
    {
        return RandomSocialMode.SuperActive;
    }

    public override void MentalStateTick(int delta)
    {
        base.MentalStateTick(delta);
        if (!pawn.health.hediffSet.HasHediff(MCRDefOf.MCR_BellyLaughingHediff))
        {
            RecoverFromState();
        }
    }
}
