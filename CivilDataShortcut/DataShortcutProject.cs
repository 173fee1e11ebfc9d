/*
 * Manages a data-shortcut project kept on disk as a folder and mirrored as a .CivilDSProj package
 * built with System.IO.Packaging. The folder holds _Shortcuts\ShortcutsHistory.xml, one XML file
 * per shortcut in type-named subfolders, and optionally a ShortcutsFolders.xml folder tree.
 * Factory methods set Folder first; Unpack then extracts the package there, Load reads the history
 * and shortcut files and builds the folder tree, and SetMissingModelIds gives every shortcut a
 * nonzero ModelId. Save writes shortcuts, folder XML and LastModelId back, and Pack rebuilds the
 * package from those files. ImportProject, ExportProject and UpdateAllDataShortcutDWGs move
 * drawings between folders and the Dms store and rewrite shortcut paths and parent links through
 * old-to-new path maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Packaging;
using System.Xml;
using System.Windows.Forms;

namespace CivilDataShortcut
{
    /// <summary>
    /// In-memory state of one project: a Guid-keyed shortcut map, a list of root folders and a
    /// LastModelId counter. Most operations read or change this state and expect Folder to point at
    /// the unpacked project directory.
    /// </summary>
    public class DataShortcutProject
    {
        /// <summary>
        /// Package extension; PackageFileName appends it to the project name, and the factories
        /// strip it from a package path to get the unpacked folder.
        /// </summary>
        public const string Ext = ".CivilDSProj";
        /// <summary>
        /// Inserted in front of a file name by GeneratePrefixedName to mark a shortcut whose
        /// drawing was lost; OriginalPathFromSavedPath and SetMissingModelIds remove it again
        /// before comparing paths.
        /// </summary>
        public const string Deleted_Prefix = "dms_deleted.";
        public const string FileDeleted_Prefix = "deleted_";
        /// <summary>
        /// Appended as a suffix, not a prefix, to the full folder path in Unpack; the old folder is
        /// moved to that name and then deleted.
        /// </summary>
        public const string DirectoryRemaned_Prefix = "renamed_";
        /// <summary>
        /// Attribute on History/ShortProjectID that carries the highest assigned ModelId from Save
        /// to the next Load.
        /// </summary>
        public const string LastModelIdAttrName = "LastModelId";
        /// <summary>
        /// Used only by EncodeURL, which puts it in front of a part URI so Uri can parse it as
        /// absolute, then strips it again.
        /// </summary>
        private const string DummyHttpPrefix = "http://srv";
        /// <summary>
        /// Chunk size for the copy loops in Unpack and CopyStream.
        /// </summary>
        private const long BUFFER_SIZE = 4096;

        /// <summary>
        /// Primary index of shortcuts. Load, ReloadProject and Clone each assign a new dictionary
        /// instead of clearing the old one, so references held elsewhere keep the old contents.
        /// </summary>
        private IDictionary<Guid, DataShortcut> DataShortcuts;
        /// <summary>
        /// Filled by ImportProject, keyed by a drawing's new path with its ODMAID as the value.
        /// Later shortcuts that share that drawing read their ODMAID from here, and each value is
        /// registered as a project association.
        /// </summary>
        internal Dictionary<string, string> ImportedDocumentsMap { get; private set; }
        public string Folder { get; private set; }
        /// <summary>
        /// Has the form "name-guid" as read from the uuid attribute; Name is the text before the
        /// first hyphen.
        /// </summary>
        public string ID { get; private set; }
        public string Description { get; private set; }
        public bool IsLocal { get; private set; }

        private string _odmaid;
        /// <summary>
        /// PW reference ODMAID
        /// </summary>
        public string ODMAID
        {
            get 
            {
                // Asks Dms for the ODMAID by package file name only while the cached value is
                // empty. A non-empty answer is cached; an empty one is asked for again on the next
                // read.
                if (string.IsNullOrEmpty(_odmaid))
                {
                    _odmaid = WDManager.Dms.GetOdmaidByFilename(PackageFileName);
                }
                return _odmaid; 
            }
            private set { _odmaid = value; }
        }
        public WorkingDirectory WorkingDirectory { get; private set; }

        private string _packageFileName;
        /// <summary>
        /// .CivilDSProj file name
        /// </summary>
        public string PackageFileName
        {
            get
            {
                // When no name was set explicitly, a path inside the working directory is derived.
                // It is not stored, so it is rebuilt on every read. Example:
                // WorkingDirectory.Folder "C:\wd" and ID "Road-…" give "C:\wd\Road.CivilDSProj".
                if (string.IsNullOrEmpty(_packageFileName) && (WorkingDirectory != null))
                {
                    string s = Path.Combine(WorkingDirectory.Folder, Name + Ext);
                    // If the derived path equals Folder ignoring case, meaning the project folder
                    // itself carries the extension, the extension is doubled so the package and
                    // the folder do not share a path.
                    if (s.ToLower() == Folder.ToLower()) s += Ext;
                    return s;
                }
                return _packageFileName;
            }
            set { _packageFileName = value; }
        }

        /// <summary>
        /// Splits on '-' and keeps the first piece: "Road-abc" gives "Road", and an ID without a
        /// hyphen is returned whole.
        /// </summary>
        public static string NameFromID(string id)
        {
            return id.Split('-')[0];
        }

        public string Name { get { return NameFromID(ID); } }

        public IEnumerable<DataShortcut> Items { get { return DataShortcuts.Values; } }

        /// <summary>
        /// Both the back-reference and the Guid entry must match. A clone in another project with
        /// the same Guid is not counted as contained.
        /// </summary>
        public bool Contains(DataShortcut ds) { return ds.Project == this && DataShortcuts.ContainsKey(ds.Guid); }

        /// <summary>
        /// Returns false and changes nothing if the shortcut is not in this project, if either
        /// folder is null, or if it is already in the target folder.
        /// </summary>
        public bool Move(DataShortcut ds, ProjectFolder folder)
        {
            if (!Contains(ds)) return false;
            if (ds.Folder == null || folder == null) return false;
            if (ds.Folder == folder) return false;
            ds.Folder.DataShortcuts.Remove(ds);
            ds.Folder = folder;
            folder.DataShortcuts.Add(ds);
            return true;
        }

        public DataShortcut Add(DataShortcut ds)
        {
            // Passing no folder lets Add choose the first root folder whose type and alignment
            // type match.
            return Add(ds, null);
        }

        public DataShortcut Add(DataShortcut ds, ProjectFolder folder)
        {
            // Rejects shortcuts this project already owns or whose Guid is present. An explicit
            // folder is also rejected when the project has no folders.
            if (ds.Project == this || DataShortcuts.ContainsKey(ds.Guid)) return null;
            if (folder != null && Folders.Count == 0) return null;
            // The project stores and returns a clone bound to this project; the caller's object is
            // left in its own project.
            var newDs = ds.Clone(this);
            var targetFolder = folder;
            // With folders loaded and no target given, the first root folder that matches both
            // types wins, and no match means null. A project without folders takes the copy with a
            // null Folder.
            if (targetFolder == null && Folders.Count > 0)
            {
                foreach (var rootFolder in Folders)
                {
                    if (rootFolder.RootFolderAlignmentType == ds.AlignmentType && rootFolder.RootFolderType == ds.Type)
                    {
                        targetFolder = rootFolder;
                        break;
                    }
                }
                if (targetFolder == null) return null;
            }
            newDs.Folder = targetFolder;
            if (targetFolder != null) targetFolder.DataShortcuts.Add(newDs);
            // Pre-increment keeps ids unique and rising: with LastModelId 7 the copy gets 8 and
            // the counter becomes 8.
            newDs.ModelId = ++LastModelId;
            DataShortcuts.Add(newDs.Guid, newDs);
            return newDs;
        }

        public bool Remove(DataShortcut ds)
        {
            // Only shortcuts owned by this project are removed. The XML file is deleted from disk
            // right away, but the package keeps it until the next Pack.
            if (ds.Project != this || !DataShortcuts.ContainsKey(ds.Guid)) return false;
            if (File.Exists(ds.XmlFilename))
            {
                File.Delete(ds.XmlFilename);
            }
            DataShortcuts.Remove(ds.Guid);
            if (ds.Folder != null)
            {
                ds.Folder.DataShortcuts.Remove(ds);
            }
            return true;
        }

        /// <summary>
        /// Folder\_Shortcuts\ShortcutsHistory.xml. Load reads ID, description and LastModelId from
        /// it; Save, SaveAs and Clone write or copy it.
        /// </summary>
        internal string ProjectInformationPath
        {
            get
            {
                var shortcutsfolder = Path.Combine(Folder, "_Shortcuts");
                return Path.Combine(shortcutsfolder, "ShortcutsHistory.xml");
            }
        }

        /// <summary>
        /// Sits directly in Folder, not under _Shortcuts; Pack stores it at the package root, which
        /// Unpack extracts back to this path.
        /// </summary>
        internal string FoldersInformationPath
        {
            get
            {
                return Path.Combine(Folder, "ShortcutsFolders.xml");
            }
        }

        /// <summary>
        /// Builds a project from an already unpacked folder that has no package. An empty
        /// old-shortcut map means every shortcut without a ModelId gets a fresh counter value.
        /// Returns null if the history has no ID or if any step throws; the exception is logged.
        /// IsLocal true makes UpdateAllDataShortcutDWGs return at once.
        /// </summary>
        internal static DataShortcutProject CreateLocalFromFolder(string folder, WorkingDirectory wd)
        {
            try
            {
                WDManager.WriteLog("DataShortcutProject.CreateLocalFromFolder:" + folder);

                var result = new DataShortcutProject { Folder = folder };
                result.Load();
                result.SetMissingModelIds(new Dictionary<Guid, DataShortcut>());
                if (string.IsNullOrEmpty(result.ID))
                    return null;
                result.IsLocal = true;
                result.WorkingDirectory = wd;
                return result;
            }
            catch (Exception ex)
            {
                WDManager.WriteError("DataShortcutProject.CreateLocalFromFolder:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Like CreateLocalFromFolder, but then packs the folder and imports the package into
        /// wd.DmsFolder, keeping the returned ODMAID. IsLocal stays false. Any exception is logged
        /// and gives null.
        /// </summary>
        internal static DataShortcutProject CreateEmptyDMSProjectFromFolder(string folder, WorkingDirectory wd)
        {
            try
            {
                WDManager.WriteLog("DataShortcutProject.CreateEmptyDMSProjectFromFolder:" + folder);

                var result = new DataShortcutProject { Folder = folder };
                result.Load();
                result.SetMissingModelIds(new Dictionary<Guid, DataShortcut>());
                if (string.IsNullOrEmpty(result.ID))
                    return null;
                // Must be set before UpdatePackage, because PackageFileName is derived from
                // WorkingDirectory.Folder when not set explicitly.
                result.WorkingDirectory = wd;
                result.UpdatePackage();
                result.ODMAID = WDManager.Dms.ImportDocument(wd.DmsFolder, result.PackageFileName, true, false, false);
                return result;
            }
            catch (Exception ex)
            {
                WDManager.WriteError("DataShortcutProject.CreateEmptyDMSProjectFromFolder:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Opens a package-backed project. Folder is the package path without its extension
        /// (C:\wd\Road.CivilDSProj gives C:\wd\Road), and ReloadProject(true) unpacks into it and
        /// loads. A null name or any exception gives null.
        /// </summary>
        internal static DataShortcutProject CreateDmsFromFile(string fileName, WorkingDirectory wd)
        {
            if (fileName == null) return null;
            try 
            {
                WDManager.WriteLog("DataShortcutProject.CreateDmsFromFile:" + fileName);

                var result = new DataShortcutProject
                {
                    PackageFileName = fileName,
                    Folder = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName))
                };
                result.ReloadProject(true);
                result.IsLocal = false;
                result.WorkingDirectory = wd;
                return result;
            }
            catch (Exception ex)
            {
                WDManager.WriteError("DataShortcutProject.CreateDmsFromFile:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Same as CreateDmsFromFile, but builds a new WorkingDirectory for the package's own
        /// directory instead of taking one.
        /// </summary>
        public static DataShortcutProject OpenByDMSPRJ(string fileName)
        {
            if (fileName == null) return null;
            try
            {
                WDManager.WriteLog("DataShortcutProject.OpenByDMSPRJ:" + fileName);
                var result = new DataShortcutProject
                {
                    PackageFileName = fileName,
                    Folder = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName))
                };
                result.ReloadProject(true);
                result.IsLocal = false;
                result.WorkingDirectory = new WorkingDirectory(Path.GetDirectoryName(fileName));
                return result;
            }
            catch (Exception ex)
            {
                WDManager.WriteError("DataShortcutProject.OpenByDMSPRJ:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Like OpenByDMSPRJ but skips Unpack and reads whatever is already in the derived folder.
        /// SetMissingModelIds is not called, so shortcuts loaded with ModelId 0 keep it. Logs under
        /// the OpenByDMSPRJ name.
        /// </summary>
        public static DataShortcutProject OpenUnpackedByDMSPRJ(string fileName)
        {
            if (fileName == null) return null;
            try
            {
                WDManager.WriteLog("DataShortcutProject.OpenByDMSPRJ:" + fileName);
                var result = new DataShortcutProject
                {
                    PackageFileName = fileName,
                    Folder = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName))
                };
                result.Load();
                result.IsLocal = false;
                result.WorkingDirectory = new WorkingDirectory(Path.GetDirectoryName(fileName));
                return result;
            }
            catch (Exception ex)
            {
                WDManager.WriteError("DataShortcutProject.OpenByDMSPRJ:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Highest ModelId handed out so far. Load resets it from the history attribute and raises
        /// it to the largest loaded ModelId, so the initial 1 does not survive a Load. Add,
        /// SetMissingModelIds and AssignNewModelId pre-increment it.
        /// </summary>
        private int LastModelId = 1;

        /// <summary>
        /// Private: instances come only from the factory methods and Clone, which set Folder before
        /// anything reads it.
        /// </summary>
        private DataShortcutProject()
        {
            ImportedDocumentsMap = new Dictionary<string, string>();
        }

        /// <summary>
        /// Keeps a snapshot of the current shortcuts so their ModelIds survive a reload. After the
        /// optional Unpack and the Load, SetMissingModelIds copies ids from old shortcuts that
        /// match by name and file name into reloaded ones that came back with ModelId 0.
        /// </summary>
        public void ReloadProject(bool updateFromPackege)
        {
            WDManager.WriteLog("DataShortcutProject.OpenByDMSPRJ:" + (PackageFileName ?? "null"));
            var oldDataShortcuts = new Dictionary<Guid, DataShortcut>();
            if (DataShortcuts != null)
                foreach (var guid in DataShortcuts.Keys)
                    oldDataShortcuts.Add(guid, DataShortcuts[guid]);
            DataShortcuts = new Dictionary<Guid, DataShortcut>();
            if (updateFromPackege)
            {
                Unpack();
            }
            Load();
            SetMissingModelIds(oldDataShortcuts);
        }

        public void UpdatePackage()
        {
            WDManager.WriteLog("DataShortcutProject.UpdatePackage:" + (PackageFileName ?? "null"));
            // Save must run first so Pack zips the XML files as just written to disk.
            Save();
            Pack();
        }

        /// <summary>
        /// Encodes a relative absolute uri
        /// </summary>
        /// <param name="relativeUrl">Relative uri</param>
        /// <returns>Encoded relative uri</returns>
        private string EncodeURL(string relativeUrl)
        {
            // The part URI, such as "/_Shortcuts/A%20B.xml", becomes an absolute Uri. Uri.ToString
            // returns the unescaped form, so after the prefix is stripped this yields
            // "/_Shortcuts/A B.xml", which Unpack appends to Folder.
            Uri url = new Uri(DummyHttpPrefix + relativeUrl);
            return url.ToString().Replace(DummyHttpPrefix, "");
        }

        /// <summary>
        /// Rebuilds the project folder from the package. The folder XML is copied to a temp file,
        /// the old folder is removed, every part is extracted, and the saved folder XML is put back
        /// only when the package gave none or an empty one. A failure while removing the old folder
        /// is logged, and extraction then writes over what is left.
        /// </summary>
        private void Unpack()
        {
            WDManager.WriteLog("DataShortcutProject.Unpack:" + (PackageFileName ?? "null"));
            if (PackageFileName == null) return;
            string whereToUnpack = Path.GetDirectoryName(PackageFileName);
            // Derived from PackageFileName the same way the factories derive Folder, so for those
            // instances it is the same directory that is extracted into below.
            string folder = Path.Combine(whereToUnpack, Path.GetFileNameWithoutExtension(PackageFileName));

            //save folder structure before unpack
            string savedRenamedFoldersXmlFile = Path.GetTempFileName();
            // FoldersInformationPath lies inside the folder about to be deleted, so without this
            // copy a folder tree that exists only locally would be lost.
            if (File.Exists(FoldersInformationPath) && new FileInfo(FoldersInformationPath).Length > 0)
                File.Copy(FoldersInformationPath, savedRenamedFoldersXmlFile, true);
            //delete and rename exists project directory
            try
            {
                if (Directory.Exists(folder))
                {
                    // Renaming before deleting frees the original name at once: C:\wd\Road is
                    // moved to C:\wd\Roadrenamed_ and then deleted. A leftover with that name from
                    // an earlier run is removed first so the move can succeed.
                    string folder1 = Path.GetFullPath(folder) + DirectoryRemaned_Prefix; 
                    if (Directory.Exists(folder1))
                        Directory.Delete(folder1, true);
                    Directory.Move(folder, folder1);
                    Directory.Delete(folder1, true);
                }
            }
            catch (Exception ex)
            {
                WDManager.WriteError("DataShortcutProject.Unpack:" + ex.Message);
            }
            // unpack project package
            string unpackRoot = Path.GetFullPath(Folder);
            if (!unpackRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                unpackRoot += Path.DirectorySeparatorChar;
            using (Package package = Package.Open(PackageFileName, FileMode.Open, FileAccess.Read))
            {
                foreach (PackagePart part in package.GetParts())
                {
                    // Part names begin with '/', so concatenation gives Folder +
                    // "/_Shortcuts/x.xml". GetFullPath normalizes separators and resolves any ".."
                    // segments before the containment check below.
                    string fileName = Path.GetFullPath(Folder + EncodeURL(part.Uri.ToString()));
                    if (!fileName.StartsWith(unpackRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        WDManager.WriteError("DataShortcutProject.Unpack: package part outside project folder skipped: " + part.Uri);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    using (Stream input = part.GetStream(FileMode.Open, FileAccess.Read))
                    using (Stream output = File.Create(fileName))
                    {
                        byte[] buffer = new byte[BUFFER_SIZE];
                        int count;
                        // Copies until Read returns 0; File.Create replaces an existing file of
                        // the same name.
                        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                            output.Write(buffer, 0, count);
                    }
                }
            }
            // restore folder structure after  unpack
            try
            {
                // A non-empty folder XML from the package wins. GetTempFileName creates an empty
                // file, so when nothing was saved its length is 0 and nothing is copied back. The
                // temp file is deleted either way unless an earlier step throws.
                if (!File.Exists(FoldersInformationPath) || new FileInfo(FoldersInformationPath).Length == 0)
                {
                    if (new FileInfo(savedRenamedFoldersXmlFile).Length > 0)
                        File.Copy(savedRenamedFoldersXmlFile, FoldersInformationPath, true);
                }
                File.Delete(savedRenamedFoldersXmlFile);
            }
            catch (Exception ex) { WDManager.WriteError("DataShortcutProject.Unpack error:" + ex.Message); }
        }

        /// <summary>
        /// Reads the project from Folder. The ShortProjectID node and its uuid and desc attributes
        /// are required; if one is absent this throws, and the factories catch it. LastModelId
        /// comes from the attribute, or 0 if it is absent or not an integer, and is then raised to
        /// the largest loaded ModelId. Only _Shortcuts subfolders with one of the seven known type
        /// names are read, one shortcut per file. A file that fails to load is logged and skipped.
        /// LoadFolders then builds the folder tree.
        /// </summary>
        private void Load()
        {
            WDManager.WriteLog("DataShortcutProject.Load:" + (PackageFileName ?? "null"));
            DataShortcuts = new Dictionary<Guid, DataShortcut>();

            var shortcutsfolder = Path.Combine(Folder, "_Shortcuts");
            var xDoc = new XmlDocument { XmlResolver = null };
            xDoc.Load(ProjectInformationPath);
            var node = xDoc.SelectSingleNode("History/ShortProjectID");
            ID = node.Attributes["uuid"].Value;
            Description = node.Attributes["desc"].Value;

            int lastModelId = 0;
            if ((node.Attributes[LastModelIdAttrName] != null) && int.TryParse(node.Attributes[LastModelIdAttrName].Value, out lastModelId))
            {
                LastModelId = lastModelId;
            } 
            else 
            {
                LastModelId = 0;
            }

            if (!Directory.Exists(shortcutsfolder))
            {
                return;
            }
            foreach (var d in Directory.GetDirectories(shortcutsfolder))
            {
                var datatype = DataShortcutType.Undefined;
                var name = Path.GetFileName(d);
                // Maps a subfolder name to a type; any other name stays Undefined and its files
                // are ignored.
                switch (name)
                {
                    case "Alignments": datatype = DataShortcutType.Alignments; break;
                    case "PipeNetworks": datatype = DataShortcutType.PipeNetworks; break;
                    case "PressurePipeNetworks": datatype = DataShortcutType.PressurePipeNetworks; break;
                    case "Profiles": datatype = DataShortcutType.Profiles; break;
                    case "Surfaces": datatype = DataShortcutType.Surfaces; break;
                    case "ViewframeGroups": datatype = DataShortcutType.ViewframeGroups; break;
                    case "Corridors": datatype = DataShortcutType.Corridors; break;
                    default: break;
                }
                if (datatype != DataShortcutType.Undefined)
                {
                    foreach (var path in Directory.GetFiles(d))
                    {
                        var ds = new DataShortcut(datatype, this);
                        try 
                        {
                            ds.Load(Path.Combine(d, path));
                            // A second file with a Guid already loaded makes Add throw; the catch
                            // logs it and the first shortcut stays.
                            DataShortcuts.Add(ds.Guid, ds);
                            if (ds.ModelId > LastModelId)
                            {
                                LastModelId = ds.ModelId;
                            }
                        }
                        catch(Exception ex)
                        {
                            WDManager.WriteError("Cannot load Data Shortcut from: " + path + "Error: " + ex.Message);
                        }
                    }
                }
            }

            // Runs last because it attaches already-loaded shortcuts to folders by file name, name
            // and type.
            LoadFolders();

        }

        /// <summary>
        /// Works in two passes. First, each shortcut with ModelId 0 takes the id of the first old
        /// shortcut with the same Name whose file name matches ignoring case, after the deleted
        /// marker is removed from the old path; LastModelId rises if that id is larger. Second,
        /// every shortcut still at 0 gets the next counter value: with LastModelId 5 and two
        /// unmatched shortcuts they get 6 and 7.
        /// </summary>
        private void SetMissingModelIds(Dictionary<Guid, DataShortcut> oldDatashortcuts)
        {
            WDManager.WriteLog("DataShortcutProject.SetMissingModelIds:" + (PackageFileName ?? "null"));
            foreach (var ds in DataShortcuts.Values)
            {
                if (ds.ModelId == 0)
                {
                    foreach (var ds1 in oldDatashortcuts.Values)
                    {
                        if (ds1.Name != ds.Name) continue;
                        // codes below allow to load projects with errors
                        string s1 = Path.GetFileName(ds1.Filename.Replace(Deleted_Prefix, ""));
                        string s2 = Path.GetFileName(ds.Filename);
                        if ((s2 != null) && (s1.ToLower() == s2.ToLower())) 
                        {
                            ds.ModelId = ds1.ModelId; 
                            // Both branches stop the search at the first match; the counter is
                            // only moved upward, never down.
                            if (ds.ModelId <= LastModelId) break;
                            LastModelId = ds.ModelId;
                            break;
                        }
                    }
                }
            }
            foreach (var ds in DataShortcuts.Values)
            {
                if (ds.ModelId == 0)
                {
                    ds.ModelId = ++LastModelId;
                }
            }
        }

        /// <summary>
        /// Replaces the package: the history file goes under _Shortcuts, the folder XML at the root
        /// if present, and each shortcut's XML under _Shortcuts/&lt;Type&gt;. Only shortcuts in the
        /// dictionary are packed, so removed ones drop out. A null PackageFileName does nothing.
        /// </summary>
        private void Pack()
        {
            WDManager.WriteLog("DataShortcutProject.Pack:" + (PackageFileName ?? "null"));
            if (PackageFileName == null) return;
            if (File.Exists(PackageFileName))
            {
                File.Delete(PackageFileName);
            }
            // The old file was just deleted, so OpenOrCreate creates a fresh package.
            using (var zip = Package.Open(PackageFileName, FileMode.OpenOrCreate))
            {
                var shortcutsfolder = Path.Combine(Folder, "_Shortcuts");
                var projectFileName = Path.Combine(shortcutsfolder, "ShortcutsHistory.xml");
                AddFileToZip(zip, "_Shortcuts", projectFileName);
                if (File.Exists(FoldersInformationPath))
                {
                    AddFileToZip(zip, "", FoldersInformationPath);
                }
                foreach (var ds in DataShortcuts.Values)
                {                    
                    AddFileToZip(zip, Path.Combine("_Shortcuts", ds.Type.ToString()), ds.XmlFilename);
                }
            }
        }

        private void AddFileToZip(Package zip, String path, String fileToAdd)
        {
            // '#' is replaced with '_' because in a URI it begins a fragment. A file EG#1.xml is
            // stored as EG_1.xml, and Unpack extracts it under that name. The ".\" start plus
            // Path.Combine gives a relative path that CreatePartUri turns into a part name.
            string partUriText = ".\\" + Path.Combine(path, Path.GetFileName(fileToAdd).Replace("#","_"));
            Uri partUri = PackUriHelper.CreatePartUri(new Uri(partUriText, UriKind.Relative));
            // An existing part with the same name is replaced, so if two files map to one part
            // name the last one added is kept.
            if (zip.PartExists(partUri))
            {
                zip.DeletePart(partUri);
            }
            PackagePart newPart = zip.CreatePart(partUri, "", CompressionOption.Normal);
            using (FileStream fileStream = new FileStream(fileToAdd, FileMode.Open, FileAccess.Read))
            using (Stream dest = newPart.GetStream())
                CopyStream(fileStream, dest);
            
        }
        
        private static void CopyStream(FileStream inputStream, Stream outputStream)
        {
            // The buffer is the smaller of the file length and 4096. For an empty file it has
            // length 0, Read returns 0 at once and nothing is written.
            long bufferSize = inputStream.Length < BUFFER_SIZE ? inputStream.Length : BUFFER_SIZE;
            byte[] buffer = new byte[bufferSize];
            int bytesRead = 0;
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Order matters. UpdateShortcutsInFolders first syncs the folder XML with the in-memory
        /// folders. For shortcuts it adds there, it reads each shortcut's XML file as it is on disk
        /// before the ds.Save calls below. The shortcut files are written next, and LastModelId
        /// last. If ShortProjectID is absent, the history file is not rewritten.
        /// </summary>
        public void Save()
        {
            WDManager.WriteLog("DataShortcutProject.Save:" + (PackageFileName ?? "null"));
            UpdateShortcutsInFolders();
            foreach (var ds in DataShortcuts.Values)
            {
                ds.Save();
            }
            var xDoc = new XmlDocument { XmlResolver = null };
            xDoc.Load(ProjectInformationPath);           
            var node = xDoc.SelectSingleNode("History/ShortProjectID") as XmlElement;
            if (node != null)
            {
                node.SetAttribute(LastModelIdAttrName, LastModelId.ToString());
                xDoc.Save(ProjectInformationPath);
            }
        }

        /// <summary>
        /// Saves this project, then clones it into a new working directory rooted at newFolder with
        /// the ID newName-newId. Clone writes only the history file to disk; its uuid is then
        /// replaced with the new ID. Example: Folder C:\wd\Road, newFolder D:\out and newName Road2
        /// give the clone folder D:\out\Road2.
        /// </summary>
        public DataShortcutProject SaveAs(string newFolder, string newName, Guid newId)
        {
            WDManager.WriteLog("DataShortcutProject.SaveAs");
            Save();
            var newwd = new WorkingDirectory(newFolder);
            var newprojid = newName + "-" + newId.ToString();
            var newproj = Clone(newwd, newprojid);
            var xDoc = new XmlDocument { XmlResolver = null };
            xDoc.Load(newproj.ProjectInformationPath);           
            var node = xDoc.SelectSingleNode("History/ShortProjectID") as XmlElement;
            if (node != null)
            {
                node.SetAttribute("uuid", newprojid);
                xDoc.Save(newproj.ProjectInformationPath);
            }
            return newproj;
        }
        
        /// <summary>
        /// Constant-time lookup by Guid; null when absent.
        /// </summary>
        public DataShortcut GetDataShortcut(Guid guid)
        {
            WDManager.WriteLog("DataShortcutProject.GetDataShortcut:" + (PackageFileName ?? "null") + " :" + guid);
            if (DataShortcuts.ContainsKey(guid)) return DataShortcuts[guid];
            return null;
        }

        /// <summary>
        /// Linear scan that returns the first shortcut with this ModelId, or null.
        /// </summary>
        public DataShortcut GetDataShortcut(int modelid)
        {
            WDManager.WriteLog("DataShortcutProject.GetDataShortcut:" + (PackageFileName ?? "null") + " :" + modelid);
            foreach (var ds in DataShortcuts.Values)
            {
                if (ds.ModelId == modelid) return ds;
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match against either the relative drawing path or the full file
        /// name; first match wins.
        /// </summary>
        public DataShortcut GetDataShortcut(string referencepath)
        {
            WDManager.WriteLog("DataShortcutProject.GetDataShortcut:" + (PackageFileName ?? "null") + " :" + referencepath);
            foreach (var ds in DataShortcuts.Values)
            {
                if (ds.DWGRelPath == referencepath || ds.Filename == referencepath) return ds;
            }
            return null;
        }

        /// <summary>
        /// Case-sensitive name match; the first of any same-named shortcuts is returned.
        /// </summary>
        public DataShortcut GetDataShortcutByName(string datashortcutName)
        {
            WDManager.WriteLog("DataShortcutProject.GetDataShortcut:" + (PackageFileName ?? "null") + " :" + datashortcutName);
            foreach (var ds in DataShortcuts.Values)
            {
                if (ds.Name == datashortcutName) return ds;
            }
            return null;
        }

        /// <summary>
        /// Keeps only the part of the path below the grandparent of the file's folder. A containing
        /// folder whose name starts with "ver" counts as one extra level. Example: C:\a\b\c\x.dwg
        /// gives "\c\x.dwg", and C:\a\b\ver1\x.dwg gives "\b\ver1\x.dwg". A null or empty input, a
        /// bare file name, or a path too near the root gives "".
        /// </summary>
        public static string GetFileNameWithDMSFolder(string sFileName)
        {
            if (string.IsNullOrEmpty(sFileName)) return "";
            string sFolder = Path.GetDirectoryName(sFileName);
            if (string.IsNullOrEmpty(sFolder)) return "";
            if (Path.GetFileName(sFolder).ToLower().StartsWith("ver")) sFolder = Path.GetDirectoryName(sFolder);
            sFolder = Path.GetDirectoryName(sFolder);
            if (string.IsNullOrEmpty(sFolder)) return "";
            // Replace removes every occurrence of the folder text, not just the leading one.
            return Path.GetFullPath(sFileName).Replace(sFolder, "");
        }

        /// <summary>
        /// Prefixes ".." to the trimmed path, so C:\a\b\c\x.dwg becomes "..\c\x.dwg". An empty
        /// trimmed path stays "".
        /// </summary>
        public string GetRelativePathForDMSDocument(string sFileName)
        {
            string sFile = GetFileNameWithDMSFolder(sFileName);
            if (sFile == "") return "";
            return ".." + sFile;
        }

        /// <summary>
        /// Compares the trimmed folder-and-file tail of each shortcut's file with the argument's,
        /// ignoring case, and returns the first match.
        /// </summary>
        public DataShortcut GetDataShortcutByFileName(string sFileName)
        {
            WDManager.WriteLog("DataShortcutProject.GetDataShortcutByFileName:" + (PackageFileName ?? "null") + " :" + sFileName);
            string s = GetFileNameWithDMSFolder(sFileName);

            if (string.IsNullOrEmpty(sFileName))
                return null;
            foreach (var ds in DataShortcuts.Values)
            {
                if (GetFileNameWithDMSFolder(ds.Filename).Equals(s, StringComparison.CurrentCultureIgnoreCase))
                    return ds;
            }
            return null;
        }

        /// <summary>
        /// Same tail comparison as GetDataShortcutByFileName, plus a case-insensitive name match.
        /// </summary>
        public DataShortcut GetDataShortcutByPathAndName(string sFileName, string sName)
        {
            if (string.IsNullOrEmpty(sFileName))
                return null;
            string s = GetFileNameWithDMSFolder(sFileName);
            foreach (var ds in DataShortcuts.Values)
            {
                if (GetFileNameWithDMSFolder(ds.Filename).Equals(s, StringComparison.CurrentCultureIgnoreCase)
                    && ds.Name.Equals(sName, StringComparison.CurrentCultureIgnoreCase))
                    return ds;
            }
            return null;
        }

        /// <summary>
        /// Matches on the bare file name, ignoring case, and on the trimmed name, case-sensitive;
        /// LoadSubFolders uses it to link folder entries to loaded shortcuts.
        /// </summary>
        public DataShortcut GetDataShortcutByFileNameAndName(string sFileName, string sName)
        {
            if (string.IsNullOrEmpty(sFileName)) return null;
            var s1 = Path.GetFileName(sFileName);
            foreach (var ds in DataShortcuts.Values)
            {
                if (sName.Trim() != ds.Name.Trim()) continue;
                // codes below allow to load projects with errors
                string s2 = Path.GetFileName(ds.Filename);
                if ((s2 != null) && (s2.ToLower() == s1.ToLower())) return ds;
            }
            return null;
        }
        /// <summary>
        /// Collects RefInfo of every shortcut that still has an ODMAID and is not deleted;
        /// ImportProject and UpdateShortcutsRegistration pass the list to RegisterReference.
        /// </summary>
        public IList<DataShortcutRefInfo> GetReferenceInformation()
        {
            IList<DataShortcutRefInfo> res = new List<DataShortcutRefInfo>();
            foreach (var ds in DataShortcuts.Values)
            {
                if (ds.ReferenceODMAID != "" && !ds.IsDeleted)
                    res.Add(ds.RefInfo);
            }
            return res;
        }

        /// <summary>
        /// Tries the given path, then the same file name in each search path in order, then an
        /// open-file dialog. When the user picks a file in a folder not yet listed, they are asked
        /// whether to add it. Adding it changes the caller's list, so later calls search there
        /// without asking. Cancel returns "".
        /// </summary>
        public string GetDSLocalFileName(string sInitialFileName, List<string> sSearchPathes)
        {
            if (File.Exists(sInitialFileName)) return sInitialFileName;
            string sFileName = Path.GetFileName(sInitialFileName);
            string sNewInitialFileName;
            foreach (string sPath in sSearchPathes)
            {
                sNewInitialFileName = sPath + Path.DirectorySeparatorChar + sFileName;
                if (File.Exists(sNewInitialFileName)) return sNewInitialFileName;
            }

            OpenFileDialog fd = new OpenFileDialog
            {
                Filter = LocalizedStrings.DWGFilter,
                FileName = sFileName,
                CheckFileExists = true
            };
            DialogResult dr = fd.ShowDialog();
            if (dr == DialogResult.OK)
            {
                if (!sSearchPathes.Contains(Path.GetDirectoryName(fd.FileName)))
                {
                    // ask for adding new search path
                    if (MessageBox.Show(string.Format(LocalizedStrings.QuestionAboutSearchPath, Path.GetDirectoryName(fd.FileName)),
                                        LocalizedStrings.PWCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                                        == DialogResult.Yes)
                        sSearchPathes.Add(Path.GetDirectoryName(fd.FileName));
                }
                return fd.FileName;
            }
            return "";
        }
        private string UpdatePathByMap(string path, Dictionary<string, string> pathMap)
        {
            // Tries the exact key, then the key with the deleted marker removed; with no match, or
            // a null or empty path, the input comes back unchanged. Example:
            // C:\d\dms_deleted.x.dwg is looked up as C:\d\x.dwg.
            if (!string.IsNullOrEmpty(path))
            {
                if (pathMap.ContainsKey(path)) return pathMap[path]; 
                var newpath = OriginalPathFromSavedPath(path);
                if (pathMap.ContainsKey(newpath)) return pathMap[newpath]; 
            }
            return path;
        }

        private static string OriginalPathFromSavedPath(string path)
        {
            // Replace removes every occurrence of the marker, wherever it appears in the path.
            return path.Replace(Deleted_Prefix, "");
        }

        /// <summary>
        /// Import project files to DMS 
        /// </summary>
        /// <param name="newWorkingDirectory">Root folder of DMS folder</param>
        /// <returns>Packaged project file on DMS</returns>
        public DataShortcutProject ImportProject(WorkingDirectory newWorkingDirectory)
        {
            // Works on a clone so the source project is left as it was; Clone returns null when
            // the history copy fails.
            DataShortcutProject newProject = Clone(newWorkingDirectory);
            if (newProject == null) return null;
            List<string> searchPathes = new List<string>();
            List<string> ignoredDSFileNames = new List<string>();
            Dictionary<string, string> changedFileNames = new Dictionary<string, string>();
            // Stays empty until the user agrees, after a successful import, to reuse that
            // drawing's Dms location; from then on imports use the five-argument overload with
            // that location.
            string dmsLocation = "";
            // Several shortcuts can share one drawing. The first one imports it and the rest reuse
            // the new path and ODMAID from changedFileNames. Drawings the user could not locate, or
            // that the DMS did not take, go into ignoredDSFileNames so the user is not asked again.
            foreach (DataShortcut ds in newProject.DataShortcuts.Values)
            {
                if (changedFileNames.ContainsKey(ds.Filename))
                {
                    // The new path is assigned before the ODMAID lookup because
                    // ImportedDocumentsMap is keyed by new paths.
                    ds.Filename = changedFileNames[ds.Filename];
                    ds.ReferenceODMAID = newProject.ImportedDocumentsMap[ds.Filename];
                    ds.DWGRelPath = GetRelativePathForDMSDocument(Path.GetFullPath(ds.Filename));
                }
                else if (!ignoredDSFileNames.Contains(ds.Filename))
                {
                    string localFileName = GetDSLocalFileName(ds.Filename, searchPathes);
                    if (localFileName != "")
                    {
                        if (dmsLocation == "")
                            ds.ReferenceODMAID = WDManager.Dms.ImportDocument(localFileName, true);
                        else
                            ds.ReferenceODMAID = WDManager.Dms.ImportDocument(dmsLocation, localFileName, true, true, true);
                        if (ds.ReferenceODMAID != "")
                        {
                            // Records the original-to-new path, with the new path taken from the
                            // Dms by ODMAID; the parent-link pass below uses this map.
                            changedFileNames.Add(ds.Filename, WDManager.Dms.GetFilePathByOdmaid(ds.ReferenceODMAID));
                            ds.Filename = changedFileNames[ds.Filename];
                            ds.DWGRelPath = GetRelativePathForDMSDocument(Path.GetFullPath(ds.Filename));

                            string sDir = Path.GetDirectoryName(localFileName);
                            string sFileNameWOExt = Path.GetFileNameWithoutExtension(localFileName);
                            List<string> asSatFile = new List<string>();
                            // Satellite files sit next to the local drawing and are named after
                            // it: Road.dwg has satellites such as Road_A.grs or Road_B.mms.
                            asSatFile.AddRange(Directory.GetFiles(sDir, sFileNameWOExt + "_*.grs", SearchOption.TopDirectoryOnly));
                            asSatFile.AddRange(Directory.GetFiles(sDir, sFileNameWOExt + "_*.mms", SearchOption.TopDirectoryOnly));

                            string newBuildFileName = Path.GetFileNameWithoutExtension(ds.Filename);
                            string dmsFileName;
                            if (asSatFile.Count > 0)
                            {
                                string newDir = WDManager.Dms.GetDmsLocationByFolderPath(ds.Filename, out dmsFileName);
                                foreach (string grsFile in asSatFile)
                                {
                                    string grsFile1 = grsFile;
                                    // If the imported drawing got a different base name, each
                                    // satellite is copied to the temp folder under that name. For
                                    // local Road and new Road_2, Road_A.grs becomes Road_2_A.grs.
                                    // A satellite that does not contain the old name is logged and
                                    // skipped.
                                    if (sFileNameWOExt != newBuildFileName)
                                    {
                                        int ind = Path.GetFileName(grsFile).IndexOf(sFileNameWOExt, StringComparison.CurrentCultureIgnoreCase);
                                        if (ind == -1)
                                        {
                                            WDManager.WriteError("Could not identify GRS/MMS reference.");
                                            continue;
                                        }
                                        string tempFileName = Path.GetTempPath() + newBuildFileName + Path.GetFileName(grsFile).Substring(ind + sFileNameWOExt.Length);
                                        File.Copy(grsFile, tempFileName, true);
                                        grsFile1 = tempFileName;
                                    }
                                    string grsOdmaid = WDManager.Dms.ImportDocument(newDir, grsFile1, true, true, true);
                                    // Each imported satellite is registered against the drawing's
                                    // ODMAID; an empty ODMAID for a satellite is passed over
                                    // without logging.
                                    if (!string.IsNullOrEmpty(grsOdmaid)) WDManager.Dms.RegisterSatellite(ds.ReferenceODMAID, grsOdmaid);
                                }
                            }
                            // Asked after each successful import until the user answers Yes; after
                            // that dmsLocation is set and the question is not asked again.
                            if (dmsLocation == "" && MessageBox.Show(LocalizedStrings.QuestionAboutSavePath,
                                                LocalizedStrings.PWCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                                                == DialogResult.Yes)
                                dmsLocation = WDManager.Dms.GetDmsLocationByFolderPath(ds.Filename, out dmsFileName);
                        }
                        // At this point ds.Filename is still the original path when the import
                        // failed, so later shortcuts with that path skip both the dialog and the
                        // import.
                        if (ds.ReferenceODMAID == "")
                            ignoredDSFileNames.Add(ds.Filename);
                        else if (!newProject.ImportedDocumentsMap.ContainsKey(ds.Filename))
                            newProject.ImportedDocumentsMap.Add(ds.Filename, ds.ReferenceODMAID);
                    }
                    else
                    {
                        ignoredDSFileNames.Add(ds.Filename);
                    }
                }
            }
            // need to update shortcuts paths, which linked to / to changed datashortcuts
            foreach (DataShortcut ds in newProject.DataShortcuts.Values)
            {
                // Parent links still hold original paths; the map rewrites those whose drawing was
                // imported and leaves the rest.
                ds.ParentAlignmentPath = UpdatePathByMap(ds.ParentAlignmentPath, changedFileNames);
                ds.ParentAlignmentGeometryFileName = UpdatePathByMap(ds.ParentAlignmentGeometryFileName, changedFileNames);
            }
            // Need to save project info on PW:
            newProject.Save(); 
            newProject.Pack();
            newProject.ODMAID = WDManager.Dms.ImportDocument(newWorkingDirectory.DmsFolder, newProject.PackageFileName, true, false, false);
            if (newProject.ODMAID == "") return null;
            WDManager.Dms.RegisterReference(newProject.ODMAID, newProject.GetReferenceInformation());
            foreach (var ds_id in newProject.ImportedDocumentsMap.Values)
            {
                WDManager.Dms.RegisterProjectAssotiation(newProject.ODMAID, ds_id);
                WDManager.Dms.UnlockDocumentSilent(ds_id);
            }

            // Dictionary.Add throws if the working directory already holds a project with this ID.
            newWorkingDirectory.Projects.Add(newProject.ID, newProject);
            return newProject;
        }

        public void UpdateShortcutsRegistration()
        {
            WDManager.WriteLog("DataShortcutProject.UpdateShortcutsRegistration:" + (PackageFileName ?? "null"));
            WDManager.Dms.RegisterReference(ODMAID, GetReferenceInformation());
        }

        /// <summary>
        /// Creates DataShortcuts_&lt;Name&gt; in the working directory or, if it exists, the first
        /// free numbered variant: with DataShortcuts_Road and DataShortcuts_Road_1 present it
        /// creates DataShortcuts_Road_2. It always creates a new folder and returns its full path.
        /// </summary>
        private string GetFolderForDataShortcuts() 
        {
            var folderName = Path.Combine(WorkingDirectory.Folder, "DataShortcuts_" + Name);
            if (!Directory.Exists(folderName))
            {
                return Directory.CreateDirectory(folderName).FullName;
            }
            var ind = 1;
            while (true) 
            {
                var newFolderName = folderName + "_" + ind.ToString();
                if (!Directory.Exists(newFolderName))
                {
                    return Directory.CreateDirectory(newFolderName).FullName;
                }
                ind += 1;
            }
        }

        /// <summary>
        /// Export project files to folder
        /// </summary>
        /// <param name="newWorkingDirectory">Destination folder</param>
        /// <returns>Project file in destination folder</returns>
        public DataShortcutProject ExportProject(WorkingDirectory newWorkingDirectory)
        {
            // Clones, then refreshes drawing paths from the Dms (which returns at once for local
            // projects) so the drawings copied below are the current ones.
            DataShortcutProject newProject = Clone(newWorkingDirectory);
            if (newProject == null)
                return null;
            newProject.UpdateAllDataShortcutDWGs();

            string newDataShortcutsFolder = newProject.GetFolderForDataShortcuts();

            Dictionary<string, string> exportedFileNames = new Dictionary<string, string>();

            foreach (DataShortcut ds in newProject.DataShortcuts.Values)
            {
                string dsFilename = Path.GetFullPath(ds.Filename);
                // Only shortcuts whose drawing exists are exported; the others keep their old
                // path.
                if (File.Exists(dsFilename))
                {
                    // A drawing shared by several shortcuts is copied once; later shortcuts reuse
                    // the exported path.
                    if (exportedFileNames.ContainsKey(dsFilename))
                    {
                        // just update filename and dw path
                        ds.Filename = exportedFileNames[dsFilename];
                        // ".." plus the path below the grandparent of the exported file:
                        // D:\out\DataShortcuts_Road\x.dwg gives "..\DataShortcuts_Road\x.dwg".
                        ds.DWGRelPath = ".." + Path.GetFullPath(exportedFileNames[dsFilename]).Remove(0, Path.GetDirectoryName(Path.GetDirectoryName(exportedFileNames[dsFilename])).Length);
                        ds.Save();
                        continue;
                    }

                    // change file folder
                    string newFileName = Path.Combine(newDataShortcutsFolder, Path.GetFileName(dsFilename));
                    // On a name clash a new numbered folder is created, and it stays the target
                    // for the drawings that follow.
                    if (File.Exists(newFileName))
                    {
                        newDataShortcutsFolder = newProject.GetFolderForDataShortcuts();
                        newFileName = Path.Combine(newDataShortcutsFolder, Path.GetFileName(dsFilename));
                    }
                    string sDir = Path.GetDirectoryName(dsFilename);

                    List<string> asSatFile = new List<string>();
                    asSatFile.AddRange(Directory.GetFiles(sDir, Path.GetFileNameWithoutExtension(dsFilename) + "_*.grs", SearchOption.TopDirectoryOnly));
                    asSatFile.AddRange(Directory.GetFiles(sDir, Path.GetFileNameWithoutExtension(dsFilename) + "_*.mms", SearchOption.TopDirectoryOnly));
                    foreach (string sSatFile in asSatFile)
                    {
                        string sSatFilename = Path.Combine(newDataShortcutsFolder, Path.GetFileName(sSatFile));
                        File.Copy(sSatFile, sSatFilename);
                    }

                    // The satellites are copied before the drawing, and all of them go into the
                    // same export folder.
                    File.Copy(dsFilename, newFileName);
                    ds.Filename = newFileName;
                    exportedFileNames.Add(dsFilename, newFileName);
                    // updating lastpath
                    string folderpath = Path.GetDirectoryName(Path.GetDirectoryName(newFileName));
                    ds.DWGRelPath = ".." + Path.GetFullPath(newFileName).Remove(0, folderpath.Length);
                    ds.Save();
                }
            }
            // need to update shortcuts paths, which linked to/ from changed datashortcuts
            foreach (DataShortcut ds in newProject.DataShortcuts.Values)
            {
                // Parent links are rewritten through the original-to-exported map; a shortcut is
                // saved again only when one of its links changed.
                bool bSaveNeeded = false;
                string sNewAlingmentPath = UpdatePathByMap(ds.ParentAlignmentPath, exportedFileNames);
                if (sNewAlingmentPath != ds.ParentAlignmentPath)
                {
                    ds.ParentAlignmentPath = sNewAlingmentPath;
                    bSaveNeeded = true;
                }
                string sNewSurfaceGeometryFileName = UpdatePathByMap(ds.ParentAlignmentGeometryFileName, exportedFileNames);
                if (sNewSurfaceGeometryFileName != ds.ParentAlignmentGeometryFileName)
                {
                    ds.ParentAlignmentGeometryFileName = sNewSurfaceGeometryFileName;
                    bSaveNeeded = true;
                }
                if (bSaveNeeded) ds.Save();
            }
            newWorkingDirectory.Projects.Add(newProject.ID, newProject);
            return newProject;
        }

        internal DataShortcutProject Clone(WorkingDirectory newWorkingDirectory)
        {
            return Clone(newWorkingDirectory, null);
        }

        /// <summary>
        /// Copies the counter, ID (or newId), IsLocal, ODMAID, description and a clone of each
        /// shortcut. The ODMAID getter may query the Dms here. Folder is moved by replacing the old
        /// working-directory path with the new one. The copied history file is the only file
        /// written. If that copy fails, null is returned and the created directory is left in
        /// place.
        /// </summary>
        internal DataShortcutProject Clone(WorkingDirectory newWorkingDirectory, string newId)
        {
            DataShortcutProject result = new DataShortcutProject()
            {
                LastModelId = LastModelId,
                ID = string.IsNullOrEmpty(newId) ? ID : newId,
                IsLocal = IsLocal,
                ODMAID = ODMAID,
                WorkingDirectory = newWorkingDirectory,
                DataShortcuts = new Dictionary<Guid, DataShortcut>(),
                Folder = Folder.Replace(WorkingDirectory.Folder, newWorkingDirectory.Folder),
                Description = Description
            };
            // Takes the folder's last name by stripping the new root and separators. For
            // D:\out\Road with a new Name of Road2 it renames the folder to D:\out\Road2.
            var oldName = result.Folder.Replace(newWorkingDirectory.Folder, "").Replace(@"\","").Replace("/","");
            if (oldName != result.Name)
                result.Folder = result.Folder.Replace(oldName, result.Name);
            foreach (DataShortcut ds in DataShortcuts.Values)
            {
                DataShortcut dsc = ds.Clone(result);
                result.DataShortcuts.Add(dsc.Guid, dsc);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(result.ProjectInformationPath));
            try
            {
                File.Copy(ProjectInformationPath, result.ProjectInformationPath, true);
            }
            catch { return null; }
            return result;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Puts the prefix in front of the file name: C:\d\x.dwg with the deleted marker gives
        /// C:\d\dms_deleted.x.dwg.
        /// </summary>
        public static string GeneratePrefixedName(string pathName, string prefix)
        {
            return Path.GetDirectoryName(pathName) + Path.DirectorySeparatorChar + prefix + Path.GetFileName(pathName);
        }

        /// <summary>
        /// Returns false at once for local projects. The first pass re-resolves each shortcut's
        /// drawing: the ODMAID is looked up by project ODMAID and ModelId, each document is copied
        /// out once, and paths are updated. Documents not found are marked with the deleted prefix
        /// and lose their ODMAID. The second pass rewrites parent links through a map from the
        /// lowercased trimmed path to the new path, or through a matching alignment shortcut.
        /// Returns true if any path changed; an ODMAID change alone does not count.
        /// </summary>
        public bool UpdateAllDataShortcutDWGs()
        {
            WDManager.WriteLog("Enter DataShortcutProject.UpdateAllDataShortcutDWGs:" + (PackageFileName ?? "null"));
            if (IsLocal)
            {
                WDManager.WriteLog("Leave DataShortcutProject.UpdateAllDataShortcutDWGs:" + (PackageFileName ?? "null"));
                return false;
            }
            bool bChanged = false;
            Dictionary<string, string> odmaidToFilenames = new Dictionary<string, string>();
            Dictionary<string, string> filenamesToNewFilenames = new Dictionary<string, string>();

            // Changing ODMAIDs from ModelIDs
            foreach (DataShortcut dc in DataShortcuts.Values)
            {
                // ModelId serves as the reference id under the project's ODMAID; no answer is
                // logged and leaves the current ODMAID in place.
                string sNewRefId = WDManager.Dms.GetOdmaidByReferenceId(ODMAID, (ulong)dc.ModelId);
                if (string.IsNullOrEmpty(sNewRefId))
                {
                    WDManager.WriteError("Datashortcut is not found in project set:" + dc.Name);
                }
                if (!string.IsNullOrEmpty(sNewRefId) && sNewRefId != dc.ReferenceODMAID)
                {
                    dc.ReferenceODMAID = sNewRefId;
                }

                if (dc.ReferenceODMAID != "")
                {
                    // changing paths for actual odmaides
                    string sTempFileName = odmaidToFilenames.ContainsKey(dc.ReferenceODMAID) ?
                                                odmaidToFilenames[dc.ReferenceODMAID] : WDManager.Dms.CopyOutDocument(dc.ReferenceODMAID);
                    if (!odmaidToFilenames.ContainsKey(dc.ReferenceODMAID))
                        odmaidToFilenames.Add(dc.ReferenceODMAID, string.IsNullOrEmpty(sTempFileName) ? null : sTempFileName.ToLower());
                    if (string.IsNullOrEmpty(sTempFileName))
                    {
                        
                        // Without a file name there is nothing to mark, so the rest of this
                        // shortcut, including the map entry, is skipped.
                        if (string.IsNullOrEmpty(dc.Filename))
                            continue;

                        // An already-deleted shortcut keeps its path; otherwise the deleted marker
                        // is put in front of the file name.
                        sTempFileName = dc.IsDeleted ? dc.Filename : GeneratePrefixedName(dc.Filename, Deleted_Prefix);
                        
                        dc.ReferenceODMAID = "";
                        WDManager.WriteError("Marked as deleted because not found by ODMAID on PW: " + dc.Name);
                    }

                    // Comparison ignores case, so a difference only in letter case does not count
                    // as a change.
                    if (sTempFileName.ToLower() != dc.Filename.ToLower())
                    {
                        dc.Filename = sTempFileName;
                        dc.DWGRelPath = GetRelativePathForDMSDocument(dc.Filename);
                        WDManager.WriteLog("Path updated for:" + dc.Name + " new path is:" + dc.Filename);
                        bChanged = true;
                    }
                    // prepare update links from old file-full-names
                    var fn = GetFileNameWithDMSFolder(dc.Filename).ToLower();
                    if (!filenamesToNewFilenames.ContainsKey(fn))
                        filenamesToNewFilenames.Add(fn, dc.Filename);
                }
                else
                    if (string.IsNullOrEmpty(sNewRefId) && WDManager.LooksLikeDmsPath(dc.Filename) && !dc.IsDeleted)
                    {
                        // file lost 
                        dc.Filename = GeneratePrefixedName(dc.Filename, Deleted_Prefix);
                        dc.DWGRelPath = GetRelativePathForDMSDocument(dc.Filename);
                        WDManager.WriteLog("Marked as deleted because source document not found: " + dc.Name + " new path is:" + dc.Filename);
                        bChanged = true;
                    }
            }

            // update links in datashortcuts
            DataShortcut Alignment;
            // For each shortcut, the alignment is the first alignment shortcut whose bare file
            // name matches the parent's file name after the deleted marker is removed. The map
            // from the first pass is tried first, and the alignment's current path is the
            // fallback.
            foreach (DataShortcut dc in DataShortcuts.Values) // Alignment linked to Even or Profile
            {
                Alignment = null;
                var parent = dc.ParentAlignmentPath;
                if (!string.IsNullOrEmpty(parent))
                {
                    foreach (DataShortcut dc1 in DataShortcuts.Values) // find Alignment for dc
                    {
                        if (dc1.Type == DataShortcutType.Alignments &&
                            Path.GetFileName(dc1.Filename).ToLower() == Path.GetFileName(OriginalPathFromSavedPath(parent)).ToLower())
                        {
                            Alignment = dc1; break;
                        }
                    }
                    var parent1 = GetFileNameWithDMSFolder(OriginalPathFromSavedPath(parent)).ToLower();
                    if (filenamesToNewFilenames.ContainsKey(parent1))
                    {
                        if (parent != filenamesToNewFilenames[parent1])
                        {
                            dc.ParentAlignmentPath = filenamesToNewFilenames[parent1];
                            bChanged = true;
                        }
                    }
                    else
                        if (Alignment != null)
                        {
                            dc.ParentAlignmentPath = Alignment.Filename;
                            bChanged = true;
                        }
                }
                var parent2 = dc.ParentAlignmentGeometryFileName;
                if (!string.IsNullOrEmpty(parent2))
                {
                    // The geometry link reuses the alignment found for ParentAlignmentPath and
                    // searches only when none was found.
                    if (Alignment == null) 
                    {
                        foreach (DataShortcut dc1 in DataShortcuts.Values) // find Alignment for dc
                        {
                            if (dc1.Type == DataShortcutType.Alignments &&
                                Path.GetFileName(dc1.Filename).ToLower() == Path.GetFileName(OriginalPathFromSavedPath(parent2)).ToLower())
                            {
                                Alignment = dc1; break;
                            }
                        }
                    }

                    var parent2New = GetFileNameWithDMSFolder(OriginalPathFromSavedPath(parent2)).ToLower();
                    
                    if (filenamesToNewFilenames.ContainsKey(parent2New))
                    {
                        if (parent2 != filenamesToNewFilenames[parent2New])
                        {
                            dc.ParentAlignmentGeometryFileName = filenamesToNewFilenames[parent2New];
                            bChanged = true;
                        }
                    }
                    else
                        if (Alignment != null)
                        {
                            dc.ParentAlignmentGeometryFileName = Alignment.Filename;
                            bChanged = true;
                        }
                }

                // Update path from Alignment 
                if (Alignment != null)
                {
                    // When a path equals the alignment's ignoring case but differs in case, the
                    // alignment's spelling is taken; DWGRelPath is aligned the same way.
                    if ((dc.Filename.ToLower() == Alignment.Filename.ToLower()) && (dc.Filename != Alignment.Filename))
                    {
                        dc.Filename = Alignment.Filename;
                        bChanged = true;
                    }
                    if ((dc.DWGRelPath.ToLower() == Alignment.DWGRelPath.ToLower()) && dc.DWGRelPath != Alignment.DWGRelPath)
                    {
                        dc.DWGRelPath = Alignment.DWGRelPath;
                        bChanged = true;
                    }
                }
            }
            // The folder XML is rewritten from the current state even when nothing changed.
            UpdateShortcutsInFolders();
            WDManager.WriteLog("Leave DataShortcutProject.UpdateAllDataShortcutDWGs:" + (PackageFileName ?? "null"));
            return bChanged;
        }

        public bool IsEmpty
        {
            get
            {
                return DataShortcuts.Count == 0;
            }
        }

        public bool HaveDmsDatashortcuts()
        {
            // True as soon as any shortcut's file looks like a Dms path; false for an empty
            // project.
            foreach (var ds in DataShortcuts.Values)
            {
                if (WDManager.LooksLikeDmsPath(ds.Filename))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reloads from the package, dropping unsaved in-memory changes, then re-resolves drawings.
        /// If anything changed it saves and reloads from the folder without unpacking, so memory
        /// matches the files just written. The package itself is not rebuilt here.
        /// </summary>
        public bool DoRepath()
        {
            WDManager.WriteLog("Enter DataShortcutProject.DoRepath:" + (PackageFileName ?? "null"));
            ReloadProject(true);
            bool bChanged = UpdateAllDataShortcutDWGs();
            if (bChanged)
            {
                Save();
                ReloadProject(false);
                WDManager.WriteLog("Leave DataShortcutProject.DoRepath:" + (PackageFileName ?? "null changed"));
            }
            else
            {
                WDManager.WriteLog("Leave DataShortcutProject.DoRepath:" + (PackageFileName ?? "null not changed"));
            }
            return bChanged;
        }

        public int DSCount { get { return DataShortcuts.Count; } }

        internal string ToStringExtended()
        {
            // One line per shortcut: name with its file in parentheses.
            var s = ID + " :\n";
            foreach (var ds in DataShortcuts.Values)
            {
                s += ds.Name + "(" + ds.Filename + ") \n";
            }
            return s;
        }

        public void AssignNewModelId(DataShortcut ds)
        {
            // Same pre-increment as Add: the shortcut gets one more than the highest id handed out
            // so far.
            ds.ModelId = ++LastModelId;
        }

        #region Folder

        /// <summary>
        /// Root folders of the project with their sub folders
        /// </summary>
        public List<ProjectFolder> Folders { get; private set; }

        /// <summary>
        /// To recursive load sub folders from root folder
        /// </summary>
        private void LoadSubFolders(ProjectFolder parentFolder, XmlNode parentFolderNode)
        {
            // The foreach casts every child to XmlElement, so the XML must have only element
            // children here. Folder elements become child folders that inherit the root type and
            // are filled recursively before being attached. Shortcut elements are parsed into a
            // throwaway shortcut only to find the loaded one with the same file name and name,
            // which is then attached; entries with no match are dropped.
            foreach (XmlElement folderNode in parentFolderNode.ChildNodes)
            {
                if (folderNode.Name == "Folder")
                {
                    var childFolder = new ProjectFolder()
                    {
                        Name = folderNode.Attributes["name"].Value,
                        ParentFolder = parentFolder,
                        RootFolderType = parentFolder.RootFolderType
                    };
                    LoadSubFolders(childFolder, folderNode);
                    parentFolder.Folders.Add(childFolder);
                }
                else if (folderNode.Name == "Shortcut")
                {
                    var shortcut = new DataShortcut(parentFolder.RootFolderType, this);
                    shortcut.LoadFromShorcutNode(folderNode);
                    DataShortcut ds = GetDataShortcutByFileNameAndName(shortcut.Filename, shortcut.Name);
                    if (ds != null)
                    {
                        parentFolder.DataShortcuts.Add(ds);
                        ds.Folder = parentFolder;
                    }
                }
            }
        }

        /// <summary>
        /// Call it after load project to load folders from xml
        /// </summary>
        private void LoadFolders()
        {
            WDManager.WriteLog("Enter DataShortcutProject.LoadFolders");
            // The list is reset first, so without the XML file the project has no folders, and Add
            // then places shortcuts in no folder.
            Folders = new List<ProjectFolder>();
            if (!File.Exists(FoldersInformationPath))
            {
                WDManager.WriteError("No folder xml found");
                return;
            }
            var xDoc = new XmlDocument { XmlResolver = null };
            xDoc.Load(FoldersInformationPath);
            var rootNode = xDoc.SelectSingleNode("ShortcutFolders");
            if (rootNode != null) 
            {
                foreach (XmlElement folderNode in rootNode.ChildNodes)
                {
                    // Each RootFolder takes its entityType and alignType, which must be integer
                    // attributes or int.Parse throws. Subfolders load first, so shortcuts listed
                    // explicitly get their subfolder. Then every shortcut still without a folder
                    // whose type and alignment type match goes into this root; a shortcut matching
                    // several roots goes to the first.
                    if (folderNode.Name == "RootFolder")
                    {
                        var folder = new ProjectFolder()
                        {
                            EntityType = int.Parse(folderNode.Attributes["entityType"].Value),
                            AlignType = int.Parse(folderNode.Attributes["alignType"].Value),
                        };
                        LoadSubFolders(folder, folderNode); // loading subfolder recursively
                        Folders.Add(folder);
                        // search shortcuts, which belong to this folder
                        foreach (var ds in Items)
                        {
                            if ((ds.Folder == null)
                                && (ds.Type == folder.RootFolderType)
                                && (ds.AlignmentType == folder.RootFolderAlignmentType)
                                )
                            {
                                folder.DataShortcuts.Add(ds);
                                ds.Folder = folder;
                            }
                        }
                    }

                }
            }
            WDManager.WriteLog("Leave DataShortcutProject.LoadFolders");
        }

        /// <summary>
        /// Syncs one XML folder node with its in-memory folder. It recurses into Folder elements
        /// whose name matches a child folder. A Shortcut element that matches a folder shortcut by
        /// name is rewritten from it; the others are queued for removal. Only non-root folders then
        /// drop the queued nodes and gain nodes for shortcuts not yet listed. Root folders keep
        /// their nodes as they are, since Load fills roots by type.
        /// </summary>
        private void UpdateShortcutsInFolderNode(ProjectFolder parentFolder, XmlElement parentFolderNode)
        {
            // Names already written here; a shortcut is appended only if its name is absent, so
            // two same-named shortcuts in one folder count as one.
            var shortcutsInFolderCache = new Dictionary<string, DataShortcut>();
            var nodesToRemove = new List<XmlElement>();
            foreach (XmlElement xmlnode in parentFolderNode.ChildNodes)
            {
                if (xmlnode.Name == "Folder")
                {
                    foreach (ProjectFolder pf in parentFolder.Folders)
                    {
                        if (pf.Name == xmlnode.Attributes["name"].Value)
                        {
                            UpdateShortcutsInFolderNode(pf, xmlnode);
                            break;
                        }
                    }

                }
                else if (xmlnode.Name == "Shortcut")
                {
                    var shortcut = new DataShortcut(parentFolder.RootFolderType, this);
                    shortcut.LoadFromShorcutNode(xmlnode);

                    var notFound = true;
                    foreach (DataShortcut dsc in parentFolder.DataShortcuts)
                    {
                        if (dsc.Name == shortcut.Name)
                        {                            
                            if (!shortcutsInFolderCache.ContainsKey(dsc.Name)) shortcutsInFolderCache.Add(dsc.Name, dsc);
                            dsc.SaveToShorcutNode(xmlnode);
                            notFound = false;
                            break;
                        }
                    }

                    if (notFound) nodesToRemove.Add(xmlnode);
                }
            }
            if (!parentFolder.IsRootFolder)
            {
                // Removal waits until the loop over ChildNodes is done, because removing during
                // that enumeration would disturb it.
                foreach (XmlElement xmlRemNode in nodesToRemove)
                {
                    parentFolderNode.RemoveChild(xmlRemNode);
                }
                foreach (var ds in parentFolder.DataShortcuts)
                {
                    if (!shortcutsInFolderCache.ContainsKey(ds.Name))
                    {
                        // The new node is a copy of the Shortcut element from the shortcut's own
                        // XML file, imported into the folder document.
                        var newDoc = new XmlDocument { XmlResolver = null };
                        newDoc.Load(ds.XmlFilename);
                        var shortcutNode = newDoc.SelectSingleNode("ProjectInfo/Shortcuts/Shortcut");
                        var parentNode = parentFolderNode.OwnerDocument.ImportNode(shortcutNode, true);
                        parentFolderNode.AppendChild(parentNode);
                    }
                }
            }
        }

        /// <summary>
        /// For each RootFolder element, finds the loaded root with the same alignType and
        /// entityType and syncs it; elements with no match are left alone. Needs Folders to have
        /// been loaded. Without the XML file nothing happens; otherwise the file is always written
        /// back.
        /// </summary>
        private void UpdateShortcutsInFolders()
        {
            WDManager.WriteLog("Enter DataShortcutProject.UpdateShortcutsInFolders");
            if (!File.Exists(FoldersInformationPath))
            {
                WDManager.WriteError("No folder xml found");
                return;
            }
            var xDoc = new XmlDocument { XmlResolver = null };
            xDoc.Load(FoldersInformationPath);
            var rootNode = xDoc.SelectSingleNode("ShortcutFolders");
            if (rootNode != null) 
            {
                foreach (XmlElement folderNode in rootNode.ChildNodes)
                {
                    if (folderNode.Name == "RootFolder")
                    {
                        int refType = int.Parse(folderNode.Attributes["entityType"].Value);
                        int alignType = int.Parse(folderNode.Attributes["alignType"].Value);
                        foreach (ProjectFolder projFolder in Folders)
                        {
                            if ((projFolder.AlignType == alignType) && (projFolder.EntityType == refType))
                            {
                                UpdateShortcutsInFolderNode(projFolder, folderNode);
                                break;
                            }

                        }
                    }

                }
            }
            xDoc.Save(FoldersInformationPath);
            WDManager.WriteLog("Leave DataShortcutProject.UpdateShortcutsInFolders");
        }


        #endregion

    }
}
