/*
 * Stand-in for the game's Verse namespace, which is not served here: only the types and members
 * that src/ uses, by name or by reflection. Log, Messages and Widgets.Label write their text to
 * standard output, the stand-in's screen; the other widgets draw nothing. Defs, content, the map
 * and its things hold what the host sets. The methods that the mod's Harmony patches hook are kept
 * from inlining so that the patches take effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public static class Log
    {
        public static void Message(string text)
        {
            Console.WriteLine("[Log] " + text);
        }

        public static void Warning(string text)
        {
            Console.WriteLine("[Log warning] " + text);
        }

        public static void Error(string text)
        {
            Console.WriteLine("[Log error] " + text);
        }
    }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef def, bool historical = true)
        {
            // The historical flag is ignored here, so no message history is kept, unlike the
            // game's.
            Console.WriteLine("[Message " + def.defName + "] " + text);
        }
    }

    /// <summary>
    /// Actions queued while loading; the host runs them with FinishLoading when loading ends.
    /// </summary>
    public static class LongEventHandler
    {
        private static readonly Queue<Action> toExecuteWhenFinished = new Queue<Action>();

        public static void ExecuteWhenFinished(Action action)
        {
            toExecuteWhenFinished.Enqueue(action);
        }

        public static void FinishLoading()
        {
            while (toExecuteWhenFinished.Count > 0)
                toExecuteWhenFinished.Dequeue()();
        }
    }

    /// <summary>
    /// Loaded holds the host's loaded content by path.
    /// </summary>
    public static class ContentFinder<T> where T : class
    {
        public static readonly Dictionary<string, T> Loaded = new Dictionary<string, T>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Get(string itemPath, bool reportFailure = true)
        {
            T found;
            if (Loaded.TryGetValue(itemPath, out found))
                return found;

            if (reportFailure)
                Log.Error("Could not load " + typeof(T).Name + " at " + itemPath);
            return null;
        }
    }

    public static class DefDatabase<T> where T : Def
    {
        public static List<T> AllDefsListForReading { get; } = new List<T>();
    }

    public class Def
    {
        public string defName;
        public string label;

        public string LabelCap
        {
            get { return (label ?? defName).CapitalizeFirst(); }
        }
    }

    public class MessageTypeDef : Def
    {
    }

    public class GraphicData
    {
        public string texPath;
    }

    public class ApparelProperties
    {
        public string wornGraphicPath;
    }

    public enum AltitudeLayer
    {
        Item,
        Building,
        Pawn
    }

    public class ThingDef : Def
    {
        public GraphicData graphicData;
        public ApparelProperties apparel;
        public string uiIconPath;
        public string iconPath;
        public AltitudeLayer altitudeLayer;
    }

    public class TerrainDef : Def
    {
        public string texturePath;
        public string texPath;
        public Material DrawMatSingle;
    }

    public class RoofDef : Def
    {
    }

    public class Graphic
    {
        public Material MatSingle;

        public virtual Material MatAt(Rot4 rot, Thing thing = null)
        {
            // The rotation and the thing are ignored, so every rotation gives MatSingle. In the
            // game, graphics with several facings give a different material for each rotation.
            return MatSingle;
        }
    }

    public struct Rot4
    {
    }

    public struct IntVec3
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool IsValid
        {
            get { return y >= 0; }
        }

        public bool InBounds(Map map)
        {
            return x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }

    public class Map
    {
        public IntVec3 Size;
        public MapParent Parent;
        public TerrainGrid terrainGrid = new TerrainGrid();
        public RoofGrid roofGrid = new RoofGrid();
        public ThingGrid thingGrid = new ThingGrid();
    }

    public class TerrainGrid
    {
        public readonly Dictionary<IntVec3, TerrainDef> topGrid = new Dictionary<IntVec3, TerrainDef>();
        public readonly Dictionary<IntVec3, TerrainDef> underGrid = new Dictionary<IntVec3, TerrainDef>();

        public TerrainDef TerrainAt(IntVec3 c)
        {
            TerrainDef terrain;
            return topGrid.TryGetValue(c, out terrain) ? terrain : null;
        }

        public TerrainDef UnderTerrainAt(IntVec3 c)
        {
            TerrainDef terrain;
            return underGrid.TryGetValue(c, out terrain) ? terrain : null;
        }
    }

    public class RoofGrid
    {
        public readonly Dictionary<IntVec3, RoofDef> roofs = new Dictionary<IntVec3, RoofDef>();

        public RoofDef RoofAt(IntVec3 c)
        {
            RoofDef roof;
            return roofs.TryGetValue(c, out roof) ? roof : null;
        }
    }

    /// <summary>
    /// The host places a thing by adding it to the list of its cell.
    /// </summary>
    public class ThingGrid
    {
        private readonly Dictionary<IntVec3, List<Thing>> thingsByCell = new Dictionary<IntVec3, List<Thing>>();

        public List<Thing> ThingsListAt(IntVec3 c)
        {
            List<Thing> list;
            if (!thingsByCell.TryGetValue(c, out list))
                thingsByCell[c] = list = new List<Thing>();
            return list;
        }
    }

    public class Thing
    {
        public ThingDef def;
        public Graphic Graphic;
        public Rot4 Rotation;
        public Vector3 DrawPos;

        public string LabelCap
        {
            get { return def?.LabelCap; }
        }
    }

    public class Pawn : Thing
    {
        public RimWorld.Pawn_ApparelTracker apparel;
        public Pawn_EquipmentTracker equipment;
        public RimWorld.Pawn_StoryTracker story;
        public RimWorld.Pawn_StyleTracker style;
        public Pawn_DrawTracker Drawer;

        public string LabelShortCap
        {
            get { return LabelCap; }
        }
    }

    public class Pawn_EquipmentTracker
    {
        public Thing Primary;
    }

    public class Pawn_DrawTracker
    {
        public PawnRenderer renderer;
    }

    public class PawnRenderer
    {
        public Graphic BodyGraphic;
    }

    public class MinifiedThing : Thing
    {
        public Thing InnerThing;
    }

    public class Hediff
    {
        public Def def;
    }

    public class HediffComp
    {
        public Hediff parent;
    }

    public class ThingComp
    {
        public Thing parent;
    }

    public abstract class Gizmo
    {
        public virtual float GetWidth(float maxWidth)
        {
            return 75f;
        }
    }

    public abstract class Command : Gizmo
    {
        public string defaultLabel;
        public Texture icon;
        public Texture disabledIcon;
        public Def hotKey;

        public virtual string LabelCap
        {
            get { return defaultLabel.CapitalizeFirst(); }
        }

        /// <summary>
        /// Draws the button's icon fitted into its square, as a gizmo button does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GizmoOnGUI(Vector2 topLeft, float maxWidth)
        {
            // This stub takes its width from GetWidth and always uses a height of 75. The game's
            // command button also draws its background and label, reacts to a click and returns a
            // result; this stub draws only the icon and does nothing on a click.
            Rect rect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
            if (icon != null)
                Widgets.DrawTextureFitted(rect, icon, 0.85f);
        }
    }

    public class Command_Toggle : Command
    {
        public Func<bool> isActive;
    }

    public enum ProgramState
    {
        Entry,
        Playing
    }

    public static class Current
    {
        public static ProgramState ProgramState { get; set; }
    }

    public static class Find
    {
        public static Map CurrentMap { get; set; }
        public static WindowStack WindowStack { get; } = new WindowStack();
        public static Targeter Targeter { get; } = new Targeter();
    }

    public abstract class Window
    {
        public Rect windowRect;
        public bool doCloseButton;
        public bool doCloseX;
        public bool absorbInputAroundWindow;
        public bool forcePause;
        public bool closeOnClickedOutside;
        public bool draggable;
        public bool resizeable;
        public bool preventCameraMotion;

        public virtual Vector2 InitialSize
        {
            get { return new Vector2(500f, 500f); }
        }

        public abstract void DoWindowContents(Rect inRect);

        public virtual void PostClose()
        {
        }

        public void Close()
        {
            if (Find.WindowStack.Windows.Remove(this))
                PostClose();
        }
    }

    /// <summary>
    /// An added window gets its initial size at the screen's top-left corner.
    /// </summary>
    public class WindowStack
    {
        public IList<Window> Windows { get; } = new List<Window>();

        public void Add(Window window)
        {
            // The window's rect starts at (0, 0) with its InitialSize. The game positions a window
            // on its own, by default at the centre of the screen, so rect positions seen here
            // differ from the game's.
            window.windowRect = new Rect(0f, 0f, window.InitialSize.x, window.InitialSize.y);
            Windows.Add(window);
        }
    }

    public class TargetingParameters
    {
        public bool canTargetLocations;
        public bool canTargetPawns;
        public bool canTargetBuildings;
        public bool canTargetItems;
        public bool canTargetFires;
        public bool mapObjectTargetsMustBeAutoAttackable;
        public Predicate<TargetInfo> validator;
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
        public IntVec3 Cell;

        public LocalTargetInfo(IntVec3 cell)
        {
            Cell = cell;
        }
    }

    /// <summary>
    /// Keeps the parameters and the action of BeginTargeting until the host clicks a cell that the
    /// validator accepts; the action then runs once.
    /// </summary>
    public class Targeter
    {
        private TargetingParameters targetParams;
        private Action<LocalTargetInfo> action;

        public void BeginTargeting(TargetingParameters targetParams, Action<LocalTargetInfo> action, Pawn caster = null)
        {
            this.targetParams = targetParams;
            this.action = action;
        }

        public void ClickAt(IntVec3 cell)
        {
            if (action == null)
                return;

            if (targetParams.validator != null && !targetParams.validator(new TargetInfo(cell, Find.CurrentMap)))
                return;

            Action<LocalTargetInfo> clicked = action;
            action = null;
            clicked(new LocalTargetInfo(cell));
        }
    }

    /// <summary>
    /// The playing of GUI events is the root's; the host calls OnGUI at the end of each GUI pass.
    /// </summary>
    public class Root
    {
        /// <summary>
        /// This body is empty, so the stub draws no UI and plays no windows. In the game,
        /// Root.OnGUI runs the frame's interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGUI()
        {
        }
    }

    public enum GameFont
    {
        Small
    }

    public static class Text
    {
        public static GameFont Font { get; set; }
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect)
        {
            return Event.current != null && rect.Contains(Event.current.mousePosition);
        }
    }

    public static class TooltipHandler
    {
        /// <summary>
        /// This stub registers nothing. In the game, a rect given here shows the tip while the
        /// mouse is over it.
        /// </summary>
        public static void TipRegion(Rect rect, string tip)
        {
        }
    }

    public static class Widgets
    {
        public static Texture2D CheckboxOnTex = new Texture2D { name = "CheckOn" };
        public static Texture2D CheckboxOffTex = new Texture2D { name = "CheckOff" };

        public static void Label(Rect rect, string label)
        {
            Console.WriteLine("[Label] " + label);
        }

        public static void DrawMenuSection(Rect rect)
        {
        }

        public static void DrawHighlightIfMouseover(Rect rect)
        {
        }

        public static void DrawBoxSolid(Rect rect, Color color)
        {
        }

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
        }

        public static void EndScrollView()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawTextureFitted(Rect outerRect, Texture tex, float scale)
        {
        }
    }

    public static class GenUI
    {
        public static Rect ContractedBy(this Rect rect, float margin)
        {
            return new Rect(rect.x + margin, rect.y + margin, rect.width - 2f * margin, rect.height - 2f * margin);
        }
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static string CapitalizeFirst(this string str)
        {
            if (str.NullOrEmpty())
                return str;
            return char.ToUpperInvariant(str[0]) + str.Substring(1);
        }
    }

    /// <summary>
    /// Sorts in place, keeping the order of equal keys.
    /// </summary>
    public static class GenCollection
    {
        public static void SortBy<T, TSortBy>(this List<T> list, Func<T, TSortBy> selector) where TSortBy : IComparable<TSortBy>
        {
            // Enumerable.OrderBy is a stable sort, so equal keys keep their order here; the game's
            // SortBy sorts with List.Sort, which is not stable, so items with equal keys may come
            // out in another order there.
            List<T> sorted = list.OrderBy(selector).ToList();
            list.Clear();
            list.AddRange(sorted);
        }
    }
}
