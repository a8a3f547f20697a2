/*
 * Groups AT leaves under one application and keys each by its ATData Key. BuildObjectModel adds an
 * incoming AT only when no child has the same key. RemoveChilds prunes children whose key is
 * missing from the supplied dictionary. Both methods assume that every child is an
 * ATPerformanceItem.
 */
using System;
using System.Collections.Generic;
using PerformanceCommon;

namespace PerformanceWindow
{
  public class AppPerformanceItem : PerformanceItem
  {
    private int _identifier;
    private string _workspace;
    private string _desktop;

    public AppPerformanceItem(string name, int identifier, string desktop, string workspace)
      : base(name)
    {
      _identifier = identifier;
      _workspace = workspace;
      _desktop = desktop;
    }

    #region Properties
    public int Identifier
    {
      get
      {
        return _identifier;
      }
    }

    public string Workspace
    {
      get
      {
        return _workspace;
      }
    }

    public string Desktop
    {
      get
      {
        return _desktop;
      }
    }

    /// <summary>
    /// Returns the live child list, not a copy, so callers that change it change the tree.
    /// </summary>
    public List<PerformanceItem> Ats
    {
      get
      {
        return _childs;
      }
    }
    #endregion

    private ATPerformanceItem FindAT(Guid key)
    {
      ATPerformanceItem atPerformanceItem = null;

      // The foreach cast throws InvalidCastException if any child is not an ATPerformanceItem. The
      // method returns null when no key matches.
      foreach (ATPerformanceItem at in _childs)
      {
        if (at.Data.Key == key)
        {
          atPerformanceItem = at;
          break;
        }
      }

      return atPerformanceItem;
    }

    public void BuildObjectModel(ATPerformanceItem atItem)
    {
      ATPerformanceItem foundAT = FindAT(atItem.Data.Key);

      // On a duplicate key the existing child stays and the incoming atItem is discarded, so its
      // record is not attached.
      if (null == foundAT)
        _childs.Add(atItem);
    }

    internal void RemoveChilds(Dictionary<Guid, ATPerformanceItem> data)
    {
      // Iterating from the end means a removal only shifts indices that have already been visited.
      for (int i = _childs.Count - 1; i >= 0; i--)
      {
        // A non-AT child makes item null, so the next line throws.
        ATPerformanceItem item = _childs[i] as ATPerformanceItem;

        if (!data.ContainsKey(item.Data.Key))
        {
          _childs.Remove(item);
        }
      }
    }
  }
}
