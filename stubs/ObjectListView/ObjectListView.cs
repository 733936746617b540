// Stand-in for the ObjectListView library (BrightIdeasSoftware), which no package registry here
// serves. It holds only the members that RenvaVio calls, written from those calls: a ListView
// that shows one row per model object, each column's text read from the model's property named
// by OLVColumn.AspectName, with the children of expandable rows listed beneath them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// A column whose cell text is the value of the row object's property named AspectName.
    /// </summary>
    public class OLVColumn : ColumnHeader
    {
        public string AspectName { get; set; }

        public Rectangle? CellPadding { get; set; }

        public bool FillsFreeSpace { get; set; }

        public string GetStringValue(object rowObject)
        {
            if (rowObject == null || string.IsNullOrEmpty(AspectName))
            {
                return string.Empty;
            }
            var property = rowObject.GetType().GetProperty(AspectName);
            object value = property == null ? null : property.GetValue(rowObject, null);
            return value == null ? string.Empty : value.ToString();
        }
    }

    /// <summary>
    /// A row of the list, carrying the model object it shows.
    /// </summary>
    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject)
        {
            RowObject = rowObject;
        }

        public object RowObject { get; private set; }
    }

    /// <summary>
    /// A list of model objects in which the rows that CanExpandGetter accepts have the objects of
    /// ChildrenGetter listed beneath them.
    /// </summary>
    public class TreeListView : ListView, ISupportInitialize
    {
        public delegate bool CanExpandGetterDelegate(object model);
        public delegate IEnumerable ChildrenGetterDelegate(object model);

        private readonly List<object> rows = new List<object>();
        private readonly List<int> depths = new List<int>();
        private int rowHeight = -1;

        public CanExpandGetterDelegate CanExpandGetter { get; set; }

        public ChildrenGetterDelegate ChildrenGetter { get; set; }

        public bool UseAlternatingBackColors { get; set; }

        public int RowHeight
        {
            get { return rowHeight; }
            set
            {
                rowHeight = value;
                // A ListView's rows are as high as its small images.
                SmallImageList = new ImageList { ImageSize = new Size(1, value) };
            }
        }

        public OLVListItem SelectedItem
        {
            get
            {
                if (SelectedIndices.Count == 0)
                {
                    return null;
                }
                return (OLVListItem)Items[SelectedIndices[0]];
            }
            set
            {
                SelectedIndices.Clear();
                if (value != null)
                {
                    int index = rows.IndexOf(value.RowObject);
                    if (index >= 0)
                    {
                        SelectedIndices.Add(index);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the given objects, each followed by its children when it can expand. The list is
        /// read now; later changes to it show only at the next call.
        /// </summary>
        public void SetObjects(IEnumerable objects)
        {
            SelectedIndices.Clear();
            rows.Clear();
            depths.Clear();
            if (objects != null)
            {
                foreach (object model in objects)
                {
                    AddRow(model, 0);
                }
            }

            // Rows are made as the list asks for them, in VirtualMode as the designer sets it.
            VirtualListSize = rows.Count;
            ResizeFreeSpaceFillingColumns();
            Invalidate();
        }

        /// <summary>
        /// The columns marked FillsFreeSpace share, in equal parts, the width that the other
        /// columns leave free.
        /// </summary>
        private void ResizeFreeSpaceFillingColumns()
        {
            int freeSpace = ClientSize.Width;
            List<OLVColumn> fillers = new List<OLVColumn>();
            foreach (ColumnHeader header in Columns)
            {
                OLVColumn column = header as OLVColumn;
                if (column != null && column.FillsFreeSpace)
                {
                    fillers.Add(column);
                }
                else
                {
                    freeSpace -= header.Width;
                }
            }
            foreach (OLVColumn column in fillers)
            {
                column.Width = Math.Max(freeSpace / fillers.Count, 0);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeFreeSpaceFillingColumns();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        private void AddRow(object model, int depth)
        {
            rows.Add(model);
            depths.Add(depth);
            if (CanExpandGetter != null && ChildrenGetter != null && CanExpandGetter(model))
            {
                IEnumerable children = ChildrenGetter(model);
                if (children != null)
                {
                    foreach (object child in children)
                    {
                        AddRow(child, depth + 1);
                    }
                }
            }
        }

        private OLVListItem MakeItem(int index)
        {
            object model = rows[index];
            OLVListItem item = new OLVListItem(model);
            item.IndentCount = depths[index];
            for (int c = 0; c < Columns.Count; c++)
            {
                OLVColumn column = Columns[c] as OLVColumn;
                string text = column == null ? string.Empty : column.GetStringValue(model);
                if (c == 0)
                {
                    item.Text = text;
                }
                else
                {
                    item.SubItems.Add(text);
                }
            }
            if (UseAlternatingBackColors && (index % 2) == 1)
            {
                item.BackColor = Color.FromArgb(0xF0, 0xF4, 0xFA);
            }
            return item;
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            e.Item = MakeItem(e.ItemIndex);
            base.OnRetrieveVirtualItem(e);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawSubItem(e);
        }
    }

    public class ToolTipShowingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The tooltip of an ObjectListView; its two hooks do nothing here.
    /// </summary>
    public class ToolTipControl
    {
        protected virtual void OnPop(EventArgs e)
        {
        }

        protected virtual void OnShowing(ToolTipShowingEventArgs e)
        {
        }
    }
}
