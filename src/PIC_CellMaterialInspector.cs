/*
 * Lets the user pick a map cell and shows every visual layer found there in a scrolling, non-modal
 * window. The controller starts the game's targeter restricted to locations. On a valid click it
 * opens the single inspector window, or reuses the open one, and hands it the map and cell.
 * SetCell runs PIC_CellLayerScanner once and keeps the resulting list, and each frame the window
 * only draws that cached list. Closing the window clears the controller's reference, so the next
 * pick creates a new window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace PIC
{
    public static class PIC_CellMaterialInspectorController
    {
        /// <summary>
        /// Holds the one open inspector, or null when none is open; it is set in OpenOrUpdateWindow
        /// and cleared in PostClose.
        /// </summary>
        public static Window_CellMaterialInspector Window;

        public static void Toggle()
        {
            // Outside a playable map this only posts a message. Otherwise it starts a new cell
            // pick and does not close an open window.
            if (!PIC_PlaySceneGuard.InPlayableMap)
            {
                PIC_DebugText.BlueMessage("[PIC] Cell inspector only works in an active map.");
                return;
            }

            BeginPickCell();
        }

        private static void BeginPickCell()
        {
            // Only locations can be targeted. The validator rejects a hover when no playable map
            // is active, or when the cell is invalid or off the current map.
            TargetingParameters parms = new TargetingParameters
            {
                canTargetLocations = true,
                canTargetPawns = false,
                canTargetBuildings = false,
                canTargetItems = false,
                canTargetFires = false,
                mapObjectTargetsMustBeAutoAttackable = false,
                validator = delegate (TargetInfo target)
                {
                    if (!PIC_PlaySceneGuard.InPlayableMap) return false;
                    if (!target.Cell.IsValid) return false;
                    return target.Cell.InBounds(Find.CurrentMap);
                }
            };

            Find.Targeter.BeginTargeting(
                parms,
                delegate (LocalTargetInfo target)
                {
                    // At click time the same three checks run again against Find.CurrentMap before
                    // the cell is passed on.
                    if (!PIC_PlaySceneGuard.InPlayableMap)
                        return;

                    if (!target.Cell.IsValid)
                        return;

                    if (!target.Cell.InBounds(Find.CurrentMap))
                        return;

                    OpenOrUpdateWindow(Find.CurrentMap, target.Cell);
                },
                null);

            PIC_DebugText.BlueMessage("[PIC] Cell inspector: pick a map cell.");
        }

        public static void OpenOrUpdateWindow(Map map, IntVec3 cell)
        {
            // A null map or an out-of-bounds cell leaves any open window unchanged.
            if (map == null)
                return;

            if (!cell.InBounds(map))
                return;

            // Only the first pick creates and adds a window; later picks reuse it and just replace
            // its cell.
            if (Window == null)
            {
                Window = new Window_CellMaterialInspector();
                Find.WindowStack.Add(Window);
            }

            Window.SetCell(map, cell);
        }

        public static void HandleOnGUI()
        {
        }
    }

    public class Window_CellMaterialInspector : Window
    {
        public override Vector2 InitialSize
        {
            get
            {
                return new Vector2(
                    760f,
                    560f);
            }
        }

        private Vector2 scroll = Vector2.zero;
        private List<PIC_CellLayerInfo> layers =
            new List<PIC_CellLayerInfo>();

        private bool hasCell = false;
        private IntVec3 selectedCell;
        private Map selectedMap;

        public Window_CellMaterialInspector()
        {
            // The window does not pause the game, absorb input around itself or close on outside
            // clicks, and the camera can still move. So the player can keep moving over the map
            // and picking new cells while it stays open.
            doCloseButton = true;
            doCloseX = true;

            absorbInputAroundWindow = false;
            forcePause = false;
            closeOnClickedOutside = false;

            draggable = true;
            resizeable = true;

            preventCameraMotion = false;
        }

        public override void PostClose()
        {
            base.PostClose();

            // The identity check keeps a window that is no longer the tracked one from clearing
            // the reference to a newer window.
            if (PIC_CellMaterialInspectorController.Window == this)
                PIC_CellMaterialInspectorController.Window = null;
        }

        public void SetCell(Map map, IntVec3 cell)
        {
            // Rescans at once and replaces the cached layer list; later changes at the cell are
            // not shown until the next pick.
            selectedMap = map;
            selectedCell = cell;
            hasCell = true;

            layers = PIC_CellLayerScanner.Scan(map, cell);

            PIC_DebugText.BlueMessage(
                "[PIC] Cell inspected: " +
                cell.ToString() +
                " / layers: " +
                layers.Count);
        }

        public override void DoWindowContents(Rect inRect)
        {
            Text.Font = GameFont.Small;

            Rect titleRect =
                new Rect(
                    inRect.x,
                    inRect.y,
                    inRect.width,
                    28f);

            Widgets.Label(
                titleRect,
                "PIC Cell Material Inspector");

            Rect infoRect =
                new Rect(
                    inRect.x,
                    titleRect.yMax + 2f,
                    inRect.width,
                    42f);

            // Before the first pick, hasCell is false and a hint is shown instead. A map with no
            // parent gives an empty map label through the null-conditional chain.
            string header =
                hasCell
                ? "Cell: " + selectedCell.ToString() +
                  "    Map: " +
                  selectedMap?.Parent?.LabelCap
                : "Click a map cell to show terrain / roof / things / pawn apparel material sources.";

            Widgets.Label(infoRect, header);

            // The list starts 6 pixels below the header and leaves space at the bottom for the
            // close button. With inRect at y 0, the header ends at 72, so the list starts at 78
            // and is the window height minus 114 tall.
            Rect listOuter =
                new Rect(
                    inRect.x,
                    infoRect.yMax + 6f,
                    inRect.width,
                    inRect.height - infoRect.yMax - 42f);

            Widgets.DrawMenuSection(listOuter);

            float rowHeight = 86f;

            // The scroll content is at least as tall as the visible area. With 5 layers it is 5 ×
            // 86 + 8 = 438 pixels, or the list height minus 16 if that is larger.
            float viewHeight =
                Mathf.Max(
                    layers.Count * rowHeight + 8f,
                    listOuter.height - 16f);

            // The 28 pixels held back from the width are the scroll view's 6-pixel margins on
            // both sides and 16 for the vertical scrollbar.
            Rect viewRect =
                new Rect(
                    0f,
                    0f,
                    listOuter.width - 28f,
                    viewHeight);

            Widgets.BeginScrollView(
                listOuter.ContractedBy(6f),
                ref scroll,
                viewRect);

            float y = 0f;

            // Rows are drawn in list order, which is the scanner's ascending altitude order, so
            // lower layers appear first.
            for (int i = 0; i < layers.Count; i++)
            {
                Rect row =
                    new Rect(
                        0f,
                        y,
                        viewRect.width,
                        rowHeight - 4f);

                DrawLayerRow(row, layers[i], i);

                y += rowHeight;
            }

            Widgets.EndScrollView();
        }

        private void DrawLayerRow(
            Rect rect,
            PIC_CellLayerInfo info,
            int index)
        {
            Widgets.DrawHighlightIfMouseover(rect);

            Rect previewRect =
                new Rect(
                    rect.x + 6f,
                    rect.y + 8f,
                    64f,
                    64f);

            Widgets.DrawBoxSolid(
                previewRect,
                new Color(
                    0f,
                    0f,
                    0f,
                    0.18f));

            // Layers with no material texture, such as roof, hair and beard rows, show only the
            // empty dark box.
            if (info.Texture != null)
            {
                GUI.DrawTexture(
                    previewRect.ContractedBy(3f),
                    info.Texture,
                    ScaleMode.ScaleToFit);
            }

            float textX =
                previewRect.xMax + 10f;

            float textWidth =
                rect.width - textX - 8f;

            Rect line1 =
                new Rect(
                    textX,
                    rect.y + 4f,
                    textWidth,
                    22f);

            Rect line2 =
                new Rect(
                    textX,
                    line1.yMax + 1f,
                    textWidth,
                    22f);

            Rect line3 =
                new Rect(
                    textX,
                    line2.yMax + 1f,
                    textWidth,
                    22f);

            Rect line4 =
                new Rect(
                    textX,
                    line3.yMax + 1f,
                    textWidth,
                    22f);

            Widgets.Label(
                line1,
                "#" +
                index +
                "  [" +
                info.LayerName +
                "]  " +
                info.Label);

            // Altitude shows up to three decimals, enough to tell apart the 0.001 steps given to
            // stacked apparel.
            Widgets.Label(
                line2,
                "Def: " +
                info.DefName +
                "    Altitude: " +
                info.Altitude.ToString("0.###"));

            Widgets.Label(
                line3,
                "Material: " +
                (string.IsNullOrEmpty(info.MaterialName) ? "-" : info.MaterialName));

            // The color is saved and restored so the blue tint applies only to the source line and
            // not to widgets drawn later.
            Color old = GUI.color;
            GUI.color = new Color(
                0.28f,
                0.62f,
                1f);

            Widgets.Label(
                line4,
                "Source: " + info.Source);
            GUI.color = old;

            // The whole row gets a tooltip with every field, because long source strings can be
            // cut off in the single-line labels.
            TooltipHandler.TipRegion(
                rect,
                info.FullTooltip);
        }
    }
}
