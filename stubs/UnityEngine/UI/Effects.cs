// Stand-in for the Unity engine: the UI mesh effects Shadow and Outline (they hold their colour).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public partial class Outline : Shadow
    {
    }
}
