/*
 * One test per job, through the mod's own classes as the stand-in host joins them, then the rules
 * those jobs rest on. The mod folder is loaded once; each test starts a new game.
 */
using System.Linq;
using MoodChainReaction;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MoodChainReaction.Tests;

public class JobTests
{
    /// <summary>
    /// Counts the "Error" lines logged while the mod folder loads. The static constructor fills it
    /// before any instance constructor clears Log.Lines, so Job1 can still check the load after
    /// earlier tests have run.
    /// </summary>
    private static readonly int LoadErrors;

    /// <summary>
    /// Each test gets a fresh map. Spawn places pawns on it, and the mote tests search its things.
    /// </summary>
    private readonly Map map;

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. It clears the log
    /// so assertions on Log.Lines see only this test's output. It also resets DevMode and the
    /// Anomaly and Biotech flags, which some tests switch on and which are static. That shared
    /// static state is why test parallelization is disabled for the assembly.
    /// </summary>
    public JobTests()
    {
        Log.Lines.Clear();
        Prefs.DevMode = ModsConfig.AnomalyActive = ModsConfig.BiotechActive = false;
        new Game().Maps.Add(map = new Map());
    }

    /// <summary>
    /// Runs once, before the first instance, so the mod is loaded a single time for all tests.
    /// </summary>
    static JobTests()
    {
        PlayDataLoader.LoadAllPlayData(PlayDataLoader.FindModFolder());
        LoadErrors = Log.Lines.Count(line => line.StartsWith("Error"));
    }

    /// <summary>
    /// The pawn's name is race plus x, and x is also its cell (x, 0). Pawns on different cells
    /// therefore get different names, and their distance in cells is the difference in x. Traits
    /// are looked up by defName.
    /// </summary>
    private Pawn Spawn(string race = "Human", int x = 0, float mood = 0.5f, params string[] traits)
    {
        Pawn pawn = new Pawn(DefDatabase<ThingDef>.GetNamed(race), race + x) { IsColonist = true };
        pawn.needs.mood.CurLevelPercentage = mood;
        pawn.story.traits.allTraits.AddRange(traits.Select(DefDatabase<TraitDef>.GetNamed));
        map.Spawn(pawn, new IntVec3(x, 0));
        return pawn;
    }

    private static bool Laughing(Pawn pawn) => pawn.health.hediffSet.HasHediff(MCRDefOf.MCR_BellyLaughingHediff);

    private static int LaughLeft(Pawn pawn) => pawn.health.hediffSet.GetFirstHediffOfDef(MCRDefOf.MCR_BellyLaughingHediff).TryGetComp<HediffComp_Disappears>().ticksToDisappear;

    private static string[] MemoryNames(Pawn pawn) => pawn.needs.mood.thoughts.memories.Memories.Select(m => m.def.defName).ToArray();

    [Fact]
    public void Job1_ModLoadsAndBindsEveryDef()
    {
        Assert.Equal(0, LoadErrors);
        Assert.All(typeof(MCRDefOf).GetFields(), field => Assert.NotNull(field.GetValue(null)));
        Assert.Equal(typeof(Hediff_BellyLaughing), MCRDefOf.MCR_BellyLaughingHediff.hediffClass);
        Assert.Equal(typeof(Hediff_MCRMoodChain), MCRDefOf.MCR_MoodChainWatcher.hediffClass);
        Assert.Equal(typeof(MentalState_BellyLaugh), MCRDefOf.MCR_BellyLaughing.stateClass);
        Assert.Equal(typeof(Thought_MCRMoodMemorySocial), MCRDefOf.MCR_MyEnemyIsSad.thoughtClass);
        Assert.Equal(typeof(Mote_BellyLaughAnimated), MCRDefOf.Mote_MCR_BellyLaughAnimated.thingClass);
        Assert.IsType<CompProperties_AbilityBellyLaugh>(MCRDefOf.MCR_BellyLaugh_Idiot.comps.Single());
        // A key that did not change when translated would mean the mod's language data did not
        // bind.
        Assert.NotEqual("MCR_BellyLaughReason", "MCR_BellyLaughReason".Translate());
    }

