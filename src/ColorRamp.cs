/*
 * Each rendered frame, copies the active color scheme's positive and negative colors into the
 * effect material and draws the camera image through it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorRamp : ImageEffectBase
{
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        ColorScheme activeColorScheme = ColorManager.Instance.ActiveColorScheme;

        Material.SetColor("_PosColor", activeColorScheme.PositiveColor);
        Material.SetColor("_NegColor", activeColorScheme.NegativeColor);

        Graphics.Blit(source, destination, Material);
    }
}
