/*
 * Each physics step pulls the body along its local down axis with the level's gravity times
 * GravityScale, scaled by mass so every body accelerates equally.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Gravitator : MonoBehaviour
{
    private Rigidbody _rigidbody = null;

    public float GravityScale = 1f;

    void Start() 
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

	void FixedUpdate()
    {
        _rigidbody.AddForce(-transform.up*Level.Instance.GravityMagnitude * GravityScale * _rigidbody.mass, ForceMode.Force);
    }
}