    [Fact]
    public void Job2_TraitAbilitiesFollowTraitsAndJoyousNeedsAnomaly()
    {
        Pawn idiot = Spawn(traits: "MCR_Idiot");
        Pawn joyous = Spawn(x: 1, traits: "Joyous");
        // The first tick grants the Idiot ability. The Joyous ability stays missing because
        // Anomaly is off.
        Current.Game.Tick();
        Assert.NotNull(idiot.abilities.GetAbility(MCRDefOf.MCR_BellyLaugh_Idiot));
        Assert.Null(joyous.abilities.GetAbility(MCRDefOf.MCR_BellyLaugh_Joyous));
        ModsConfig.AnomalyActive = true;
        // Anomaly is turned on after tick 1, and these 119 ticks reach tick 120 with still no
        // grant. The next tick, 121, grants it, so the trait check runs every 120 ticks.
        Current.Game.Tick(119);
        Assert.Null(joyous.abilities.GetAbility(MCRDefOf.MCR_BellyLaugh_Joyous));
        Current.Game.Tick();
        Assert.NotNull(joyous.abilities.GetAbility(MCRDefOf.MCR_BellyLaugh_Joyous));
        idiot.story.traits.allTraits.Clear();
        joyous.story.traits.allTraits.Clear();
        // These 120 ticks reach the next check at tick 241. With the traits cleared, that check
        // takes both abilities away.
        Current.Game.Tick(120);
        Assert.Empty(idiot.abilities.abilities);
        Assert.Empty(joyous.abilities.abilities);
    }

    [Fact]
    public void Job3_WatcherAddedOnceToHumanlikesOnly()
    {
        Pawn human = Spawn();
        Pawn dog = Spawn("Dog", 1);
        Pawn mech = Spawn("Mech", 2);
        // Ticks 1, 121 and 241 give several passes. Single shows that repeated passes do not add a
        // second watcher, and the dog and the mech never get one.
        Current.Game.Tick(241);
        Assert.Single(human.health.hediffSet.hediffs, h => h.def == MCRDefOf.MCR_MoodChainWatcher);
        Assert.Empty(dog.health.hediffSet.hediffs);
        Assert.Empty(mech.health.hediffSet.hediffs);
    }

    [Fact]
    public void Job4_MoodChainGivesSocialMemoriesAndLogs()
    {
        // DevMode makes the chain write its "result=" log lines.
        Prefs.DevMode = true;
        Pawn owner = Spawn();
        Pawn friend = Spawn(x: 1, mood: 0.7f);
        // An opinion of 30 with the friend's mood at 0.7 falls in the friend band and counts as
        // happy.
        owner.relations.opinions[friend] = 30;
        Current.Game.Tick(600);
        Thought_Memory memory = owner.needs.mood.thoughts.memories.Memories.Single();
        Assert.IsType<Thought_MCRMoodMemorySocial>(memory);
        Assert.Equal((MCRDefOf.MCR_MyFriendIsHappy, friend), (memory.def, memory.otherPawn));
        Assert.Contains(Log.Lines, line => line.Contains("result=ADDED"));
        // A second pass over the same pair refreshes the existing memory instead of adding a
        // second one.
        Current.Game.Tick(600);
        Assert.Contains(Log.Lines, line => line.Contains("result=REFRESHED"));
    }

    [Fact]
    public void MoodChainBandsPutHappyBeforeSadAndUseTheSadThreshold()
    {
        Pawn owner = Spawn();
        // Opinion bands by these cases: above 50 is good friend, 10 to 50 is friend, -9 to 9 gives
        // nothing, -10 to -50 is dislikable, and below -50 is enemy. A mood of 0.65 already counts
        // as happy. A mood of 0.4 counts as sad but 0.41 does not, since 0.41 with opinion 60
        // gives nothing.
        var cases = new (int opinion, float mood, ThoughtDef thought)[]
        {
            (51, 0.65f, MCRDefOf.MCR_MyGoodFriendIsHappy), (50, 0.7f, MCRDefOf.MCR_MyFriendIsHappy),
            (10, 0.4f, MCRDefOf.MCR_MyFriendIsSad), (9, 0.7f, null), (-9, 0.2f, null),
            (-10, 0.7f, MCRDefOf.MCR_ADislikableGuyIsHappy), (-50, 0.3f, MCRDefOf.MCR_ADislikableGuyIsSad),
            (-51, 0.9f, MCRDefOf.MCR_MyEnemyIsHappy), (-51, 0.1f, MCRDefOf.MCR_MyEnemyIsSad),
            (60, 0.2f, MCRDefOf.MCR_MyGoodFriendIsSad), (60, 0.41f, null),
        };
        // The other pawn for case i stands at x = i + 1, so each case has its own pawn.
        Pawn[] others = cases.Select((c, i) => Spawn(x: i + 1, mood: c.mood)).ToArray();
        for (int i = 0; i < cases.Length; i++)
        {
            owner.relations.opinions[others[i]] = cases[i].opinion;
        }

        Pawn both = Spawn(x: 20, mood: 0.7f);
        both.mindState.mentalBreaker.BreakThresholdMinor = 0.7f;
        owner.relations.opinions[both] = 60;
        Current.Game.Tick(600);
        var memories = owner.needs.mood.thoughts.memories.Memories;
        for (int i = 0; i < cases.Length; i++)
        {
            Assert.Equal(cases[i].thought, memories.SingleOrDefault(m => m.otherPawn == others[i])?.def);
        }

        Assert.Equal(MCRDefOf.MCR_MyGoodFriendIsHappy, memories.Single(m => m.otherPawn == both).def);
    }

