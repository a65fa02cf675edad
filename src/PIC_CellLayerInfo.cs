/*
 * Holds one row of inspector output: the names and source text shown, the altitude used for
 * sorting, and the material and its main texture for the preview.
 */
using UnityEngine;

namespace PIC
{
    public class PIC_CellLayerInfo
    {
        public string LayerName;
        public string Label;
        public string DefName;
        public string MaterialName;
        public string Source;

        public float Altitude;

        public Texture Texture;
        public Material Material;

        /// <summary>
        /// A null field shows as empty text after its label, because string concatenation treats
        /// null as empty.
        /// </summary>
        public string FullTooltip
        {
            get
            {
                return
                    "Layer: " + LayerName + "\n" +
                    "Label: " + Label + "\n" +
                    "Def: " + DefName + "\n" +
                    "Material: " + MaterialName + "\n" +
                    "Source: " + Source;
            }
        }
    }
}
