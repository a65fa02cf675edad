/*
 * Hooks every Widgets.DrawTextureFitted overload, public or not, that takes a Rect and then a
 * Texture, and offers each drawn texture to PIC_UITextureClickDebugger.TryCapture before the
 * original runs. Captures from here are labelled "Widgets.DrawTextureFitted", which earns 20 extra
 * points in that class's Score.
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
    public static class PIC_Patch_Widgets_DrawTextureFitted
    {
        public static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (MethodInfo method in typeof(Widgets).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (method.Name != "DrawTextureFitted")
                {
                    continue;
                }

                ParameterInfo[] ps = method.GetParameters();
                if (ps.Length < 2)
                {
                    continue;
                }

                if (ps[0].ParameterType != typeof(Rect))
                {
                    continue;
                }

                if (!typeof(Texture).IsAssignableFrom(ps[1].ParameterType))
                {
                    continue;
                }

                yield return method;
            }
        }

        /// <summary>
        /// The label is fixed here instead of being taken from __originalMethod, so it always
        /// contains the text Score looks for.
        /// </summary>
        public static void Prefix(MethodBase __originalMethod, object[] __args)
        {
            if (__args == null || __args.Length < 2)
            {
                return;
            }

            if (!(__args[0] is Rect rect))
            {
                return;
            }

            Texture texture = __args[1] as Texture;
            if (texture == null)
            {
                return;
            }

            PIC_UITextureClickDebugger.TryCapture(rect, texture, "Widgets.DrawTextureFitted");
        }
    }
}
