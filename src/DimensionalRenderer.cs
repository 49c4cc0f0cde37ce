/*
 * Swaps the renderer's shared material set to match the object's dimension layer, on Awake (also
 * in the editor) and whenever SetDimension sends OnDimensionSet.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DimensionalRenderer : MonoBehaviour {
    public Material[] PositiveMaterials;
    public Material[] NegativeMaterials;

    private Renderer _renderer;

    private void Awake () {
        _renderer = GetComponent<Renderer>();
        RefreshMaterials();
    }

    public void RefreshMaterials () {
        var dimension = this.GetDimension();
        // On any other dimension the current materials are kept.
        if (dimension == Dimension.Positive) {
            _renderer.sharedMaterials = PositiveMaterials;
        }
        else if (dimension == Dimension.Negative) {
            _renderer.sharedMaterials = NegativeMaterials;
        }
    }

    private void OnDimensionSet (Dimension dimension) {
        RefreshMaterials();
    }
}
