/*
 * Stand-in for the game's sound playing: a one-shot sound is reported to the log, with the cell
 * it played at, instead of being heard.
 */
namespace Verse.Sound;

public struct SoundInfo
{
    public TargetInfo Maker;

    public static SoundInfo InMap(TargetInfo maker) => new SoundInfo { Maker = maker };
}

public static class SoundStarter
{
    public static void PlayOneShot(this SoundDef soundDef, SoundInfo info) => Log.Message($"Played {soundDef.defName} at {info.Maker.Cell}");
}
