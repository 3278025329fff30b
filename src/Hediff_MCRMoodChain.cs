/*
 * A hidden hediff that every 600 ticks compares the owner with each other spawned humanlike pawn
 * on its map and may give the owner a social memory. The memory depends on the other pawn's mood
 * and the owner's opinion of that pawn. Psychopaths are skipped. The memory list is searched
 * before and after TryGainMemory only to classify the outcome for the dev-mode log. An exception
 * during a scan is logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace MoodChainReaction;

public class Hediff_MCRMoodChain : HediffWithComps
{
    private const int ScanInterval = 600;

    public override bool Visible => false;

    /// <summary>
    /// Logging is limited to player-controlled colonists while dev mode is on.
    /// </summary>
    private static bool ShouldLogFor(Pawn p)
    {
        return Prefs.DevMode && p != null && p.IsColonistPlayerControlled;
    }

    private static void DebugLog(Pawn p, string message)
    {
        if (ShouldLogFor(p))
        {
            Log.Message("[MCR][MoodChain] " + p.LabelShortCap + ": " + message);
        }
    }

    public override void Tick()
    {
        base.Tick();
        // IsHashIntervalTick offsets the 600-tick interval by each pawn's hash, so pawns do not
        // all scan on the same tick.
        if (pawn == null || !pawn.IsHashIntervalTick(ScanInterval))
        {
            return;
        }

        if (!pawn.Spawned || pawn.Dead || pawn.needs?.mood == null || pawn.Map == null)
        {
            DebugLog(pawn, "Skipping scan because pawn is unspawned/dead/has no mood/map.");
            return;
        }

        try
        {
            ScanAndGiveThoughts(pawn);
        }
        catch (Exception ex)
        {
            Log.Error($"[MCR][MoodChain] Exception while scanning for {pawn?.LabelShortCap}: {ex}");
        }
    }

    private static void ScanAndGiveThoughts(Pawn pawn)
    {
        if (pawn.story?.traits?.HasTrait(TraitDefOf.Psychopath) ?? false)
        {
            DebugLog(pawn, "Skipped because pawn is Psychopath.");
            return;
        }

        List<Pawn> allHumanlikeSpawned = pawn.Map.mapPawns.AllHumanlikeSpawned;
        DebugLog(pawn, string.Format("Starting scan. Candidates={0}, CurrentMood={1:0.00}", allHumanlikeSpawned.Count, pawn.needs.mood.CurLevelPercentage));
        int memoryCount = 0;
        for (int i = 0; i < allHumanlikeSpawned.Count; i++)
        {
            Pawn other = allHumanlikeSpawned[i];
            // Skips the owner, dead or unspawned pawns, and pawns with no mood or mental breaker.
            // The mental breaker is needed for the sad threshold below.
            if (other == pawn || other.Dead || !other.Spawned || other.needs?.mood == null || other.mindState?.mentalBreaker == null)
            {
                continue;
            }

            // A pawn without a relations tracker counts as opinion 0, which falls in the band that
            // gives no thought.
            int opinion = pawn.relations?.OpinionOf(other) ?? 0;
            float curLevelPercentage = other.needs.mood.CurLevelPercentage;
            // Example: a minor break threshold of 0.35 makes the other pawn count as sad at mood
            // 0.40 or lower.
            float sadThreshold = other.mindState.mentalBreaker.BreakThresholdMinor + 0.05f;
            bool isHappy = curLevelPercentage >= 0.65f;
            bool isSad = curLevelPercentage <= sadThreshold;
            ThoughtDef thoughtDef = null;
            // Happy is checked first, so a pawn that is both happy and sad counts as happy.
            // Opinion bands are 51 and up for a good friend, 10 to 50 for a friend, -51 and below
            // for an enemy, and -50 to -10 for a disliked pawn. Example: opinion 30 with mood 0.70
            // gives MyFriendIsHappy, while opinion 5 gives nothing.
            if (isHappy)
            {
                if (opinion >= 51)
                {
                    thoughtDef = MCRDefOf.MCR_MyGoodFriendIsHappy;
                }
                else if (opinion >= 10)
                {
                    thoughtDef = MCRDefOf.MCR_MyFriendIsHappy;
                }
                else if (opinion <= -51)
                {
                    thoughtDef = MCRDefOf.MCR_MyEnemyIsHappy;
                }
                else if (opinion <= -10)
                {
                    thoughtDef = MCRDefOf.MCR_ADislikableGuyIsHappy;
                }
            }
            else if (isSad)
            {
                if (opinion >= 51)
                {
                    thoughtDef = MCRDefOf.MCR_MyGoodFriendIsSad;
                }
                else if (opinion >= 10)
                {
                    thoughtDef = MCRDefOf.MCR_MyFriendIsSad;
                }
                else if (opinion <= -51)
                {
                    thoughtDef = MCRDefOf.MCR_MyEnemyIsSad;
                }
                else if (opinion <= -10)
                {
                    thoughtDef = MCRDefOf.MCR_ADislikableGuyIsSad;
                }
            }

            if (thoughtDef == null)
            {
                DebugLog(pawn, string.Format("Eval {0}: opinion={1}, mood={2:0.00}, happy={3}, sad={4}, thought=null", other.LabelShortCap, opinion, curLevelPercentage, isHappy, isSad));
                continue;
            }

            MemoryThoughtHandler memories = pawn.needs.mood.thoughts.memories;
            Thought_MemorySocial before = null;
            foreach (Thought_Memory memory in memories.Memories)
            {
                if (memory.def == thoughtDef && memory is Thought_MemorySocial thought_MemorySocial && thought_MemorySocial.OtherPawn() == other)
                {
                    before = thought_MemorySocial;
                    break;
                }
            }

            // An age of -1 marks that no matching memory existed before the call.
            float ageBefore = before?.age ?? (-1f);
            memories.TryGainMemory(thoughtDef, other);
            Thought_MemorySocial after = null;
            foreach (Thought_Memory memory2 in memories.Memories)
            {
                if (memory2.def == thoughtDef && memory2 is Thought_MemorySocial thought_MemorySocial && thought_MemorySocial.OtherPawn() == other)
                {
                    after = thought_MemorySocial;
                    break;
                }
            }

            // ADDED means the memory was absent before and present after. REFRESHED means it was
            // present both times and its age dropped. UNCHANGED means it was present after but its
            // age did not drop. REJECTED means it was absent after the call.
            string result = ((before == null && after != null) ? "ADDED" : ((before == null || after == null || !(after.age < ageBefore)) ? ((after != null) ? $"UNCHANGED(age {ageBefore:0.00}->{after.age:0.00})" : "REJECTED(not in list after)") : "REFRESHED"));
            // Counts every other pawn whose memory is present after the call, whether it was
            // added, refreshed or unchanged.
            if (after != null)
            {
                memoryCount++;
            }

            DebugLog(pawn, $"Eval {other.LabelShortCap}: opinion={opinion}, mood={curLevelPercentage:0.00}, happy={isHappy}, sad={isSad}, thought={thoughtDef.defName}, result={result}");
        }

        DebugLog(pawn, $"Scan finished. NewlyAddedMemories={memoryCount}");
    }
}
