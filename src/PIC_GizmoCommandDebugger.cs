/*
 * Records which command button was under a left click and reports its label, type, icons, toggle
 * state and the objects its fields point to. A patch on the gizmo drawing routine calls TryCapture
 * with the command and its screen rect during the press; FlushPendingClick then picks the best
 * capture, builds the report and opens the same popup window used for plain textures. It pulls
 * that click's texture captures from PIC_UITextureClickDebugger and then clears them there. It
 * shares that class's Enabled switch but keeps its own per-frame list and flush marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Verse;

namespace PIC
{
    public static class PIC_GizmoCommandDebugger
    {
        /// <summary>
        /// One command seen under the cursor together with the icons read from it.
        /// </summary>
        private class GizmoCapture
        {
            public Command command;
            public Rect rect;
            public Texture icon;
            public Texture disabledIcon;
            public int frame;
        }

        private static readonly List<GizmoCapture> captures = new List<GizmoCapture>();
        private static int activeFrame = -1;
        private static int lastFlushedFrame = -1;

        /// <summary>
        /// Same guards as the texture capture, plus a null check, so every stored capture has a
        /// command.
        /// </summary>
        public static void TryCapture(Command command, Rect rect)
        {
            if (!PIC_UITextureClickDebugger.Enabled)
            {
                return;
            }

            if (!PIC_PlaySceneGuard.InPlayableMap)
            {
                return;
            }

            if (PIC_WindowInputGuard.MouseOverPICWindow())
            {
                return;
            }

            if (command == null)
            {
                return;
            }

            Event e = Event.current;
            if (e == null || e.type != EventType.MouseDown || e.button != 0)
            {
                return;
            }

            if (!Mouse.IsOver(rect))
            {
                return;
            }

            // A new frame number discards captures from an earlier click.
            int frame = Time.frameCount;
            if (activeFrame != frame)
            {
                activeFrame = frame;
                captures.Clear();
            }

            // Icons are read by member name through PIC_Reflection; a missing value or one that is
            // not a Texture becomes null, which costs 100 points in Score.
            Texture icon = PIC_Reflection.GetMemberValue(command, "icon") as Texture;
            Texture disabledIcon = PIC_Reflection.GetMemberValue(command, "disabledIcon") as Texture;

            captures.Add(new GizmoCapture
            {
                command = command,
                rect = rect,
                icon = icon,
                disabledIcon = disabledIcon,
                frame = frame
            });
        }

        /// <summary>
        /// Returns true only when a report and popup were produced; false when disabled, when
        /// nothing was captured, when the frame was already reported, or when no usable best
        /// capture exists.
        /// </summary>
        public static bool FlushPendingClick()
        {
            if (!PIC_UITextureClickDebugger.Enabled)
            {
                return false;
            }

            if (captures.Count == 0)
            {
                return false;
            }

            if (activeFrame == lastFlushedFrame)
            {
                return false;
            }

            lastFlushedFrame = activeFrame;

            // OrderByDescending is stable, so among equal scores the earliest captured command
            // wins.
            GizmoCapture best = captures
                .OrderByDescending(x => Score(x))
                .FirstOrDefault();

            if (best == null || best.command == null)
            {
                captures.Clear();
                return false;
            }

            string label = GetCommandLabel(best.command);
            string commandType = best.command.GetType().FullName;
            string iconSource = best.icon != null ? PIC_TextureSourceDB.DescribeTexture(best.icon) : "-";
            string disabledIconSource = best.disabledIcon != null ? PIC_TextureSourceDB.DescribeTexture(best.disabledIcon) : "-";
            string ownerInfo = DescribeCommandOwner(best.command);
            string toggleInfo = DescribeToggleState(best.command);

            string msg =
                "[PIC] Gizmo clicked: " + label +
                " | type=" + commandType +
                " | icon=" + (best.icon != null ? best.icon.name : "-") +
                " | source=" + iconSource;

            PIC_DebugText.BlueMessage(PIC_DebugText.TrimForMessage(msg, 420));

            string details =
                "Label: " + label + "\n" +
                "CommandType: " + commandType + "\n" +
                "Rect: " + best.rect + "\n" +
                "ToggleState: " + toggleInfo + "\n" +
                "Icon: " + iconSource + "\n" +
                "DisabledIcon: " + disabledIconSource + "\n" +
                "Owner/Source fields:\n" + ownerInfo;

            // The texture captures of the same click, ranked by the texture debugger's own
            // scoring.
            List<PIC_UITextureInfo> textures = PIC_UITextureClickDebugger.SnapshotCurrentCaptures();

            // A returned overlay record goes first, and every index is renumbered so each one
            // matches its row position.
            PIC_UITextureInfo overlayInfo = PIC_ToggleOverlayUtility.TryMakeToggleOverlayInfo(best.command, best.rect, textures.Count);
            if (overlayInfo != null)
            {
                textures.Insert(0, overlayInfo);
                for (int i = 0; i < textures.Count; i++)
                {
                    textures[i].index = i;
                }
            }

            PIC_UISourcePopupData popupData = new PIC_UISourcePopupData
            {
                title = "PIC Gizmo UI Source Inspector",
                summary = "Clicked Gizmo: " + label + "    Type: " + commandType + "    UI textures under cursor: " + textures.Count,
                commandDetails = details,
                textures = textures
            };

            Find.WindowStack.Add(new Window_UISourcePopup(popupData));

            Log.Message("<color=" + PIC_DebugText.Blue + ">[PIC] Gizmo / Command clicked\n" +
                        details +
                        "\nUI textures under cursor: " + textures.Count + "</color>");

            // With the texture captures cleared, PIC_UITextureClickDebugger.FlushPendingClick, if
            // it runs after this for the same click, returns at its empty-list check and opens no
            // second popup.
            PIC_UITextureClickDebugger.ClearCurrentCaptures();
            captures.Clear();
            return true;
        }

        /// <summary>
        /// Example: a command with an icon in the 75x75 rect the patch builds scores 100 + 50 + 20
        /// + 20 = 190; one without an icon, 150 wide and 75 high, scores 50 + 20 = 70. Stored
        /// captures always hold a command, so every one gets the 50.
        /// </summary>
        private static int Score(GizmoCapture c)
        {
            if (c == null)
            {
                return -9999;
            }

            int score = 0;

            if (c.icon != null)
            {
                score += 100;
            }

            if (c.command != null)
            {
                score += 50;
            }

            if (c.rect.width >= 60f && c.rect.width <= 95f)
            {
                score += 20;
            }

            if (c.rect.height >= 60f && c.rect.height <= 95f)
            {
                score += 20;
            }

            return score;
        }

        /// <summary>
        /// Tries LabelCap, ignoring any exception it throws, then the defaultLabel member, then the
        /// command's type name, so the result is never empty.
        /// </summary>
        private static string GetCommandLabel(Command command)
        {
            try
            {
                if (!command.LabelCap.NullOrEmpty())
                {
                    return command.LabelCap;
                }
            }
            catch
            {
            }

            string s = PIC_Reflection.GetString(command, "defaultLabel");
            if (!s.NullOrEmpty())
            {
                return s;
            }

            return command.GetType().Name;
        }

        /// <summary>
        /// Non-toggle commands give "-"; for toggles the isActive member is invoked as a
        /// Func&lt;bool&gt;, and an exception from the read or the delegate is reported by its type
        /// name.
        /// </summary>
        private static string DescribeToggleState(Command command)
        {
            if (!(command is Command_Toggle))
            {
                return "-";
            }

            try
            {
                object isActiveObj = PIC_Reflection.GetMemberValue(command, "isActive");
                Func<bool> f = isActiveObj as Func<bool>;
                if (f != null)
                {
                    return f() ? "ON / usually green check overlay" : "OFF / usually red X overlay";
                }

                return "Command_Toggle, but isActive delegate not found";
            }
            catch (Exception ex)
            {
                return "Command_Toggle, read failed: " + ex.GetType().Name;
            }
        }

        /// <summary>
        /// Lists the instance fields, public and non-public, returned for the command's runtime
        /// type, one indented line each, keeping only values DescribeInterestingValue recognises;
        /// fields that throw on read or hold null are skipped.
        /// </summary>
        private static string DescribeCommandOwner(Command command)
        {
            if (command == null)
            {
                return "-";
            }

            List<string> parts = new List<string>();

            FieldInfo[] fields = command.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo f = fields[i];
                object value = null;

                try
                {
                    value = f.GetValue(command);
                }
                catch
                {
                    continue;
                }

                if (value == null)
                {
                    continue;
                }

                string desc = DescribeInterestingValue(value);
                if (!desc.NullOrEmpty())
                {
                    parts.Add("  " + f.Name + " = " + desc);
                }
            }

            // When the field loop already listed a hotKey field, this line is identical ("  hotKey
            // = ..."), so Distinct below drops the duplicate.
            object hotKeyObj = PIC_Reflection.GetMemberValue(command, "hotKey");
            string hotKeyText = DescribeInterestingValue(hotKeyObj);
            if (!hotKeyText.NullOrEmpty())
            {
                parts.Add("  hotKey = " + hotKeyText);
            }

            if (parts.Count == 0)
            {
                // Keeps the two-space indent of the list lines when nothing was found.
                return "  -";
            }

            return string.Join("\n", parts.Distinct().ToArray());
        }

        /// <summary>
        /// Checks are made in order and the first match wins. Values of other types are described
        /// only when the type name contains one of the listed words, and then with a def member
        /// when one holds a Def; a string field, for example, is System.String, matches nothing and
        /// yields null, so the caller omits it.
        /// </summary>
        private static string DescribeInterestingValue(object value)
        {
            if (value == null)
            {
                return null;
            }

            Def def = value as Def;
            if (def != null)
            {
                return value.GetType().FullName + " / defName=" + def.defName;
            }

            Thing thing = value as Thing;
            if (thing != null)
            {
                return value.GetType().FullName + " / thing=" + thing.LabelCap + " / def=" + (thing.def != null ? thing.def.defName : null);
            }

            Hediff hediff = value as Hediff;
            if (hediff != null)
            {
                return value.GetType().FullName + " / hediff=" + (hediff.def != null ? hediff.def.defName : null);
            }

            HediffComp hediffComp = value as HediffComp;
            if (hediffComp != null)
            {
                return value.GetType().FullName + " / parentHediff=" + (hediffComp.parent != null && hediffComp.parent.def != null ? hediffComp.parent.def.defName : null);
            }

            ThingComp thingComp = value as ThingComp;
            if (thingComp != null)
            {
                return value.GetType().FullName + " / parentThing=" + (thingComp.parent != null && thingComp.parent.def != null ? thingComp.parent.def.defName : null);
            }

            Type t = value.GetType();
            string name = t.FullName ?? t.Name;

            if (name.Contains("Ability") || name.Contains("Verb") || name.Contains("Designator") || name.Contains("Comp") || name.Contains("Gizmo"))
            {
                object defObj = PIC_Reflection.GetMemberValue(value, "def");
                Def defFromValue = defObj as Def;
                if (defFromValue != null)
                {
                    return name + " / def=" + defFromValue.defName;
                }

                return name;
            }

            return null;
        }
    }
}
