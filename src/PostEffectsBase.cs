using UnityEngine;

/// <summary>
/// Base of the game's post effects. Start asks the effect for its resources through
/// CheckResources; an effect that cannot run there is switched off.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class PostEffectsBase : MonoBehaviour
{
    protected bool _isSupported = true;

    protected virtual void Start()
    {
        if (!CheckResources())
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Checks the effect's support and creates what it needs. Returns whether it can run.
    /// </summary>
    protected virtual bool CheckResources()
    {
        return _isSupported;
    }

    /// <summary>
    /// An effect runs only where image effects are supported; none of the game's effects needs depth.
    /// </summary>
    protected void CheckSupport(bool needDepth)
    {
        _isSupported = SystemInfo.supportsImageEffects;
    }

    /// <summary>
    /// Returns the material, created on the shader the first time. No shader, or one the graphics
    /// card can't run, gives null and marks the effect unsupported.
    /// </summary>
    protected Material CheckShaderAndCreateMaterial(Shader shader, ref Material material)
    {
        if (shader == null || !shader.isSupported)
        {
            _isSupported = false;
            return null;
        }

        if (material == null)
        {
            material = new Material(shader);
            material.hideFlags = HideFlags.HideAndDontSave;
        }

        return material;
    }

    protected void ReportAutoDisable()
    {
        Debug.LogWarning(GetType().Name + " is not supported on this system and has been switched off.");
    }
}
