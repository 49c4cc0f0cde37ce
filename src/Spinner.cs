using UnityEngine;

public class Spinner : MonoBehaviour
{
    private Rigidbody _rigidbody;
    private bool _isTumble;

    public Vector3 Axis = Vector3.forward;
    public float Speed = 90;
    public bool RandomizeInitialRotation;

    #region Engine Functions

    private void Awake()
    {
        _rigidbody = this.GetComponent<Rigidbody>();
        // Only rotation about local up goes through the rigidbody. Any other axis rotates the
        // transform directly.
        _isTumble = (this.Axis != Vector3.up);

        if (this.RandomizeInitialRotation)
        {
            this.transform.Rotate(this.Axis, Random.Range(0f, 360f));
        }

        if (_rigidbody != null)
        {
            // Continuous detection, so fast-turning props don't tunnel through what they hit.
            _rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
    }

    private void FixedUpdate()
    {
        // This is a bit awkward, but it might be the official way to adjust a rigidbody's rotation.
        if (_isTumble || _rigidbody == null)
        {
            this.transform.Rotate(this.Axis, this.Speed * Time.fixedDeltaTime);
        }
        else
        {
            // Rotating via the rigidbody lets physics see the motion. Axis is used in the body's
            // local frame because the rotation is multiplied on the right.
            _rigidbody.rotation *= Quaternion.AngleAxis(this.Speed * Time.fixedDeltaTime, Axis);
        }
    }
    #endregion
}
