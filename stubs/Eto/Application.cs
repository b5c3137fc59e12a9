// Replaces Eto.Forms on Windows Forms (stand-in): windows, message boxes and the UI thread.
using System;
using Eto.Drawing;
using Swf = System.Windows.Forms;

namespace Eto.Forms
{
    public enum MessageBoxType { Information, Warning, Error, Question }

    public enum DialogResult { None, Ok, Cancel, Yes, No }

    public class Form : Panel
    {
        public Form() : base(new Swf.Form())
        {
        }

        public string Title
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        public Size ClientSize
        {
            get => Size.Of(Native.ClientSize);
            set => Native.ClientSize = value.ToSd();
        }

        public void Show()
        {
            Native.Show();
        }
    }

    public static class MessageBox
    {
        // Test hook: when set, it answers instead of a window being shown.
        internal static Func<string, MessageBoxType, DialogResult> Answer;

        public static DialogResult Show(string text, MessageBoxType type)
        {
            if (Answer != null) return Answer(text, type);
            var icon = type == MessageBoxType.Warning ? Swf.MessageBoxIcon.Warning
                : type == MessageBoxType.Error ? Swf.MessageBoxIcon.Error
                : type == MessageBoxType.Question ? Swf.MessageBoxIcon.Question : Swf.MessageBoxIcon.Information;
            var result = Swf.MessageBox.Show(text, type.ToString(), Swf.MessageBoxButtons.OK, icon);
            return result == Swf.DialogResult.OK ? DialogResult.Ok : DialogResult.Cancel;
        }
    }

    public class Application
    {
        private readonly Swf.Control _invoker = new Swf.Control();

        // Created on the UI thread; its hidden control carries queued actions to that thread.
        public Application()
        {
            _invoker.CreateControl();
            Instance = this;
        }

        public static Application Instance { get; private set; }

        // Runs the action on the UI thread once the current work is done.
        public void AsyncInvoke(Action action)
        {
            _invoker.BeginInvoke(action);
        }
    }
}
