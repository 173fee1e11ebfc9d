using System.Collections.Generic;

namespace CivilDataShortcut
{
    /// <summary>
    /// A folder of the project's folder tree (ShortcutsFolders.xml). A root folder is known by
    /// its entityType and alignType; its sub folders take its shortcut type.
    /// </summary>
    public class ProjectFolder
    {
        private DataShortcutType? _rootFolderType;

        public ProjectFolder()
        {
            Folders = new List<ProjectFolder>();
            DataShortcuts = new List<DataShortcut>();
        }

        public string Name { get; set; }
        public ProjectFolder ParentFolder { get; set; }
        public List<ProjectFolder> Folders { get; private set; }
        public List<DataShortcut> DataShortcuts { get; private set; }
        public int EntityType { get; set; }
        public int AlignType { get; set; }

        public DataShortcutType RootFolderType
        {
            get { return _rootFolderType ?? (DataShortcutType)EntityType; }
            set { _rootFolderType = value; }
        }

        public AlignmentType RootFolderAlignmentType
        {
            get { return IsRootFolder ? (AlignmentType)AlignType : ParentFolder.RootFolderAlignmentType; }
        }

        public bool IsRootFolder { get { return ParentFolder == null; } }
    }
}
