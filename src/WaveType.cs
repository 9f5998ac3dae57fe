/// <summary>
/// The values of the GSWaves WaveType column.
/// </summary>
public enum WaveType
{
    Bombs,
    WormBoss,
    JetpackTwins,
    WalkingBomb
}
