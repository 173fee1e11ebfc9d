using System.Collections.Generic;
using System.IO;

namespace CivilDataShortcut
{
    /// <summary>
    /// A folder of data shortcut projects: local project folders, or the packages of a DMS folder.
    /// </summary>
    public class WorkingDirectory
    {
        public WorkingDirectory(string folder)
        {
            Folder = folder;
            DmsFolder = "";
            Projects = new Dictionary<string, DataShortcutProject>();
        }

        public string Folder { get; private set; }

        /// <summary>
        /// The DMS folder that holds this working directory's packages; empty for a local one.
        /// </summary>
        public string DmsFolder { get; set; }

        public IDictionary<string, DataShortcutProject> Projects { get; private set; }

        public void LoadProjects()
        {
            Projects.Clear();
            bool isDms = !string.IsNullOrEmpty(DmsFolder);
            if (isDms)
            {
                foreach (var package in Directory.GetFiles(Folder, "*" + DataShortcutProject.Ext))
                    Add(DataShortcutProject.CreateDmsFromFile(package, this));
            }
            foreach (var folder in Directory.GetDirectories(Folder))
            {
                if (!File.Exists(Path.Combine(Path.Combine(folder, "_Shortcuts"), "ShortcutsHistory.xml"))) continue;
                if (!isDms)
                    Add(DataShortcutProject.CreateLocalFromFolder(folder, this));
                else if (!File.Exists(folder + DataShortcutProject.Ext))
                    Add(DataShortcutProject.CreateEmptyDMSProjectFromFolder(folder, this));
            }
        }

        private void Add(DataShortcutProject project)
        {
            if (project != null) Projects[project.ID] = project;
        }
    }
}
