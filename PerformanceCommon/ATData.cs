using System;

namespace PerformanceCommon
{
    /// <summary>
    /// Why the host sends an ATData: a new or changed task, or a task that has ended.
    /// </summary>
    public enum Reason
    {
        Update = 0,
        RemoveAt
    }

    /// <summary>
    /// Statistics of one running analysis technique, as the host sends them over elum_pipe.
    /// </summary>
    [Serializable]
    public class ATData
    {
        public Guid Key { get; set; }
        public Reason Reason { get; set; }
        public string Name { get; set; }
        public string StrategyNames { get; set; }
        public string App { get; set; }
        public int AppIdentifier { get; set; }
        public string Workspace { get; set; }
        public string Desktop { get; set; }
        public long AvgExecTime { get; set; }
        public long MinExecTime { get; set; }
        public long MaxExecTime { get; set; }
        public long TotalExecTime { get; set; }
        public long AvgCalls { get; set; }
        public long MinCalls { get; set; }
        public long MaxCalls { get; set; }
        public long TotalCalls { get; set; }
        public double Load { get; set; }
        public double Percent { get; set; }
    }
}
