/// <summary>
/// Plain per-level counters and durations with no logic; PauseOrSummaryPage reads PlayTime,
/// NumTerminalActivations and NumDeaths.
/// </summary>
public class LevelStatistics
{
    public float PlayTime;
    public float TotalAirTime;
    public float MaxAirTime;
    public float SoberMovingTime;
    public float SpeedrunnerModeTime;
    public int NumBoosts;
    public int NumTerminalActivations;
    public int NumRiftCrossings;
    public int NumDeaths;
    public int NumOutOfBoundsDeaths;
    public int NumLaserDeaths;
}
