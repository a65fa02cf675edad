/*
 * Starts the mod once per run, as the example does, and before each test puts the host back in
 * the map with no window open and the UI texture click inspector off. The mod keeps static state,
 * so the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PIC.Tests
{
    public abstract class GameTest
    {
        /// <summary>
        /// The shelf texture's sources right after the start, before any test could rebuild.
        /// </summary>
        protected static readonly string ShelfSourcesAtStart;

        static GameTest()
        {
            GameHost.BuildWorld();
            GameHost.StartMod();
            ShelfSourcesAtStart = PIC_TextureSourceDB.DescribeTexture(ContentFinder<Texture2D>.Loaded["Things/Shelf_south"]);
        }

        protected GameTest()
        {
            GameHost.EnterMap();
            foreach (Window window in Find.WindowStack.Windows.ToList())
                window.Close();
            PIC_UITextureClickDebugger.Enabled = false;
        }

        /// <summary>
        /// What the action writes to the stand-in's screen.
        /// </summary>
        protected static string Output(Action action)
        {
            TextWriter screen = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(screen);
            }
            return output.ToString();
        }

        protected static Texture2D Tex(string name)
        {
            return new Texture2D { name = name };
        }
    }
}
