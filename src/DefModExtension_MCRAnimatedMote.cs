/*
 * Per-def settings for the animated mote: the texture path prefix, the inclusive range of frame
 * indices, the step between frames and the total playback time in seconds.
 */
using Verse;

namespace MoodChainReaction;

public class DefModExtension_MCRAnimatedMote : DefModExtension
{
    public int startFrameIndex;

    public string framePathPrefix = "Effects/BellyLaughFrames/frame_";

    public int endFrameIndex = 128;

    public int frameStep = 2;

    public float animationDurationSeconds = 3.2f;
}
