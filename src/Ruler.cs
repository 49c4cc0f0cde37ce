/*
 * Holds the ring parameters that RulerRing reads. On each unpaused frame it eases BumpDirection
 * toward the main camera's forward, and BumpSpeedScale grows with the angle still remaining
 * between them.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ruler : MonoBehaviour
{
	private const float _maxBumpSpeedSmoothingTime = 0.2f;

	// Model parameters

	public float RingRadius;
	public float RingThickness;

	public int NumTickers;
	public float TickerWidth;
	public float MinTickerHeight;
	public float MaxTickerHeight;

	public float BumpWidth;
	public float BumpTrackingStrength;
	public float BumpAxialBias;
	public float BumpPolarityBias;
	public float BumpSpeedScaleGain;

	// Runtime properties

	private Vector3 _bumpDirection;
	private float _bumpSpeed;
	private List<float> _deltaTimes;
	private float _bumpSpeedSmoothingTime;

	#region Properties

	public Vector3 BumpDirection { get { return _bumpDirection; } }
	/// <summary>
	/// With gain g and lag angle a, this is 1 + 120·a·g; e.g. a = 5° and g = 0.001 give 1.6.
	/// </summary>
	public float BumpSpeedScale { get { return 1.0f + _bumpSpeed * BumpSpeedScaleGain; } }

	#endregion

	#region Events handling

	private void Awake()
	{
		_deltaTimes = new List<float>();
	}

	private void Start()
	{
		_bumpDirection = Camera.main.transform.forward;
	}

	private void Update()
	{
		// Paused frames leave the direction and speed unchanged.
		if (Time.timeScale == 0.0f)
			return;

		Transform cameraTransform = Camera.main.transform;

		_deltaTimes.Add(Time.deltaTime);
		_bumpSpeedSmoothingTime += Time.deltaTime;
		while (_bumpSpeedSmoothingTime > _maxBumpSpeedSmoothingTime && _deltaTimes.Count > 1)
		{
			_bumpSpeedSmoothingTime -= _deltaTimes[0];
			_deltaTimes.RemoveAt(0);
		}

		_bumpSpeed = Vector3.Angle(_bumpDirection, cameraTransform.forward) * 120.0f;
		// The fraction of the angle closed per frame is deltaTime times BumpTrackingStrength; e.g.
		// a strength of 6 at 0.02 s closes 12%.
		_bumpDirection = Vector3.Slerp(_bumpDirection, cameraTransform.forward, Time.deltaTime * BumpTrackingStrength);
	}

	#endregion
}
