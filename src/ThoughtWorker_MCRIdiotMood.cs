/*
 * Keeps a thought active exactly while the pawn has the MCR_Idiot trait. If that trait def is not
 * loaded, or the pawn has no trait set, the thought stays inactive.
 */
using RimWorld;
using Verse;

namespace MoodChainReaction
{
	public class ThoughtWorker_MCRIdiotMood : ThoughtWorker
	{
		protected override ThoughtState CurrentStateInternal(Pawn p)
		{
			TraitDef idiotTrait = DefDatabase<TraitDef>.GetNamedSilentFail("MCR_Idiot");
			if (idiotTrait == null || p?.story?.traits == null)
			{
				return ThoughtState.Inactive;
			}
			if (!p.story.traits.HasTrait(idiotTrait))
			{
				return ThoughtState.Inactive;
			}
			return ThoughtState.ActiveDefault;
		}
	}
}
