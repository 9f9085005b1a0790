using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.Shared
{
    // Drives WinForms forms on STA threads of their own (DISPLAY: Xvfb); every message box is read and closed (linked
    // into the test projects of the WinForms programs).
    public static class Forms
    {
        public const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, Any).GetValue(target);
        }

        // Runs body on an STA thread; each message box is closed and kept, then each form that shows is handed once to visit.
        public static List<string> Ui(Action body, Action<Form> visit = null)
        {
            var boxes = new List<string>();
            var seen = new HashSet<Form>();
            Exception failure = null;
            var thread = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    var forms = Application.OpenForms.Cast<Form>().Where(form => form.Visible).ToArray();
                    var box = forms.FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        boxes.Add(box.Text + ": " + Get<string>(box, "msgbox_text"));
                        box.Close();
                        return;
                    }
                    foreach (Form form in forms.Where(seen.Add))
                    {
                        try { visit?.Invoke(form); }
                        catch (Exception x) { failure = failure ?? x; form.Close(); }
                    }
                };
                timer.Start();
                try { body(); }
                catch (Exception x) { failure = failure ?? x; }
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000), "the UI did not end");
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
            return boxes;
        }
    }
}
