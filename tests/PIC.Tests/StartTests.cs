/*
 * Checks what starting the mod left behind. Each of the six hooked methods carries a Harmony patch
 * owned by the mod's id. The shelf description, taken in GameTest's static constructor, already
 * holds the def path added by the rebuild that ran when loading ended.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Verse;
using Xunit;

namespace PIC.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void StartPatchesTheHookedMethodsAndRebuildsWhenLoadingEnds()
        {
            MethodBase[] hooked =
            {
                AccessTools.Method(typeof(Root), nameof(Root.OnGUI)),
                AccessTools.Method(typeof(ContentFinder<Texture2D>), "Get", new[] { typeof(string), typeof(bool) }),
                AccessTools.Method(typeof(GUI), nameof(GUI.DrawTexture)),
                AccessTools.Method(typeof(GUI), nameof(GUI.DrawTextureWithTexCoords)),
                AccessTools.Method(typeof(Widgets), nameof(Widgets.DrawTextureFitted)),
                AccessTools.Method(typeof(Command), nameof(Command.GizmoOnGUI))
            };
            // Owners lists the Harmony ids that patched the method.
            foreach (MethodBase method in hooked)
                Assert.Contains("PIC.Debug.ImageSource.Tools", Harmony.GetPatchInfo(method).Owners);

            Assert.Equal(
                "Texture.name=Shelf_south | ContentFinder<Texture2D>=Things/Shelf_south | ThingDef.Shelf.graphicData.texPath=Things/Shelf_south",
                ShelfSourcesAtStart);
        }
    }
}
