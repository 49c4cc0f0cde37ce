/*
 * Fades and muffles a sound according to how far the shared ambience has shifted toward this
 * object's own dimension, reading DimensionalAmbience.Instance every frame.
 */
using UnityEngine;

public class DimensionalAudioSource : MonoBehaviour {
    [HideInInspector]
    public float Volume = 1f;

    public const float InterdimensionalVolume = 0.3f;
    public const float InterdimensionalCutoffFrequency = 3000f;

    private AudioSource _audio;
    private AudioLowPassFilter _lowPassFilter;

    private void Awake () {
        _audio = GetComponent<AudioSource>();
        _audio.volume = 0f;
        _lowPassFilter = GetComponent<AudioLowPassFilter>();
        if (_lowPassFilter == null) {
            _lowPassFilter = gameObject.AddComponent<AudioLowPassFilter>();
        }
        _lowPassFilter.cutoffFrequency = InterdimensionalCutoffFrequency;
    }

    private void Update () {
        float ratio = DimensionalAmbience.Instance.RatioSmoothedDimension;
        if (this.GetDimension() == Dimension.Negative) {
            // Flipped so the ratio always measures closeness to this source's own dimension.
            ratio = 1f - ratio;
        }
        // Volume never drops below 0.3; at ratio 0.5 the cutoff sits at 12500 Hz.
        _audio.volume = Mathf.Clamp(ratio * Volume, InterdimensionalVolume, 1f);
        _lowPassFilter.cutoffFrequency = Mathf.Lerp(InterdimensionalCutoffFrequency, 22000f, ratio);
    }
}
