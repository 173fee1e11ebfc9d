using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CivilDataShortcut;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh copy of example/sample, made the current folder (its drawings are named relative to
/// it), and a fresh DMS whose working area lies inside it.
/// </summary>
internal static class Sample
{
    internal static string Prepare()
    {
        string source = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(source, "example", "sample"))) source = Path.GetDirectoryName(source);
        string root = Path.Combine(Path.GetTempPath(), "odma-tests", Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(Path.Combine(source, "example", "sample"), "*", SearchOption.AllDirectories))
        {
            string target = root + file.Substring(Path.Combine(source, "example", "sample").Length);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        Environment.CurrentDirectory = root;
        Environment.SetEnvironmentVariable("DMS_ROOT", Path.Combine(root, "dms"));
        WDManager.Dms = new DmsConnection();
        return root;
    }

    internal static DataShortcutProject Local(string root)
    {
        return DataShortcutProject.CreateLocalFromFolder(Path.Combine(root, "Road"), new WorkingDirectory(root));
    }

    /// <summary>The sample, or local, imported into the DMS folder d9, its question answered Yes.</summary>
    internal static DataShortcutProject Imported(string root, DataShortcutProject local = null)
    {
        var wd = new WorkingDirectory(Path.Combine(root, "dms", "d9")) { DmsFolder = "d9" };
        Directory.CreateDirectory(wd.Folder);
        Dialogs.Answer("Yes");
        return (local ?? Local(root)).ImportProject(wd);
    }

    internal static DataShortcut Shortcut(this DataShortcutProject project, string name)
    {
        return project.GetDataShortcutByName(name);
    }
}

/// <summary>
/// Answers the dialogs that the next calls open, in order: on a timer tick it takes the newest
/// open form, fills its file name box where an answer holds a path, and clicks the button named
/// by the answer, else the form's AcceptButton.
/// </summary>
internal static class Dialogs
{
    internal static void Answer(params string[] answers)
    {
        var queue = new Queue<string>(answers);
        var timer = new Timer { Interval = 100 };
        Form answered = null;
        timer.Tick += (s, e) =>
        {
            if (Application.OpenForms.Count == 0 || queue.Count == 0) return;
            Form form = Application.OpenForms[Application.OpenForms.Count - 1];
            if (form == answered) return;
            answered = form;
            string answer = queue.Dequeue();
            if (queue.Count == 0) timer.Stop();
            var box = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox));
            if (box != null && answer.Contains(Path.DirectorySeparatorChar)) box.Text = answer;
            var button = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text == answer);
            (button ?? form.AcceptButton).PerformClick();
        };
        timer.Start();
    }
}
