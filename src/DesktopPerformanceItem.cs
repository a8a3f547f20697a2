/*
 * Groups analysis-technique records by workspace under one desktop node. BuildObjectModel finds or
 * creates the workspace child named by a record and hands the record down to it. RemoveChilds
 * prunes workspaces that have lost all their apps or that no longer appear in the current data.
 * Both work on the inherited _childs list, which Workspaces exposes directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PerformanceCommon;

namespace PerformanceWindow
{
    public class DesktopPerformanceItem : PerformanceItem
    {
        public DesktopPerformanceItem(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Returns the inherited child list itself, so callers that add or remove entries change
        /// this node.
        /// </summary>
        public List<PerformanceItem> Workspaces
        {
            get
            {
                return _childs;
            }
        }


        /// <summary>
        /// Linear scan that returns the first workspace whose Name equals the argument, or null if
        /// none does.
        /// </summary>
        private WorkspacePerformanceItem FindWorkspace(string workspace)
        {
            WorkspacePerformanceItem item = null;
            foreach (WorkspacePerformanceItem itemWorkspace in _childs)
            {
                if (itemWorkspace.Name == workspace)
                {
                    item = itemWorkspace;
                    break;
                }
            }

            return item;
        }

        public void BuildObjectModel(ATPerformanceItem atItem)
        {
            Name = atItem.Desktop;

            WorkspacePerformanceItem item = FindWorkspace(atItem.Workspace);
            if (null == item)
            {
                item = new WorkspacePerformanceItem(atItem.Workspace,atItem.Desktop);

                _childs.Add(item);
            }
            item.BuildObjectModel(atItem);
        }

        internal void RemoveChilds(Dictionary<Guid, ATPerformanceItem> data)
        {
       
            // Walks backwards so that removing index i does not shift entries still to be visited.
            // Each workspace is pruned first, so its app count reflects the current data before
            // the empty check.
            for (int i = _childs.Count - 1; i >= 0; i--)
            {
                var item = _childs[i] as WorkspacePerformanceItem;
                item.RemoveChilds(data);

                if ((0 == item.Apps.Count) || (!IsWorkspaceInData(item.Name,data)))
                {
                    _childs.Remove(item);
                }
                
            }


        }

        /// <summary>
        /// Matches on workspace name alone, so a record with that name on any desktop keeps the
        /// workspace.
        /// </summary>
        private bool IsWorkspaceInData(string workspace,Dictionary<Guid, ATPerformanceItem> data)
        {

            bool find = false;

            foreach (var item in data.Values)
            {
                if (item.Workspace == workspace)
                {
                    find = true;
                    break;
                }
            }

            return find;
     

        }
    }
}
