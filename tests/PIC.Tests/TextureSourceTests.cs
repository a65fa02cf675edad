/*
 * Covers the texture source database and its text helpers. ContentFinder lookups, the rebuild
 * debug action and direct recording each attach source strings to textures. Textures, materials
 * and def paths are then described as pipe-joined text. Tests load textures through the game host,
 * add defs, run the rebuild and compare the descriptions. In these tests a non-null texture's
 * description starts with its name and appends its recorded sources in first-seen order.
 */
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

namespace PIC.Tests
{
    /// <summary>
    /// A type whose name holds "Icon", outside the game's namespaces.
    /// </summary>
    public static class ProbeIcons
    {
        /// <summary>
        /// The rebuild records this field as StaticField=PIC.Tests.ProbeIcons.Flag.
        /// </summary>
        public static Texture2D Flag = new Texture2D { name = "Flag" };
    }

    /// <summary>
    /// Built the same way as ProbeIcons, but the type name lacks Icon, so the rebuild leaves Banner
    /// with only its name.
    /// </summary>
    public static class ProbeHolder
    {
        public static Texture2D Banner = new Texture2D { name = "Banner" };
    }

    public class TextureSourceTests : GameTest
    {
        [Fact]
        public void ContentFinderRecordsEachReturnedTextureUnderItsPath()
        {
            Texture2D tex = GameHost.Load("UI/Probe/Recorded");

            // An absent path asked for without reporting returns null and records nothing.
            Assert.Same(tex, ContentFinder<Texture2D>.Get("UI/Probe/Recorded"));
            Assert.Null(ContentFinder<Texture2D>.Get("UI/Probe/Absent", false));

            Assert.Equal("Texture.name=Recorded | ContentFinder<Texture2D>=UI/Probe/Recorded", PIC_TextureSourceDB.DescribeTexture(tex));
        }

        [Fact]
        public void RebuildActionRecordsDefPathsAndStaticTextureFields()
        {
            // Each texture is loaded under the def's path with a suffix (_north, _m, _West, _east)
            // or under the exact path, showing that the rebuild finds the suffixed files for every
            // path field.
            Texture2D body = GameHost.Load("Things/Probe/Statue_north");
            Texture2D worn = GameHost.Load("Things/Probe/Cloak_m");
            Texture2D uiIcon = GameHost.Load("UI/Probe/StatueIcon");
            Texture2D icon = GameHost.Load("UI/Probe/StatueMenu_West");
            Texture2D floor = GameHost.Load("Terrain/Probe/Marble");
            Texture2D rough = GameHost.Load("Terrain/Probe/Rough_east");
            GameHost.AddDef(new ThingDef
            {
                defName = "ProbeStatue",
                graphicData = new GraphicData { texPath = "Things/Probe/Statue" },
                apparel = new ApparelProperties { wornGraphicPath = "Things/Probe/Cloak" },
                uiIconPath = "UI/Probe/StatueIcon",
                iconPath = "UI/Probe/StatueMenu"
            });
            // A terrain def with both path fields shows that each field is checked on its own.
            GameHost.AddDef(new TerrainDef { defName = "ProbeMarble", texturePath = "Terrain/Probe/Marble", texPath = "Terrain/Probe/Rough" });

            // Going through the debug action rather than calling the rebuild directly also checks
            // the action's name and its confirmation message.
            string output = Output(() => GameHost.RunDebugAction("Rebuild texture source cache"));

            Assert.Contains("[PIC] Texture source cache rebuilt.", output);
            Assert.DoesNotContain("[Log error]", output);
            Assert.Contains("ThingDef.ProbeStatue.graphicData.texPath=Things/Probe/Statue_north", PIC_TextureSourceDB.DescribeTexture(body));
            Assert.Contains("ThingDef.ProbeStatue.apparel.wornGraphicPath=Things/Probe/Cloak_m", PIC_TextureSourceDB.DescribeTexture(worn));
            Assert.Contains("ThingDef.ProbeStatue.uiIconPath=UI/Probe/StatueIcon", PIC_TextureSourceDB.DescribeTexture(uiIcon));
            Assert.Contains("ThingDef.ProbeStatue.iconPath=UI/Probe/StatueMenu_West", PIC_TextureSourceDB.DescribeTexture(icon));
            Assert.Contains("TerrainDef.ProbeMarble.texturePath=Terrain/Probe/Marble", PIC_TextureSourceDB.DescribeTexture(floor));
            Assert.Contains("TerrainDef.ProbeMarble.texPath=Terrain/Probe/Rough_east", PIC_TextureSourceDB.DescribeTexture(rough));
            Assert.Equal("Texture.name=CheckOn | StaticField=Verse.Widgets.CheckboxOnTex", PIC_TextureSourceDB.DescribeTexture(Widgets.CheckboxOnTex));
            Assert.Equal("Texture.name=Flag | StaticField=PIC.Tests.ProbeIcons.Flag", PIC_TextureSourceDB.DescribeTexture(ProbeIcons.Flag));
            // Banner's holder type has no Icon in its name, so only the texture name is described.
            Assert.Equal("Texture.name=Banner", PIC_TextureSourceDB.DescribeTexture(ProbeHolder.Banner));
        }

