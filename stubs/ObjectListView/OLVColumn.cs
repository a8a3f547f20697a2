// Stand-in for the ObjectListView library, which no registry here serves: written from
// MainForm's calls alone, with only the members that MainForm uses.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate string AspectToStringConverterDelegate(object value);

    /// <summary>
    /// A column whose cells show the model's property named by AspectName.
    /// </summary>
    public class OLVColumn : ColumnHeader
    {
        public OLVColumn()
        {
            IsVisible = true;
            MaximumWidth = -1;
        }

        public string AspectName { get; set; }
        public string AspectToStringFormat { get; set; }
        public AspectToStringConverterDelegate AspectToStringConverter { get; set; }
        public bool IsVisible { get; set; }
        public bool IsEditable { get; set; }
        public int MinimumWidth { get; set; }
        public int MaximumWidth { get; set; }
        public HorizontalAlignment HeaderTextAlign { get; set; }
        public bool WordWrap { get; set; }
        public string ToolTipText { get; set; }

        /// <summary>
        /// The cell's text for the model; empty when the model has no such property.
        /// </summary>
        public string GetStringValue(object model)
        {
            PropertyInfo property = (model == null || AspectName == null) ? null : model.GetType().GetProperty(AspectName);
            if (property == null)
                return "";

            object value = property.GetValue(model, null);
            if (AspectToStringConverter != null)
                return AspectToStringConverter(value);
            if (!String.IsNullOrEmpty(AspectToStringFormat))
                return String.Format(AspectToStringFormat, value);
            return (value == null) ? "" : value.ToString();
        }
    }

    public class FormatRowEventArgs : EventArgs
    {
        public FormatRowEventArgs(object model, ListViewItem item)
        {
            Model = model;
            Item = item;
        }

        public object Model { get; private set; }
        public ListViewItem Item { get; private set; }
    }

    public class ToolTipShowingEventArgs : EventArgs
    {
        public ToolTipShowingEventArgs(object model, string text)
        {
            Model = model;
            Text = text;
            AutoPopDelay = 5000;
        }

        public object Model { get; private set; }
        public string Text { get; set; }
        public int AutoPopDelay { get; set; }
    }
}
