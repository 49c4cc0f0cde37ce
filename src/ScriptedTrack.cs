/*
 * Parses SequenceScript into a list of move, rotate and wait operations in Awake, then plays them
 * in a loop from FixedUpdate. Each operation runs from the pose saved when it began. Once its
 * duration is reached, the current pose is saved, leftover time carries over, and the next
 * operation starts, wrapping back to the first. Moves head for successive entries of Waypoints,
 * which also wrap. GetCurrentState and RestoreState snapshot the playback position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

// Quick and dirty scripting language I built in an hour

[Serializable]
public class ScriptedTrackState
{
    /// <summary>
    /// Mirrors the private playback fields; the frame counter and frame delta are not included.
    /// </summary>
    public Vector3 PreOperationPosition;
    public Quaternion PreOperationRotation;
    public int WaypointIndex;
    public int OperationIndex;
    public float OperationTime;
}
    
public class ScriptedTrack : MonoBehaviour
{
	[Multiline(10)]
	public string SequenceScript;

	// Scripting language runtime
	
	private enum OperationType
	{
		Move,
		Rotate,
		Wait
	}

	private class Operation
	{
		public OperationType OpType;
		public float Duration;
		public float Angle;
		public Vector3 Axis;
	}


	// Runtime properties
	private Rigidbody _rigidbody;
    private AnimationCurve _movementLerpCurve;
    private AnimationCurve _rotationSlerpCurve;
	private List<Operation> _operations;

    private Vector3 _preOperationPosition;
    private Quaternion _preOperationRotation;
    private int _waypointIndex;
    private int _operationIndex;
    private float _operationTime;
    /// <summary>
    /// Counts the FixedUpdate steps that ran with operations; RestoreState does not reset it.
    /// </summary>
    private ulong _operationFrame;
    private float _operationFrameDelta;

    public Vector3[] Waypoints = new Vector3[1];

    public float OperationTime { get { return _operationTime; } }
    public ulong OperationFrame { get { return _operationFrame; } }
    public float OperationFrameDelta { get { return _operationFrameDelta; } }

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();

        // Zero tangents at both ends make moves and rotations ease in and out instead of running
        // at constant speed.
        _movementLerpCurve =
            new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f), new Keyframe(1.0f, 1.0f, 0.0f, 0.0f));
        _rotationSlerpCurve =
            new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f), new Keyframe(1.0f, 1.0f, 0.0f, 0.0f));

        _operations = new List<Operation>();
        // Each non-empty line is one instruction, so CRLF endings work, and tokens split on spaces
        // only. E.g. 'm 3' moves to the next waypoint in 3 s, 'r y 90 2' turns 90° about local up
        // over 2 s, and 'w 1' holds for 1 s.
        foreach (string instruction in SequenceScript.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] tokens = instruction.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            Operation operation = new Operation();
            // A first token other than m, r or w still adds an operation with default values: a
            // Move with zero duration.
            if (tokens[0].Equals("m", StringComparison.OrdinalIgnoreCase))
            {
                operation.OpType = OperationType.Move;
                // Invariant culture, so '1.5' parses the same under any locale.
                operation.Duration = float.Parse(tokens[1], NumberFormatInfo.InvariantInfo);
            }
            else if (tokens[0].Equals("r", StringComparison.OrdinalIgnoreCase))
            {
                operation.OpType = OperationType.Rotate;

                Vector3 axis = Vector3.zero;
                // An axis token other than x, y or z leaves the axis as the zero vector.
                if (tokens[1].Equals("x", StringComparison.OrdinalIgnoreCase))
                    axis = Vector3.right;
                else if (tokens[1].Equals("y", StringComparison.OrdinalIgnoreCase))
                    axis = Vector3.up;
                else if (tokens[1].Equals("z", StringComparison.OrdinalIgnoreCase))
                    axis = Vector3.forward;
                operation.Axis = axis;

                operation.Angle = float.Parse(tokens[2], NumberFormatInfo.InvariantInfo);
                operation.Duration = float.Parse(tokens[3], NumberFormatInfo.InvariantInfo);
            }
            else if (tokens[0].Equals("w", StringComparison.OrdinalIgnoreCase))
            {
                operation.OpType = OperationType.Wait;
                operation.Duration = float.Parse(tokens[1], NumberFormatInfo.InvariantInfo);
            }
            _operations.Add(operation);
        }

        // Make sure rigidbody moves will not pass through other rigidbodies and accidentally initiate a trigger callback
        if (_rigidbody != null)
            _rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
    }

    private void Start()
    {
        // Initialize state
        if (_operations.Count > 0)
        {
            _preOperationPosition = _rigidbody.position;
            _preOperationRotation = _rigidbody.rotation;
            // The first Move targets Waypoints[1].
            _waypointIndex = 1;
            _operationIndex = 0;
            _operationTime = 0;
        }
    }

    public ScriptedTrackState GetCurrentState()
    {
        return new ScriptedTrackState()
        {
            PreOperationPosition = _preOperationPosition,
            PreOperationRotation = _preOperationRotation,
            WaypointIndex = _waypointIndex,
            OperationIndex = _operationIndex,
            OperationTime = _operationTime,
        };
    }

    public void RestoreState(ScriptedTrackState state)
    {
        // Ignored when the script has no operations, matching Start.
        if (_operations.Count > 0)
        {
            _preOperationPosition = state.PreOperationPosition;
            _preOperationRotation = state.PreOperationRotation;
            _waypointIndex = state.WaypointIndex;
            _operationIndex = state.OperationIndex;
            _operationTime = state.OperationTime;
        }
    }
	
	private void FixedUpdate()
	{
		if (_operations.Count == 0)
			return;
		
		_operationTime += Time.fixedDeltaTime;
        _operationFrameDelta = Time.fixedDeltaTime;
        _operationFrame++;
		
		Operation currentOperation = _operations[_operationIndex];
		if (currentOperation.OpType == OperationType.Move)
		{
			Vector3 waypoint = Waypoints[_waypointIndex];
            Vector3 movementDirection = (waypoint - _preOperationPosition).normalized;
            // Moves within 60° of the local up or down axis set the transform directly; others go
            // through Rigidbody.MovePosition.
            bool isMostlyVertical = Mathf.Abs(Vector3.Dot(movementDirection, transform.up)) > 0.5f;
			if (_operationTime < currentOperation.Duration)
			{
				// Normalised time from 0 to 1 runs through the curve; e.g. 1 s into a 2 s move
				// gives t 0.5, which the eased curve maps to 0.5.
				float t = _operationTime / currentOperation.Duration;
                float lt = _movementLerpCurve.Evaluate(t);
                if (isMostlyVertical)
				    transform.position = Vector3.Lerp(_preOperationPosition, waypoint, lt);
                else
                    _rigidbody.MovePosition(Vector3.Lerp(_preOperationPosition, waypoint, lt));
			}
			else
			{
                // Snaps onto the waypoint and advances the index only once, because the operation
                // ends in this same step; e.g. with 3 waypoints, index 2 wraps to 0.
                transform.position = waypoint;
				_waypointIndex = (_waypointIndex + 1) % Waypoints.Length;
			}
		}
		else if (currentOperation.OpType == OperationType.Rotate)
		{
            // The target is the starting rotation turned Angle degrees about the local axis.
            Quaternion newRotation = _preOperationRotation * Quaternion.AngleAxis(currentOperation.Angle, currentOperation.Axis);
            // Rotations about up go through Rigidbody.MoveRotation; any other axis sets the
            // transform directly.
            bool rotatesOffUpAxis = currentOperation.Axis != Vector3.up;
            if (_operationTime < currentOperation.Duration)
            {
                float t = _operationTime / currentOperation.Duration;
                float st = _rotationSlerpCurve.Evaluate(t);
                if (rotatesOffUpAxis)
                    transform.rotation = Quaternion.Slerp(_preOperationRotation, newRotation, st);
                else
                    _rigidbody.MoveRotation(Quaternion.Slerp(_preOperationRotation, newRotation, st));
            }
            else
            {
                transform.rotation = newRotation;
            }
		}
        else if (currentOperation.OpType == OperationType.Wait)
        {
            if (_operationTime < currentOperation.Duration)
            {
                // The wait gets fouled up if the platform has gravity when the player collides with it, so prohibit movement during a wait
                transform.position = _preOperationPosition;
                transform.rotation = _preOperationRotation;
            }
        }

        // Runs in the same step as the final snap, and a zero-duration operation finishes on its
        // first step. E.g. a 2 s operation that reaches 2.01 s leaves 0.01 s for the next
        // operation.
        if (_operationTime >= currentOperation.Duration)
		{
			// The saved pose becomes the start of the next operation and the position that a Wait
			// holds.
			_preOperationPosition = transform.position;
            _preOperationRotation = transform.rotation;
			_operationIndex = (_operationIndex + 1) % _operations.Count;
			_operationTime -= currentOperation.Duration;
		}
	}
}
