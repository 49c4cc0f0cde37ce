using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Represents a saved description of level state to allow the player to respawn and keep progress
/// </summary>
public class LevelRespawnInfo
{
    /// <summary>
    /// Player pose, dimension and counters restored on respawn so progress carries over.
    /// </summary>
    public Vector3 PlayerPosition;
    public Quaternion PlayerRotation;
    public Dimension PlayerDimension;
    public int NumBoosts;
    public int NumTerminalActivations;
    public int NumRiftCrossings;

    /// <summary>
    /// Keyed by Transform, so each movable object holds one saved position and rotation.
    /// </summary>
    public Dictionary<Transform, Vector3> MovablePositions = new Dictionary<Transform, Vector3>();
    public Dictionary<Transform, Quaternion> MovableRotations = new Dictionary<Transform, Quaternion>();

    public Dictionary<ScriptedTrack, ScriptedTrackState> ScriptedTrackStates = new Dictionary<ScriptedTrack, ScriptedTrackState>(); 
}
