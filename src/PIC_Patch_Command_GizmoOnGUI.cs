/*
 * Hooks Command.GizmoOnGUI so that before each command button is drawn, the command and an
 * estimate of its screen rect go to PIC_GizmoCommandDebugger.TryCapture. The rect is rebuilt from
 * the draw position and the command's own width, with a fixed height.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Verse;
using RimWorld;

namespace PIC
{
    [HarmonyPatch]
    public static class PIC_Patch_Command_GizmoOnGUI
    {
        /// <summary>
        /// Keeps instance overloads declared for Command that take at least two parameters, the
        /// first a Vector2; Prefix treats the second as the maximum width.
        /// </summary>
        public static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (MethodInfo method in typeof(Command).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.Name != "GizmoOnGUI")
                {
                    continue;
                }

                ParameterInfo[] ps = method.GetParameters();
                if (ps.Length < 2)
                {
                    continue;
                }

                if (ps[0].ParameterType == typeof(Vector2))
                {
                    yield return method;
                }
            }
        }

        /// <summary>
        /// Example: loc (200, 900) and a GetWidth result of 75 give rect (200, 900, 75, 75).
        /// maxWidth stays 9999 when the second argument is not a float.
        /// </summary>
        public static void Prefix(Command __instance, object[] __args)
        {
            if (__instance == null || __args == null || __args.Length < 2)
            {
                return;
            }

            if (!(__args[0] is Vector2 loc))
            {
                return;
            }

            float maxWidth = 9999f;
            if (__args[1] is float f)
            {
                maxWidth = f;
            }

            float width = GetGizmoWidth(__instance, maxWidth);
            float height = 75f;

            Rect rect = new Rect(loc.x, loc.y, width, height);
            PIC_GizmoCommandDebugger.TryCapture(__instance, rect);
        }

        /// <summary>
        /// Looks up GetWidth(float) on the runtime type, falling back to Gizmo's; Invoke still
        /// dispatches to any override. An exception or a non-float result gives 75.
        /// </summary>
        private static float GetGizmoWidth(Command command, float maxWidth)
        {
            try
            {
                MethodInfo m = AccessTools.Method(command.GetType(), "GetWidth", new System.Type[] { typeof(float) });
                if (m == null)
                {
                    m = AccessTools.Method(typeof(Gizmo), "GetWidth", new System.Type[] { typeof(float) });
                }

                if (m != null)
                {
                    object o = m.Invoke(command, new object[] { maxWidth });
                    if (o is float width)
                    {
                        return width;
                    }
                }
            }
            catch
            {
            }

            return 75f;
        }
    }
}
