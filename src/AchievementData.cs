using System;
using UnityEngine;

public class AchievementData
{
    public AchievementID ID;
    public string AndroidID;
    public int Steps;
    public int MaxSteps = 1;

    /// <summary>
    /// True if this achievement has been unlocked.
    /// </summary>
    public bool IsUnlocked { get { return this.Steps == this.MaxSteps; } }

    /// <summary>
    /// The progress this achievement has against its total completion from 0..1.
    /// </summary>
    public float Progress { get { return (float)this.Steps / this.MaxSteps; } }

    internal void Unlock()
    {
        this.Steps = this.MaxSteps;
    }
}
