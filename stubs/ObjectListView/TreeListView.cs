// Stand-in for the ObjectListView library, which no registry here serves: written from
// MainForm's calls alone, with only the members that MainForm uses.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// An ObjectListView that shows its roots as a tree: under an open row come its children,
    /// indented. Which rows are open is kept per model object.
    /// </summary>
    public class TreeListView : ObjectListView
    {
        private const int Indent = 16;

        public delegate bool CanExpandGetterDelegate(object model);
        public delegate IEnumerable ChildrenGetterDelegate(object model);

        /// <summary>
        /// The place of one shown model in the tree.
        /// </summary>
        public class Branch
        {
            /// <summary>
            /// This stub's Branch holds only a row's level and the first-row flag, and which rows
            /// are open is kept in _expanded; in ObjectListView a Branch also knows its parent, its
            /// children and whether it is expanded.
            /// </summary>
            public int Level { get; set; }

            /// <summary>
            /// The first branch of the tree has no line up to a row above it.
            /// </summary>
            public bool IsFirstBranch { get; set; }
        }

        /// <summary>
        /// The branches of the models that the tree shows.
        /// </summary>
        public class Tree
        {
            internal Dictionary<object, Branch> Branches = new Dictionary<object, Branch>();

            public Branch GetBranch(object model)
            {
                Branch branch = null;
                if (model != null)
                    Branches.TryGetValue(model, out branch);
                return branch;
            }
        }

        private IEnumerable _roots = new ArrayList();
        private HashSet<object> _expanded = new HashSet<object>();
        private Tree _treeModel = new Tree();

        #region Properties
        public CanExpandGetterDelegate CanExpandGetter { get; set; }
        public ChildrenGetterDelegate ChildrenGetter { get; set; }

        public Tree TreeModel
        {
            get
            {
                return _treeModel;
            }
        }

        public IEnumerable Roots
        {
            get
            {
                return _roots;
            }
            set
            {
                _roots = value;
                BuildList(true);
            }
        }
        #endregion

        private bool CanExpand(object model)
        {
            return (CanExpandGetter != null) && CanExpandGetter(model);
        }

        protected override ArrayList GetRows()
        {
            Dictionary<object, Branch> old = _treeModel.Branches;
            _treeModel.Branches = new Dictionary<object, Branch>();
            ArrayList rows = new ArrayList();
            foreach (object root in _roots)
                AddBranch(rows, old, root, 0);
            return rows;
        }

        private void AddBranch(ArrayList rows, Dictionary<object, Branch> old, object model, int level)
        {
            Branch branch;
            if (!old.TryGetValue(model, out branch))
            {
                branch = new Branch();
                branch.IsFirstBranch = (rows.Count == 0);
            }
            branch.Level = level;
            _treeModel.Branches[model] = branch;
            rows.Add(model);

            if (_expanded.Contains(model) && CanExpand(model))
            {
                foreach (object child in ChildrenGetter(model))
                    AddBranch(rows, old, child, level + 1);
            }
        }

        private void Expand(IEnumerable models)
        {
            foreach (object model in models)
            {
                if (CanExpand(model))
                {
                    _expanded.Add(model);
                    Expand(ChildrenGetter(model));
                }
            }
        }

        public void ExpandAll()
        {
            Expand(_roots);
            BuildList(true);
        }

        public void CollapseAll()
        {
            _expanded.Clear();
            BuildList(true);
        }

        private void SetExpanded(object model, bool expanded)
        {
            if (model == null || !CanExpand(model) || expanded == _expanded.Contains(model))
                return;
            if (expanded)
                _expanded.Add(model);
            else
                _expanded.Remove(model);
            BuildList(true);
        }

        #region User input
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item == null || hit.Item.SubItems.IndexOf(hit.SubItem) != 0)
                return;

            // A click on the mark before the text opens or closes the row.
            object model = GetRow(hit.Item.Index);
            int markRight = hit.SubItem.Bounds.X + (_treeModel.GetBranch(model).Level + 1) * Indent;
            if (e.X < markRight)
                SetExpanded(model, !_expanded.Contains(model));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item != null)
            {
                object model = GetRow(hit.Item.Index);
                SetExpanded(model, !_expanded.Contains(model));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
            {
                // Here Left only closes the selected row and Right only opens it; in
                // ObjectListView, Left on a closed row selects its parent and Right on an open row
                // selects its first child.
                SetExpanded(GetSelectedObject(), e.KeyCode == Keys.Right);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        #endregion

        protected override Rectangle DrawTree(Graphics graphics, int index, Rectangle bounds, Color color)
        {
            object model = GetRow(index);
            Branch branch = _treeModel.GetBranch(model);
            int x = bounds.X + branch.Level * Indent;
            int middle = bounds.Y + bounds.Height / 2;
            using (Pen pen = new Pen(color))
            {
                // A line up to the parent's mark, then a box with + for a closed row and - for
                // an open one.
                if (!branch.IsFirstBranch)
                    graphics.DrawLine(pen, x - Indent / 2, bounds.Y, x - Indent / 2, middle);
                if (CanExpand(model))
                {
                    graphics.DrawRectangle(pen, x + 4, middle - 4, 8, 8);
                    graphics.DrawLine(pen, x + 6, middle, x + 10, middle);
                    if (!_expanded.Contains(model))
                        graphics.DrawLine(pen, x + 8, middle - 2, x + 8, middle + 2);
                }
            }
            return new Rectangle(x + Indent, bounds.Y, bounds.Width - branch.Level * Indent - Indent, bounds.Height);
        }
    }
}
