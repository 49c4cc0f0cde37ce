/*
 * Keeps the pulse facing along its frame-to-frame motion while a coroutine jitters the detached
 * Spark in a disk around it. When the pulse is destroyed, Spark is left at the pulse's last
 * position.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Pulse : MonoBehaviour
{
	public const float Speed = 11.0f;
	public const float MinZigZagInterval = 0.01f;
	public const float MaxZigZagInterval = 0.04f;
	public const float MaxZigZagDistance = 0.4f;

	public Transform Spark;
	[NonSerialized]
	public Terminal SourceTerminal;

	public static int Generation;

	private Vector3 _prevPosition;

	#region Events handling

	private void Start()
	{
		_prevPosition = transform.position;
		// Detached so Spark keeps its own world position and is not destroyed along with the
		// pulse.
		Spark.SetParent(null);
		StartCoroutine("ZigZagAsync");
	}

	private IEnumerator ZigZagAsync()
	{
		while (true)
		{
			if (Spark == null)
				yield break;

			// Offset of up to 0.4 in the pulse's local XY plane, which LateUpdate keeps
			// perpendicular to the travel direction; the spark moves again every 0.01 to 0.04
			// seconds.
			Vector2 zigZagOffset = UnityEngine.Random.insideUnitCircle * MaxZigZagDistance;
			Spark.position = transform.TransformPoint(zigZagOffset);
			yield return new WaitForSeconds(UnityEngine.Random.Range(MinZigZagInterval, MaxZigZagInterval));
		}
	}

	private void LateUpdate()
	{
		Vector3 velocity = transform.position - _prevPosition;
		if (velocity != Vector3.zero)
			transform.LookAt(transform.position + velocity);
		_prevPosition = transform.position;
	}

	private void OnDestroy()
	{
		// If the pulse is being destroyed without making it through its destination,
		// notify the destination terminals that the pulse failed to come through.

		Terminal.UnregisterDispatch(this, false);

		if (Spark != null)
			Spark.position = transform.position;
	}

	#endregion
}
