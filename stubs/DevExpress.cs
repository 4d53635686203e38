// Stand-in for the DevExpress controls the component uses (not served by a registry): the button,
// the combo box and the splash screen manager, over plain Windows Forms. Only the members called.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles
    {
        Standard,
        DisableTextEditor,
        HideTextEditor
    }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.XtraEditors.Controls;

    public class SimpleButton : Button
    {
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            Properties = new ComboBoxProperties(this);
        }

        public ComboBoxProperties Properties { get; private set; }

        public class ComboBoxProperties
        {
            private readonly ComboBox _owner;

            internal ComboBoxProperties(ComboBox owner)
            {
                _owner = owner;
            }

            public ComboBox.ObjectCollection Items { get { return _owner.Items; } }

            /// <summary>Any style but Standard leaves only the list to choose from.</summary>
            public TextEditStyles TextEditStyle
            {
                get { return _owner.DropDownStyle == ComboBoxStyle.DropDown ? TextEditStyles.Standard : TextEditStyles.HideTextEditor; }
                // Setting DisableTextEditor reads back as HideTextEditor in this stub, since both
                // map to DropDownList; DevExpress keeps the style that was set.
                set { _owner.DropDownStyle = value == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList; }
            }
        }
    }
}

namespace DevExpress.XtraSplashScreen
{
    public enum ShowMode
    {
        Form,
        Image
    }

    public enum SplashFormStartPosition
    {
        Default,
        Manual
    }

    public class SplashScreen : Form
    {
        public ShowMode ShowMode { get; set; }

        public virtual void ProcessCommand(Enum cmd, object arg)
        {
        }
    }

    /// <summary>
    /// Shows one splash form on a UI thread of its own; Default is set while it is shown.
    /// </summary>
    public class SplashScreenManager
    {
        private static readonly object _locker = new object();
        private readonly Form _form;

        private SplashScreenManager(Form form)
        {
            _form = form;
        }

        public static SplashScreenManager Default { get; private set; }

        /// <summary>
        /// This stub ignores parentForm and the two fade flags; DevExpress can fade the splash form
        /// in and out.
        /// </summary>
        public static void ShowForm(Form parentForm, Type type, bool useFadeIn, bool useFadeOut, bool throwExceptionIfAlreadyOpened, SplashFormStartPosition startPos, Point location)
        {
            lock (_locker)
            {
                if (Default != null)
                {
                    if (throwExceptionIfAlreadyOpened) throw new InvalidOperationException("Splash form is already shown.");
                    return;
                }
                var shown = new ManualResetEvent(false);
                Form form = null;
                var thread = new Thread(() =>
                {
                    form = (Form)Activator.CreateInstance(type);
                    form.ShowInTaskbar = false;
                    if (startPos == SplashFormStartPosition.Manual)
                    {
                        form.StartPosition = FormStartPosition.Manual;
                        form.Location = location;
                    }
                    form.Shown += (s, e) => shown.Set();
                    Application.Run(form);
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                shown.WaitOne();
                Default = new SplashScreenManager(form);
            }
        }

        public static void CloseForm(bool throwExceptionIfAlreadyClosed, int closingDelay, Form parentForm)
        {
            lock (_locker)
            {
                if (Default == null)
                {
                    if (throwExceptionIfAlreadyClosed) throw new InvalidOperationException("Splash form is already closed.");
                    return;
                }
                Thread.Sleep(closingDelay);
                Default.Invoke(form => form.Close());
                Default = null;
            }
        }

        public void SetWaitFormCaption(string caption)
        {
            Invoke(form => form.Text = caption);
        }

        /// <summary>
        /// This stub writes the description to the form's title, the same place the caption goes,
        /// so each call replaces the other; DevExpress shows the caption and the description apart
        /// on a wait form.
        /// </summary>
        public void SetWaitFormDescription(string description)
        {
            Invoke(form => form.Text = description);
        }

        private void Invoke(Action<Form> action)
        {
            _form.Invoke(new Action(() => action(_form)));
        }
    }
}
