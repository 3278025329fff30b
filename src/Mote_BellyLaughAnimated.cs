/*
 * Attached mote that plays a frame animation instead of a single graphic. On first draw, frame
 * materials for its def are loaded into a shared static cache, and each draw picks a frame from
 * the mote's age. If the def has no extension or no frame textures load, it falls back to normal
 * attached-mote drawing.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace MoodChainReaction;

public class Mote_BellyLaughAnimated : MoteAttached
{
    /// <summary>
    /// Keyed by def and shared by every mote of that def, so each frame material is created once.
    /// </summary>
    private static readonly Dictionary<ThingDef, List<Material>> CachedFrameMatsByDef = new Dictionary<ThingDef, List<Material>>();

    private DefModExtension_MCRAnimatedMote extension;

    private void EnsureFramesLoaded()
    {
        if (extension == null)
        {
            extension = def.GetModExtension<DefModExtension_MCRAnimatedMote>();
        }

        if (extension == null || CachedFrameMatsByDef.ContainsKey(def))
        {
            return;
        }

        List<Material> list = new List<Material>();
        int step = Mathf.Max(1, extension.frameStep);
        // With the defaults 0 to 128 and step 2, this tries 65 indices: 0, 2, up to 128. The D2
        // format pads to two digits, so 4 becomes "04" while 128 stays "128". Missing textures are
        // skipped, so the list may be shorter.
        for (int i = extension.startFrameIndex; i <= extension.endFrameIndex; i += step)
        {
            Texture2D texture = ContentFinder<Texture2D>.Get(extension.framePathPrefix + i.ToString("D2"), false);
            if (texture != null)
            {
                Material material = new Material(ShaderDatabase.Transparent)
                {
                    mainTexture = texture,
                    color = Color.white
                };
                list.Add(material);
            }
        }

        CachedFrameMatsByDef[def] = list;
    }

    private Material CurrentFrameMaterial()
    {
        EnsureFramesLoaded();
        if (extension == null || !CachedFrameMatsByDef.TryGetValue(def, out var frames) || frames.Count == 0)
        {
            return null;
        }

        float duration = Mathf.Max(0.01f, extension.animationDurationSeconds);
        float progress = Mathf.Clamp01(AgeSecs / duration);
        // Example: with 65 frames and 3.2 seconds, an age of 1.6 seconds gives progress 0.5 and
        // frame floor(32.5) = 32. From 3.2 seconds on, the last frame holds.
        int frame = Mathf.Clamp(Mathf.FloorToInt(progress * frames.Count), 0, frames.Count - 1);
        return frames[frame];
    }

    protected override void DrawAt(Vector3 drawLoc, bool flip = false)
    {
        if (paused || Find.UIRoot.HideMotes)
        {
            return;
        }

        // Height comes from the def's altitude layer plus yOffset, and rotation is fixed at 0, so
        // frames are drawn upright.
        drawLoc.y = Altitudes.AltitudeFor(def.altitudeLayer) + yOffset;
        exactPosition = drawLoc;
        exactRotation = 0f;
        Material material = CurrentFrameMaterial();
        if (material == null)
        {
            base.DrawAt(drawLoc, flip);
        }
        else
        {
            Graphic_Mote.DrawMote(def.graphicData, material, def.graphicData.color, drawLoc, Rot4.North, def, this, 0);
        }
    }
}
