/*
 * Plays an intro animation and sound and turns off the main camera's Soften effect while the intro
 * shows. When the animation ends or a skip key is pressed, it restores the effect and destroys
 * itself.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
    private Soften _soften;
    private Animation _animation;
    private AudioSource _audio;
    private static SplashScreen _instance;
    /// <summary>
    /// Static and taken only while still zero, so the intensity that Continue restores is the one
    /// seen before any splash turned the effect off.
    /// </summary>
    private static float _originalSoftenIntensity;

    public KeyCode[] SkipKeys;

    public static SplashScreen Instance { get { return _instance; } }

    #region Engine Functions

    private void Awake()
    {
        _instance = this;
        _animation = this.GetComponent<Animation>();
        _audio = this.GetComponent<AudioSource>();
    }

    private void Start()
    {
        GetComponent<Canvas>().worldCamera = 
            Camera.main.transform.FindChild("ui_camera").GetComponent<Camera>();
            
        if (_animation != null) 
        { 
            _animation.Play(); 
        }

        if (_audio != null) 
        { 
            _audio.Play();
        }

        _soften = Camera.main.GetComponentInChildren<Soften>();

        if (_originalSoftenIntensity == 0f)
        {
            _originalSoftenIntensity = _soften.Intensity;
        }

        _soften.Intensity = 0f;
        _soften.EnableEdgeBlur = false;
    }

    private void Update()
    {
        // Reaching the end of the animation ends the splash in the same way a skip key does.
        if (!_animation.isPlaying)
        {
            this.Continue();
            return;
        }

        foreach (var key in SkipKeys)
        {
            if (Input.GetKeyDown(key))
            {
                this.Continue();
                return;
            }
        }
    }

    #endregion

    private void Continue()
    {
        _instance = null;
        _soften.Intensity = _originalSoftenIntensity;
        _soften.EnableEdgeBlur = true;
        Destroy(this.gameObject);
    }
}