    [Fact]
    public void MoodChainSkipsPsychopaths()
    {
        Pawn psychopath = Spawn(traits: "Psychopath");
        // An opinion of 80 toward a pawn at mood 0.9 would give a good-friend memory to anyone who
        // is not a psychopath.
        psychopath.relations.opinions[Spawn(x: 1, mood: 0.9f)] = 80;
        Current.Game.Tick(600);
        Assert.Empty(psychopath.needs.mood.thoughts.memories.Memories);
    }

    [Fact]
    public void MoodMemoryIsDiscardedWithoutOtherPawnOrPastItsDuration()
    {
        Pawn owner = Spawn();
        var memories = owner.needs.mood.thoughts.memories;
        memories.TryGainMemory(MCRDefOf.MCR_MyFriendIsHappy, Spawn(x: 1));
        memories.TryGainMemory(MCRDefOf.MCR_MyFriendIsSad, Spawn(x: 2));
        memories.TryGainMemory(MCRDefOf.MCR_MyEnemyIsSad, Spawn(x: 3));
        // The first memory loses its other pawn and the second reaches exactly its duration. A
        // single owner tick drops both and keeps only the enemy memory.
        memories.Memories[0].otherPawn = null;
        memories.Memories[1].age = memories.Memories[1].DurationTicks;
        owner.Tick();
        Assert.Equal(new[] { "MCR_MyEnemyIsSad" }, MemoryNames(owner));
    }

    [Fact]
    public void Job5_CastingStartsTheCastersLaugh()
    {
        Pawn idiot = Spawn(traits: "MCR_Idiot");
        Current.Game.Tick();
        Assert.True(idiot.abilities.GetAbility(MCRDefOf.MCR_BellyLaugh_Idiot).Activate(idiot, idiot));
        // Casting starts a 600-tick laugh on the caster.
        Assert.Equal(600, LaughLeft(idiot));
    }

    [Fact]
    public void TiredDownedOrDeadCasterCannotCast()
    {
        Pawn tired = Spawn(), downed = Spawn(x: 10), dead = Spawn(x: 20);
        tired.health.AddHediff(MCRDefOf.MCR_TiredFromLaughing);
        downed.Downed = true;
        dead.Dead = true;
        foreach (Pawn pawn in new[] { tired, downed, dead })
        {
            // The ability is granted directly, so the refusal comes from the caster's condition
            // and not from a missing ability.
            pawn.abilities.GainAbility(MCRDefOf.MCR_BellyLaugh_Idiot);
            Assert.False(pawn.abilities.GetAbility(MCRDefOf.MCR_BellyLaugh_Idiot).Activate(pawn, pawn));
            Assert.False(Laughing(pawn));
        }
    }

    [Fact]
    public void Job6_LaughingFitStartsAndEnds()
    {
        Pawn pawn = Spawn();
        // Drafting the pawn and giving it a job lets the test show that starting the laugh clears
        // both.
        pawn.drafter.Drafted = true;
        pawn.jobs.curJob = "Haul";
        BellyLaughUtility.StartBellyLaugh(pawn, 600);
        Assert.Single(map.things.OfType<Mote_BellyLaughAnimated>());
        // A human adult with no DLC flags gets the default sound, played at its cell (0, 0).
        Assert.Contains("Played MCR_BellyLaugh_Default at (0, 0)", Log.Lines);
        Assert.Equal(MCRDefOf.MCR_BellyLaughing, pawn.MentalStateDef);
        Assert.False(pawn.drafter.Drafted);
        Assert.Null(pawn.jobs.curJob);
        Assert.Contains("MCR_CannotHelpLaughing", MemoryNames(pawn));
        // 600 ticks run out the laugh. The end effects then add a memory and the tired hediff and
        // clear the mental state.
        Current.Game.Tick(600);
        Assert.False(Laughing(pawn));
        Assert.Contains("MCR_LaughedSoHard", MemoryNames(pawn));
        Assert.True(pawn.health.hediffSet.HasHediff(MCRDefOf.MCR_TiredFromLaughing));
        Assert.Null(pawn.MentalState);
    }

