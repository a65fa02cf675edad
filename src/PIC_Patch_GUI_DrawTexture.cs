/*
 * Hooks Unity's GUI.DrawTexture and GUI.DrawTextureWithTexCoords so each texture they draw is
 * offered to PIC_UITextureClickDebugger.TryCapture, which decides whether to keep it. Harmony
 * calls TargetMethods to choose the overloads and runs Prefix before each call; Prefix returns
 * nothing, so the original draw always proceeds.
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
    public static class PIC_Patch_GUI_DrawTexture
    {
        /// <summary>
        /// Only public static overloads whose first parameter is a Rect and whose second is Texture
        /// or a subclass, so Prefix can read both from fixed argument positions.
        /// </summary>
        public static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (MethodInfo method in typeof(GUI).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (method.Name != "DrawTexture" && method.Name != "DrawTextureWithTexCoords")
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
        /// __args gives the arguments as objects, letting one prefix serve overloads with different
        /// parameter lists; the label becomes, for example, "GUI.DrawTexture".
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

            string methodName = __originalMethod != null ? __originalMethod.Name : "DrawTexture";
            PIC_UITextureClickDebugger.TryCapture(rect, texture, "GUI." + methodName);
        }
    }
}
