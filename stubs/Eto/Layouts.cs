// Replaces Eto.Forms on Windows Forms (stand-in): layouts and tabs built from WinForms panels.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using Sd = System.Drawing;
using Swf = System.Windows.Forms;

namespace Eto.Forms
{
    public enum Orientation { Horizontal, Vertical }

    // Native panel whose children are placed by the owning Eto layout.
    internal class LayoutPanel : Swf.Panel
    {
        internal Action Arrange;

        protected override void OnLayout(Swf.LayoutEventArgs e)
        {
            base.OnLayout(e);
            Arrange?.Invoke();
        }
    }

    public class ItemCollection<T> : Collection<T>
    {
        internal Action<int, T> Added;

        /// <summary>
        /// Only inserts reach the native control in this stub; removing or replacing an item leaves
        /// the WinForms control where it was, whereas Eto's collections update the layout.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Added?.Invoke(index, item);
        }
    }

    // Rows of controls; each row is a native Swf.Panel holding the row's controls in order.
    public class DynamicLayout : Control
    {
        private readonly List<Row> _rows = new List<Row>();

        private class Row
        {
            internal Swf.Panel Native;
            internal Control[] Cells;
            internal bool Shown => Cells.Any(c => c != null && c.Visible);
        }

        public DynamicLayout() : base(new LayoutPanel())
        {
            ((LayoutPanel)Native).Arrange = Arrange;
        }

        public Padding Padding { get; set; }
        public Size Spacing { get; set; }

        public void Add(Control control)
        {
            AddRow(control);
        }

        // Null cells are empty space; controls without a set width share what the row has left.
        public void AddRow(params Control[] controls)
        {
            var row = new Row { Native = new Swf.Panel(), Cells = controls ?? new Control[] { null } };
            foreach (var c in row.Cells.Where(c => c != null))
            {
                row.Native.Controls.Add(c.Native);
                c.OwnVisibleChanged += () =>
                {
                    row.Native.Visible = row.Shown;
                    Reflow();
                };
            }
            row.Native.Visible = row.Shown;
            _rows.Add(row);
            Native.Controls.Add(row.Native);
            Reflow();
        }

        private int RowHeight(Row row)
        {
            return row.Cells.Where(c => c != null).Select(c => c.Measure().Height).DefaultIfEmpty(0).Max();
        }

        internal override Sd.Size Measure()
        {
            int w = 0, h = 0, gap = 0;
            foreach (var row in _rows.Where(r => r.Shown))
            {
                int rw = row.Cells.Sum(c => c == null ? 120 : c.Measure().Width) + Spacing.Width * (row.Cells.Length - 1);
                w = Math.Max(w, rw);
                h += gap + RowHeight(row);
                gap = Spacing.Height;
            }
            return new Sd.Size(w + 2 * Padding.All, h + 2 * Padding.All);
        }

        private void Arrange()
        {
            int pad = Padding.All, y = pad, width = Math.Max(Native.ClientSize.Width - 2 * pad, 0);
            foreach (var row in _rows.Where(r => r.Shown))
            {
                int h = RowHeight(row);
                row.Native.Bounds = new Sd.Rectangle(pad, y, width, h);
                int fixedWidth = row.Cells.Where(c => c != null && c.WidthSet).Sum(c => c.Width);
                int flexCount = row.Cells.Count(c => c == null || !c.WidthSet);
                int rest = width - fixedWidth - Spacing.Width * (row.Cells.Length - 1);
                int flex = flexCount == 0 ? 0 : Math.Max(rest / flexCount, 40);
                int x = 0;
                foreach (var c in row.Cells)
                {
                    int cw = c != null && c.WidthSet ? c.Width : flex;
                    if (c != null)
                    {
                        int ch = c.Measure().Height;
                        c.Native.Bounds = new Sd.Rectangle(x, (h - ch) / 2, cw, ch);
                    }
                    x += cw + Spacing.Width;
                }
                y += h + Spacing.Height;
            }
        }
    }

    public class StackLayout : Control
    {
        public StackLayout() : base(new LayoutPanel())
        {
            ((LayoutPanel)Native).Arrange = Arrange;
            Items.Added = (i, c) =>
            {
                Native.Controls.Add(c.Native);
                c.OwnVisibleChanged += Reflow;
                Reflow();
            };
        }

        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public ItemCollection<Control> Items { get; } = new ItemCollection<Control>();

        internal override Sd.Size Measure()
        {
            var sizes = Items.Where(c => c.Visible).Select(c => c.Measure()).ToList();
            if (sizes.Count == 0) return Sd.Size.Empty;
            return Orientation == Orientation.Vertical
                ? new Sd.Size(sizes.Max(s => s.Width), sizes.Sum(s => s.Height))
                : new Sd.Size(sizes.Sum(s => s.Width), sizes.Max(s => s.Height));
        }

        // Vertical items take the full width, horizontal ones the full height.
        private void Arrange()
        {
            int pos = 0;
            foreach (var c in Items.Where(c => c.Visible))
            {
                var m = c.Measure();
                if (Orientation == Orientation.Vertical)
                    c.Native.Bounds = new Sd.Rectangle(0, pos, Native.ClientSize.Width, m.Height);
                else
                    c.Native.Bounds = new Sd.Rectangle(pos, 0, m.Width, Native.ClientSize.Height);
                pos += Orientation == Orientation.Vertical ? m.Height : m.Width;
            }
        }
    }

    public class TabControl : Control
    {
        public TabControl() : base(new Swf.TabControl())
        {
            Pages.Added = (i, page) => ((Swf.TabControl)Native).TabPages.Insert(i, (Swf.TabPage)page.Native);
        }

        public ItemCollection<TabPage> Pages { get; } = new ItemCollection<TabPage>();
    }

    // The page scrolls when smaller than its content's measured size; the docked content fills the rest.
    public class TabPage : Panel
    {
        public TabPage() : base(new ScrollPage())
        {
        }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        // Scroll bars are decided before the Layout event, from AutoScrollMinSize: so it is set first.
        private class ScrollPage : Swf.TabPage
        {
            protected override void OnLayout(Swf.LayoutEventArgs e)
            {
                // This stub's page scrolls on its own, unlike Eto's TabPage, which does not scroll
                // unless its content is a Scrollable.
                AutoScrollMinSize = (Tag as Panel)?.Content?.Measure() ?? Sd.Size.Empty;
                base.OnLayout(e);
            }
        }
    }
}
