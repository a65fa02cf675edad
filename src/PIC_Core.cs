/*
 * Records, by Unity instance ID, where each loaded texture came from, describes materials and
 * textures with those sources, and flushes pending debug clicks once per GUI pass during map play.
 * Sources come in two ways: a postfix on ContentFinder<Texture2D>.Get records the requested path,
 * and RebuildKnownSources walks ThingDefs, TerrainDefs and static Texture fields. Both paths write
 * to one shared dictionary through RecordTexture, and the Describe methods read it under the same
 * lock. RegisterPath looks textures up through ContentFinder.Get, so while that postfix is patched
 * in, a texture it finds also gets a ContentFinder entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace PIC
{
    /// <summary>
    /// Runs after every Root.OnGUI call, so the checks below repeat on each GUI event.
    /// </summary>
    [HarmonyPatch(typeof(Root), nameof(Root.OnGUI))]
    public static class PIC_Patch_Root_OnGUI
    {
        public static void Postfix()
        {
            // Nothing is flushed on menus or when no map is current.
            if (!PIC_PlaySceneGuard.InPlayableMap)
                return;

            // Do NOT flush debug popups from Root.OnGUI while the cursor is over PIC windows.
            if (PIC_WindowInputGuard.MouseOverPICWindow())
                return;

            // Flush only one debug path per OnGUI pass.
            bool flushed = PIC_GizmoCommandDebugger.FlushPendingClick();
            // The gizmo path has priority, and the UI texture path runs only when the gizmo flush
            // returned false.
            if (!flushed)
                PIC_UITextureClickDebugger.FlushPendingClick();
        }
    }

    [HarmonyPatch]
    public static class PIC_Patch_ContentFinder_Texture2D_Get
    {
        /// <summary>
        /// Selects the Get overload by its exact parameter types (string, bool).
        /// </summary>
        public static MethodBase TargetMethod()
        {
            return AccessTools.Method(
                typeof(ContentFinder<Texture2D>),
                "Get",
                new Type[] { typeof(string), typeof(bool) },
                null);
        }

        /// <summary>
        /// __args holds the original call's arguments in order, so index 0 is the requested path;
        /// null results, meaning no texture was found, are never recorded.
        /// </summary>
        public static void Postfix(object[] __args, Texture2D __result)
        {
            if (__result == null || __args == null || __args.Length == 0)
                return;

            string path = __args[0] as string;
            if (string.IsNullOrEmpty(path))
                return;

            // For example, a request for "Things/Item/Foo" records
            // "ContentFinder<Texture2D>=Things/Item/Foo".
            PIC_TextureSourceDB.RecordTexture(__result, "ContentFinder<Texture2D>=" + path);
        }
    }

    /// <summary>
    /// Maps texture instance IDs to lists of unique source strings in first-seen order; the lock
    /// guards both the dictionary and the lists, since writers and readers share them.
    /// </summary>
    public static class PIC_TextureSourceDB
    {
        /// <summary>
        /// Entries are only ever added here, never removed.
        /// </summary>
        private static readonly Dictionary<int, List<string>> sourcesByTextureId = new Dictionary<int, List<string>>();
        private static readonly object locker = new object();

        public static void RecordTexture(Texture tex, string source)
        {
            if (tex == null || string.IsNullOrEmpty(source))
                return;

            int id = tex.GetInstanceID();
            lock (locker)
            {
                List<string> list;
                if (!sourcesByTextureId.TryGetValue(id, out list))
                {
                    list = new List<string>();
                    sourcesByTextureId[id] = list;
                }
                // A linear Contains check drops duplicates, so recording the same source twice
                // leaves the list unchanged.
                if (!list.Contains(source))
                    list.Add(source);
            }
        }

        /// <summary>
        /// Returns "-" for null, otherwise name, shader name if any, and the main texture's
        /// description, joined with " | ".
        /// </summary>
        public static string DescribeMaterial(Material mat)
        {
            if (mat == null)
                return "-";

            List<string> parts = new List<string>();
            parts.Add("Material.name=" + mat.name);

            if (mat.shader != null)
                parts.Add("Shader=" + mat.shader.name);

            Texture tex = mat.mainTexture;
            if (tex != null)
                parts.Add(DescribeTexture(tex));

            return string.Join(" | ", parts.Distinct().ToArray());
        }

        public static string DescribeTexture(Texture tex)
        {
            if (tex == null)
                return "-";

            List<string> parts = new List<string>();
            parts.Add("Texture.name=" + tex.name);

            int id = tex.GetInstanceID();
            lock (locker)
            {
                List<string> list;
                // Textures never recorded still describe themselves by name alone.
                if (sourcesByTextureId.TryGetValue(id, out list))
                    parts.AddRange(list);
            }

            // For a texture named "Foo" with two recorded sources the result is "Texture.name=Foo
            // | source1 | source2"; empty and repeated parts are dropped.
            return string.Join(" | ", parts.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray());
        }

        /// <summary>
        /// Steps run in order: things, terrain, static fields; an exception escaping one step skips
        /// the remaining steps and is only logged as a warning.
        /// </summary>
        public static void RebuildKnownSources()
        {
            try
            {
                RegisterThingDefs();
                RegisterTerrainDefs();
                RegisterStaticTexFields();
            }
            catch (Exception ex)
            {
                Log.Warning("[PIC] RebuildKnownSources warning: " + ex);
            }
        }

        private static void RegisterThingDefs()
        {
            foreach (ThingDef def in DefDatabase<ThingDef>.AllDefsListForReading)
            {
                if (def == null)
                    continue;

                if (def.graphicData != null)
                    RegisterPath(def.graphicData.texPath, "ThingDef." + def.defName + ".graphicData.texPath=");

                if (def.apparel != null)
                    RegisterPath(def.apparel.wornGraphicPath, "ThingDef." + def.defName + ".apparel.wornGraphicPath=");

                // These members are read by name through reflection; if one is missing or is not a
                // string, GetString yields null and RegisterPath ignores it.
                RegisterPath(PIC_Reflection.GetString(def, "uiIconPath"), "ThingDef." + def.defName + ".uiIconPath=");
                RegisterPath(PIC_Reflection.GetString(def, "iconPath"), "ThingDef." + def.defName + ".iconPath=");
            }
        }

        private static void RegisterTerrainDefs()
        {
            foreach (TerrainDef def in DefDatabase<TerrainDef>.AllDefsListForReading)
            {
                if (def == null)
                    continue;

                RegisterPath(PIC_Reflection.GetString(def, "texturePath"), "TerrainDef." + def.defName + ".texturePath=");
                RegisterPath(PIC_Reflection.GetString(def, "texPath"), "TerrainDef." + def.defName + ".texPath=");
            }
        }

        /// <summary>
        /// Every candidate variant of the path is looked up separately; variants that return null
        /// or throw are skipped silently, and each found texture is recorded under the prefix plus
        /// the exact candidate.
        /// </summary>
        private static void RegisterPath(string path, string prefix)
        {
            if (string.IsNullOrEmpty(path))
                return;

            foreach (string candidate in ExpandTexturePathCandidates(path))
            {
                try
                {
                    Texture2D tex = ContentFinder<Texture2D>.Get(candidate, false);
                    if (tex != null)
                        RecordTexture(tex, prefix + candidate);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Yields ten candidates: the path itself, four lowercase and four capitalized direction
        /// suffixes, and "_m"; for "Things/Bed" these run from "Things/Bed" through
        /// "Things/Bed_north" to "Things/Bed_m".
        /// </summary>
        private static IEnumerable<string> ExpandTexturePathCandidates(string path)
        {
            yield return path;
            yield return path + "_north";
            yield return path + "_east";
            yield return path + "_south";
            yield return path + "_west";
            yield return path + "_North";
            yield return path + "_East";
            yield return path + "_South";
            yield return path + "_West";
            yield return path + "_m";
        }

        private static void RegisterStaticTexFields()
        {
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly asm in asms)
            {
                Type[] types;
                try
                {
                    // GetTypes can throw for assemblies whose types fail to load; such an assembly
                    // is skipped entirely.
                    types = asm.GetTypes();
                }
                catch
                {
                    continue;
                }

                foreach (Type t in types)
                {
                    // Types without a namespace are skipped before the name tests, so a global
                    // "TexFoo" is never scanned.
                    if (t == null || string.IsNullOrEmpty(t.Namespace))
                        continue;

                    bool interesting = t.Namespace == "Verse" ||
                                       t.Namespace == "RimWorld" ||
                                       t.Namespace == "RimWorld.Planet" ||
                                       t.Name.StartsWith("Tex", StringComparison.Ordinal) ||
                                       t.Name.Contains("Tex") ||
                                       t.Name.Contains("Icon");

                    if (!interesting)
                        continue;

                    // Public and non-public static fields are scanned, including those of any base
                    // types that reflection returns for this lookup.
                    FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    foreach (FieldInfo f in fields)
                    {
                        // Any field typed as Texture or a subclass such as Texture2D qualifies.
                        if (!typeof(Texture).IsAssignableFrom(f.FieldType))
                            continue;

                        try
                        {
                            Texture tex = f.GetValue(null) as Texture;
                            // Fields holding null are skipped; the source names the declaring type
                            // and field, e.g. "StaticField=Verse.TexButton.Foo".
                            if (tex != null)
                                RecordTexture(tex, "StaticField=" + t.FullName + "." + f.Name);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }

    public static class PIC_Reflection
    {
        /// <summary>
        /// A Type argument means a static lookup on that type with no instance; any other object is
        /// searched through its runtime type. A field is tried first, then a parameterless
        /// property; an exception in either step moves on, and null is returned when nothing
        /// matches.
        /// </summary>
        public static object GetMemberValue(object obj, string name)
        {
            if (obj == null || string.IsNullOrEmpty(name))
                return null;

            Type t = obj as Type;
            object instance = obj;
            if (t == null)
            {
                t = obj.GetType();
            }
            else
            {
                instance = null;
            }

            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

            try
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null)
                    return f.GetValue(f.IsStatic ? null : instance);
            }
            catch
            {
            }

            try
            {
                PropertyInfo p = t.GetProperty(name, flags);
                // Indexers are excluded because reading them needs index arguments.
                if (p != null && p.GetIndexParameters().Length == 0)
                {
                    // true allows a non-public getter to be used.
                    MethodInfo getter = p.GetGetMethod(true);
                    if (getter != null)
                        return p.GetValue(getter.IsStatic ? null : instance, null);
                }
            }
            catch
            {
            }

            return null;
        }

        public static string GetString(object obj, string name)
        {
            object value = GetMemberValue(obj, name);
            // Values that are not strings come back as null rather than converted.
            return value as string;
        }

        /// <summary>
        /// Picks the first method with the given name and argument count, without checking
        /// parameter types; any failure, including a null args array or an exception from the call
        /// itself, returns null.
        /// </summary>
        public static object Invoke(object obj, string methodName, params object[] args)
        {
            if (obj == null || string.IsNullOrEmpty(methodName))
                return null;

            try
            {
                Type t = obj.GetType();
                MethodInfo m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);

                if (m == null)
                    return null;

                return m.Invoke(obj, args);
            }
            catch
            {
                return null;
            }
        }
    }

    public static class PIC_PlaySceneGuard
    {
        public static bool InPlayableMap
        {
            get
            {
                // Both the Playing state and a current map are required.
                return Current.ProgramState == ProgramState.Playing && Find.CurrentMap != null;
            }
        }
    }

    public static class PIC_WindowInputGuard
    {
        /// <summary>
        /// Returns true only when the cursor lies inside a Window_CellMaterialInspector or
        /// Window_UISourcePopup; other windows never block.
        /// </summary>
        public static bool MouseOverPICWindow()
        {
            if (Find.WindowStack == null)
                return false;

            Event e = Event.current;
            // Outside a GUI event there is no current event, so the answer is false.
            if (e == null)
                return false;

            Vector2 mouse = e.mousePosition;
            IList<Window> windows = Find.WindowStack.Windows;

            for (int i = 0; i < windows.Count; i++)
            {
                Window w = windows[i];
                if (w == null)
                    continue;

                if (w is Window_CellMaterialInspector || w is Window_UISourcePopup)
                {
                    // The GUI-space mouse position is compared directly against each window's
                    // rect.
                    if (w.windowRect.Contains(mouse))
                        return true;
                }
            }

            return false;
        }
    }
}
