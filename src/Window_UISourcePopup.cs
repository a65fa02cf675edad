/*
 * Shows a report from either debugger in a window that can be dragged and resized, does not pause
 * the game and does not absorb input around it. An optional command-details block sits above one
 * row per texture record, all inside a scroll view; each row shows index, score, texture name,
 * rect, draw method and source, with a tooltip repeating them. The window reads the data it is
 * given and never changes it.
 */
using System.Text;
using UnityEngine;
using Verse;

namespace PIC
{
    public class Window_UISourcePopup : Window
    {
        private readonly PIC_UISourcePopupData data;
        private Vector2 scroll;

        public override Vector2 InitialSize
        {
            get { return new Vector2(880f, 640f); }
        }

        public Window_UISourcePopup(PIC_UISourcePopupData data)
        {
            this.data = data;
            doCloseButton = true;
            doCloseX = true;
            absorbInputAroundWindow = false;
            forcePause = false;
            // Clicking elsewhere in the game leaves the window open.
            closeOnClickedOutside = false;
            draggable = true;
            resizeable = true;
            preventCameraMotion = false;
        }

        public override void DoWindowContents(Rect inRect)
        {
            Text.Font = GameFont.Small;
            Rect titleRect = new Rect(inRect.x, inRect.y, inRect.width, 30f);
            Widgets.Label(titleRect, data.title ?? "PIC UI Source Inspector");

            Rect summaryRect = new Rect(inRect.x, titleRect.yMax + 4f, inRect.width, 48f);
            Widgets.Label(summaryRect, data.summary ?? string.Empty);

            // The body starts 8 px below the summary and, when inRect starts at y 0, ends 36 px
            // above inRect's bottom.
            Rect bodyRect = new Rect(inRect.x, summaryRect.yMax + 8f, inRect.width, inRect.height - summaryRect.yMax - 44f);
            Widgets.DrawMenuSection(bodyRect);

            // Reserves 128 for the command block even when there are no details, plus 92 per row;
            // three rows give 404. The view is never shorter than the body minus 16.
            float viewHeight = 128f + (data.textures == null ? 0 : data.textures.Count) * 92f;
            Rect view = new Rect(0f, 0f, bodyRect.width - 28f, Mathf.Max(viewHeight, bodyRect.height - 16f));

            Widgets.BeginScrollView(bodyRect.ContractedBy(6f), ref scroll, view);

            float y = 0f;

            if (!data.commandDetails.NullOrEmpty())
            {
                Rect commandRect = new Rect(0f, y, view.width, 120f);
                Widgets.DrawBoxSolid(commandRect, new Color(0f, 0f, 0f, 0.12f));
                Widgets.Label(commandRect.ContractedBy(6f), data.commandDetails);
                // The details block is 120 high; the extra 8 is the gap before the rows.
                y += 128f;
            }

            if (data.textures == null || data.textures.Count == 0)
            {
                Widgets.Label(new Rect(0f, y, view.width, 30f), "No UI textures captured under cursor.");
            }
            else
            {
                for (int i = 0; i < data.textures.Count; i++)
                {
                    // Each row is 86 high and the step is 92, leaving a 6 px gap between rows.
                    DrawTextureRow(new Rect(0f, y, view.width, 86f), data.textures[i]);
                    y += 92f;
                }
            }

            Widgets.EndScrollView();
        }

        private void DrawTextureRow(Rect rect, PIC_UITextureInfo info)
        {
            Widgets.DrawHighlightIfMouseover(rect);

            Rect titleRect = new Rect(rect.x + 6f, rect.y + 4f, rect.width - 12f, 22f);
            Rect line1 = new Rect(rect.x + 6f, titleRect.yMax + 2f, rect.width - 12f, 22f);
            // Heights 4 + 22 + 2 + 22 + 2 + 34 add up to 86, exactly the row height.
            Rect line2 = new Rect(rect.x + 6f, line1.yMax + 2f, rect.width - 12f, 34f);

            Widgets.Label(titleRect, "#" + info.index + "  score=" + info.score + "  tex=" + info.textureName);
            Widgets.Label(line1, "rect=" + info.rect + "    method=" + info.method);

            // The old color is restored so the blue tint does not carry over to later labels.
            Color oldColor = GUI.color;
            GUI.color = new Color(0.28f, 0.62f, 1f);
            Widgets.Label(line2, "source=" + info.source);
            GUI.color = oldColor;

            TooltipHandler.TipRegion(rect, BuildTooltip(info));
        }

        private string BuildTooltip(PIC_UITextureInfo info)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Texture: " + info.textureName);
            sb.AppendLine("Score: " + info.score);
            sb.AppendLine("Rect: " + info.rect);
            sb.AppendLine("Method: " + info.method);
            sb.AppendLine("Source: " + info.source);
            return sb.ToString();
        }
    }
}
