/*
 * Holds static references to the add-on's thought, hediff, ability, mental state, effecter, sound
 * and mote defs, which the rest of the code reads by field. The DefOf attribute makes the game
 * fill each field with the loaded def whose defName matches the field name. A field whose def is
 * not loaded stays null, which is why several callers check these fields for null.
 */
using RimWorld;
using Verse;

namespace MoodChainReaction;

[DefOf]
public static class MCRDefOf
{
    public static ThoughtDef MCR_MyFriendIsHappy;

    public static ThoughtDef MCR_MyGoodFriendIsHappy;

    public static ThoughtDef MCR_ADislikableGuyIsHappy;

    public static ThoughtDef MCR_MyEnemyIsHappy;

    public static ThoughtDef MCR_MyFriendIsSad;

    public static ThoughtDef MCR_MyGoodFriendIsSad;

    public static ThoughtDef MCR_ADislikableGuyIsSad;

    public static ThoughtDef MCR_MyEnemyIsSad;

    public static ThoughtDef MCR_CannotHelpLaughing;

    public static ThoughtDef MCR_LaughedSoHard;

    public static HediffDef MCR_BellyLaughingHediff;

    public static HediffDef MCR_TiredFromLaughing;

    public static HediffDef MCR_MoodChainWatcher;

    public static AbilityDef MCR_BellyLaugh_Idiot;

    public static AbilityDef MCR_BellyLaugh_Joyous;

    public static MentalStateDef MCR_BellyLaughing;

    public static EffecterDef MCR_BellyLaughEffecter_Animal;

    public static EffecterDef MCR_BellyLaughEffecter_Entity;

    public static EffecterDef MCR_BellyLaughEffecter_Kid;

    public static EffecterDef MCR_BellyLaughEffecter_Mech;

    public static EffecterDef MCR_BellyLaughEffecter_Default;

    public static SoundDef MCR_BellyLaugh_Animal;

    public static SoundDef MCR_BellyLaugh_Entity;

    public static SoundDef MCR_BellyLaugh_Kid;

    public static SoundDef MCR_BellyLaugh_Mech;

    public static SoundDef MCR_BellyLaugh_Default;

    public static ThingDef Mote_MCR_BellyLaughAnimated;

    static MCRDefOf()
    {
        // Registers the class with the DefOf system so that reading a field before the game has
        // bound these classes is reported instead of passing unnoticed.
        DefOfHelper.EnsureInitializedInCtor(typeof(MCRDefOf));
    }
}
