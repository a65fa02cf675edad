/*
 * Collects the textures drawn under the cursor during the frame of a left mouse press, then ranks
 * and reports them. Drawing patches feed TryCapture, which keeps captures only for the newest
 * click frame and numbers them in draw order. SnapshotCurrentCaptures merges duplicates, scores
 * each capture and turns the ranked list into info records, which FlushPendingClick and the gizmo
 * debugger both use. FlushPendingClick reports a frame at most once, as an on-screen message, a
 * popup window and a log entry, and then empties the list. The list, the frame markers and the
 * counter are static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Verse;
using HarmonyLib;

namespace PIC
{
    public static class PIC_UITextureClickDebugger
    {
        /// <summary>
        /// One texture draw seen under the cursor; order is its place among that frame's captures,
        /// starting at 0, and it lowers the score.
        /// </summary>
        private class Capture
        {
            public Texture texture;
            public Rect rect;
            public string method;
            public int order;
        }

        /// <summary>
        /// Holds captures for activeFrame only; the first capture of a new frame empties it.
        /// </summary>
        private static readonly List<Capture> captures = new List<Capture>();
        /// <summary>
        /// Frame of the latest captured click, -1 until the first capture.
        /// </summary>
        private static int activeFrame = -1;
        /// <summary>
        /// When this equals activeFrame the click has been reported, so captures added later in
        /// that frame are never reported and are dropped by the next frame's first capture.
        /// </summary>
        private static int lastFlushedFrame = -1;
        private static int drawOrder = 0;

        /// <summary>
        /// Switch read by both debuggers; nothing in this class sets it.
        /// </summary>
        public static bool Enabled;

        public static void TryCapture(Rect rect, Texture texture, string method = "Unknown")
        {
            // Each guard returns early, so a draw is kept only when it is a left-button press
            // inside rect, in a playable map, and PIC_WindowInputGuard.MouseOverPICWindow() is
            // false.
            if (!Enabled || texture == null)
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

            Event e = Event.current;
            if (e == null || e.type != EventType.MouseDown || e.button != 0)
            {
                return;
            }

            if (!Mouse.IsOver(rect))
            {
                return;
            }

            // A new frame number resets the list and the counter, so draws from an earlier click
            // never mix with this one.
            int frame = Time.frameCount;
            if (activeFrame != frame)
            {
                activeFrame = frame;
                captures.Clear();
                drawOrder = 0;
            }

            captures.Add(new Capture
            {
                texture = texture,
                rect = rect,
                method = method,
                order = drawOrder++
            });
        }

        public static List<PIC_UITextureInfo> SnapshotCurrentCaptures()
        {
            List<PIC_UITextureInfo> list = new List<PIC_UITextureInfo>();
            if (captures.Count == 0)
            {
                return list;
            }

            // Keeps the first, lowest-order capture of each texture and rounded rect, so the same
            // texture drawn at x 10.4 and x 10.2 with equal y and size counts once.
            List<Capture> distinct = captures
                .GroupBy(x => TextureRectKey(x))
                .Select(x => x.First())
                .ToList();

            // Highest score first; equal scores put the smaller area first.
            List<Capture> ordered = distinct
                .OrderByDescending(x => Score(x))
                .ThenBy(x => x.rect.width * x.rect.height)
                .ToList();

            // index is the rank, 0 being the best match.
            for (int i = 0; i < ordered.Count; i++)
            {
                Capture c = ordered[i];
                list.Add(new PIC_UITextureInfo
                {
                    index = i,
                    score = Score(c),
                    textureName = c.texture != null ? c.texture.name : "-",
                    rect = c.rect,
                    method = c.method ?? "-",
                    source = c.texture != null ? PIC_TextureSourceDB.DescribeTexture(c.texture) : "-"
                });
            }

            return list;
        }

        public static void ClearCurrentCaptures()
        {
            captures.Clear();
        }

        public static void FlushPendingClick()
        {
            if (!Enabled)
            {
                return;
            }

            if (captures.Count == 0)
            {
                return;
            }

            // Stops a second report of the same click frame.
            if (activeFrame == lastFlushedFrame)
            {
                return;
            }

            lastFlushedFrame = activeFrame;

            List<PIC_UITextureInfo> candidates = SnapshotCurrentCaptures();
            PIC_UITextureInfo best = candidates.FirstOrDefault();

            if (best == null)
            {
                captures.Clear();
                return;
            }

            string msg =
                "[PIC] UI textures under cursor: " +
                "best=" + best.textureName +
                " | count=" + candidates.Count +
                " | source=" + best.source;

            PIC_DebugText.BlueMessage(PIC_DebugText.TrimForMessage(msg, 360));

            PIC_UISourcePopupData data = new PIC_UISourcePopupData
            {
                title = "PIC UI Source Inspector",
                summary = "UI textures under cursor: " + candidates.Count,
                commandDetails = null,
                textures = candidates
            };

            Find.WindowStack.Add(new Window_UISourcePopup(data));

            StringBuilder sb = new StringBuilder();
            // The color tag opened here is closed by the last appended line, so the whole log
            // entry is tinted.
            sb.AppendLine("<color=" + PIC_DebugText.Blue + ">[PIC] UI texture candidates under cursor:");
            for (int i = 0; i < candidates.Count; i++)
            {
                PIC_UITextureInfo info = candidates[i];
                sb.AppendLine(
                    "#" + i +
                    " score=" + info.score +
                    " tex=" + info.textureName +
                    " rect=" + info.rect +
                    " method=" + info.method +
                    " source=" + info.source
                );
            }
            sb.AppendLine("</color>");
            Log.Message(sb.ToString());

            // Emptied so the next flush has nothing to report until a new click is captured.
            captures.Clear();
        }

        /// <summary>
        /// Builds a key from the texture's instance id and the rect rounded to whole pixels, for
        /// example "1234|10|21|64|64" for rect (10.4, 20.6, 64, 64).
        /// </summary>
        private static string TextureRectKey(Capture c)
        {
            return
                c.texture.GetInstanceID() + "|" +
                Mathf.RoundToInt(c.rect.x) + "|" +
                Mathf.RoundToInt(c.rect.y) + "|" +
                Mathf.RoundToInt(c.rect.width) + "|" +
                Mathf.RoundToInt(c.rect.height);
        }

        /// <summary>
        /// Example: a texture named "icon" in a 64x64 rect (area 4096) drawn by
        /// "Widgets.DrawTextureFitted" at order 5 scores 100 + 30 + 20 - 1 = 149; "ButtonBG" at
        /// 200x40 (area 8000), order 0, scores -100 - 25 = -125.
        /// </summary>
        private static int Score(Capture c)
        {
            if (c == null || c.texture == null)
            {
                return -9999;
            }

            string rawName = c.texture.name ?? string.Empty;
            string lower = rawName.ToLowerInvariant();
            int score = 0;

            if (LooksLikeBackground(lower))
            {
                score -= 100;
            }
            else
            {
                score += 100;
            }

            float area = c.rect.width * c.rect.height;
            // Areas above 5000 and up to 6000 get neither the bonus nor the penalty.
            if (area >= 400f && area <= 5000f)
            {
                score += 30;
            }

            if (area > 6000f)
            {
                score -= 25;
            }

            if (!string.IsNullOrEmpty(c.method) && c.method.Contains("DrawTextureFitted"))
            {
                score += 20;
            }

            // Integer division: orders 0 to 2 lose nothing, 3 to 5 lose 1, and so on.
            score -= c.order / 3;
            return score;
        }

        /// <summary>
        /// Tests substrings of the lowercased texture name, with "blank" and "clear" matched only
        /// as the whole name; an empty name is not a background and so gets the +100.
        /// </summary>
        private static bool LooksLikeBackground(string lower)
        {
            if (string.IsNullOrEmpty(lower))
            {
                return false;
            }

            return
                lower.Contains("solidcolortex") ||
                lower.Contains("buttonbg") ||
                lower.Contains("desbutbg") ||
                lower.Contains("highlight") ||
                lower.Contains("highlieht") ||
                lower.Contains("mouseover") ||
                lower.Contains("atlasclick") ||
                lower.Contains("atlas") ||
                lower.Contains("shadow") ||
                lower.Contains("white") ||
                lower.Contains("grey") ||
                lower.Contains("gray") ||
                lower == "blank" ||
                lower == "clear";
        }
    }
}