    [Fact]
    public void ALaughIsOnlyLengthened()
    {
        Pawn pawn = Spawn();
        BellyLaughUtility.StartBellyLaugh(pawn, 600);
        Current.Game.Tick(100);
        // After 100 ticks the laugh has 500 ticks left. A 300-tick start is shorter, so 500 stays.
        // A 900-tick start is longer and replaces it.
        BellyLaughUtility.StartBellyLaugh(pawn, 300);
        Assert.Equal(500, LaughLeft(pawn));
        BellyLaughUtility.StartBellyLaugh(pawn, 900);
        Assert.Equal(900, LaughLeft(pawn));
    }

    [Fact]
    public void SpreadReachesSevenCellsAndSkipsLaughingAndTiredPawns()
    {
        // From x = 0, the near pawn is 7 cells away and the far one is 8. The tired pawn is 3
        // cells away, so only the hediff keeps it out. The laughing pawn at -5 starts with 100
        // ticks.
        Pawn source = Spawn(), near = Spawn(x: 7), far = Spawn(x: 8), tired = Spawn(x: 3), laughing = Spawn(x: -5);
        tired.health.AddHediff(MCRDefOf.MCR_TiredFromLaughing);
        BellyLaughUtility.StartBellyLaugh(laughing, 100);
        BellyLaughUtility.StartBellyLaugh(source, 600);
        Current.Game.Tick(60);
        Assert.True(Laughing(near));
        Assert.False(Laughing(far));
        Assert.False(Laughing(tired));
        // After 60 ticks, 100 - 60 = 40 remain. The spread did not restart a pawn that was already
        // laughing.
        Assert.Equal(40, LaughLeft(laughing));
    }

    [Fact]
    public void EndEffectsGiveTheTiredHediffOnceAndEndTheState()
    {
        Pawn pawn = Spawn();
        BellyLaughUtility.StartBellyLaugh(pawn, 600);
        // The pawn is already tired before the end effects run, so the check below shows they do
        // not add a second tired hediff.
        pawn.health.AddHediff(MCRDefOf.MCR_TiredFromLaughing);
        BellyLaughUtility.GiveEndEffects(pawn);
        Assert.Single(pawn.health.hediffSet.hediffs, h => h.def == MCRDefOf.MCR_TiredFromLaughing);
        Assert.Null(pawn.MentalState);
    }

    [Fact]
    public void Job7_LaughStateIsSuperActiveAndEndsWithoutTheHediff()
    {
        Pawn pawn = Spawn();
        // The state is started without the laugh hediff. One tick ends it, which shows the state
        // depends on that hediff.
        pawn.mindState.mentalStateHandler.TryStartMentalState(MCRDefOf.MCR_BellyLaughing);
        Assert.Equal(RandomSocialMode.SuperActive, pawn.MentalState.SocialModeMax());
        pawn.Tick();
        Assert.Null(pawn.MentalState);
    }

    [Fact]
    public void Job8_MotePicksFramesByAgeAndHoldsTheLast()
    {
        BellyLaughUtility.StartBellyLaugh(Spawn(), 600);
        Mote mote = map.things.OfType<Mote>().Single();
        // The frame number is age × 2/3, capped at 128. For example, 96 gives 64, 180 gives 120
        // and 192 gives 128, and 1000 still holds frame 128.
        foreach ((int age, string frame) in new[] { (0, "00"), (96, "64"), (180, "120"), (192, "128"), (1000, "128") })
        {
            mote.ageTicks = age;
            mote.Draw();
            Assert.EndsWith("frame Effects/BellyLaughFrames/frame_" + frame, Log.Lines.Last());
        }

        // Clearing the log first means any draw line written while paused or with motes hidden
        // would show up below.
        Log.Lines.Clear();
        Find.TickManager.Paused = true;
        mote.Draw();
        Find.TickManager.Paused = false;
        Find.UIRoot.HideMotes = true;
        mote.Draw();
        Assert.Empty(Log.Lines);
    }

