// Stand-in for the document management system (the DMS) and its COM interfaces: the members that
// the plug-in calls, doing the real work on files in a working area on this machine. The area is
// the folder named by the environment variable DMS_ROOT, else a folder under the temp path; a DMS
// folder is a sub folder "d" and a number, a document a file there, known by its ODMAID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CivilDataShortcut;

public class DmsConnection
{
    private readonly Dictionary<string, string> _paths = new Dictionary<string, string>();
    private readonly Dictionary<string, Dictionary<ulong, string>> _references = new Dictionary<string, Dictionary<ulong, string>>();
    private readonly Dictionary<string, List<string>> _relations = new Dictionary<string, List<string>>();
    private readonly HashSet<string> _locked = new HashSet<string>();
    private string _lastFolder;

    public DmsConnection()
    {
        Root = Environment.GetEnvironmentVariable("DMS_ROOT");
        if (string.IsNullOrEmpty(Root)) Root = Path.Combine(Path.GetTempPath(), "dms");
        Directory.CreateDirectory(Root);
        _lastFolder = Path.Combine(Root, "d1");
    }

    public string Root { get; private set; }

    /// <summary>
    /// Copies the file into the DMS folder (one already in place is only registered) and locks
    /// it; "" when the file is missing. The three flags are the DMS's import options, which the
    /// stand-in does not have.
    /// </summary>
    public string ImportDocument(string dmsFolder, string file, bool option1, bool option2, bool option3)
    {
        if (!File.Exists(file)) return "";
        string folder = Path.Combine(Root, dmsFolder);
        Directory.CreateDirectory(folder);
        string target = Path.Combine(folder, Path.GetFileName(file));
        if (!SamePath(target, file)) File.Copy(file, target, true);
        _lastFolder = folder;
        string odmaid = GetOdmaidByFilename(target);
        if (odmaid == "")
        {
            odmaid = "::ODMA\\DMS\\" + (_paths.Count + 1);
            _paths.Add(odmaid, Path.GetFullPath(target));
        }
        _locked.Add(odmaid);
        return odmaid;
    }

    /// <summary>Where a person would pick the folder: the folder of the last import.</summary>
    public string ImportDocument(string file, bool option1)
    {
        return ImportDocument(_lastFolder, file, option1, false, false);
    }

    public string GetFilePathByOdmaid(string odmaid)
    {
        string path;
        return odmaid != null && _paths.TryGetValue(odmaid, out path) ? path : "";
    }

    public string GetOdmaidByFilename(string fileName)
    {
        if (string.IsNullOrEmpty(fileName)) return "";
        foreach (var pair in _paths)
            if (SamePath(pair.Value, fileName)) return pair.Key;
        return "";
    }

    /// <summary>
    /// The DMS folder that holds the file, and the file's name; "" when it lies in none.
    /// </summary>
    public string GetDmsLocationByFolderPath(string path, out string name)
    {
        name = Path.GetFileName(path);
        return WDManager.LooksLikeDmsPath(path) ? Path.GetDirectoryName(Path.GetFullPath(path)) : "";
    }

    public string CopyOutDocument(string odmaid)
    {
        string path = GetFilePathByOdmaid(odmaid);
        return File.Exists(path) ? path : "";
    }

    public bool CopyOutDocument(string odmaid, string destination)
    {
        string path = CopyOutDocument(odmaid);
        if (path == "") return false;
        if (!SamePath(path, destination)) File.Copy(path, destination, true);
        return true;
    }

    public void RegisterReference(string projectOdmaid, IList<DataShortcutRefInfo> references)
    {
        var set = new Dictionary<ulong, string>();
        foreach (var reference in references) set[reference.RefElmID] = reference.ReferenceODMAID;
        _references[projectOdmaid] = set;
    }

    public string GetOdmaidByReferenceId(string projectOdmaid, ulong referenceId)
    {
        Dictionary<ulong, string> set;
        string odmaid;
        if (projectOdmaid == null || !_references.TryGetValue(projectOdmaid, out set)) return "";
        return set.TryGetValue(referenceId, out odmaid) ? odmaid : "";
    }

    public void RegisterSatellite(string odmaid, string satelliteOdmaid)
    {
        Relate(odmaid, satelliteOdmaid);
    }

    public void RegisterProjectAssotiation(string projectOdmaid, string odmaid)
    {
        Relate(projectOdmaid, odmaid);
    }

    public void UnlockDocumentSilent(string odmaid)
    {
        _locked.Remove(odmaid);
    }

    /// <summary>
    /// Takes the lock of a known document; false when it is unknown or locked already.
    /// </summary>
    public bool LockDocument(string odmaid)
    {
        return GetFilePathByOdmaid(odmaid) != "" && _locked.Add(odmaid);
    }

    private void Relate(string odmaid, string other)
    {
        List<string> related;
        if (!_relations.TryGetValue(odmaid, out related)) _relations[odmaid] = related = new List<string>();
        related.Add(other);
    }

    private static bool SamePath(string one, string other)
    {
        return string.Equals(Path.GetFullPath(one), Path.GetFullPath(other), StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>The DMS's reference information interface, as a native pointer target.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IReferenceInfo2 { }

/// <summary>The DMS's document relation interface, as a native pointer target.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IwpsWOdm_DocRelation3 { }
