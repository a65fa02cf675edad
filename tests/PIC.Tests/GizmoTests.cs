/*
 * Drives the gizmo branch of the click inspector. Each test draws one or more commands at the same
 * spot inside a simulated left-click frame and lets the root GUI pass report the click. It then
 * reads the message, the log entry and the popup text from captured console output. The probe
 * command types give the inspector fixed labels, widths, failures and owner fields to describe.
 * The class constructor turns the inspector on after the base constructor has reset it.
 */
using System;
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

namespace PIC.Tests
{
    /// <summary>
    /// Has only a def field, so the owner-field listing shows that the def of a plain object from
    /// the tests' namespace is described as well.
    /// </summary>
    public class ProbeAbility
    {
        public Def def = new Def { defName = "Fireball" };
    }

    /// <summary>
    /// Has no fields, so its owner-field line shows only the field name and its type.
    /// </summary>
    public class ProbeVerb
    {
    }

    /// <summary>
    /// Each field points at a different kind of game object, giving the popup one described line
    /// per kind. The expected listing leaves out note and none, and ends with hotKey from the base
    /// Command.
    /// </summary>
    public class ProbeCommand : Command
    {
        public Def def = new Def { defName = "ProbeOwner" };
        public Thing thing = new Thing { def = new ThingDef { defName = "Shelf", label = "shelf" } };
        public Hediff hediff;
        public HediffComp hediffComp;
        public ThingComp comp;
        public ProbeAbility ability = new ProbeAbility();
        public ProbeVerb verb = new ProbeVerb();
        public string note = "not described";
        public Thing none;

        /// <summary>
        /// C# field initializers cannot read other instance fields, so the hediff and the comps
        /// that point back to hediff and thing are built here.
        /// </summary>
        public ProbeCommand()
        {
            hediff = new Hediff { def = new Def { defName = "Flu" } };
            hediffComp = new HediffComp { parent = hediff };
            comp = new ThingComp { parent = thing };
            hotKey = new Def { defName = "Misc1" };
        }
    }

    /// <summary>
    /// LabelCap throws, which forces the label lookup to fall back to defaultLabel and then to the
    /// type name.
    /// </summary>
    public class LabelFailsCommand : Command
    {
        public override string LabelCap
        {
            get { throw new InvalidOperationException(); }
        }
    }

    /// <summary>
    /// A fixed width of 150, twice the 75 the popup shows for a toggle, gives a larger gizmo that
    /// overlaps the others at the same spot.
    /// </summary>
    public class WideCommand : Command
    {
        public override float GetWidth(float maxWidth)
        {
            return 150f;
        }
    }

    public class GizmoTests : GameTest
    {
        /// <summary>
        /// Runs after GameTest's constructor, which switches the inspector off, so this setting
        /// holds for every test in the class.
        /// </summary>
        public GizmoTests()
        {
            PIC_UITextureClickDebugger.Enabled = true;
        }

        /// <summary>
        /// A left click on the gizmos drawn in the command bar, then the popup that opened.
        /// </summary>
        private static string Report(params Command[] commands)
        {
            // The click at (230, 930) falls inside the 75-wide gizmo drawn at (200, 900).
            // DrawWindows renders the opened popup into the captured text. Closing the popup
            // afterwards lets the next Report in the same test start with an empty window stack.
            return Output(() =>
            {
                GameHost.PlayFrame(new Vector2(230f, 930f), () =>
                {
                    foreach (Command command in commands)
                        command.GizmoOnGUI(new Vector2(200f, 900f), 9999f);
                });
                GameHost.DrawWindows();
                foreach (Window window in Find.WindowStack.Windows.ToList())
                    window.Close();
            });
        }

        [Fact]
        public void AClickOnAGizmoReportsTheCommandInOnePopup()
        {
            // Loading the texture and then fetching it through ContentFinder records the path that
            // later appears as the icon's ContentFinder source.
            Texture2D icon = GameHost.Load("UI/Commands/ProbeHold");
            Command_Toggle hold = new Command_Toggle { defaultLabel = "hold fire", icon = ContentFinder<Texture2D>.Get("UI/Commands/ProbeHold"), isActive = () => true };

            string output = Output(() =>
            {
                GameHost.PlayFrame(new Vector2(230f, 930f), () => hold.GizmoOnGUI(new Vector2(200f, 900f), 9999f));
                // The root GUI pass after the frame is what reports the click and opens the popup.
                GameHost.Root.OnGUI();
            });

            Assert.Contains("[Message NeutralEvent] <color=#4AA3FF>[PIC] Gizmo clicked: Hold fire | type=Verse.Command_Toggle | icon=ProbeHold | source=Texture.name=ProbeHold | ContentFinder<Texture2D>=UI/Commands/ProbeHold</color>", output);
            Assert.Contains("[Log] <color=#4AA3FF>[PIC] Gizmo / Command clicked\nLabel: Hold fire\n", output);
            // A gizmo click is reported in place of the plain UI-texture message, not beside it.
            Assert.DoesNotContain("UI textures under cursor: best", output);
            Assert.IsType<Window_UISourcePopup>(Assert.Single(Find.WindowStack.Windows));

            // The popup ranks the toggle's check overlay at score 999 above the gizmo icon at 120,
            // and counts both as textures under the cursor.
            string drawn = Output(GameHost.DrawWindows);
            Assert.Contains(
                "[Label] PIC Gizmo UI Source Inspector\n" +
                "[Label] Clicked Gizmo: Hold fire    Type: Verse.Command_Toggle    UI textures under cursor: 2\n" +
                "[Label] Label: Hold fire\nCommandType: Verse.Command_Toggle\nRect: (x:200.00, y:900.00, width:75.00, height:75.00)\n" +
                "ToggleState: ON / usually green check overlay\nIcon: Texture.name=ProbeHold | ContentFinder<Texture2D>=UI/Commands/ProbeHold\n" +
                "DisabledIcon: -\nOwner/Source fields:\n  -\n" +
                "[Label] #0  score=999  tex=CheckOn\n" +
                "[Label] rect=(x:248.00, y:903.00, width:24.00, height:24.00)    method=Command_Toggle virtual overlay\n" +
                "[Label] source=Texture.name=CheckOn | StaticField=Verse.Widgets.CheckboxOnTex | ToggleState=ON / green check overlay\n" +
                "[Label] #1  score=120  tex=ProbeHold\n",
                drawn);
        }