        [Fact]
        public void RebuildRecordsEveryVariantTheContentHoldsAndSkipsTheOthers()
        {
            // Lower-case and capitalised direction suffixes are tried, along with _m. The _south
            // variant is left unloaded so the rebuild meets a variant that does not exist.
            string[] suffixes = { "", "_north", "_east", "_south", "_west", "_North", "_East", "_South", "_West", "_m" };
            Texture2D[] variants = suffixes.Select(s => s == "_south" ? null : GameHost.Load("Things/Probe/Lamp" + s)).ToArray();
            GameHost.AddDef(new ThingDef { defName = "ProbeLamp", graphicData = new GraphicData { texPath = "Things/Probe/Lamp" } });

            // The missing variant must be skipped without any log line.
            Assert.DoesNotContain("[Log", Output(PIC_TextureSourceDB.RebuildKnownSources));

            for (int i = 0; i < suffixes.Length; i++)
            {
                if (variants[i] != null)
                    Assert.Contains("ThingDef.ProbeLamp.graphicData.texPath=Things/Probe/Lamp" + suffixes[i], PIC_TextureSourceDB.DescribeTexture(variants[i]));
            }
        }

        [Fact]
        public void DescriptionsListEachRecordedSourceOnceInFirstSeenOrder()
        {
            // A texture with nothing recorded is described by its name alone.
            Texture2D tex = Tex("Wood");
            Assert.Equal("-", PIC_TextureSourceDB.DescribeTexture(null));
            Assert.Equal("Texture.name=Wood", PIC_TextureSourceDB.DescribeTexture(tex));

            // The repeated b is dropped and the empty source is ignored, so the result keeps b
            // then a in the order they were first recorded.
            PIC_TextureSourceDB.RecordTexture(tex, "b");
            PIC_TextureSourceDB.RecordTexture(tex, "a");
            PIC_TextureSourceDB.RecordTexture(tex, "b");
            PIC_TextureSourceDB.RecordTexture(tex, "");
            Assert.Equal("Texture.name=Wood | b | a", PIC_TextureSourceDB.DescribeTexture(tex));

            Assert.Equal("-", PIC_TextureSourceDB.DescribeMaterial(null));
            // A material lists its name, then its shader name, then its main texture's full
            // description.
            Assert.Equal("Material.name=Bare", PIC_TextureSourceDB.DescribeMaterial(new Material { name = "Bare" }));
            Assert.Equal(
                "Material.name=Plank | Shader=Map/Cutout | Texture.name=Wood | b | a",
                PIC_TextureSourceDB.DescribeMaterial(new Material { name = "Plank", shader = new Shader { name = "Map/Cutout" }, mainTexture = tex }));
        }

        [Fact]
        public void SourceResolverJoinsDefPathsAndMaterialWithoutRepeats()
        {
            // Null input on either entry point gives the dash placeholder.
            Assert.Equal("-", PIC_SourceResolver.SourceFromDefAndMaterial(null, null));
            Assert.Equal("-", PIC_SourceResolver.SourceFromThingAndMaterial(null, null));

            ThingDef def = new ThingDef
            {
                graphicData = new GraphicData { texPath = "Things/Cap" },
                apparel = new ApparelProperties { wornGraphicPath = "Things/Cap/Worn" },
                uiIconPath = "UI/Cap"
            };
            // The order comes from the resolver, not from the initializer: graphicData,
            // uiIconPath, apparel, then the material's name.
            Assert.Equal(
                "graphicData.texPath=Things/Cap | uiIconPath=UI/Cap | apparel.wornGraphicPath=Things/Cap/Worn | Material.name=Cap",
                PIC_SourceResolver.SourceFromThingAndMaterial(new Thing { def = def }, new Material { name = "Cap" }));
            // For terrain, texPath comes before texturePath.
            Assert.Equal(
                "texPath=Terrain/B | texturePath=Terrain/A",
                PIC_SourceResolver.SourceFromDefAndMaterial(new TerrainDef { texturePath = "Terrain/A", texPath = "Terrain/B" }, null));
        }

        [Fact]
        public void TrimForMessageCutsLongTextAfterMax()
        {
            string text = new string('x', 300);
            Assert.Null(PIC_DebugText.TrimForMessage(null));
            Assert.Equal(text, PIC_DebugText.TrimForMessage(text, 300));
            // With no max given, 300 characters are cut to the first 260 and ... is appended. A
            // max equal to the length leaves the text as it is.
            Assert.Equal(new string('x', 260) + "...", PIC_DebugText.TrimForMessage(text));
        }
    }
}
