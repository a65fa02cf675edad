/*
 * Does the game's part on the stand-in (stubs/): builds a small map with the content and defs it
 * uses, starts the mod as the game does at load, runs debug actions by their labels, answers the
 * cell targeter, plays GUI frames and draws the open windows. Program.cs and the tests use it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using LudeonTK;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

public static class GameHost
{
    public static readonly Root Root = new Root();
    public static readonly Map Map = new Map { Size = new IntVec3(10, 1, 10), Parent = new MapParent { LabelCap = "Home" } };
    public static readonly IntVec3 PawnCell = new IntVec3(3, 0, 4);
    public static readonly IntVec3 CrateCell = new IntVec3(5, 0, 5);

    public static Texture2D Load(string path)
    {
        Texture2D tex = new Texture2D { name = path.Substring(path.LastIndexOf('/') + 1) };
        ContentFinder<Texture2D>.Loaded[path] = tex;
        return tex;
    }

    public static T AddDef<T>(T def) where T : Def
    {
        DefDatabase<T>.AllDefsListForReading.Add(def);
        return def;
    }

    public static Material MaterialFor(string path)
    {
        return new Material { name = path, shader = new Shader { name = "Map/Cutout" }, mainTexture = ContentFinder<Texture2D>.Loaded[path] };
    }

    private static Graphic GraphicFor(string path)
    {
        return new Graphic { MatSingle = MaterialFor(path) };
    }

    public static Thing Place(Thing thing, IntVec3 cell, string texPath)
    {
        thing.Graphic = GraphicFor(texPath);
        thing.DrawPos = new Vector3(cell.x, (float)thing.def.altitudeLayer, cell.z);
        Map.thingGrid.ThingsListAt(cell).Add(thing);
        return thing;
    }

    private static ThingDef ThingDefWithGraphic(string defName, string texPath, AltitudeLayer layer)
    {
        return AddDef(new ThingDef { defName = defName, label = defName.ToLowerInvariant(), graphicData = new GraphicData { texPath = texPath }, altitudeLayer = layer });
    }

    /// <summary>
    /// The loaded content and defs, and a 10x10 map of soil with a bridge over water at the pawn's
    /// cell, a roof, a shelf, a pawn in a parka with a rifle, hair and a beard, and a minified
    /// crate.
    /// </summary>
    public static void BuildWorld()
    {
        foreach (string path in new[] { "Terrain/Soil", "Terrain/Bridge", "Terrain/Water", "Things/Shelf_north", "Things/Shelf_south",
                     "Things/Pawn/Body", "Things/Apparel/Parka", "Things/Apparel/Parka_south", "Things/Rifle", "Things/Crate", "Things/Minified" })
            Load(path);

        TerrainDef soil = AddDef(new TerrainDef { defName = "Soil", texturePath = "Terrain/Soil", DrawMatSingle = MaterialFor("Terrain/Soil") });
        TerrainDef bridge = AddDef(new TerrainDef { defName = "Bridge", texturePath = "Terrain/Bridge", DrawMatSingle = MaterialFor("Terrain/Bridge") });
        TerrainDef water = AddDef(new TerrainDef { defName = "Water", texPath = "Terrain/Water", DrawMatSingle = MaterialFor("Terrain/Water") });
        for (int x = 0; x < Map.Size.x; x++)
            for (int z = 0; z < Map.Size.z; z++)
                Map.terrainGrid.topGrid[new IntVec3(x, 0, z)] = soil;
        Map.terrainGrid.topGrid[PawnCell] = bridge;
        Map.terrainGrid.underGrid[PawnCell] = water;
        Map.roofGrid.roofs[PawnCell] = new RoofDef { defName = "RoofConstructed", label = "constructed roof" };

        Place(new Thing { def = ThingDefWithGraphic("Shelf", "Things/Shelf", AltitudeLayer.Building) }, PawnCell, "Things/Shelf_south");
        ThingDef human = ThingDefWithGraphic("Human", "Things/Pawn/Body", AltitudeLayer.Pawn);
        ThingDef parka = ThingDefWithGraphic("Apparel_Parka", "Things/Apparel/Parka", AltitudeLayer.Item);
        parka.apparel = new ApparelProperties { wornGraphicPath = "Things/Apparel/Parka" };
        Pawn pawn = (Pawn)Place(new Pawn
        {
            def = human,
            apparel = new Pawn_ApparelTracker(),
            equipment = new Pawn_EquipmentTracker { Primary = new Thing { def = ThingDefWithGraphic("Gun_Rifle", "Things/Rifle", AltitudeLayer.Item) } },
            story = new Pawn_StoryTracker { hairDef = new Def { defName = "Mop", label = "mop" } },
            style = new Pawn_StyleTracker { beardDef = new Def { defName = "BeardFull", label = "full beard" } },
            Drawer = new Pawn_DrawTracker { renderer = new PawnRenderer { BodyGraphic = GraphicFor("Things/Pawn/Body") } }
        }, PawnCell, "Things/Pawn/Body");
        pawn.apparel.WornApparel.Add(new Apparel { def = parka, Graphic = GraphicFor("Things/Apparel/Parka_south") });
        pawn.equipment.Primary.Graphic = GraphicFor("Things/Rifle");

        ThingDef crate = ThingDefWithGraphic("Crate", "Things/Crate", AltitudeLayer.Building);
        crate.uiIconPath = "Things/Crate";
        Place(new MinifiedThing
        {
            def = ThingDefWithGraphic("MinifiedThing", "Things/Minified", AltitudeLayer.Item),
            InnerThing = new Thing { def = crate, Graphic = GraphicFor("Things/Crate") }
        }, CrateCell, "Things/Minified");
    }

    /// <summary>
    /// As the game does at load: the static constructors of the mod's [StaticConstructorOnStartup]
    /// classes, then the actions queued for when loading ends.
    /// </summary>
    public static void StartMod()
    {
        foreach (Type type in typeof(PIC.PIC_Bootstrap).Assembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        LongEventHandler.FinishLoading();
    }

    public static void EnterMap()
    {
        Current.ProgramState = ProgramState.Playing;
        Find.CurrentMap = Map;
    }

    /// <summary>
    /// Runs a debug action found by its label, as the game's debug menu does.
    /// </summary>
    public static void RunDebugAction(string label)
    {
        MethodInfo action = typeof(PIC.PIC_Bootstrap).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Single(m => m.GetCustomAttribute<DebugActionAttribute>()?.label == label);
        Console.WriteLine("> Debug action: " + label);
        action.Invoke(null, null);
    }

    /// <summary>
    /// One GUI pass for a mouse event: the drawing, then Root.OnGUI, as the game does.
    /// </summary>
    public static void PlayFrame(Vector2 mouse, Action draw, EventType type = EventType.MouseDown, int button = 0)
    {
        Time.frameCount++;
        Event.current = new Event { type = type, button = button, mousePosition = mouse };
        draw();
        Root.OnGUI();
    }

    public static void DrawWindows()
    {
        Event.current = new Event { type = EventType.Repaint };
        foreach (Window window in Find.WindowStack.Windows.ToList())
            window.DoWindowContents(new Rect(0f, 0f, window.windowRect.width, window.windowRect.height));
    }
}
