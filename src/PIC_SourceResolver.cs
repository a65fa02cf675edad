/*
 * Builds the one-line source text shown for each layer. It collects texture-path members from a
 * def plus a description of the material, then joins them with " | ". A ThingDef adds its
 * graphicData.texPath and apparel adds its worn graphic path. Any def is also probed by name for
 * texPath, texturePath, uiIconPath, iconPath and graphicData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace PIC
{
    public static class PIC_SourceResolver
    {
        public static string SourceFromThingAndMaterial(
            Thing thing,
            Material mat)
        {
            List<string> parts = new List<string>();

            if (thing != null && thing.def != null)
            {
                AddDefSources(parts, thing.def);

                if (thing.def.apparel != null &&
                    !string.IsNullOrEmpty(thing.def.apparel.wornGraphicPath))
                {
                    parts.Add(
                        "apparel.wornGraphicPath=" +
                        thing.def.apparel.wornGraphicPath);
                }
            }

            if (mat != null)
                parts.Add(PIC_TextureSourceDB.DescribeMaterial(mat));

            return JoinUnique(parts);
        }

        public static string SourceFromDefAndMaterial(
            object defObj,
            Material mat)
        {
            List<string> parts = new List<string>();

            AddDefSources(parts, defObj);

            if (mat != null)
                parts.Add(PIC_TextureSourceDB.DescribeMaterial(mat));

            return JoinUnique(parts);
        }

        public static void AddDefSources(List<string> parts, object defObj)
        {
            if (defObj == null)
                return;

            ThingDef thingDef = defObj as ThingDef;

            // For a ThingDef, the graphicData path is added here and again by the by-name read
            // below. JoinUnique drops the second copy, so "graphicData.texPath=X" appears once.
            if (thingDef != null &&
                thingDef.graphicData != null &&
                !string.IsNullOrEmpty(thingDef.graphicData.texPath))
            {
                parts.Add("graphicData.texPath=" + thingDef.graphicData.texPath);
            }

            // Reading by name lets any def type supply these paths; a value that is null or empty
            // adds nothing.
            AddStringMember(parts, defObj, "texPath");
            AddStringMember(parts, defObj, "texturePath");
            AddStringMember(parts, defObj, "uiIconPath");
            AddStringMember(parts, defObj, "iconPath");

            object gd = PIC_Reflection.GetMemberValue(
                defObj,
                "graphicData");

            GraphicData graphicData = gd as GraphicData;

            if (graphicData != null && !string.IsNullOrEmpty(graphicData.texPath))
            {
                parts.Add(
                    "graphicData.texPath=" +
                    graphicData.texPath);
            }
        }

        private static void AddStringMember(
            List<string> parts,
            object obj,
            string memberName)
        {
            string value = PIC_Reflection.GetString(
                obj,
                memberName);

            if (!string.IsNullOrEmpty(value))
                parts.Add(memberName + "=" + value);
        }

        private static string JoinUnique(List<string> parts)
        {
            // An empty list gives "-". Otherwise empty entries and repeats are dropped while
            // first-seen order is kept, so [a, b, a] gives "a | b".
            if (parts == null || parts.Count == 0)
                return "-";

            return string.Join(
                " | ",
                parts
                    .Where(x => !string.IsNullOrEmpty(x))
                    .Distinct()
                    .ToArray());
        }
    }
}
