/*
 * Item holds a mutable pair of execution time and execution count. WorkspacePerformanceItem groups
 * AppPerformanceItem children by AppIdentifier. BuildObjectModel finds or creates the matching
 * app, then passes the AT down to it. RemoveChilds prunes ATs in each app and then drops any app
 * left empty.
 */
using System;
using System.Collections.Generic;
using PerformanceCommon;

namespace PerformanceWindow
{
  public class Item
  {
    private long _execTime;
    private long _execCounter;

    public Item(long execTime, long execCounter)
    {
      _execTime = execTime;
      _execCounter = execCounter;
    }

    public long ExecTime
    {
      get
      {
        return _execTime;
      }
      set
      {
        _execTime = value;
      }
    }

    public long ExecCounter
    {
      get
      {
        return _execCounter;
      }
      set
      {
        _execCounter = value;
      }
    }
  }

  public class WorkspacePerformanceItem : PerformanceItem
  {
    private string _desktop;

    public WorkspacePerformanceItem(string name, string desktop)
      : base(name)
    {
      _desktop = desktop;
    }

    #region Properties
    public string Desktop
    {
      get
      {
        return _desktop;
      }
    }

    public List<PerformanceItem> Apps
    {
      get
      {
        return _childs;
      }
    }
    #endregion

    /// <summary>
    /// Assumes every child is an AppPerformanceItem; otherwise the foreach cast throws. Returns
    /// null when no identifier matches.
    /// </summary>
    private AppPerformanceItem FindApp(int appIdentifier)
    {
      AppPerformanceItem foundAppPerformanceItem = null;
      foreach (AppPerformanceItem appItem in _childs)
      {
        if (appItem.Identifier == appIdentifier)
        {
          foundAppPerformanceItem = appItem;
          break;
        }
      }

      return foundAppPerformanceItem;
    }

    public void BuildObjectModel(ATPerformanceItem atItem)
    {
      // The name is overwritten on every call, so the workspace of the most recently added AT
      // wins.
      Name = atItem.Workspace;
      AppPerformanceItem foundAppPerformanceItem = FindApp(atItem.AppIdentifier);

      if (null == foundAppPerformanceItem)
      {
        // A new app takes its name, desktop and workspace from the first AT that introduces its
        // identifier.
        foundAppPerformanceItem = new AppPerformanceItem(atItem.App, atItem.AppIdentifier, atItem.Desktop, atItem.Workspace);
        _childs.Add(foundAppPerformanceItem);
      }

      foundAppPerformanceItem.BuildObjectModel(atItem);
    }

    internal void RemoveChilds(Dictionary<Guid, ATPerformanceItem> data)
    {
      // Backward iteration keeps the removal below from skipping unvisited apps.
      for(int i = _childs.Count - 1; i >= 0; i--)
      {
        AppPerformanceItem item = _childs[i] as AppPerformanceItem;
        item.RemoveChilds(data);
        // Pruning happens first, so an app is dropped only after all of its ATs have been removed.
        if (item.Ats.Count == 0)
          _childs.Remove(item);
      }
    }
  }
}
