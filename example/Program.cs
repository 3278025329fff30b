/*
 * Plays the host's part for the mod, as the game would: loads the mod folder through the
 * stand-in, starts a game, makes one map with a few pawns, runs ticks, casts the ability once,
 * saves and loads, and prints what each job did.
 */
using System;
using System.Linq;
using RimWorld;
using Verse;

// Runs the mod's code end to end through the stubs and prints numbered results, some numbers
// coming back when a stage is checked again later. Loading has to come first: it fills the def
// list, the keyed text and the type list that the Game constructor scans for GameComponent
// subclasses, and it binds the [DefOf] fields. The Game constructor also sets Current.Game, which
// Find and IsHashIntervalTick read. The local Spawn function captures map, so it can only be
// called after map is assigned. Every log message also lands in Log.Lines, which the last line
// counts for errors.
PlayDataLoader.LoadAllPlayData(PlayDataLoader.FindModFolder());
Console.WriteLine("1. Mod loaded; MCR_BellyLaughReason: " + "MCR_BellyLaughReason".Translate());
ModsConfig.AnomalyActive = ModsConfig.BiotechActive = Prefs.DevMode = true;
// The later Single call throws unless exactly one concrete GameComponent subclass was found here.
Game game = new Game();
Map map = new Map();
game.Maps.Add(map);
// Distances from Ann at (0, 0), by IntVec3.DistanceTo: Dog at (2, 2) about 2.83, Bob 3, Cid 5,
// Mech at (4, 4) about 5.66, Kid 6 and Psy 30.
Pawn ann = Spawn("Human", "Ann", 0, 0, 0.5f, "MCR_Idiot");
Pawn bob = Spawn("Human", "Bob", 3, 0, 0.8f, "Joyous");
Pawn cid = Spawn("Human", "Cid", 5, 0, 0.2f);
Pawn psy = Spawn("Human", "Psy", 30, 0, 0.8f, "Psychopath");
Pawn kid = Spawn("Human", "Kid", 0, 6, 0.5f);
kid.DevelopmentalStage = DevelopmentalStage.Child;
Pawn dog = Spawn("Dog", "Dog", 2, 2, 0.5f);
Pawn mech = Spawn("Mech", "Mech", 4, 4, 0.5f);
// These are base opinions, and OpinionOf adds the offsets of any social memories about the other
// pawn on top of them.
ann.relations.opinions[bob] = 60;
ann.relations.opinions[cid] = -60;
psy.relations.opinions[bob] = 60;

game.Tick(600);
Console.WriteLine("2. Abilities: " + string.Join(", ", map.mapPawns.AllHumanlikeSpawned.Select(p => p.LabelShortCap + "=" + Names(p.abilities.abilities.Select(a => a.def)))));
Console.WriteLine("3. Watcher: " + string.Join(", ", map.things.OfType<Pawn>().Select(p => p.LabelShortCap + "=" + p.health.hediffSet.hediffs.Count(h => h.def.defName == "MCR_MoodChainWatcher"))));
Console.WriteLine("4. Ann's memories: " + Memories(ann) + "; Psy's: " + Memories(psy));
Prefs.DevMode = false;

ann.drafter.Drafted = true;
ann.jobs.curJob = "Haul";
AbilityDef bellyLaugh = DefDatabase<AbilityDef>.GetNamed("MCR_BellyLaugh_Idiot");
// Ann is both target and dest through the implicit Thing conversion. Activate gives false and
// applies nothing if any effect comp refuses.
Console.WriteLine("5. Ann casts the belly laugh: " + ann.abilities.GetAbility(bellyLaugh).Activate(ann, ann));
Console.WriteLine($"6. Ann: {Names(ann.health.hediffSet.hediffs.Select(h => h.def))}; state {ann.MentalStateDef?.defName} ({ann.MentalState?.reason}); drafted {ann.drafter.Drafted}; job {ann.jobs.curJob ?? "none"}; memories {Memories(ann)}");
Console.WriteLine($"7. Ann's mental state {ann.MentalState?.GetType().Name}: social mode {ann.MentalState?.SocialModeMax()}");
// First throws if the cast spawned no mote on the map.
Mote mote = map.things.OfType<Mote>().First();
Console.Write($"8. Mote {mote.GetType().Name} at age {mote.AgeSecs:0.00}s: ");
mote.Draw();
game.Tick(60);
Console.WriteLine("6. Laughing after 60 ticks: " + string.Join(", ", map.things.OfType<Pawn>().Where(p => p.MentalStateDef != null).Select(p => p.LabelShortCap)));
Console.Write($"8. Mote at age {mote.AgeSecs:0.00}s: ");
mote.Draw();

GameComponent component = game.components.Single();
Hediff laugh = bob.health.hediffSet.hediffs.Single(h => h.def.defName == "MCR_BellyLaughingHediff");

// Fresh objects are made as the stubs make them: the component with its Game argument, and the
// hediff through HediffMaker so its comps exist. The saved XML is then loaded into them and saved
// again for comparison.
GameComponent loadedComponent = (GameComponent)Activator.CreateInstance(component.GetType(), game);
Hediff loadedLaugh = HediffMaker.MakeHediff(laugh.def, bob);
Scribe.Load(loadedComponent, Scribe.Save(component, "component"));
Scribe.Load(loadedLaugh, Scribe.Save(laugh, "hediff"));
Console.WriteLine("2/6. Loaded and saved again: " + Scribe.Save(loadedComponent, "component") + " " + Scribe.Save(loadedLaugh, "hediff"));

game.Tick(600);
Console.WriteLine($"6. After the laugh, Ann: {Names(ann.health.hediffSet.hediffs.Select(h => h.def))}; state {ann.MentalStateDef?.defName ?? "none"}; memories {Memories(ann)}");
Console.WriteLine("6. Tired Ann casts again: " + ann.abilities.GetAbility(bellyLaugh).Activate(ann, ann));
Console.WriteLine("9. Situational thoughts: Ann " + Names(ann.needs.mood.thoughts.ActiveSituationalThoughts) + ", Bob " + Names(bob.needs.mood.thoughts.ActiveSituationalThoughts));
ann.story.traits.allTraits.Clear();
game.Tick(120);
Console.WriteLine("2. Ann lost MCR_Idiot, abilities: " + Names(ann.abilities.abilities.Select(a => a.def)));
// Log.Error prefixes "Error: ", so this counts error lines only. Warnings start with "Warning".
Console.WriteLine("Errors logged: " + Log.Lines.Count(l => l.StartsWith("Error")));

Pawn Spawn(string race, string name, int x, int z, float mood, params string[] traits)
{
    // IsColonist is set for the Human race only, so Dog and Mech are not colonists.
    Pawn pawn = new Pawn(DefDatabase<ThingDef>.GetNamed(race), name) { IsColonist = race == "Human" };
    pawn.needs.mood.CurLevelPercentage = mood;
    pawn.story.traits.allTraits.AddRange(traits.Select(DefDatabase<TraitDef>.GetNamed));
    map.Spawn(pawn, new IntVec3(x, z));
    return pawn;
}

string Names(System.Collections.Generic.IEnumerable<Def> defs) => "[" + string.Join(" ", defs.Select(d => d.defName)) + "]";

string Memories(Pawn pawn) => string.Join(" ", pawn.needs.mood.thoughts.memories.Memories.Select(m => m.def.defName + (m.otherPawn == null ? "" : "(" + m.otherPawn.LabelShortCap + ")")));
