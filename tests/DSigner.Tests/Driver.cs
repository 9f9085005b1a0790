using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DSigner.Tests
{
    // Lives in an AppDomain of DSigner.exe's own, where the exe is the entry assembly as when it is started. Runs the exe's
    // Main (or the CRL form) and plays a script on the form once it shows: "name" clicks the control, "name=text" types into
    // it, "name?" notes its text (and "hidden"), "%name" notes a setting. Message boxes are noted and closed; file and
    // folder dialogs answer the next path given; the certificate selection takes its first certificate.
    public class Driver : MarshalByRefObject
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly List<string> seen = new List<string>();
        readonly Queue<string> answers = new Queue<string>();
        string[] script;

        public string[] Run(string exe, string[] script, string[] answers)
        {
            this.script = script;
            foreach (string answer in answers)
                this.answers.Enqueue(answer);
            var timer = new Timer { Interval = 200 };
            timer.Tick += Tick;
            timer.Start();
            try
            {
                if (exe == null)
                    Application.Run(new frmConfigCRL());
                else
                    AppDomain.CurrentDomain.ExecuteAssembly(exe);
            }
            catch (Exception x) { seen.Add("failure: " + x); }
            timer.Dispose();
            return seen.ToArray();
        }

        void Tick(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Visible).ToArray())
            {
                switch (form.GetType().Name)
                {
                    case "MessageBoxForm":
                        seen.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", Any).GetValue(form));
                        form.Close();
                        return;
                    case "DialogForm":
                        var dialog = form.GetType().GetFields(Any).Select(field => field.GetValue(form)).OfType<CommonDialog>().First();
                        if (dialog is FolderBrowserDialog folder)
                        {
                            folder.SelectedPath = answers.Dequeue();
                            form.DialogResult = DialogResult.OK;
                            return;
                        }
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(dialog)).Text = answers.Dequeue();
                        ((Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(dialog)).PerformClick();
                        return;
                    case "CertificateSelectionForm":
                        ((Button)form.AcceptButton).PerformClick();
                        return;
                }
                if (script == null)
                    continue;
                var steps = script;
                script = null;
                // Played from the message loop, not inside this tick: the timer does not tick again while its tick runs.
                form.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        foreach (string step in steps)
                            Play(form, step);
                    }
                    catch (Exception x) { seen.Add("failure: " + x); }
                    if (!form.IsDisposed)
                        form.Close();
                }));
                return;
            }
        }

        void Play(Form form, string step)
        {
            if (step.StartsWith("%"))
            {
                var settings = (ApplicationSettingsBase)form.GetType().Assembly.GetType("DSigner.Properties.Settings").GetProperty("Default", Any).GetValue(null);
                seen.Add(step + ": " + settings[step.Substring(1)]);
                return;
            }
            string[] parts = step.Split(new[] { '=' }, 2);
            Control control = form.Controls.Find(parts[0].TrimEnd('?'), true).Single();
            if (parts.Length == 2)
                control.Text = parts[1];
            else if (step.EndsWith("?"))
                seen.Add(step + " " + control.Text + (control.Visible ? "" : " (hidden)"));
            else if (control is Button button)
                button.PerformClick();
            else if (control is RadioButton radio)
                radio.Checked = true;
            else
                typeof(Control).GetMethod("OnClick", Any).Invoke(control, new object[] { EventArgs.Empty });
        }
    }
}
