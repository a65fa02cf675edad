/*
 * Plain data holders for a UI texture source popup. The popup data has a title, a summary, command
 * details and a list of found textures. Each texture entry holds its index, score, name, screen
 * rect, how it was found and its source text.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace PIC
{
    public class PIC_UISourcePopupData
    {
        public string title;
        public string summary;
        public string commandDetails;

        public List<PIC_UITextureInfo> textures =
            new List<PIC_UITextureInfo>();
    }

    public class PIC_UITextureInfo
    {
        public int index;
        public int score;

        public string textureName;

        public Rect rect;

        public string method;
        public string source;
    }
}