    [Fact]
    public void MoteWithoutExtensionOrFramesFallsBackToThePlainDraw()
    {
        Pawn pawn = Spawn();
        // A null extension and an extension whose frames cannot be found both fall back to the
        // def's plain graphic.
        foreach (var extension in new[] { null, new DefModExtension_MCRAnimatedMote { framePathPrefix = "Missing/frame_" } })
        {
            ThingDef def = new ThingDef { defName = "TestMote", thingClass = typeof(Mote_BellyLaughAnimated), graphicData = new GraphicData { texPath = "Plain" } };
            def.modExtensions = extension == null ? null : new() { extension };
            ((Mote)MoteMaker.MakeAttachedOverlay(pawn, def, default)).Draw();
            Assert.Equal("Drew TestMote graphic Plain", Log.Lines.Last());
        }
    }

    [Fact]
    public void Job9_IdiotMoodIsActiveExactlyWithTheTrait()
    {
        Assert.Contains("MCR_IdiotMood", Spawn(traits: "MCR_Idiot").needs.mood.thoughts.ActiveSituationalThoughts.Select(d => d.defName));
        Assert.Empty(Spawn(x: 1).needs.mood.thoughts.ActiveSituationalThoughts);
    }

    [Fact]
    public void Job10_LaughSoundFollowsTheKindInOrder()
    {
        // A dog gets the animal sound even with both DLC flags off.
        BellyLaughUtility.StartBellyLaugh(Spawn("Dog"), 600);
        Assert.Contains("Played MCR_BellyLaugh_Animal at (0, 0)", Log.Lines);
        Pawn entity = Spawn("Entity", 1), child = Spawn(x: 2), mechChild = Spawn("Mech", 3), dogChild = Spawn("Dog", 4);
        // Making the mech and the dog children tests the order of checks when a pawn is both a
        // child and another kind.
        child.DevelopmentalStage = mechChild.DevelopmentalStage = dogChild.DevelopmentalStage = DevelopmentalStage.Child;
        string Sound(Pawn pawn)
        {
            BellyLaughUtility.PlayCategorySound(pawn);
            // Log lines read "Played <sound> at <cell>", so word 1 is the sound's defName.
            return Log.Lines.Last().Split(' ')[1];
        }

        Assert.Equal(new[] { "MCR_BellyLaugh_Default", "MCR_BellyLaugh_Default", "MCR_BellyLaugh_Mech" }, new[] { Sound(entity), Sound(child), Sound(mechChild) });
        ModsConfig.AnomalyActive = ModsConfig.BiotechActive = true;
        // With both flags on, a child mech gets the kid sound, so the kid check comes before the
        // mech check. A child dog gets the animal sound, so the animal check comes before the kid
        // check.
        Assert.Equal(new[] { "MCR_BellyLaugh_Entity", "MCR_BellyLaugh_Kid", "MCR_BellyLaugh_Kid", "MCR_BellyLaugh_Animal" }, new[] { Sound(entity), Sound(child), Sound(mechChild), Sound(dogChild) });
    }

    [Fact]
    public void SaveAndLoadKeepBothSavedValues()
    {
        Pawn pawn = Spawn(traits: "MCR_Idiot");
        Current.Game.Tick();
        GameComponent component = Current.Game.components.Single();
        // After one tick the component saves "121", which matches the 120-tick spacing seen in
        // Job2.
        Assert.Equal("121", Scribe.Save(component, "c").Value);
        GameComponent loaded = new GameComponent_MoodChainReaction(Current.Game);
        Scribe.Load(loaded, Scribe.Save(component, "c"));
        Assert.Equal("121", Scribe.Save(loaded, "c").Value);
        // Loading an empty element leaves no saved value. The very next tick then runs the ability
        // check and restores the cleared ability.
        Scribe.Load(component, new System.Xml.Linq.XElement("c"));
        pawn.abilities.abilities.Clear();
        component.GameComponentTick();
        Assert.NotNull(pawn.abilities.GetAbility(MCRDefOf.MCR_BellyLaugh_Idiot));

        BellyLaughUtility.StartBellyLaugh(pawn, 600);
        Hediff laugh = pawn.health.hediffSet.GetFirstHediffOfDef(MCRDefOf.MCR_BellyLaughingHediff);
        Hediff loadedLaugh = HediffMaker.MakeHediff(laugh.def, pawn);
        Scribe.Load(loadedLaugh, Scribe.Save(laugh, "h"));
        // The laugh hediff's saved value survives a save and load.
        Assert.Equal("61", Scribe.Save(loadedLaugh, "h").Value);
    }
}
