using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests.Rave
{
    /// <summary>
    /// Acts on the dialogs shown on this thread while it lives, as a user would: a WinForms timer,
    /// ticking in the dialog's own message loop, takes the next step on the open dialog, one step
    /// a tick, while no message box is open (a MessageBoxAnswer answers those).
    /// </summary>
    public sealed class DialogSteps : IDisposable
    {
        private readonly Timer m_Timer = new Timer { Interval = 100 };

        public DialogSteps(params Action<Form>[] steps)
        {
            var queue = new Queue<Action<Form>>(steps);
            m_Timer.Tick += (sender, e) =>
                {
                    List<Form> forms = Application.OpenForms.Cast<Form>().Where(form => !form.InvokeRequired).ToList();
                    Form dialog = forms.LastOrDefault(form => form.Modal);
                    if (queue.Count > 0 && null != dialog && !forms.Any(form => form.GetType().FullName.Contains("MessageBox")))
                    {
                        queue.Dequeue()(dialog);
                    }
                };
            m_Timer.Start();
        }

        public static T Find<T>(Form dialog, Func<T, bool> match = null) where T : Control
        {
            return dialog.Controls.OfType<T>().First(control => null == match || match(control));
        }

        public static void Click(Form dialog, string buttonText)
        {
            Find<Button>(dialog, button => button.Text == buttonText).PerformClick();
        }

        public void Dispose()
        {
            m_Timer.Dispose();
        }
    }
}
