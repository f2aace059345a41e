/*
 * Serializable record of one map anomaly: its location, type, state, research points and reward.
 */
using System;

[Serializable]
public class AnomalyData : IData
{
    public Location location;
    public EAnomalyType type;
    public EAnomalyState state;
    public int researchPoints;
    public AnomalyInfo.Reward reward;

    public AnomalyData(Location location, EAnomalyType type, AnomalyInfo.Reward reward)
    {
        this.location = location;
        this.type = type;
        // New anomalies start hidden, with no research accumulated.
        state = EAnomalyState.Hidden;
        researchPoints = 0;
        this.reward = reward;
    }
}
