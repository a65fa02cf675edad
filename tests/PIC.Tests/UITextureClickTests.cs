/*
 * Exercises the plain UI texture click inspector. Drawing calls made inside a simulated click
 * frame at Mouse are captured, scored, merged and ranked. The root GUI pass then reports the best
 * one in a message, a log entry and a popup. Click plays one frame and returns the console text.
 * Ranked instead snapshots the captures from inside the frame, before they are reported. Each test
 * turns the inspector on itself, since GameTest's constructor turns it off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

namespace PIC.Tests
{
    public class UITextureClickTests : GameTest
    {
        /// <summary>
        /// Sits 5 pixels inside every rect drawn at (1000, 1000), and outside the one drawn at
        /// (1100, 1100).
        /// </summary>
        private static readonly Vector2 Mouse = new Vector2(1005f, 1005f);

        private static string Click(Action draw, EventType type = EventType.MouseDown, int button = 0)
        {
            return Output(() => GameHost.PlayFrame(Mouse, draw, type, button));
        }

        /// <summary>
        /// The click's captures, ranked, as they stand before Root.OnGUI reports them.
        /// </summary>
        private static List<PIC_UITextureInfo> Ranked(Action draw)
        {
            List<PIC_UITextureInfo> ranked = null;
            Click(() =>
            {
                draw();
                // Taken inside the draw callback, while the frame's captures still exist.
                ranked = PIC_UITextureClickDebugger.SnapshotCurrentCaptures();
            });
            return ranked;
        }

        [Fact]
        public void ALeftClickReportsTheTexturesUnderTheCursor()
        {
            // The debug action flips the flag and reports the new state. It is flipped back at the
            // end of the test.
            Assert.Contains("[PIC] UI texture click inspector: ON", Output(() => GameHost.RunDebugAction("Toggle UI texture click inspector")));
            Texture2D hammer = GameHost.Load("UI/Probe/Hammer");
            // Fetching through ContentFinder records the path that later appears as Hammer's
            // source.
            ContentFinder<Texture2D>.Get("UI/Probe/Hammer");

            string output = Click(() =>
            {
                GUI.DrawTexture(new Rect(1000f, 1000f, 200f, 40f), Tex("ButtonBG"), ScaleMode.ScaleToFit);
                GUI.DrawTextureWithTexCoords(new Rect(1000f, 1000f, 30f, 30f), Tex("Strip"), new Rect(0f, 0f, 1f, 1f));
                Widgets.DrawTextureFitted(new Rect(1000f, 1000f, 64f, 64f), hammer, 1f);
                GUI.DrawTexture(new Rect(1100f, 1100f, 64f, 64f), Tex("Elsewhere"), ScaleMode.ScaleToFit);
            });

            // The fitted 64x64 icon is best. The Elsewhere draw lies off the cursor and is not
            // counted, which leaves three captures.
            Assert.Contains("[Message NeutralEvent] <color=#4AA3FF>[PIC] UI textures under cursor: best=Hammer | count=3 | source=Texture.name=Hammer | ContentFinder<Texture2D>=UI/Probe/Hammer</color>", output);
            Assert.Contains("[Log] <color=#4AA3FF>[PIC] UI texture candidates under cursor:\n#0 score=150 tex=Hammer", output);
            Assert.IsType<Window_UISourcePopup>(Assert.Single(Find.WindowStack.Windows));
            string drawn = Output(GameHost.DrawWindows);
            Assert.Contains("[Label] PIC UI Source Inspector\n[Label] UI textures under cursor: 3\n", drawn);
            Assert.Contains("[Label] #0  score=150  tex=Hammer\n[Label] rect=(x:1000.00, y:1000.00, width:64.00, height:64.00)    method=Widgets.DrawTextureFitted\n[Label] source=Texture.name=Hammer | ContentFinder<Texture2D>=UI/Probe/Hammer", drawn);
            Assert.Contains("[Label] #1  score=130  tex=Strip\n[Label] rect=(x:1000.00, y:1000.00, width:30.00, height:30.00)    method=GUI.DrawTextureWithTexCoords", drawn);
            // The 200x40 button background scores negative and ranks last.
            Assert.Contains("[Label] #2  score=-125  tex=ButtonBG\n[Label] rect=(x:1000.00, y:1000.00, width:200.00, height:40.00)    method=GUI.DrawTexture", drawn);

            Assert.Contains("[PIC] UI texture click inspector: OFF", Output(() => GameHost.RunDebugAction("Toggle UI texture click inspector")));
        }

        [Fact]
        public void NothingIsCapturedOffTheMapOffTheLeftPressOrOverAPICWindow()
        {
            Action draw = () => GUI.DrawTexture(new Rect(0f, 0f, 2000f, 2000f), Tex("Icon"), ScaleMode.ScaleToFit);

            // The inspector is still off from the constructor, so nothing is reported.
            Assert.Equal("", Click(draw));
            PIC_UITextureClickDebugger.Enabled = true;
            // A mouse-up, or a press of the right button, is ignored.
            Assert.Equal("", Click(draw, EventType.MouseUp));
            Assert.Equal("", Click(draw, EventType.MouseDown, 1));
            // Outside the playing state nothing is captured. EnterMap restores the playing state
            // for the next case.
            Current.ProgramState = ProgramState.Entry;
            Assert.Equal("", Click(draw));
            GameHost.EnterMap();
            Find.WindowStack.Add(new Window_UISourcePopup(new PIC_UISourcePopupData()));
            // With a popup already open, a click at (100, 100) prints nothing and opens no second
            // window.
            Assert.Equal("", Output(() => GameHost.PlayFrame(new Vector2(100f, 100f), draw)));
            Assert.Single(Find.WindowStack.Windows);
        }

        [Fact]
        public void APopupGivenNoTextureListShowsItsEmptyState()
        {
            // A null texture list is drawn as the empty state rather than failing.
            Find.WindowStack.Add(new Window_UISourcePopup(new PIC_UISourcePopupData { textures = null }));
            Assert.Contains("[Label] No UI textures captured under cursor.", Output(GameHost.DrawWindows));
        }

        [Fact]
        public void AClickFrameIsReportedOnce()
        {
            PIC_UITextureClickDebugger.Enabled = true;
            Assert.Contains("best=Icon", Click(() => GUI.DrawTexture(new Rect(1000f, 1000f, 64f, 64f), Tex("Icon"), ScaleMode.ScaleToFit)));

            string again = Output(() =>
            {
                // Later root passes, and a draw made outside a click frame, report nothing more,
                // and the stack still holds only the first popup.
                GameHost.Root.OnGUI();
                GUI.DrawTexture(new Rect(1000f, 1000f, 64f, 64f), Tex("Late"), ScaleMode.ScaleToFit);
                GameHost.Root.OnGUI();
            });

            Assert.Equal("", again);
            Assert.Single(Find.WindowStack.Windows);
        }

        [Fact]
        public void ScoreFavoursIconsOfButtonSizeDrawnFittedAndEarly()
        {
            PIC_UITextureClickDebugger.Enabled = true;

            List<PIC_UITextureInfo> ranked = Ranked(() =>
            {
                Widgets.DrawTextureFitted(new Rect(1000f, 1000f, 64f, 64f), Tex("Icon"), 1f);
                GUI.DrawTexture(new Rect(1000f, 1000f, 200f, 40f), Tex("ButtonBG"), ScaleMode.ScaleToFit);
                GUI.DrawTexture(new Rect(1000f, 1000f, 80f, 70f), Tex("Plain"), ScaleMode.ScaleToFit);
                GUI.DrawTexture(new Rect(1000f, 1000f, 10f, 10f), Tex("blank"), ScaleMode.ScaleToFit);
                GUI.DrawTexture(new Rect(1000f, 1000f, 30f, 20f), Tex("Overview"), ScaleMode.ScaleToFit);
                GUI.DrawTexture(new Rect(1000f, 1000f, 10f, 10f), Tex("Blanket"), ScaleMode.ScaleToFit);
            });

            // The index is the rank position. blank and Blanket share a 10x10 rect yet score 200
            // apart, so the texture name moves the score as well as the rect and the drawing call.
            Assert.Equal(
                new[] { "0 Icon 150", "1 Overview 129", "2 Plain 100", "3 Blanket 99", "4 blank -101", "5 ButtonBG -125" },
                ranked.Select(i => i.index + " " + i.textureName + " " + i.score));
        }

        [Fact]
        public void CapturesMergeByTextureAndRoundedRect()
        {
            PIC_UITextureClickDebugger.Enabled = true;
            Texture2D icon = Tex("Icon");

            List<PIC_UITextureInfo> ranked = Ranked(() =>
            {
                // Both rects round to x=1000 with the same texture object, so they merge and keep
                // the first draw's unrounded x. The 32x32 draw stays separate. The separately
                // created texture also named Icon stays separate too, even with the same rounded
                // rect, which gives three captures.
                GUI.DrawTexture(new Rect(1000.4f, 1000f, 64f, 64f), icon, ScaleMode.ScaleToFit);
                GUI.DrawTexture(new Rect(1000.2f, 1000f, 64f, 64f), icon, ScaleMode.ScaleToFit);
                GUI.DrawTexture(new Rect(1000f, 1000f, 32f, 32f), icon, ScaleMode.ScaleToFit);
                GUI.DrawTexture(new Rect(1000f, 1000f, 64f, 64f), Tex("Icon"), ScaleMode.ScaleToFit);
            });

            Assert.Equal(3, ranked.Count);
            Assert.Contains(ranked, i => i.rect.x == 1000.4f);
            Assert.DoesNotContain(ranked, i => i.rect.x == 1000.2f);
        }
    }
}
