/*
 * Adds three entries under the PIC group of the game's debug actions menu. One starts the cell
 * material inspector, one flips the UI texture click inspector on or off and reports the new
 * state, and one rebuilds the texture source cache and confirms it.
 */
using LudeonTK;
using RimWorld;
using UnityEngine;
using Verse;

namespace PIC
{
    public static class PIC_DebugActions
    {
        [DebugAction(
            "PIC",
            "Toggle cell material inspector")]
        private static void ToggleCellInspector()
        {
            PIC_CellMaterialInspectorController.Toggle();
        }

        [DebugAction(
            "PIC",
            "Toggle UI texture click inspector")]
        private static void ToggleUITextureInspector()
        {
            // The flag is read after flipping, so the message shows the new state.
            PIC_UITextureClickDebugger.Enabled =
                !PIC_UITextureClickDebugger.Enabled;

            string state =
                PIC_UITextureClickDebugger.Enabled
                ? "ON"
                : "OFF";

            PIC_DebugText.BlueMessage(
                "[PIC] UI texture click inspector: " + state);
        }

        [DebugAction(
            "PIC",
            "Rebuild texture source cache")]
        private static void RebuildTextureSourceCache()
        {
            PIC_TextureSourceDB.RebuildKnownSources();

            PIC_DebugText.BlueMessage(
                "[PIC] Texture source cache rebuilt.");
        }
    }
}
