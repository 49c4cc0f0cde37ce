/*
 * Keeps a value that glides between -1 (Negative) and 1 (Positive) toward the dimension of its own
 * object's layer, and serves it to other scripts as a first-come singleton.
 */
using UnityEngine;

public class DimensionalAmbience : MonoBehaviour {
    public float DimensionTransitionSpeed = 1f;

    private float _polarSmoothedDimension;
    private static DimensionalAmbience _instance;

    // info stuff
    public static DimensionalAmbience Instance {
        get {
            return _instance;
        }
    }

    public float PolarSmoothedDimension {
        get {
            return _polarSmoothedDimension;
        }
    }

    public float RatioSmoothedDimension {
        get {
            // Remaps -1..1 to 0..1: -1 gives 0, 0 gives 0.5, 1 gives 1.
            return (_polarSmoothedDimension + 1f) / 2f;
        }
    }

    // lifecycle
    private void Awake () {
        if (_instance == null) {
            _instance = this;
        }
    }

    private void OnDestroy () {
        if (_instance == this) {
            _instance = null;
        }
    }

    // new stuff
    public void SnapToDimension (Dimension dimension) {
        // Jumps straight to the end value instead of gliding; None leaves it unchanged.
        if (dimension == Dimension.Positive) {
            _polarSmoothedDimension = 1f;
        }
        else if (dimension == Dimension.Negative) {
            _polarSmoothedDimension = -1f;
        }
    }

    private void Update () {
        var dimension = this.GetDimension();
        if (dimension == Dimension.Positive) {
            // Moves DimensionTransitionSpeed units per second, so at speed 1 a full swing from -1
            // to 1 takes two seconds; on None the value holds still.
            _polarSmoothedDimension = Mathf.Clamp(_polarSmoothedDimension + Time.deltaTime * DimensionTransitionSpeed, -1f, 1f);
        }
        else if (dimension == Dimension.Negative) {
            _polarSmoothedDimension = Mathf.Clamp(_polarSmoothedDimension - Time.deltaTime * DimensionTransitionSpeed, -1f, 1f);
        }
    }
}
