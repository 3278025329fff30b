/*
 * Stand-in for the game's Verse core: defs and the loader that reads a mod folder (assemblies,
 * Defs XML, Keyed text, textures), [DefOf] binding, logging, settings, the game with its
 * components and ticks, maps, and saving. Plain code that does for the mod what the game does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse;

public class Def
{
    public string defName;

    public string label;

    public List<DefModExtension> modExtensions;

    public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();
}

public class DefModExtension
{
}

public class ThingDef : Def
{
    public Type thingClass;

    public GraphicData graphicData;

    public AltitudeLayer altitudeLayer;

    public RaceProperties race;
}

public class RaceProperties
{
    public bool Humanlike, Animal, IsMechanoid, IsAnomalyEntity;
}

public class GraphicData
{
    public string texPath;

    public Color color = Color.white;
}

public enum AltitudeLayer
{
    MetaOverlays
}

public static class Altitudes
{
    public static float AltitudeFor(AltitudeLayer layer) => (float)layer;
}

public class HediffDef : Def
{
    public Type hediffClass = typeof(Hediff);

    public List<HediffCompProperties> comps = new List<HediffCompProperties>();
}

public class HediffCompProperties
{
    public Type compClass;
}

public class HediffCompProperties_Disappears : HediffCompProperties
{
    public int disappearsAfterTicks;

    public HediffCompProperties_Disappears() => compClass = typeof(HediffComp_Disappears);
}

public class MentalStateDef : Def
{
    public Type stateClass = typeof(MentalState);
}

public class EffecterDef : Def
{
}

public class SoundDef : Def
{
}

public static class DefDatabase<T> where T : Def
{
    public static IEnumerable<T> AllDefs => PlayDataLoader.defs.OfType<T>();

    public static T GetNamedSilentFail(string defName) => AllDefs.FirstOrDefault(def => def.defName == defName);

    public static T GetNamed(string defName)
    {
        T def = GetNamedSilentFail(defName);
        if (def == null)
        {
            Log.Error($"Failed to find {typeof(T).Name} named {defName}");
        }

        return def;
    }
}

public static class PlayDataLoader
{
    internal static readonly List<Def> defs = new List<Def>();

    internal static readonly List<Assembly> assemblies = new List<Assembly> { typeof(Def).Assembly };

    internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

    internal static string modFolder;

    internal static bool bindingDefOfs;

    public static string FindModFolder()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "About", "About.xml")))
        {
            folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new DirectoryNotFoundException("No mod folder above " + AppContext.BaseDirectory);
        }

        return folder;
    }

    public static void LoadAllPlayData(string folder)
    {
        modFolder = folder;
        foreach (string dll in Directory.GetFiles(Path.Combine(folder, "Assemblies"), "*.dll"))
        {
            try
            {
                assemblies.Add(Assembly.Load(AssemblyName.GetAssemblyName(dll)));
            }
            catch (FileNotFoundException)
            {
                assemblies.Add(Assembly.LoadFrom(dll));
            }
        }

        AllTypes = assemblies.SelectMany(assembly => assembly.GetTypes()).ToList();
        using (Stream core = typeof(Def).Assembly.GetManifestResourceStream("Core.xml"))
        {
            LoadDefs(XDocument.Load(core));
        }

        foreach (string file in Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories))
        {
            LoadDefs(XDocument.Load(file));
        }

        foreach (string file in Directory.GetFiles(Path.Combine(folder, "Languages", "English", "Keyed"), "*.xml"))
        {
            foreach (XElement entry in XDocument.Load(file).Root.Elements())
            {
                keyed[entry.Name.LocalName] = entry.Value;
            }
        }

        bindingDefOfs = true;
        foreach (Type type in AllTypes.Where(type => type.IsDefined(typeof(DefOf), false)))
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                Def def = defs.FirstOrDefault(d => d.defName == field.Name && field.FieldType.IsInstanceOfType(d));
                if (def == null)
                {
                    Log.Error($"Failed to find {field.FieldType.Name} named {field.Name} for {type.Name}");
                }

                field.SetValue(null, def);
            }
        }

        bindingDefOfs = false;
    }

    internal static List<Type> AllTypes = new List<Type>();

    internal static Type TypeNamed(string name) => AllTypes.FirstOrDefault(type => type.FullName == name || type.Name == name);

    private static void LoadDefs(XDocument document)
    {
        foreach (XElement element in document.Root.Elements())
        {
            Type type = TypeNamed(element.Name.LocalName);
            if (type == null)
            {
                Log.Error("No def type named " + element.Name.LocalName);
                continue;
            }

            // Each element becomes its own def. Unlike the game, Abstract and ParentName
            // inheritance are not handled, so an abstract parent is added as a def too.
            defs.Add((Def)Parse(element, type));
        }
    }

    private static object Parse(XElement element, Type type)
    {
        string className = (string)element.Attribute("Class");
        type = className == null ? type : TypeNamed(className);
        if (type == typeof(string))
        {
            return element.Value;
        }

        if (type == typeof(Type))
        {
            return TypeNamed(element.Value);
        }

        if (type.IsEnum)
        {
            return Enum.Parse(type, element.Value);
        }

        if (type.IsPrimitive)
        {
            return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
        }

        object value = Activator.CreateInstance(type);
        if (value is IList list)
        {
            foreach (XElement item in element.Elements("li"))
            {
                list.Add(Parse(item, type.GetGenericArguments()[0]));
            }

            return value;
        }

        foreach (XElement child in element.Elements())
        {
            FieldInfo field = type.GetField(child.Name.LocalName);
            // A child element with no matching public field is skipped silently, whereas the game
            // logs an XML error.
            field?.SetValue(value, Parse(child, field.FieldType));
        }

        return value;
    }
}

public static class Translator
{
    public static string Translate(this string key) => PlayDataLoader.keyed.TryGetValue(key, out string text) ? text : key;
}

public static class ContentFinder<T> where T : class
{
    public static T Get(string itemPath, bool reportFailure = true)
    {
        if (File.Exists(Path.Combine(PlayDataLoader.modFolder, "Textures", itemPath + ".png")))
        {
            // Only the file's existence is checked. The texture has no pixels, only the path as
            // its name, and any T other than Texture2D gets null, whereas the game loads the
            // content itself.
            return new Texture2D { name = itemPath } as T;
        }

        if (reportFailure)
        {
            Log.Error("Could not load texture at " + itemPath);
        }

        return null;
    }
}

public static class Log
{
    public static readonly List<string> Lines = new List<string>();

    public static void Message(string text) => Write(text);

    public static void Warning(string text) => Write("Warning: " + text);

    public static void Error(string text) => Write("Error: " + text);

    private static void Write(string text)
    {
        Lines.Add(text);
        Console.WriteLine(text);
    }
}

public static class Prefs
{
    public static bool DevMode;
}

public static class ModsConfig
{
    public static bool AnomalyActive, BiotechActive;
}

public static class Current
{
    public static Game Game;
}

public static class Find
{
    public static TickManager TickManager => Current.Game.tickManager;

    public static UIRoot UIRoot => Current.Game.uiRoot;

    public static List<Map> Maps => Current.Game.Maps;
}

public class TickManager
{
    public int TicksGame;

    public bool Paused;
}

public class UIRoot
{
    public bool HideMotes;
}

public class Game
{
    public readonly TickManager tickManager = new TickManager();

    public readonly UIRoot uiRoot = new UIRoot();

    public readonly List<Map> Maps = new List<Map>();

    public readonly List<GameComponent> components;

    public Game()
    {
        Current.Game = this;
        components = PlayDataLoader.AllTypes.Where(type => type.IsSubclassOf(typeof(GameComponent)) && !type.IsAbstract)
            .Select(type => (GameComponent)Activator.CreateInstance(type, this)).ToList();
    }

    public void Tick(int ticks = 1)
    {
        for (int i = 0; i < ticks; i++)
        {
            tickManager.TicksGame++;
            components.ForEach(component => component.GameComponentTick());
            // Every thing ticks on every tick here, motes included, whereas the game splits things
            // into normal, rare and long tick lists by their def.
            foreach (Thing thing in Maps.SelectMany(map => map.things).ToList())
            {
                thing.Tick();
            }
        }
    }
}

public abstract class GameComponent : IExposable
{
    public virtual void GameComponentTick()
    {
    }

    public virtual void ExposeData()
    {
    }
}

public class Map
{
    public readonly List<Thing> things = new List<Thing>();

    public readonly MapPawns mapPawns;

    public Map() => mapPawns = new MapPawns(this);

    public void Spawn(Thing thing, IntVec3 cell)
    {
        thing.Map = this;
        thing.Position = cell;
        things.Add(thing);
    }
}

public class MapPawns
{
    private readonly Map map;

    public MapPawns(Map map) => this.map = map;

    public List<Pawn> AllHumanlikeSpawned => map.things.OfType<Pawn>().Where(pawn => pawn.RaceProps.Humanlike).ToList();
}

public struct IntVec3
{
    public int x, z;

    public IntVec3(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public float DistanceTo(IntVec3 other) => (float)Math.Sqrt((x - other.x) * (x - other.x) + (z - other.z) * (z - other.z));

    public override string ToString() => $"({x}, {z})";
}

public static class GenRadial
{
    public static IEnumerable<Thing> RadialDistinctThingsAround(IntVec3 center, Map map, float radius, bool useCenter) =>
        map.things.Where(thing => thing.Position.DistanceTo(center) <= radius && (useCenter || !thing.Position.Equals(center))).ToList();
}

public struct TargetInfo
{
    public IntVec3 Cell;

    public Map Map;

    public TargetInfo(IntVec3 cell, Map map)
    {
        Cell = cell;
        Map = map;
    }
}

public struct LocalTargetInfo
{
    public Thing Thing;

    public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo { Thing = thing };
}

public struct Rot4
{
    public static Rot4 North => default;
}

public struct DamageInfo
{
}

public interface IExposable
{
    void ExposeData();
}

public enum LoadSaveMode
{
    Inactive,
    Saving,
    LoadingVars
}

public static class Scribe
{
    public static LoadSaveMode mode;

    internal static XElement node;

    public static XElement Save(IExposable exposable, string label)
    {
        node = new XElement(label);
        Expose(exposable, LoadSaveMode.Saving);
        return node;
    }

    public static void Load(IExposable exposable, XElement saved)
    {
        node = saved;
        Expose(exposable, LoadSaveMode.LoadingVars);
    }

    private static void Expose(IExposable exposable, LoadSaveMode exposeMode)
    {
        mode = exposeMode;
        exposable.ExposeData();
        mode = LoadSaveMode.Inactive;
    }
}

public static class Scribe_Values
{
    public static void Look<T>(ref T value, string label, T defaultValue = default)
    {
        if (Scribe.mode == LoadSaveMode.Saving && !Equals(value, defaultValue))
        {
            Scribe.node.Add(new XElement(label, value));
        }
        else if (Scribe.mode == LoadSaveMode.LoadingVars)
        {
            XElement saved = Scribe.node.Element(label);
            value = saved == null ? defaultValue : (T)Convert.ChangeType(saved.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
