/*
 * A social mood memory that is discarded when the other pawn is gone or, unless permanent, once
 * its age passes its duration; its opinion offset is zero.
 */
using RimWorld;

namespace MoodChainReaction;

public class Thought_MCRMoodMemorySocial : Thought_MemorySocial
{
    public override bool ShouldDiscard
    {
        get
        {
            if (otherPawn == null)
            {
                return true;
            }

            if (!permanent)
            {
                return age > DurationTicks;
            }

            return false;
        }
    }

    public override float OpinionOffset()
    {
        return 0f;
    }
}
