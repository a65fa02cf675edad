/*
 * Collects every visual layer at one map cell and returns them sorted by ascending Altitude.
 * Terrain and under-terrain get fixed values of -10000 and -10001 so they come first, and the roof
 * gets 9999 so it comes last; things use their draw height in between. A pawn adds extra rows for
 * its body, worn apparel, primary weapon, hair and beard at small offsets above the pawn, and a
 * minified thing adds a row for its inner thing. Several members are read by name through
 * PIC_Reflection, and each row's source text comes from PIC_SourceResolver.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace PIC
{
    public static class PIC_CellLayerScanner
    {
        public static List<PIC_CellLayerInfo> Scan(
            Map map,
            IntVec3 cell)
        {
            List<PIC_CellLayerInfo> result =
                new List<PIC_CellLayerInfo>();

            AddTerrain(result, map, cell);
            AddUnderTerrain(result, map, cell);
            AddRoof(result, map, cell);
            AddThings(result, map, cell);

            // The sort uses only Altitude, so the fixed values decide where terrain, under-terrain
            // and roof rows land. With a single pawn at draw height 7, the order is under-terrain,
            // terrain, the pawn, its body and extras, then the roof.
            result.SortBy(
                delegate (PIC_CellLayerInfo x)
                {
                    return x.Altitude;
                });

            return result;
        }

        private static void AddTerrain(
            List<PIC_CellLayerInfo> result,
            Map map,
            IntVec3 cell)
        {
            TerrainDef terrain = map.terrainGrid.TerrainAt(cell);

            if (terrain == null)
                return;

            // DrawMatSingle is read by name. If it gives no Material, the row shows material "-",
            // has no preview and gets a source built from the def alone.
            Material mat = PIC_Reflection.GetMemberValue(
                terrain,
                "DrawMatSingle") as Material;

            result.Add(
                MakeInfo(
                    "Terrain",
                    terrain.LabelCap.ToString(),
                    terrain.defName,
                    mat,
                    -10000f,
                    PIC_SourceResolver.SourceFromDefAndMaterial(
                        terrain,
                        mat)));
        }

        private static void AddUnderTerrain(
            List<PIC_CellLayerInfo> result,
            Map map,
            IntVec3 cell)
        {
            // UnderTerrainAt is called by name with the cell; any result that is not a TerrainDef,
            // including no result, adds no row.
            object under = PIC_Reflection.Invoke(
                map.terrainGrid,
                "UnderTerrainAt",
                new object[] { cell });

            TerrainDef terrain = under as TerrainDef;

            if (terrain == null)
                return;

            Material mat = PIC_Reflection.GetMemberValue(
                terrain,
                "DrawMatSingle") as Material;

            // -10001 sorts under-terrain ahead of the terrain row at -10000.
            result.Add(
                MakeInfo(
                    "UnderTerrain",
                    terrain.LabelCap.ToString(),
                    terrain.defName,
                    mat,
                    -10001f,
                    PIC_SourceResolver.SourceFromDefAndMaterial(
                        terrain,
                        mat)));
        }

        private static void AddRoof(
            List<PIC_CellLayerInfo> result,
            Map map,
            IntVec3 cell)
        {
            RoofDef roof = map.roofGrid.RoofAt(cell);

            if (roof == null)
                return;

            // Roofs get no material or preview. Their fixed altitude of 9999 puts the row last
            // unless a thing's draw height is greater.
            result.Add(
                new PIC_CellLayerInfo
                {
                    LayerName = "Roof",
                    Label = roof.LabelCap.ToString(),
                    DefName = roof.defName,
                    MaterialName = "-",
                    Source = PIC_SourceResolver.SourceFromDefAndMaterial(roof, null),
                    Altitude = 9999f,
                    Texture = null,
                    Material = null
                });
        }

        private static void AddThings(
            List<PIC_CellLayerInfo> result,
            Map map,
            IntVec3 cell)
        {
            List<Thing> things =
                map.thingGrid.ThingsListAt(cell);

            if (things == null || things.Count == 0)
                return;

            for (int i = 0; i < things.Count; i++)
            {
                Thing thing = things[i];

                // Things with a null def are skipped; every other thing adds a row at its own draw
                // height.
                if (thing == null || thing.def == null)
                    continue;

                AddThingLayer(
                    result,
                    thing,
                    "Thing",
                    thing.DrawPos.y);

                Pawn pawn = thing as Pawn;

                if (pawn != null)
                    AddPawnExtraLayers(result, pawn);

                MinifiedThing minified = thing as MinifiedThing;

                // The inner thing of a minified item is listed 0.01 above its container, so it
                // sorts right after it.
                if (minified != null && minified.InnerThing != null)
                {
                    AddThingLayer(
                        result,
                        minified.InnerThing,
                        "MinifiedInnerThing",
                        thing.DrawPos.y + 0.01f);
                }
            }
        }

        private static void AddPawnExtraLayers(
            List<PIC_CellLayerInfo> result,
            Pawn pawn)
        {
            // All pawn extras sit above the pawn's own row. For a pawn at draw height 7, the body
            // is 7.01, apparel is 7.03, 7.031 and so on in worn order, the weapon 7.21, hair 7.31
            // and beard 7.32. These numbers only order the list.
            float basey = pawn.DrawPos.y + 0.01f;

            TryAddPawnBodyGraphic(result, pawn, basey);

            if (pawn.apparel != null)
            {
                var worn = pawn.apparel.WornApparel;

                for (int i = 0; i < worn.Count; i++)
                {
                    Apparel app = worn[i];

                    if (app == null)
                        continue;

                    AddThingLayer(
                        result,
                        app,
                        "PawnApparel",
                        basey + 0.02f + i * 0.001f);
                }
            }

            if (pawn.equipment != null && pawn.equipment.Primary != null)
            {
                AddThingLayer(
                    result,
                    pawn.equipment.Primary,
                    "PawnEquipment",
                    basey + 0.20f);
            }

            TryAddPawnStyleDef(
                result,
                pawn,
                "HairDef",
                "hairDef",
                basey + 0.30f);

            TryAddPawnStyleDef(
                result,
                pawn,
                "BeardDef",
                "beardDef",
                basey + 0.31f);
        }

        private static void TryAddPawnBodyGraphic(
            List<PIC_CellLayerInfo> result,
            Pawn pawn,
            float altitude)
        {
            // BodyGraphic is reached through the pawn drawer's renderer by name. Any exception
            // along the way is swallowed, so the pawn just gets no body row.
            try
            {
                object renderer = PIC_Reflection.GetMemberValue(
                    pawn.Drawer,
                    "renderer");

                object graphicObj = PIC_Reflection.GetMemberValue(
                    renderer,
                    "BodyGraphic");

                Graphic graphic = graphicObj as Graphic;

                if (graphic == null)
                    return;

                Material mat = null;

                try
                {
                    // MatAt uses the pawn's current rotation; if it throws, the graphic's single
                    // material is used instead.
                    mat = graphic.MatAt(
                        pawn.Rotation,
                        pawn);
                }
                catch
                {
                    mat = graphic.MatSingle;
                }

                result.Add(
                    MakeInfo(
                        "PawnBody",
                        pawn.LabelShortCap,
                        pawn.def?.defName ?? "-",
                        mat,
                        altitude,
                        PIC_SourceResolver.SourceFromDefAndMaterial(
                            pawn.def,
                            mat)));
            }
            catch
            {
            }
        }

        private static void TryAddPawnStyleDef(
            List<PIC_CellLayerInfo> result,
            Pawn pawn,
            string displayLayer,
            string memberName,
            float altitude)
        {
            try
            {
                object def = null;

                // The def is looked for on pawn.story first, then on the pawn's style member if
                // not found. Only a Def result adds a row, and any exception ends the attempt
                // without a row.
                if (pawn.story != null)
                {
                    def = PIC_Reflection.GetMemberValue(
                        pawn.story,
                        memberName);
                }

                if (def == null)
                {
                    object styleObj = PIC_Reflection.GetMemberValue(
                        pawn,
                        "style");

                    def = PIC_Reflection.GetMemberValue(
                        styleObj,
                        memberName);
                }

                Def d = def as Def;

                if (d == null)
                    return;

                result.Add(
                    new PIC_CellLayerInfo
                    {
                        LayerName = displayLayer,
                        Label = d.LabelCap.ToString(),
                        DefName = d.defName,
                        MaterialName = "-",
                        Source = PIC_SourceResolver.SourceFromDefAndMaterial(
                            d,
                            null),
                        Altitude = altitude,
                        Texture = null,
                        Material = null
                    });
            }
            catch
            {
            }
        }

        private static void AddThingLayer(
            List<PIC_CellLayerInfo> result,
            Thing thing,
            string layerName,
            float altitude)
        {
            Material mat = TryGetThingMaterial(thing);

            // The layer name joins the caller's label with the def's altitude layer; a null def
            // leaves the label followed by " / ".
            result.Add(
                MakeInfo(
                    layerName + " / " +
                        thing.def?.altitudeLayer.ToString(),
                    thing.LabelCap.ToString(),
                    thing.def?.defName ?? "-",
                    mat,
                    altitude,
                    PIC_SourceResolver.SourceFromThingAndMaterial(
                        thing,
                        mat)));
        }

        private static Material TryGetThingMaterial(Thing thing)
        {
            try
            {
                // Reading Graphic can throw, and the outer catch turns that into null; a MatAt
                // failure falls back to MatSingle, as for pawn bodies.
                Graphic graphic = thing.Graphic;

                if (graphic == null)
                    return null;

                try
                {
                    return graphic.MatAt(
                        thing.Rotation,
                        thing);
                }
                catch
                {
                    return graphic.MatSingle;
                }
            }
            catch
            {
                return null;
            }
        }

        private static PIC_CellLayerInfo MakeInfo(
            string layer,
            string label,
            string defName,
            Material mat,
            float altitude,
            string source)
        {
            // Null text inputs become "-". The preview texture is the material's mainTexture, so a
            // material without one shows its name but no image.
            Texture tex = null;
            string matName = "-";

            if (mat != null)
            {
                matName = mat.name;

                if (mat.mainTexture != null)
                    tex = mat.mainTexture;
            }

            return new PIC_CellLayerInfo
            {
                LayerName = layer ?? "-",
                Label = label ?? "-",
                DefName = defName ?? "-",
                MaterialName = matName,
                Source = string.IsNullOrEmpty(source) ? "-" : source,
                Altitude = altitude,
                Texture = tex,
                Material = mat
            };
        }
    }
}
