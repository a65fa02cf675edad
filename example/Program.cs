/*
 * Starts the mod on the stand-in as the game would, then shows each job: the texture source cache,
 * the cell material inspector, the UI texture click report and the gizmo command click report.
 */
using System;
using UnityEngine;
using Verse;

GameHost.BuildWorld();
GameHost.StartMod();

// At the main menu there is no map to inspect.
GameHost.RunDebugAction("Toggle cell material inspector");

GameHost.EnterMap();
GameHost.RunDebugAction("Rebuild texture source cache");

GameHost.RunDebugAction("Toggle cell material inspector");
Console.WriteLine("> Click cell " + GameHost.PawnCell);
Find.Targeter.ClickAt(GameHost.PawnCell);
GameHost.DrawWindows();

// A later pick reuses the open window.
GameHost.RunDebugAction("Toggle cell material inspector");
Console.WriteLine("> Click cell " + GameHost.CrateCell);
Find.Targeter.ClickAt(GameHost.CrateCell);
GameHost.DrawWindows();
Find.WindowStack.Windows[0].Close();

GameHost.RunDebugAction("Toggle UI texture click inspector");

// A UI icon, loaded as the game loads them, drawn over a button background.
GameHost.Load("UI/Widgets/ButtonBG");
GameHost.Load("UI/Designators/Deconstruct");
Texture2D buttonBG = ContentFinder<Texture2D>.Get("UI/Widgets/ButtonBG");
Texture2D designate = ContentFinder<Texture2D>.Get("UI/Designators/Deconstruct");
Console.WriteLine("> Left click at (1030, 130) over a button");
GameHost.PlayFrame(new Vector2(1030f, 130f), () =>
{
    GUI.DrawTexture(new Rect(1000f, 100f, 200f, 40f), buttonBG, ScaleMode.ScaleToFit);
    Widgets.DrawTextureFitted(new Rect(1010f, 110f, 64f, 64f), designate, 1f);
});
GameHost.DrawWindows();
Find.WindowStack.Windows[0].Close();

// A toggle gizmo in the command bar at the bottom of the screen.
GameHost.Load("UI/Commands/Forbidden");
bool forbidden = true;
Command_Toggle forbid = new Command_Toggle
{
    defaultLabel = "forbid",
    icon = ContentFinder<Texture2D>.Get("UI/Commands/Forbidden"),
    isActive = () => forbidden
};
Console.WriteLine("> Left click at (230, 930) on the gizmo");
GameHost.PlayFrame(new Vector2(230f, 930f), () => forbid.GizmoOnGUI(new Vector2(200f, 900f), 9999f));
GameHost.DrawWindows();
