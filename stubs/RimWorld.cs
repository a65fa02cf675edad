/*
 * Stand-in for the game's RimWorld, RimWorld.Planet and LudeonTK namespaces, which are not
 * served here: only the types and members that src/ uses, by name or by reflection. They
 * hold what the host sets.
 */
using System;
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NeutralEvent = new MessageTypeDef { defName = "NeutralEvent" };
    }

    public class Apparel : Thing
    {
    }

    public class Pawn_ApparelTracker
    {
        public List<Apparel> WornApparel = new List<Apparel>();
    }

    public class Pawn_StoryTracker
    {
        public Def hairDef;
    }

    public class Pawn_StyleTracker
    {
        public Def beardDef;
    }
}

namespace RimWorld.Planet
{
    public class MapParent
    {
        public string LabelCap;
    }
}

namespace LudeonTK
{
    /// <summary>
    /// Marks a static method as an entry of the debug actions menu, under its category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DebugActionAttribute : Attribute
    {
        public string category;
        public string label;

        public DebugActionAttribute(string category, string label)
        {
            this.category = category;
            this.label = label;
        }
    }
}
