using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyviBex.Tests
{
    /// <summary>
    /// Drives the program's own forms: two project folders written to a temporary folder,
    /// a shown MainForm, and reflection for the private controls and members it joins.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public readonly string Root = Path.Combine(Path.GetTempPath(), "syvibex-" + Guid.NewGuid().ToString("N"));
        public readonly MainForm Form = new MainForm();

        public Harness()
        {
            Directory.CreateDirectory(Root);
            Form.Show();
            Application.DoEvents();
        }

        /// <summary>Writes a file under Root; the relative path uses '/' between folders.</summary>
        public string Write(string relPath, string text)
        {
            string full = Path.Combine(Root, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        public string Read(string relPath) => File.ReadAllText(Path.Combine(Root, relPath));

        /// <summary>Sets the path boxes as LoadProject does after its folder dialog.</summary>
        public void SetPaths(string a, string b)
        {
            Get<TextBox>("txtPathA").Text = a == null ? "" : Path.Combine(Root, a);
            Get<TextBox>("txtPathB").Text = b == null ? "" : Path.Combine(Root, b);
            Call("UpdateGroupTitles");
            Get<Button>("btnManualCompare").Enabled = (bool)Call("HasAtLeastOneProjectLoaded");
        }

        public T Get<T>(string name) => (T)Get(Form, name);

        public static object Get(object target, string name) => target.GetType().GetField(name, Any).GetValue(target);

        public object Call(string name, params object[] args) => Call(Form, name, args);

        public static object Call(object target, string name, params object[] args)
        {
            try { return target.GetType().GetMethod(name, Any).Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>Double-clicks the list item whose display name is name, as the user does.</summary>
        public void Open(string listName, string name)
        {
            var list = Get<ListBox>(listName);
            list.SelectedIndex = list.FindStringExact(name);
            Call("LstFiles_DoubleClick", list, EventArgs.Empty);
        }

        /// <summary>
        /// Runs action and closes each modal dialog it opens: a message box with button, the name
        /// dialog with OK after typing answer. Returns the first message box's text, or null.
        /// </summary>
        public static string Modal(Action action, string answer = null, DialogResult button = DialogResult.OK)
        {
            string shown = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (!open.Modal) continue;
                    // Mono's message box keeps its text in a field; the name dialog holds a TextBox.
                    var text = open.GetType().GetField("msgbox_text", Any)?.GetValue(open) as string;
                    shown ??= text;
                    foreach (Control c in open.Controls)
                        if (c is TextBox box) box.Text = answer;
                    open.DialogResult = text == null ? DialogResult.OK : button;
                    return;
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return shown;
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
