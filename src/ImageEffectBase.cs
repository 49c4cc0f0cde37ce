/*
 * Base for camera image effects. The Material property builds a material from Shader on first
 * access and hides it from the hierarchy and saved scenes. Start turns the component off when
 * image effects or the shader are unsupported or Shader is unset, and OnDisable destroys the
 * material so the next access creates a new one.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ImageEffectBase : MonoBehaviour
{
    public Shader Shader;
    protected Material _material;

    public Material  Material
    {
        get
        {
            if (_material == null)
            {
                _material = new Material(Shader);
                _material.hideFlags = HideFlags.HideAndDontSave;
            }
            return _material;
        }
    }

    protected virtual void Start()
    {
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

        // Disable if the shader can't run on the users graphics card
        if (Shader == null || !Shader.isSupported)
        {
            enabled = false;
            return;
        }
    }

    protected virtual void OnDisable()
    {
        if (_material)
        {
            DestroyImmediate(_material);
            _material = null;
        }
    }
}
