using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Answers the dialogs a call opens, as the user would: a WinForms timer takes the topmost open
    /// form and hands it to the next step that accepts it. A form left over when the steps are done
    /// is closed, so an unexpected dialog fails the test instead of hanging it.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        public readonly List<Form> Seen = new List<Form>();
        private readonly Queue<Func<Form, bool>> steps;
        private readonly Timer timer = new Timer { Interval = 200 };
        private Form last;

        public Dialogs(params Func<Form, bool>[] steps)
        {
            this.steps = new Queue<Func<Form, bool>>(steps);
            timer.Tick += (s, e) => Answer();
            timer.Start();
        }

        public bool Done => steps.Count == 0;

        /// <summary>Closes a message box.</summary>
        public static bool CloseMessage(Form form)
        {
            if (form.GetType().DeclaringType != typeof(MessageBox)) return false;
            form.Close();
            return true;
        }

        private void Answer()
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (top == null || top == last) return;
            if (!Seen.Contains(top)) Seen.Add(top);
            if (steps.Count == 0)
            {
                top.Close();
            }
            else if (steps.Peek()(top))
            {
                steps.Dequeue();
                last = top;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
