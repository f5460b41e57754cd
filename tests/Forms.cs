using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calranex.Tests
{
    /// <summary>Shows controls the way the console does and drives the modal windows they open.</summary>
    static class Forms
    {
        public static Form Show(Control control)
        {
            Form host = new Form { ClientSize = control.Size };
            host.Controls.Add(control);
            host.Show();
            Application.DoEvents();
            return host;
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Runs an action that opens modal windows; each window other than the host is handed to
        /// answer, which must close it.
        /// </summary>
        public static void WhileModal(Form host, Action action, Action<Form> answer)
        {
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != host && f.Visible).ToList())
                        answer(open);
                };
                timer.Start();
                action();
            }
        }
    }
}
