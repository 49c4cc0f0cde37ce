/*
 * Launches the player along a parabolic arc when it lands upright on top of this object. Awake
 * derives the parabola coefficients from the inspector values. On a qualifying contact,
 * OnCollisionStay plays the impulse sound, raises Used and hands Player a function that maps
 * elapsed time to a world position. It then disables the collider for Timeout seconds so the
 * contact cannot retrigger every physics step.
 */
using System;
using System.Collections;
using UnityEngine;

public delegate void BoosterUsedHandler(Booster booster);

public class Booster : MonoBehaviour {
    public const float HorizontalBoostSpeed = 6.5f;
    public const float Timeout = 1f;

    public AudioClip AmbientSound;
    public AudioClip ImpulseSound;

    [Range(5f, 50f)]
    public float TargetDistance = 10f;
    [Range(0.5f, 1.5f)]
    public float BoostTangent = 0.65f;

    /// <summary>
    /// Coefficients of height = _a·(d + _b)² + _c over horizontal distance d. The arc is at height
    /// 0 at d = 0 and d = TargetDistance, peaks at the midpoint, and its starting slope equals
    /// BoostTangent.
    /// </summary>
    private float _a, _b, _c;

    public event BoosterUsedHandler Used;

    private void Awake () {
        CalculateTrajectoryParameters();
    }

    /// <summary>
    /// Only runs in Awake, so later changes to TargetDistance or BoostTangent do not reshape the
    /// arc. With 10 and 0.65 this gives _a = -0.065, _b = -5 and _c = 1.625, a peak 1.625 above the
    /// start at d = 5.
    /// </summary>
    private void CalculateTrajectoryParameters () {
        _a = -BoostTangent / TargetDistance;
        _b = -TargetDistance / 2f;
        _c = TargetDistance * BoostTangent / 4f;
    }

    private void OnCollisionStay (Collision collision) { // continuous function is necessary in case the player is jumping when it's boosted
        if (collision.collider == Player.Instance.MainCollider) {
            if (Player.Instance.LifeState != PlayerLifeState.Alive) {
                return;
            }

            if (transform.InverseTransformPoint(collision.contacts[0].point).z > -0.85f) { // the point of contact is on the right place
                if (transform.InverseTransformDirection(Player.Instance.transform.up).y > 0.7f) { // the player is standing upright relative to the booster
                    if (transform.InverseTransformDirection(collision.contacts[0].normal).y < -0.7f) { // the player hit the top of the booster, activate it!
                        // fire the event
                        AudioSource.PlayClipAtPoint(ImpulseSound, transform.position);
                        if (Used != null) {
                            Used(this);
                        }
                        Player.Instance.Boost(this, GetCurrentTrajectoryFunction());
                        StartCoroutine("TimeoutAsync");
                    }
                }
            }
        }
    }

    private IEnumerator TimeoutAsync () {
        var col = GetComponent<Collider>();
        col.enabled = false;
        yield return new WaitForSeconds(Timeout);
        col.enabled = true;
    }

    // Function generation
    public Func<float, Vector3> GetCurrentTrajectoryFunction () {
        var origin = transform.position;
        var forward = transform.forward;
        var up = transform.up;
        // Position and axes are captured now, so the arc stays fixed even if the booster moves
        // later; the coefficients are read again on each evaluation.
        return t => EvaluateTrajectory(t, origin, forward, up);
    }

    private Vector3 EvaluateTrajectory (float time, Vector3 origin, Vector3 forward, Vector3 up) {
        float horizontalDistance = time * HorizontalBoostSpeed;
        float verticalDistance = _a * Mathf.Pow(horizontalDistance + _b, 2f) + _c;
        // At 6.5 units per second, d = 10 is reached after about 1.54 s. The extra 1 lifts the
        // whole arc one unit along the booster's up axis.
        return origin + forward * horizontalDistance + up * (verticalDistance + 1f);
    }
}
