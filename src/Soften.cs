/*
 * Blurs the camera image as a post effect and blends the blur back over the original.
 * OnRenderImage downsamples into a temporary texture, runs Iterations rounds of horizontal and
 * then vertical blur with a growing offset, and the final pass mixes the result with the source
 * using an intensity and a mask texture. Controls.IsDrunk overrides the video settings with the
 * Drunk values and the vignette mask.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Soften : PostEffectsBase
{
    public Shader Shader = null;
    public int DownsamplePass = 0;

    [Range(0.0f, 1.0f)]             public float Intensity = 0.5f;
                                    public float DrunkIntensity = 1f;
    [Range(0.0f, 5.0f)]             public float Spread = 0.5f;
                                    public float DrunkSpread = 1f;

    [Range(0, 2)]                   public int Downsampling = 1;
    [Range(1, 10)]                  public int Iterations = 2;

    public int HorizontalBlurPass = 1;
    public int VerticalBlurPass = 2;
    public int FinalBlendPass = 3;

    public Texture2D VignetteTexture;
    public Texture2D ClearTexture;

    public  bool EnableEdgeBlur = false;

    private Material _material = null;

    private GameAdvancedVideoConfig _advancedVideoConfig;

    private void Awake()
    {
        // With no Game instance there is no config, so Intensity resolves to 0 and the clear mask
        // is used unless Controls.IsDrunk is set.
        if (Game.Instance != null)
        {
            _advancedVideoConfig = Game.Instance.Config.Video.Advanced;
        }
    }

    protected override bool CheckResources()
    {
        CheckSupport(false);

        CheckShaderAndCreateMaterial(Shader, ref _material);

        if (!_isSupported)
        {
            ReportAutoDisable();
        }

        return _isSupported;
    }

    void OnDestroy()
    {
        if (_material != null)
        {
            DestroyImmediate(_material);
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // When _isSupported is false the frame is copied through unchanged, so the camera image
        // still reaches the screen.
        if (!_isSupported)
        {
            Graphics.Blit(source, destination);
            return;
        }

        source.filterMode = FilterMode.Bilinear;

        // Each Downsampling step halves the size: 1920x1080 at 1 gives 960x540, and
        // downsampleRadius 1/2 scales the blur offset to match.
        var rtW = source.width >> Downsampling;
        var rtH = source.height >> Downsampling;
        float downsampleRadius = 1.0f / (1 << Downsampling);

        RenderTexture rt = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
        rt.filterMode = FilterMode.Bilinear;

        Graphics.Blit(source, rt, _material, DownsamplePass);

        RenderTexture rt2 = null;


        for (int i = 0; i < Iterations; i++)
        {
            float iterationOffs = i * 1.0f;
            // The offset grows by one per round: Spread 0.5 at Downsampling 1 gives 0.25, then
            // 1.25, then 2.25.
            _material.SetVector("_BlurParams", new Vector4((Controls.IsDrunk ? DrunkSpread : Spread) * downsampleRadius + iterationOffs, 0.0f, 0.0f, 0.0f));

            rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
            rt2.filterMode = FilterMode.Bilinear;
            Graphics.Blit(rt, rt2, _material, HorizontalBlurPass);
            // Each texture is released as soon as it has been read, so at most two temporaries are
            // held at once.
            RenderTexture.ReleaseTemporary(rt);
            rt = rt2;

            rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
            rt2.filterMode = FilterMode.Bilinear;
            Graphics.Blit(rt, rt2, _material, VerticalBlurPass);
            RenderTexture.ReleaseTemporary(rt);
            rt = rt2;
        }

        _material.SetTexture("_Original", source);

        _material.SetFloat("_Intensity", Controls.IsDrunk ? DrunkIntensity : (_advancedVideoConfig != null && _advancedVideoConfig.Soften ? Intensity : 0f));

        // The vignette mask is used when edge blur is enabled here and in the config, or when
        // Controls.IsDrunk is set; otherwise the clear texture is used.
        _material.SetTexture("_Vignette", (EnableEdgeBlur && _advancedVideoConfig != null && _advancedVideoConfig.BlurEdges) || Controls.IsDrunk ? VignetteTexture : ClearTexture);

        Graphics.Blit(rt, destination, _material, FinalBlendPass);

        RenderTexture.ReleaseTemporary(rt);
    }

    private void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
    {
        // The component stays on only if drunk, soften or edge blur needs it.
        enabled = Controls.IsDrunk || advancedVideoConfig.Soften || advancedVideoConfig.BlurEdges;
    }
}
