/*
 * These tests drive the cell material inspector through the host the way the game would. A debug
 * action starts cell targeting, and a click on the targeter runs the pick, which opens or updates
 * one tracked window. The tests then check that window's drawn labels from the text that Output
 * returns. Other tests check that the scanner orders the layers by altitude, and check the edge
 * cases: no map, an out-of-bounds cell, a stray window and a thing with no material.
 */
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

namespace PIC.Tests
{
    public class CellInspectorTests : GameTest
    {
        /// <summary>
        /// The toggle and the click run inside one Output call, so the returned text holds both the
        /// pick prompt and the inspection line.
        /// </summary>
        private static string Pick(IntVec3 cell)
        {
            return Output(() =>
            {
                GameHost.RunDebugAction("Toggle cell material inspector");
                Find.Targeter.ClickAt(cell);
            });
        }

        [Fact]
        public void OutsideAMapTheActionOnlyPostsAMessage()
        {
            Current.ProgramState = ProgramState.Entry;

            string output = Output(() => GameHost.RunDebugAction("Toggle cell material inspector"));

            // Splitting on newlines counts lines, so exactly two lines may carry the tag. The next
            // assert names one of them.
            Assert.Equal(2, output.Split('\n').Count(l => l.Contains("[PIC]")));
            Assert.Contains("[PIC] Cell inspector only works in an active map.", output);
        }

        [Fact]
        public void ACellPickOpensTheInspectorAndLaterPicksReuseIt()
        {
            string output = Pick(GameHost.PawnCell);
            Assert.Contains("[PIC] Cell inspector: pick a map cell.", output);
            // The layer counts match the scans in LayersComeInAscendingAltitude: ten names at the
            // pawn cell and three at the crate cell.
            Assert.Contains("[PIC] Cell inspected: (3, 0, 4) / layers: 10", output);
            Window_CellMaterialInspector window = Assert.IsType<Window_CellMaterialInspector>(Assert.Single(Find.WindowStack.Windows));

            string drawn = Output(GameHost.DrawWindows);
            Assert.Contains("[Label] Cell: (3, 0, 4)    Map: Home", drawn);
            // The rows are numbered from 0 in scan order, so UnderTerrain is #0, PawnBody is #4
            // and the parka is #5. Its label is the def label "apparel_parka" with its first
            // letter capitalised.
            Assert.Contains("[Label] #5  [PawnApparel / Item]  Apparel_parka", drawn);
            Assert.Contains("[Label] Def: Apparel_Parka    Altitude: 2.03", drawn);
            Assert.Contains("[Label] Material: Things/Apparel/Parka_south", drawn);
            // Each part of Source pairs a texture path with the field it came from: the def's
            // texPath, the worn graphic path, then the material's name. The parts are joined with
            // " | ".
            Assert.Contains("[Label] Source: graphicData.texPath=Things/Apparel/Parka | apparel.wornGraphicPath=Things/Apparel/Parka | Material.name=Things/Apparel/Parka_south", drawn);

            GameHost.RunDebugAction("Toggle cell material inspector");
            // On the 10x10 map, x must be below 10, so cell (10, 0, 3) gives no inspection.
            // Targeter.ClickAt clears its action only when the action runs, so the crate click on
            // the next line still reaches the pick. That proves the validator rejected this cell.
            Assert.DoesNotContain("[PIC] Cell inspected", Output(() => Find.Targeter.ClickAt(new IntVec3(10, 0, 3))));
            Assert.Contains("[PIC] Cell inspected: (5, 0, 5) / layers: 3", Output(() => Find.Targeter.ClickAt(GameHost.CrateCell)));
            Assert.Same(window, Assert.Single(Find.WindowStack.Windows));

            window.Close();
            // Closing the window clears the tracked window, so the next pick has to open a new
            // one.
            Assert.Null(PIC_CellMaterialInspectorController.Window);
            Pick(GameHost.PawnCell);
            Assert.NotSame(window, Assert.Single(Find.WindowStack.Windows));
        }

        [Fact]
        public void LayersComeInAscendingAltitude()
        {
            Assert.Equal(
                new[] { "UnderTerrain", "Terrain", "Thing / Building", "Thing / Pawn", "PawnBody", "PawnApparel / Item", "PawnEquipment / Item", "HairDef", "BeardDef", "Roof" },
                PIC_CellLayerScanner.Scan(GameHost.Map, GameHost.PawnCell).Select(l => l.LayerName));
            Assert.Equal(
                new[] { "Terrain", "Thing / Item", "MinifiedInnerThing / Building" },
                PIC_CellLayerScanner.Scan(GameHost.Map, GameHost.CrateCell).Select(l => l.LayerName));
        }

        [Fact]
        public void ANullMapOrAnOutOfBoundsCellLeavesTheWindowAsItWas()
        {
            Pick(GameHost.PawnCell);

            string output = Output(() =>
            {
                // A null map and x = -1 both return without output and without touching the
                // window, which still shows the pawn cell.
                PIC_CellMaterialInspectorController.OpenOrUpdateWindow(null, GameHost.CrateCell);
                PIC_CellMaterialInspectorController.OpenOrUpdateWindow(GameHost.Map, new IntVec3(-1, 0, 5));
            });

            Assert.Equal("", output);
            Assert.Contains("Cell: (3, 0, 4)", Output(GameHost.DrawWindows));
        }

        [Fact]
        public void ClosingAWindowThatIsNotTrackedKeepsTheTrackedOne()
        {
            // The stray window is in the stack before the pick, but the pick opens its own window
            // rather than reusing the stray one. Closing the stray one must not clear the tracked
            // reference.
            Window_CellMaterialInspector stray = new Window_CellMaterialInspector();
            Find.WindowStack.Add(stray);
            Pick(GameHost.PawnCell);
            Window_CellMaterialInspector tracked = PIC_CellMaterialInspectorController.Window;

            stray.Close();

            Assert.NotSame(stray, tracked);
            Assert.Same(tracked, PIC_CellMaterialInspectorController.Window);
        }

        [Fact]
        public void AThingWithoutAMaterialShowsDashes()
        {
            Map map = new Map { Size = new IntVec3(1, 1, 1) };
            map.thingGrid.ThingsListAt(new IntVec3(0, 0, 0)).Add(new Thing { def = new ThingDef { defName = "Bare" } });

            // The thing has no Graphic, so its row shows "-" for both the material and the source,
            // and has no texture.
            PIC_CellLayerInfo row = Assert.Single(PIC_CellLayerScanner.Scan(map, new IntVec3(0, 0, 0)));

            Assert.Equal("-", row.MaterialName);
            Assert.Equal("-", row.Source);
            Assert.Null(row.Texture);
        }
    }
}
