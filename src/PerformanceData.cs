/*
 * Holds the latest ATData record per Guid key and turns it on demand into a desktop, workspace,
 * app and analysis-technique tree. Update runs on pipe threads and only edits the dictionary.
 * GetModel takes the same lock on _data, prunes stale tree nodes, adds nodes for every record,
 * computes values and percentages, then returns a flat list for the requested level. The lock on
 * _data therefore also guards _desktops, which is only touched from inside GetModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO.Pipes;

using System.Runtime.InteropServices;
using PerformanceCommon;





namespace PerformanceWindow
{
    public enum ViewLevel
    {
        Desktop = 0,
        Workspace,
        Charting,
        AnalysisTechnique
    }
    
    public class PerformanceData
    {
   
        /// <summary>
        /// Current record per key; entries are added, replaced or removed only by Update.
        /// </summary>
        private Dictionary<Guid, ATPerformanceItem> _data;
        /// <summary>
        /// Top level of the tree, holding DesktopPerformanceItem objects that persist between
        /// GetModel calls.
        /// </summary>
        private ArrayList _desktops;

        public PerformanceData()
        {
      
            _data = new Dictionary<Guid, ATPerformanceItem>();
            _desktops = new ArrayList();
        }

        /// <summary>
        /// A RemoveAt for a known key drops the record, and any other reason for a known key swaps
        /// in the new data. A new key is added unless the message is a RemoveAt, which is then
        /// ignored. A null atData throws on its Key and is swallowed by the catch, leaving the
        /// dictionary unchanged.
        /// </summary>
        public void Update(ATData atData)
        {
            try
            {
                System.Threading.Monitor.Enter(_data);

                if (_data.ContainsKey(atData.Key))
                {
                    if (atData.Reason == Reason.RemoveAt)
                    {
                        _data.Remove(atData.Key);
                    }
                    else
                    {
                        _data[atData.Key].Data = atData;
                    }
                }
                else
                {
                    if (atData.Reason != Reason.RemoveAt)
                    {
                       
                        ATPerformanceItem item = new ATPerformanceItem(atData);
                        _data.Add(atData.Key, item);
                    }

                }


            }
            catch (Exception )
            {
                
               
            }
            finally
            {
                System.Threading.Monitor.Exit(_data);
            }
        }

        private DesktopPerformanceItem FindDesktop(string desktop)
        {
            DesktopPerformanceItem item = null;
            foreach (DesktopPerformanceItem itemDesktop in _desktops)
            {
                if (itemDesktop.Name == desktop)
                {
                    item = itemDesktop;
                    break;
                }
            }

            return item;
        }

        private bool IsDesktopInData(string desktop)
        {
            bool find = false;

            foreach (var item in _data.Values)
            {
                if (item.Desktop == desktop)
                {
                    find = true;
                    break;
                }
            }

            return find;
        }


        private void UpdateModel()
        {
            // Removes stale nodes first, walking backwards so removal does not skip entries. A
            // desktop goes when pruning leaves it no workspaces or when no record names it any
            // more.
            for (int i = _desktops.Count - 1; i >= 0;i-- )
            {
                DesktopPerformanceItem deskItem = _desktops[i] as DesktopPerformanceItem;
                deskItem.RemoveChilds(_data);
                if ((0 == deskItem.Workspaces.Count)||(!IsDesktopInData(deskItem.Name)))
                {
                    _desktops.Remove(deskItem);
                }
            }


            // Each record goes through find-or-create, so existing desktop and workspace nodes are
            // reused and the record is passed further down the tree.
            foreach (ATPerformanceItem item in _data.Values)
            {
                DesktopPerformanceItem desktopItem = FindDesktop(item.Desktop);
                if (null == desktopItem)
                {
                    desktopItem = new DesktopPerformanceItem(item.Desktop);
                    _desktops.Add(desktopItem);
                }
                desktopItem.BuildObjectModel(item);
            }

            foreach (DesktopPerformanceItem item in _desktops)
            {
                // Every desktop computes its values before UpdatingPercent, which reads each
                // desktop's Load.
                item.CalculatePerformanceValues();
            }

            UpdatingPercent();

        }

        private void UpdatingPercent()
        {
            double deskLoad = 0.0;

            foreach(DesktopPerformanceItem item in _desktops)
            {
                deskLoad += item.Load;
            }

            foreach (DesktopPerformanceItem item in _desktops)
            {

                // Each desktop's share is its Load over the sum of all desktop loads; for example,
                // loads 3 and 1 give 0.75 and 0.25. When the sum is zero, Percent keeps whatever
                // value it had, while the total is still passed on to UpdatePercent.
                if (0 != deskLoad)
                {
                    item.Percent = item.Load /deskLoad;
                }

                item.UpdatePercent(deskLoad);
              
            }

        }

        /// <summary>
        /// Flattening helper: it returns a new ArrayList holding the nodes of one tree level in
        /// desktop order, and the next two helpers follow the same pattern one level deeper.
        /// </summary>
        private ArrayList GetWorkspaceModel()
        {
            ArrayList new_model = new ArrayList();
            foreach (DesktopPerformanceItem itemDesktop in _desktops)
            {


                new_model.AddRange(itemDesktop.Workspaces);
           
            }

            return new_model;
        }

        private ArrayList GetAppModel()
        {
            ArrayList new_model = new ArrayList();
            foreach (DesktopPerformanceItem itemDesktop in _desktops)
            {
                
                foreach (WorkspacePerformanceItem itemWorkspace in itemDesktop.Workspaces)
                {
                   new_model.AddRange(itemWorkspace.Apps);
                }
            }

            return new_model;
        }

        private ArrayList GetATModel()
        {
            ArrayList new_model = new ArrayList();
            foreach (DesktopPerformanceItem itemDesktop in _desktops)
            {
                
                foreach (WorkspacePerformanceItem itemWorkspace in itemDesktop.Workspaces)
                {
                    foreach (AppPerformanceItem itemApp in itemWorkspace.Apps)
                    {
                        new_model.AddRange(itemApp.Ats);
                    }
                }
            }

            return new_model;
        }




        /// <summary>
        /// Rebuilds the tree and picks the list under the lock, which is released on return. The
        /// Desktop level and any unknown value return _desktops itself rather than a copy, and any
        /// exception yields null.
        /// </summary>
        public ArrayList GetModel(ViewLevel viewLevel)
        {
            try
            {
                ArrayList model = null;

                System.Threading.Monitor.Enter(_data);

                UpdateModel();


                switch (viewLevel)
                {
                    case ViewLevel.Desktop:
                        model = _desktops;
                        break;
                    case ViewLevel.Workspace:
                        model = GetWorkspaceModel();
                        break;
                    case ViewLevel.Charting:
                        model = GetAppModel();
                        break;
                    case ViewLevel.AnalysisTechnique:
                        model = GetATModel();
                        break;
                    default:
                        model = _desktops;
                        break;
                }

                return model;

            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                System.Threading.Monitor.Exit(_data);
            }
        }

    }
}
