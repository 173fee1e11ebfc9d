using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CivilDataShortcut;
using ODMAManagedArx;

/// <summary>
/// Does the host's part: loads the plug-in, works on the local data shortcut project folder given
/// as the argument (load, import into the DMS, open the package back, re-path, export to a local
/// folder), printing the shortcuts after each step, and unloads the plug-in.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1 || !File.Exists(Path.Combine(args[0], "_Shortcuts", "ShortcutsHistory.xml")))
        {
            Console.Error.WriteLine("usage: Example <data shortcut project folder>");
            return 1;
        }
        string projectFolder = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
        string work = Path.Combine(Path.GetTempPath(), "odma-example");
        if (Directory.Exists(work)) Directory.Delete(work, true);
        Environment.SetEnvironmentVariable("DMS_ROOT", Path.Combine(work, "dms"));
        Console.WriteLine("DMS working area: " + Path.Combine(work, "dms"));

        var application = new ExtensionApplication();
        application.Initialize();

        // The drawings of a local project are named relative to its working directory.
        var local = new WorkingDirectory(Path.GetDirectoryName(projectFolder));
        Environment.CurrentDirectory = local.Folder;
        local.LoadProjects();
        var project = local.Projects.Values.Single(p => p.Folder == projectFolder);
        Print("Loaded", project);

        var dms = new WorkingDirectory(Path.Combine(WDManager.Dms.Root, "d1")) { DmsFolder = "d1" };
        Directory.CreateDirectory(dms.Folder);
        AnswerQuestions();
        var imported = project.ImportProject(dms);
        Print("Imported into the DMS", imported);

        var opened = DataShortcutProject.OpenByDMSPRJ(WDManager.Dms.GetFilePathByOdmaid(imported.ODMAID));
        Print("Opened from its package", opened);
        opened.DoRepath();
        Print("Re-pathed", opened);

        var export = new WorkingDirectory(Path.Combine(work, "export"));
        Directory.CreateDirectory(export.Folder);
        Print("Exported", opened.ExportProject(export));

        application.Terminate();
        return 0;
    }

    private static void Print(string step, DataShortcutProject project)
    {
        Console.WriteLine(step + ": " + project.Name + " (" + project.Folder + ")");
        foreach (var ds in project.Items.OrderBy(d => d.ModelId))
            Console.WriteLine("  " + ds.Name + "  model id " + ds.ModelId + "  " + ds.Filename);
    }

    /// <summary>
    /// Nobody may be at the display, so each question is printed and answered with its default.
    /// </summary>
    private static void AnswerQuestions()
    {
        var timer = new Timer { Interval = 500 };
        timer.Tick += (s, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.AcceptButton != null).ToList())
            {
                Console.WriteLine("Question \"" + form.Text + "\" answered " + ((Control)form.AcceptButton).Text);
                form.AcceptButton.PerformClick();
            }
        };
        timer.Start();
    }
}
