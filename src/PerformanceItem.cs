/*
 * Base node of the performance tree, holding a name, aggregated metrics and a list of children.
 * CalculatePerformanceValues walks the tree depth-first, computing each child before adding its
 * values to the parent. UpdatePercent then pushes one shared total down the tree, setting each
 * descendant's Percent to Load divided by that total. Run CalculatePerformanceValues first so that
 * the Load values UpdatePercent divides are current. Subclasses that store metrics elsewhere
 * override the getters.
 */
using System.Collections.Generic;
using PerformanceCommon;

namespace PerformanceWindow
{
  public class PerformanceItem
  {
    protected string _name;
    protected long _avgExecTime;
    protected long _minExecTime;
    protected long _maxExecTime;
    protected long _totalExecTime;
    protected long _avgCalls;
    protected long _minCalls;
    protected long _maxCalls;
    protected long _totalCalls;
    protected double _load;
    protected double _percent;
    protected List<PerformanceItem> _childs;

    public PerformanceItem(string name)
    {
      _name = name;
      _minExecTime = 0;
      _maxExecTime = 0;
      _minCalls = 0;
      _maxCalls = 0;
      _totalExecTime = 0;
      _totalCalls = 0;
      _avgExecTime = 0;
      _avgCalls = 0;
      _load = 0.0;
      _percent = 0;
      _childs = new List<PerformanceItem>();
    }

    public virtual void CalculatePerformanceValues()
    {
      // Reset before summing, so repeated calls do not accumulate. Percent is not reset here.
      _avgExecTime = 0;
      _minExecTime = 0;
      _maxExecTime = 0;
      _totalExecTime = 0;
      _avgCalls = 0;
      _minCalls = 0;
      _maxCalls = 0;
      _totalCalls = 0;
      _load = 0.0;

      foreach (PerformanceItem childItem in _childs)
      {
        childItem.CalculatePerformanceValues();

        _avgExecTime += childItem.AvgExecTime;
        // Min, max and average are summed like the totals, not taken as the minimum or maximum of
        // the children: child MinExecTime values of 3 and 5 give 8.
        _minExecTime += childItem.MinExecTime;
        _maxExecTime += childItem.MaxExecTime;
        _totalExecTime += childItem.TotalExecTime;

        _avgCalls += childItem.AvgCalls;
        _minCalls += childItem.MinCalls;
        _maxCalls += childItem.MaxCalls;
        _totalCalls += childItem.TotalCalls;

        _load += childItem.Load;
      }
    }

    /// <summary>
    /// The same total is used at every depth. With children of Load 2 and 6 and a total of 8, the
    /// shares are 0.25 and 0.75, and grandchildren are also divided by 8. This node's own Percent
    /// is not set.
    /// </summary>
    public void UpdatePercent(double total)
    {
      foreach (PerformanceItem item in _childs)
      {
        // A zero total leaves every Percent unchanged instead of dividing by zero.
        if (0.0 != total)
          item.Percent = item.Load / total;

        item.UpdatePercent(total);
      }
    }

    #region Properties
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
      }
    }

    public virtual long AvgExecTime
    {
      get
      {
        return _avgExecTime;
      }
    }
    public virtual long MinExecTime
    {
      get
      {
        return _minExecTime;
      }
    }
    public virtual long MaxExecTime
    {
      get
      {
        return _maxExecTime;
      }
    }
    public virtual long TotalExecTime
    {
      get
      {
        return _totalExecTime;
      }
    }
    public virtual long AvgCalls
    {
      get
      {
        return _avgCalls;
      }
    }
    public virtual long MinCalls
    {
      get
      {
        return _minCalls;
      }
    }
    public virtual long MaxCalls
    {
      get
      {
        return _maxCalls;
      }
    }
    public virtual long TotalCalls
    {
      get
      {
        return _totalCalls;
      }
    }
    public virtual double Load
    {
      get
      {
        return _load;
      }
    }
    public virtual double Percent
    {
      get
      {
        return _percent;
      }
      set
      {
        _percent = value;
      }
    }
    #endregion
  }
}
