/*
 * Stand-in for the game's pawn finder: every pawn spawned on any map of the current game.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld.Planet;

public static class PawnsFinder
{
    public static List<Pawn> AllMaps_Spawned => Find.Maps.SelectMany(map => map.things.OfType<Pawn>()).ToList();
}
