using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Image whose stencil test is flipped to NotEqual, so it draws only where a mask has not written,
/// the inverse of Unity's usual mask.
/// </summary>
public class InvertUIMask : Image {
    public override Material materialForRendering {
        get {
            // This edits the material that base returns, so every user of that material gets the
            // same stencil comparison.
            Material result = base.materialForRendering;
            result.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            return result;
        }
    }
}
