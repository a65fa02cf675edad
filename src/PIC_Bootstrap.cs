/*
 * Runs once at game startup through the static constructor. It applies every Harmony patch in this
 * assembly, then queues a texture source cache rebuild for when the current loading work finishes.
 * A failed patch is only logged, so the rebuild is still queued.
 */
using System;
using System.Reflection;
using HarmonyLib;
using LudeonTK;
using RimWorld;
using UnityEngine;
using Verse;

namespace PIC
{
    [StaticConstructorOnStartup]
    public static class PIC_Bootstrap
    {
        static PIC_Bootstrap()
        {
            try
            {
                var harmony = new Harmony("PIC.Debug.ImageSource.Tools");
                harmony.PatchAll(Assembly.GetExecutingAssembly());
            }
            catch (Exception ex)
            {
                Log.Error("[PIC] Harmony patch failed: " + ex);
            }

            LongEventHandler.ExecuteWhenFinished(() =>
            {
                PIC_TextureSourceDB.RebuildKnownSources();
            });
        }
    }
}
