// Stand-in for the Unity engine: LayerMask, with a fixed table of the layer names the game uses.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        // Unity's built-in layers, then the game's own layers from 8 on.
        static readonly string[] layerNames = BuildLayerNames();

        [SerializeField]
        int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(layerNames, layerName);
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= layerNames.Length || layerNames[layer] == null)
            {
                return "";
            }
            return layerNames[layer];
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        /// <summary>
        /// The names are fixed in code here, while Unity reads them from the project's layer
        /// settings, so a layer named or renamed there is not known to this table.
        /// </summary>
        static string[] BuildLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            string[] gameLayers =
            {
                "Obstructions", "MinorObstructions", "Ceiling", "Gates", "Holding", "ExitLayers", "HeroBlocker",
                "PlayerLayer", "Fog", "Shadowcaster", "Lighting", "CastShadowsFade", "NightEffect", "TopNightEffect"
            };
            gameLayers.CopyTo(names, 8);
            return names;
        }
    }
}
