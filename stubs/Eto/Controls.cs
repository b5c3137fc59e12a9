// Replaces Eto.Forms on Windows Forms (stand-in): each Eto control wraps a real WinForms control.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Sd = System.Drawing;
using Swf = System.Windows.Forms;

namespace Eto.Forms
{
    public enum TextAlignment { Left, Center, Right }

    public abstract class Control
    {
        private bool _visible = true;
        private Color _background;

        internal Control(Swf.Control native)
        {
            Native = native;
            native.Tag = this;
        }

        // The WinForms control doing the work; its Tag points back to this Eto control.
        internal Swf.Control Native { get; }
        internal bool WidthSet, HeightSet;
        internal event Action OwnVisibleChanged;

        // The control's own flag: WinForms reports false while a parent is hidden.
        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                Native.Visible = value;
                OwnVisibleChanged?.Invoke();
            }
        }

        public int Width
        {
            get => Native.Width;
            // Any value, -1 included, marks the width as fixed here, unlike Eto, where -1 leaves
            // that dimension to automatic sizing.
            set { Native.Width = value; WidthSet = true; }
        }

        public int Height
        {
            get => Native.Height;
            set { Native.Height = value; HeightSet = true; }
        }

        public Size Size
        {
            get => Size.Of(Native.Size);
            set { Native.Size = value.ToSd(); WidthSet = HeightSet = true; }
        }

        public Size MinimumSize
        {
            get => Size.Of(Native.MinimumSize);
            set => Native.MinimumSize = value.ToSd();
        }

        public Color BackgroundColor
        {
            get => _background;
            set { _background = value; Native.BackColor = value.Value; }
        }

        public Form ParentWindow => Native.FindForm()?.Tag as Form;

        public void Invalidate()
        {
            Native.Invalidate(true);
        }

        // Size this control needs in a layout: set sizes win, else a minimum width and the native height.
        internal virtual Sd.Size Measure()
        {
            int h = Native.GetPreferredSize(Sd.Size.Empty).Height;
            return new Sd.Size(WidthSet ? Native.Width : 120, HeightSet || h <= 0 ? Native.Height : h);
        }

        // Lays out this control and its containers again, innermost first.
        internal void Reflow()
        {
            for (var c = Native; c != null; c = c.Parent)
                c.PerformLayout();
        }
    }

    public class Panel : Control
    {
        private Control _content;

        public Panel() : this(new Swf.Panel())
        {
        }

        internal Panel(Swf.Control native) : base(native)
        {
        }

        public Control Content
        {
            get => _content;
            set
            {
                if (_content != null) Native.Controls.Remove(_content.Native);
                _content = value;
                if (value == null) return;
                value.Native.Dock = Swf.DockStyle.Fill;
                Native.Controls.Add(value.Native);
            }
        }

        internal override Sd.Size Measure()
        {
            if (_content == null) return base.Measure();
            var m = _content.Measure();
            return new Sd.Size(WidthSet ? Width : m.Width, HeightSet ? Height : m.Height);
        }
    }

    public abstract class TextControl : Control
    {
        private Color _textColor;
        private Font _font;

        internal TextControl(Swf.Control native) : base(native)
        {
        }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        public Color TextColor
        {
            get => _textColor;
            set { _textColor = value; Native.ForeColor = value.Value; }
        }

        public Font Font
        {
            get => _font;
            set { _font = value; Native.Font = value?.ToSd(); }
        }
    }

    public class Label : TextControl
    {
        private TextAlignment _alignment;

        public Label() : base(new Swf.Label { TextAlign = Sd.ContentAlignment.MiddleLeft, UseMnemonic = false })
        {
        }

        public TextAlignment TextAlignment
        {
            get => _alignment;
            set
            {
                _alignment = value;
                ((Swf.Label)Native).TextAlign = value == TextAlignment.Center ? Sd.ContentAlignment.MiddleCenter
                    : value == TextAlignment.Right ? Sd.ContentAlignment.MiddleRight : Sd.ContentAlignment.MiddleLeft;
            }
        }
    }

    public class TextBox : TextControl
    {
        public TextBox() : base(new Swf.TextBox())
        {
        }
    }

    public class Button : TextControl
    {
        public Button() : base(new Swf.Button())
        {
            Native.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Click;
    }

    public class DropDown : Control
    {
        private readonly Swf.ComboBox _box;
        private IEnumerable<object> _dataStore;
        private Color _textColor;
        private bool _quiet;

        public DropDown() : base(new Swf.ComboBox { DropDownStyle = Swf.ComboBoxStyle.DropDownList })
        {
            _box = (Swf.ComboBox)Native;
            _box.SelectedIndexChanged += (s, e) =>
            {
                if (!_quiet) SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        // Raised on every change of the selection: by the user, by code, or by replacing DataStore.
        public event EventHandler<EventArgs> SelectedIndexChanged;

        public IEnumerable<object> DataStore
        {
            get => _dataStore;
            set
            {
                _dataStore = value;
                Change(() =>
                {
                    _box.SelectedIndex = -1;
                    _box.Items.Clear();
                    if (value != null) _box.Items.AddRange(value.ToArray());
                }, true);
            }
        }

        public int SelectedIndex
        {
            get => _box.SelectedIndex;
            set => Change(() => _box.SelectedIndex = value, false);
        }

        public object SelectedValue => _box.SelectedIndex >= 0 ? _box.Items[_box.SelectedIndex] : null;

        public Color TextColor
        {
            get => _textColor;
            set { _textColor = value; Native.ForeColor = value.Value; }
        }

        // Applies a change with native events muted, then raises one event if the selection changed.
        private void Change(Action action, bool itemsReplaced)
        {
            int old = _box.SelectedIndex;
            _quiet = true;
            try
            {
                action();
            }
            finally
            {
                _quiet = false;
            }
            if (_box.SelectedIndex != old || (itemsReplaced && old >= 0))
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