        [Fact]
        public void TheBestScoredGizmoUnderTheCursorIsReported()
        {
            // All three commands are drawn at the same position and overlap under the click. The
            // toggle with an icon wins over both the wider command and the toggle without an icon.
            WideCommand wide = new WideCommand { defaultLabel = "wide", icon = Tex("Wide") };
            Command_Toggle bare = new Command_Toggle { defaultLabel = "bare" };
            Command_Toggle iconed = new Command_Toggle { defaultLabel = "iconed", icon = Tex("Iconed") };

            Assert.Contains("Gizmo clicked: Iconed |", Report(wide, bare, iconed));
        }

        [Fact]
        public void TheLabelFallsBackToDefaultLabelThenTheTypeName()
        {
            // LabelCap capitalises defaultLabel, so forbid becomes Forbid. When LabelCap throws,
            // defaultLabel is used as written. With no defaultLabel either, the bare type name is
            // shown.
            Assert.Contains("Gizmo clicked: Forbid |", Report(new Command_Toggle { defaultLabel = "forbid" }));
            Assert.Contains("Gizmo clicked: fallback |", Report(new LabelFailsCommand { defaultLabel = "fallback" }));
            Assert.Contains("Gizmo clicked: LabelFailsCommand |", Report(new LabelFailsCommand()));
        }

        [Fact]
        public void TheToggleStateIsReadFromIsActive()
        {
            // An isActive that returns true or false selects the ON or OFF text and the matching
            // check texture.
            string on = Report(new Command_Toggle { isActive = () => true });
            Assert.Contains("ToggleState: ON / usually green check overlay", on);
            Assert.Contains("tex=CheckOn", on);

            string off = Report(new Command_Toggle { isActive = () => false });
            Assert.Contains("ToggleState: OFF / usually red X overlay", off);
            Assert.Contains("source=Texture.name=CheckOff | StaticField=Verse.Widgets.CheckboxOffTex | ToggleState=OFF / red X overlay", off);

            // With no delegate, the overlay still uses CheckOff but its state reads Unknown. A
            // delegate that throws is reported by its exception type and does not end the report.
            string missing = Report(new Command_Toggle());
            Assert.Contains("ToggleState: Command_Toggle, but isActive delegate not found", missing);
            Assert.Contains("tex=CheckOff", missing);
            Assert.Contains("ToggleState=Unknown", missing);

            string failing = Report(new Command_Toggle { isActive = () => throw new InvalidOperationException() });
            Assert.Contains("ToggleState: Command_Toggle, read failed: InvalidOperationException", failing);
            Assert.Contains("ToggleState=Unknown", failing);

            // A command that is not a toggle has no state and no overlay, so nothing is counted
            // under the cursor.
            string plain = Report(new WideCommand());
            Assert.Contains("ToggleState: -", plain);
            Assert.Contains("UI textures under cursor: 0", plain);
        }

        [Fact]
        public void WithoutACheckTextureTheOverlayIsNamedByItsState()
        {
            // The check textures are static fields shared by every test, so they are saved here
            // and restored in finally even if an assertion fails.
            Texture2D checkOn = Widgets.CheckboxOnTex;
            Texture2D checkOff = Widgets.CheckboxOffTex;
            Widgets.CheckboxOnTex = null;
            Widgets.CheckboxOffTex = null;
            try
            {
                // With both fields null, the overlay is named ToggleOverlay_ plus its state, and
                // its source text says the texture field was not found.
                Assert.Contains(
                    "tex=ToggleOverlay_ON\n[Label] rect=(x:248.00, y:903.00, width:24.00, height:24.00)    method=Command_Toggle virtual overlay\n" +
                    "[Label] source=Virtual Command_Toggle overlay. State=ON / green check overlay. Texture field not found by reflection. | ToggleState=ON / green check overlay",
                    Report(new Command_Toggle { isActive = () => true }));
                Assert.Contains("tex=ToggleOverlay_OFF", Report(new Command_Toggle()));
            }
            finally
            {
                Widgets.CheckboxOnTex = checkOn;
                Widgets.CheckboxOffTex = checkOff;
            }
        }

        [Fact]
        public void OwnerFieldsThatPointToGameObjectsAreDescribed()
        {
            string report = Report(new ProbeCommand());

            Assert.Contains(
                "Owner/Source fields:\n" +
                "  def = Verse.Def / defName=ProbeOwner\n" +
                "  thing = Verse.Thing / thing=Shelf / def=Shelf\n" +
                "  hediff = Verse.Hediff / hediff=Flu\n" +
                "  hediffComp = Verse.HediffComp / parentHediff=Flu\n" +
                "  comp = Verse.ThingComp / parentThing=Shelf\n" +
                "  ability = PIC.Tests.ProbeAbility / def=Fireball\n" +
                "  verb = PIC.Tests.ProbeVerb\n" +
                "  hotKey = Verse.Def / defName=Misc1\n",
                report);
            // Once in the log entry and once in the popup.
            Assert.Equal(2, report.Split("  hotKey =").Length - 1);
        }
    }
}
