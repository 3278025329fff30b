/*
 * Stand-in for the game's RimWorld layer: [DefOf], traits, thoughts (memories that age and are
 * discarded, situational thoughts from their workers), mood, opinions, the draft controller,
 * abilities cast through their comps, and attached motes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimWorld;

public class DefOf : Attribute
{
}

public static class DefOfHelper
{
    public static void EnsureInitializedInCtor(Type defOf)
    {
        if (!PlayDataLoader.bindingDefOfs)
        {
            Log.Warning(defOf.Name + " was used before its defs were bound.");
        }
    }
}

public class TraitDef : Def
{
}

[DefOf]
public static class TraitDefOf
{
    public static TraitDef Psychopath;
}

public class ThoughtDef : Def
{
    public Type thoughtClass = typeof(Thought_Memory);

    public Type workerClass;

    public float durationDays;

    public List<ThoughtStage> stages = new List<ThoughtStage>();

    private ThoughtWorker worker;

    public ThoughtWorker Worker => worker ??= workerClass == null ? null : (ThoughtWorker)Activator.CreateInstance(workerClass);
}

public class ThoughtStage
{
    public string label;

    public float baseMoodEffect, baseOpinionOffset;
}

public struct ThoughtState
{
    public bool Active;

    public static ThoughtState Inactive => default;

    public static ThoughtState ActiveDefault => new ThoughtState { Active = true };
}

public abstract class ThoughtWorker
{
    public ThoughtState CurrentState(Pawn p) => CurrentStateInternal(p);

    protected abstract ThoughtState CurrentStateInternal(Pawn p);
}

public class Thought_Memory
{
    public ThoughtDef def;

    public Pawn otherPawn;

    public int age;

    public bool permanent;

    public int DurationTicks => (int)(def.durationDays * 60000f);

    public virtual bool ShouldDiscard => age > DurationTicks;

    public Pawn OtherPawn() => otherPawn;
}

public class Thought_MemorySocial : Thought_Memory
{
    public virtual float OpinionOffset() => def.stages[0].baseOpinionOffset;
}

public class MemoryThoughtHandler
{
    public readonly List<Thought_Memory> Memories = new List<Thought_Memory>();

    /// <summary>
    /// Unlike the game, there is no check that the pawn can get this thought and no stack limit. A
    /// memory with the same def and other pawn is always renewed by resetting its age, never
    /// stacked.
    /// </summary>
    public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null)
    {
        Thought_Memory same = Memories.FirstOrDefault(memory => memory.def == def && memory.otherPawn == otherPawn);
        if (same != null)
        {
            same.age = 0;
            return;
        }

        Thought_Memory thought = (Thought_Memory)Activator.CreateInstance(def.thoughtClass);
        thought.def = def;
        thought.otherPawn = otherPawn;
        Memories.Add(thought);
    }

    internal void MemoriesTick()
    {
        Memories.ForEach(memory => memory.age++);
        Memories.RemoveAll(memory => memory.ShouldDiscard);
    }
}

public class ThoughtHandler
{
    private readonly Pawn pawn;

    public readonly MemoryThoughtHandler memories;

    public ThoughtHandler(Pawn pawn)
    {
        this.pawn = pawn;
        memories = new MemoryThoughtHandler();
    }

    public List<ThoughtDef> ActiveSituationalThoughts => DefDatabase<ThoughtDef>.AllDefs.Where(def => def.Worker?.CurrentState(pawn).Active ?? false).ToList();
}

public class Pawn_NeedsTracker
{
    public Need_Mood mood;
}

public class Need_Mood
{
    public float CurLevelPercentage = 0.5f;

    public readonly ThoughtHandler thoughts;

    public Need_Mood(Pawn pawn) => thoughts = new ThoughtHandler(pawn);
}

public class Pawn_StoryTracker
{
    public readonly TraitSet traits = new TraitSet();
}

public class TraitSet
{
    public readonly List<TraitDef> allTraits = new List<TraitDef>();

    public bool HasTrait(TraitDef def) => allTraits.Contains(def);
}

public class Pawn_RelationsTracker
{
    private readonly Pawn pawn;

    public readonly Dictionary<Pawn, int> opinions = new Dictionary<Pawn, int>();

    public Pawn_RelationsTracker(Pawn pawn) => this.pawn = pawn;

    public int OpinionOf(Pawn other) => (opinions.TryGetValue(other, out int opinion) ? opinion : 0)
        + (int)pawn.needs.mood.thoughts.memories.Memories.OfType<Thought_MemorySocial>().Where(memory => memory.otherPawn == other).Sum(memory => memory.OpinionOffset());
}

public class Pawn_DraftController
{
    public bool Drafted;
}

public enum RandomSocialMode
{
    Off,
    Normal,
    SuperActive
}

public class AbilityDef : Def
{
    public List<AbilityCompProperties> comps = new List<AbilityCompProperties>();
}

public class AbilityCompProperties
{
    public Type compClass;
}

public class CompProperties_AbilityEffect : AbilityCompProperties
{
}

public class AbilityComp
{
    public Ability parent;

    public AbilityCompProperties props;
}

public class CompAbilityEffect : AbilityComp
{
    public CompProperties_AbilityEffect Props => (CompProperties_AbilityEffect)props;

    public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
    }

    public virtual bool CanApplyOn(LocalTargetInfo target, LocalTargetInfo dest) => true;

    public virtual bool Valid(LocalTargetInfo target, bool throwMessages = false) => true;
}

public class Ability
{
    public readonly Pawn pawn;

    public readonly AbilityDef def;

    public readonly List<AbilityComp> comps = new List<AbilityComp>();

    public Ability(Pawn pawn, AbilityDef def)
    {
        this.pawn = pawn;
        this.def = def;
        foreach (AbilityCompProperties props in def.comps)
        {
            AbilityComp comp = (AbilityComp)Activator.CreateInstance(props.compClass);
            comp.parent = this;
            comp.props = props;
            comps.Add(comp);
        }
    }

    public bool Activate(LocalTargetInfo target, LocalTargetInfo dest)
    {
        List<CompAbilityEffect> effects = comps.OfType<CompAbilityEffect>().ToList();
        if (!effects.All(effect => effect.Valid(target) && effect.CanApplyOn(target, dest)))
        {
            return false;
        }

        effects.ForEach(effect => effect.Apply(target, dest));
        return true;
    }
}

public class Pawn_AbilityTracker
{
    private readonly Pawn pawn;

    public readonly List<Ability> abilities = new List<Ability>();

    public Pawn_AbilityTracker(Pawn pawn) => this.pawn = pawn;

    /// <summary>
    /// This stub adds a second Ability when the pawn already has one of this def, whereas the
    /// game's GainAbility adds none in that case.
    /// </summary>
    public void GainAbility(AbilityDef def) => abilities.Add(new Ability(pawn, def));

    public Ability GetAbility(AbilityDef def) => abilities.FirstOrDefault(ability => ability.def == def);

    public void RemoveAbility(AbilityDef def) => abilities.RemoveAll(ability => ability.def == def);
}

public static class MoteMaker
{
    /// <summary>
    /// offset, scale and solidTimeOverride are ignored here, whereas the game applies them to the
    /// mote. The mote is only linked to the thing and spawned at its cell.
    /// </summary>
    public static Mote MakeAttachedOverlay(Thing thing, ThingDef moteDef, Vector3 offset, float scale = 1f, float solidTimeOverride = -1f)
    {
        MoteAttached mote = (MoteAttached)Activator.CreateInstance(moteDef.thingClass);
        mote.def = moteDef;
        mote.link1 = thing;
        thing.MapHeld.Spawn(mote, thing.PositionHeld);
        return mote;
    }
}
