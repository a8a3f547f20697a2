/*
 * Represents one ATData record as a leaf of the performance tree. Every metric getter is
 * overridden to read straight from the record, so the base class's summed fields are never used
 * here. The base name comes from the record's Name. Percent is the only value written back:
 * setting it stores into the record, so the share computed by UpdatePercent ends up in the ATData
 * itself.
 */
using PerformanceCommon;

namespace PerformanceWindow
{
  public class ATPerformanceItem : PerformanceItem
  {
    private ATData _atData;

    /// <summary>
    /// atData must not be null, because its Name is read in the base call before this body runs.
    /// </summary>
    public ATPerformanceItem(ATData atData)
      : base(atData.Name)
    {
      _atData = atData;
    }

    #region Properties
    /// <summary>
    /// Replacing the record changes every forwarded value at once, including the Key that
    /// AppPerformanceItem matches on.
    /// </summary>
    public ATData Data
    {
      get
      {
        return _atData;
      }
      set
      {
        _atData = value;
      }
    }

    public string StrategyNames
    {
      get
      {
        return _atData.StrategyNames;
      }
    }

    public string App
    {
      get
      {
        return _atData.App;
      }
    }

    public int AppIdentifier
    {
      get
      {
        return _atData.AppIdentifier;
      }
    }

    public string Workspace
    {
      get
      {
        return _atData.Workspace;
      }
    }

    public string Desktop
    {
      get
      {
        return _atData.Desktop;
      }
    }

    /// <summary>
    /// The base CalculatePerformanceValues still runs on this leaf and zeroes the base fields, but
    /// these overrides ignore them and report the record's current numbers.
    /// </summary>
    public override long AvgExecTime
    {
      get
      {
        return _atData.AvgExecTime;
      }
    }
    public override long MinExecTime
    {
      get
      {
        return _atData.MinExecTime;
      }
    }
    public override long MaxExecTime
    {
      get
      {
        return _atData.MaxExecTime;
      }
    }
    public override long TotalExecTime
    {
      get
      {
        return _atData.TotalExecTime;
      }
    }
    public override long AvgCalls
    {
      get
      {
        return _atData.AvgCalls;
      }
    }
    public override long MinCalls
    {
      get
      {
        return _atData.MinCalls;
      }
    }
    public override long MaxCalls
    {
      get
      {
        return _atData.MaxCalls;
      }
    }
    public override long TotalCalls
    {
      get
      {
        return _atData.TotalCalls;
      }
    }
    public override double Load
    {
      get
      {
        return _atData.Load;
      }
    }
    public override double Percent
    {
      get
      {
        return _atData.Percent;
      }
      // Writes into the record, so other holders of the same ATData see the new percent.
      set
      {
        _atData.Percent = value;
      }
    }
    #endregion
  }
}
