/*
 * Stand-in for the game's things: pawns with their health and trackers, hediffs and their comps,
 * and motes. Each tick a pawn ticks its hediffs (removing those that disappear), its mental state
 * and its memories; a mote ages. Drawing a mote reports what was drawn to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse;

public class Thing
{
    private static int nextIdNumber;

    public ThingDef def;

    public int thingIDNumber = nextIdNumber++;

    public string LabelShortCap;

    public Map Map;

    public IntVec3 Position;

    public bool Spawned => Map != null;

    public Map MapHeld => Map;

    public IntVec3 PositionHeld => Position;

    public virtual Vector3 DrawPos => new Vector3(Position.x, 0f, Position.z);

    /// <summary>
    /// The game adds a hash offset of the ID rather than the raw ID. Here interval ticks fall where
    /// TicksGame plus ID is a multiple, so ID 3 with interval 60 fires at tick 57.
    /// </summary>
    public bool IsHashIntervalTick(int interval) => (Find.TickManager.TicksGame + thingIDNumber) % interval == 0;

    public virtual void Tick()
    {
    }
}

public enum DevelopmentalStage
{
    Baby,
    Child,
    Adult
}

public static class DevelopmentalStageExtensions
{
    public static bool Child(this DevelopmentalStage stage) => stage == DevelopmentalStage.Child;
}

public class Pawn : Thing
{
    public readonly Pawn_HealthTracker health;

    public readonly Pawn_MindState mindState;

    public readonly Pawn_DraftController drafter = new Pawn_DraftController();

    public readonly Pawn_JobTracker jobs = new Pawn_JobTracker();

    public readonly Pawn_NeedsTracker needs = new Pawn_NeedsTracker();

    public readonly Pawn_StoryTracker story = new Pawn_StoryTracker();

    public readonly Pawn_AbilityTracker abilities;

    public readonly Pawn_RelationsTracker relations;

    public DevelopmentalStage DevelopmentalStage = DevelopmentalStage.Adult;

    public bool Dead, Downed, Deathresting, IsColonist;

    public Pawn(ThingDef race, string name)
    {
        def = race;
        LabelShortCap = name;
        health = new Pawn_HealthTracker(this);
        mindState = new Pawn_MindState(this);
        needs.mood = new Need_Mood(this);
        abilities = new Pawn_AbilityTracker(this);
        relations = new Pawn_RelationsTracker(this);
    }

    public RaceProperties RaceProps => def.race;

    public MentalState MentalState => mindState.mentalStateHandler.CurState;

    public MentalStateDef MentalStateDef => MentalState?.def;

    public bool IsColonistPlayerControlled => Spawned && IsColonist;

    /// <summary>
    /// Unlike the game's pawn tick, only hediffs, the mental state and memories advance here, while
    /// needs, jobs and the rest stay still.
    /// </summary>
    public override void Tick()
    {
        health.HealthTick();
        MentalState?.MentalStateTick(1);
        needs.mood.thoughts.memories.MemoriesTick();
    }
}

public class Pawn_HealthTracker
{
    private readonly Pawn pawn;

    public readonly HediffSet hediffSet = new HediffSet();

    public Pawn_HealthTracker(Pawn pawn) => this.pawn = pawn;

    public void AddHediff(HediffDef def) => AddHediff(HediffMaker.MakeHediff(def, pawn));

    public void AddHediff(Hediff hediff)
    {
        hediffSet.hediffs.Add(hediff);
        hediff.PostAdd(null);
    }

    public void RemoveHediff(Hediff hediff)
    {
        hediffSet.hediffs.Remove(hediff);
        hediff.PostRemoved();
    }

    internal void HealthTick()
    {
        foreach (Hediff hediff in hediffSet.hediffs.ToList())
        {
            hediff.Tick();
            hediff.TickInterval(1);
            if (hediff.ShouldRemove)
            {
                RemoveHediff(hediff);
            }
        }
    }
}

public class HediffSet
{
    public readonly List<Hediff> hediffs = new List<Hediff>();

    public bool HasHediff(HediffDef def) => hediffs.Any(hediff => hediff.def == def);

    public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(hediff => hediff.def == def);
}

public static class HediffMaker
{
    public static Hediff MakeHediff(HediffDef def, Pawn pawn)
    {
        Hediff hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
        hediff.def = def;
        hediff.pawn = pawn;
        foreach (HediffCompProperties props in hediff is HediffWithComps ? def.comps : Enumerable.Empty<HediffCompProperties>())
        {
            HediffComp comp = (HediffComp)Activator.CreateInstance(props.compClass);
            comp.props = props;
            comp.CompPostMake();
            ((HediffWithComps)hediff).comps.Add(comp);
        }

        return hediff;
    }
}

public class Hediff : IExposable
{
    public HediffDef def;

    public Pawn pawn;

    public virtual bool Visible => true;

    public virtual bool ShouldRemove => false;

    public T TryGetComp<T>() where T : HediffComp => (this as HediffWithComps)?.comps.OfType<T>().FirstOrDefault();

    public virtual void Tick()
    {
    }

    public virtual void TickInterval(int delta)
    {
    }

    public virtual void PostAdd(DamageInfo? dinfo)
    {
    }

    public virtual void PostRemoved()
    {
    }

    public virtual void ExposeData()
    {
    }
}

public class HediffWithComps : Hediff
{
    public readonly List<HediffComp> comps = new List<HediffComp>();

    public override bool ShouldRemove => comps.Any(comp => comp.CompShouldRemove);

    public override void TickInterval(int delta) => comps.ForEach(comp => comp.CompPostTickInterval(delta));
}

public class HediffComp
{
    public HediffCompProperties props;

    public virtual bool CompShouldRemove => false;

    public virtual void CompPostMake()
    {
    }

    public virtual void CompPostTickInterval(int delta)
    {
    }
}

public class HediffComp_Disappears : HediffComp
{
    public int ticksToDisappear;

    public override bool CompShouldRemove => ticksToDisappear <= 0;

    public override void CompPostMake() => ticksToDisappear = ((HediffCompProperties_Disappears)props).disappearsAfterTicks;

    public override void CompPostTickInterval(int delta) => ticksToDisappear -= delta;
}

public class Mote : Thing
{
    public int ageTicks;

    public float yOffset;

    public Vector3 exactPosition;

    public float exactRotation;

    protected bool paused => Find.TickManager.Paused;

    public float AgeSecs => ageTicks / 60f;

    /// <summary>
    /// The mote only ages. Unlike the game, it is never destroyed when its lifespan runs out, so it
    /// stays on the map.
    /// </summary>
    public override void Tick() => ageTicks++;

    public void Draw() => DrawAt(DrawPos);

    protected virtual void DrawAt(Vector3 drawLoc, bool flip = false) => Log.Message($"Drew {def.defName} graphic {def.graphicData.texPath}");
}

public class MoteAttached : Mote
{
    public Thing link1;

    public override Vector3 DrawPos => link1.DrawPos;
}

public static class ShaderDatabase
{
    public static readonly Shader Transparent = new Shader { name = "Transparent" };
}

public static class Graphic_Mote
{
    public static void DrawMote(GraphicData data, Material material, Color color, Vector3 drawPos, Rot4 rotation, ThingDef def, Thing thing, int layer) =>
        Log.Message($"Drew {def.defName} frame {material.mainTexture.name}");
}
