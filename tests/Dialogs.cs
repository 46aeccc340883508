using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Answers the dialogs a call opens, as the user would: a WinForms timer hands each form that
    /// comes to the top to the next step. A form that step does not accept, or that comes when the
    /// steps are done, is closed, so an unexpected dialog fails the test instead of hanging it.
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

        /// <summary>Picks the login dialog's certificate whose entry holds cert, enters the PIN and clicks OK.</summary>
        public static Func<Form, bool> Login(string cert, string pin)
        {
            return form =>
            {
                if (form.GetType().Name != "LoginForm") return false;
                ComboBox certs = (ComboBox)form.Controls.Find("cboCert", true)[0];
                certs.SelectedIndex = certs.Items.Cast<object>().ToList().FindIndex(item => item.ToString().Contains(cert));
                form.Controls.Find("txtPin", true)[0].Text = pin;
                Click(form, "btnOk");
                return true;
            };
        }

        /// <summary>Clicks the login dialog's Cancel.</summary>
        public static bool Cancel(Form form)
        {
            if (form.GetType().Name != "LoginForm") return false;
            Click(form, "btnCancel");
            return true;
        }

        /// <summary>Clicks after the timer's tick, so that a message box the click opens does not block the timer.</summary>
        private static void Click(Form form, string button)
        {
            form.BeginInvoke(new Action(((Button)form.Controls.Find(button, true)[0]).PerformClick));
        }

        private void Answer()
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (top == null || top == last) return;
            last = top;
            Seen.Add(top);
            if (steps.Count > 0 && steps.Peek()(top))
            {
                steps.Dequeue();
            }
            else
            {
                top.Close();
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
