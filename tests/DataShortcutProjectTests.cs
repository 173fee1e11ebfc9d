/*
 * Exercises DataShortcutProject against the sample that Sample.Prepare lays out under a root
 * folder: a local project folder Road with the shortcuts Centerline, Ground and Existing, a
 * Drawings folder and a dms tree with folders such as d1 and d9. Each test starts from a fresh
 * Sample.Prepare and then works from Sample.Local, Sample.Imported or a package built by
 * PackSample. Results are mostly checked by reopening through OpenByDMSPRJ or Sample.Local, so the
 * assertions see what was written to disk. WDManager.Dms and Dialogs are static, and
 * Dialogs.Answer sets in advance the replies that a later prompting call receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using CivilDataShortcut;
using Xunit;

public class DataShortcutProjectTests
{
    /// <summary>
    /// Packs the unpacked Road folder into Road plus Ext next to it, by opening the folder with
    /// OpenUnpackedByDMSPRJ and calling UpdatePackage. The folder stays on disk, so callers can
    /// change it and see whether opening the package restores it.
    /// </summary>
    private static string PackSample(string root)
    {
        string package = Path.Combine(root, "Road" + DataShortcutProject.Ext);
        DataShortcutProject.OpenUnpackedByDMSPRJ(package).UpdatePackage();
        return package;
    }

    [Fact]
    public void OpensAPackageAndFillsMissingModelIds()
    {
        string root = Sample.Prepare();
        string package = PackSample(root);
        // The old folder can't be moved aside, so the package is unpacked over longer files.
        File.WriteAllText(Path.Combine(root, "Road" + DataShortcutProject.DirectoryRemaned_Prefix), "");
        // After the append, the history file holds two root elements and is no longer well-formed
        // XML, and ShortcutsFolders.xml is gone; the open below must still succeed and bring the
        // folders file back.
        File.AppendAllText(Path.Combine(root, "Road", "_Shortcuts", "ShortcutsHistory.xml"), "<History/>");
        File.Delete(Path.Combine(root, "Road", "ShortcutsFolders.xml"));
        // Adds a package part whose percent-encoded name refers to the parent directory; the
        // assert on Outside.xml below expects unpacking not to write it into root.
        using (var zip = Package.Open(package, FileMode.Open))
        {
            var part = zip.CreatePart(new Uri("/%2E%2E/Outside.xml", UriKind.Relative), "", CompressionOption.Normal);
            using (var stream = part.GetStream()) stream.WriteByte(60);
        }

        var project = DataShortcutProject.OpenByDMSPRJ(package);

        Assert.Equal("Road", project.Name);
        Assert.Equal(3, project.DSCount);
        Assert.True(File.Exists(Path.Combine(root, "Road", "ShortcutsFolders.xml")));
        Assert.False(File.Exists(Path.Combine(root, "Outside.xml")));
        // The profile had no ModelId: it gets one above the highest in use.
        Assert.Equal(3, project.Shortcut("Existing").ModelId);

        // ReloadProject(false) sees only the two XML files left on disk, while after
        // ReloadProject(true) Existing still carries ModelId 3.
        File.Delete(project.Shortcut("Ground").XmlFilename);
        project.ReloadProject(false);
        Assert.Equal(2, project.DSCount);
        project.ReloadProject(true);
        Assert.Equal(3, project.Shortcut("Existing").ModelId);
        // A package path that does not exist gives null instead of a project.
        Assert.Null(DataShortcutProject.OpenByDMSPRJ(Path.Combine(root, "Missing" + DataShortcutProject.Ext)));
    }

    [Fact]
    public void SavesRebuildsThePackageAndSavesUnderANewName()
    {
        string root = Sample.Prepare();
        string package = PackSample(root);
        var project = DataShortcutProject.OpenByDMSPRJ(package);
        // The rename happens only in memory until UpdatePackage. The reopened package finds Axis,
        // and the history's LastModelId is 3, the id Existing receives on open.
        project.Shortcut("Centerline").Name = "Axis";
        project.UpdatePackage();

        var reopened = DataShortcutProject.OpenByDMSPRJ(package);
        Assert.NotNull(reopened.Shortcut("Axis"));
        Assert.Equal("3", Attribute(Path.Combine(root, "Road", "_Shortcuts", "ShortcutsHistory.xml"), "LastModelId"));

        var id = Guid.NewGuid();
        // SaveAs(folder, name, id) puts the copy in folder/name and stamps the history uuid as
        // name, a dash and the Guid, for example Street-<id>; the shortcut XML files come along,
        // as Ground's shows.
        var copy = reopened.SaveAs(Path.Combine(root, "copies"), "Street", id);
        Assert.Equal(Path.Combine(root, "copies", "Street"), copy.Folder);
        Assert.Equal("Street-" + id, Attribute(Path.Combine(copy.Folder, "_Shortcuts", "ShortcutsHistory.xml"), "uuid"));
        Assert.True(File.Exists(copy.Shortcut("Ground").XmlFilename));
    }

    /// <summary>
    /// SelectSingleNode returns null when History/ShortProjectID is missing, and Attributes[name]
    /// returns null for an absent attribute, so either case ends the test with an exception rather
    /// than a failed assert.
    /// </summary>
    private static string Attribute(string historyFile, string name)
    {
        var doc = new System.Xml.XmlDocument();
        doc.Load(historyFile);
        return doc.SelectSingleNode("History/ShortProjectID").Attributes[name].Value;
    }

    [Fact]
    public void FindsShortcutsAndDmsRelativePaths()
    {
        string root = Sample.Prepare();
        var project = Sample.Imported(root);
        var ground = project.Shortcut("Ground");
        string dmsRoad = Path.Combine(root, "dms", "d1", "Road.dwg");

        // The three GetDataShortcut overloads take a Guid, a ModelId (Ground has 2) and a
        // DMS-relative path, and each must return the same instance.
        Assert.Same(ground, project.GetDataShortcut(ground.Guid));
        Assert.Same(ground, project.GetDataShortcut(2));
        Assert.Same(ground, project.GetDataShortcut("../d1/Ground.dwg"));
        // The test expects a match on d1/ground.dwg whatever precedes it and regardless of case;
        // an empty name gives null.
        Assert.Same(ground, project.GetDataShortcutByFileName(Path.Combine("/elsewhere", "d1", "ground.dwg")));
        Assert.Null(project.GetDataShortcutByFileName(""));
        // Name matching ignores case (existing) and surrounding spaces ( Centerline ), and a bare
        // Road.dwg is enough for the file-name part.
        Assert.Equal("Existing", project.GetDataShortcutByPathAndName(dmsRoad, "existing").Name);
        Assert.Equal("Centerline", project.GetDataShortcutByFileNameAndName("Road.dwg", " Centerline ").Name);
        Assert.Null(project.GetDataShortcut(99));

        string versioned = Path.Combine(root, "dms", "d1", "ver2", "Road.dwg");
        // root/dms/d1/ver2/Road.dwg gives /d1/ver2/Road.dwg, and the project's relative form
        // prefixes that with ..; a bare file name with no DMS folder gives an empty string.
        Assert.Equal("/d1/ver2/Road.dwg", DataShortcutProject.GetFileNameWithDMSFolder(versioned));
        Assert.Equal("../d1/ver2/Road.dwg", project.GetRelativePathForDMSDocument(versioned));
        Assert.Equal("", DataShortcutProject.GetFileNameWithDMSFolder("Road.dwg"));
        Assert.True(WDManager.LooksLikeDmsPath(versioned));
        Assert.False(WDManager.LooksLikeDmsPath(Path.Combine(root, "Drawings", "Road.dwg")));
    }

    [Fact]
    public void AddsMovesRemovesAndClonesShortcuts()
    {
        string root = Sample.Prepare();
        // source is a copy saved as Street, so its shortcuts have the same names as target's.
        var source = Sample.Local(root).SaveAs(Path.Combine(root, "copies"), "Street", Guid.NewGuid());
        var target = Sample.Local(root);
        var centerline = target.Shortcut("Centerline");
        var main = centerline.Folder;
        var alignments = main.ParentFolder;

        // Move returns false when the shortcut is already in that folder.
        Assert.True(target.Move(centerline, alignments));
        Assert.False(target.Move(centerline, alignments));
        Assert.True(target.Remove(centerline));
        Assert.False(File.Exists(centerline.XmlFilename));
        // Adding back the removed instance, whose XML file is now gone, yields null.
        Assert.Null(target.Add(centerline));

        // Centerline from the copy gets ModelId 4, one above the sample's highest id of 3. It
        // lands in alignments rather than main, and its XML file is written.
        var added = target.Add(source.Shortcut("Centerline"));
        Assert.Equal(4, added.ModelId);
        Assert.Same(alignments, added.Folder);
        Assert.True(File.Exists(added.XmlFilename));
        // target already holds a Ground, so adding the copy's Ground yields null.
        Assert.Null(target.Add(source.Shortcut("Ground")));

        // The shortcut's own 4 is now the highest id in use, so the next one is 5.
        target.AssignNewModelId(added);
        Assert.Equal(5, added.ModelId);
        Assert.True(target.Move(added, main));
        Assert.Contains(added, main.DataShortcuts);
        // A shortcut that belongs to source, not target, cannot be moved within target.
        Assert.False(target.Move(source.Shortcut("Ground"), main));
    }

    [Fact]
    public void ReadsTheFolderTreeAndWritesItBackOnSave()
    {
        string root = Sample.Prepare();
        var project = Sample.Local(root);
        // Folders[0] is the alignments root with the single child Main roads, typed as centerline
        // alignments; Existing sits directly in Folders[1].
        var alignments = project.Folders[0];
        var main = alignments.Folders.Single();

        Assert.Equal("Main roads", main.Name);
        Assert.Equal(DataShortcutType.Alignments, main.RootFolderType);
        Assert.Equal(AlignmentType.Centerline, main.RootFolderAlignmentType);
        Assert.Same(main, project.Shortcut("Centerline").Folder);
        Assert.Same(project.Folders[1], project.Shortcut("Existing").Folder);

        project.Move(project.Shortcut("Centerline"), alignments);
        project.Save();
        // A fresh Sample.Local after each Save shows whether the membership was written: Main
        // roads is empty after the first move, and after the move back it holds Centerline again.
        Assert.Empty(Sample.Local(root).Folders[0].Folders.Single().DataShortcuts);

        project.Move(project.Shortcut("Centerline"), main);
        project.Save();
        Assert.Equal("Centerline", Sample.Local(root).Folders[0].Folders.Single().DataShortcuts.Single().Name);
    }

    [Fact]
    public void ImportsALocalProjectIntoTheDms()
    {
        string root = Sample.Prepare();
        // Sample.Imported puts the package in dms/d9 and the drawings in dms/d1, and rewrites each
        // shortcut's paths to point at d1.
        var project = Sample.Imported(root);
        string d1 = Path.Combine(root, "dms", "d1");

        Assert.NotEqual("", project.ODMAID);
        Assert.Equal(Path.Combine(root, "dms", "d9", "Road" + DataShortcutProject.Ext), WDManager.Dms.GetFilePathByOdmaid(project.ODMAID));
        var existing = project.Shortcut("Existing");
        // The file name, the relative path and the parent alignment path of Existing all follow
        // the drawing to d1. Existing shares Centerline's ReferenceODMAID because both are taken
        // from Road.dwg.
        Assert.Equal(Path.Combine(d1, "Road.dwg"), existing.Filename);
        Assert.Equal("../d1/Road.dwg", existing.DWGRelPath);
        Assert.Equal(Path.Combine(d1, "Road.dwg"), existing.ParentAlignmentPath);
        Assert.Equal(UseToMatch.NameOnly, existing.UseToMatch);
        Assert.Equal(project.Shortcut("Centerline").ReferenceODMAID, existing.ReferenceODMAID);
        // The surface satellite Ground_1.grs is imported with its own ODMAID; reference id 3,
        // which is Existing's ModelId, resolves to Existing's document.
        Assert.NotEqual("", WDManager.Dms.GetOdmaidByFilename(Path.Combine(d1, "Ground_1.grs")));
        Assert.Equal(existing.ReferenceODMAID, WDManager.Dms.GetOdmaidByReferenceId(project.ODMAID, 3));

        // Reopening from the DMS file keeps Ground's HandleOnly match and its AeccType.
        var reopened = DataShortcutProject.OpenByDMSPRJ(WDManager.Dms.GetFilePathByOdmaid(project.ODMAID));
        Assert.Equal(UseToMatch.HandleOnly, reopened.Shortcut("Ground").UseToMatch);
        Assert.Equal("AeccDbSurfaceTin", reopened.Shortcut("Ground").AeccType);

        // The DMS gives a drawing, in a folder named like it, a new name; its satellite follows.
        root = Sample.Prepare();
        // Ground.dwg and its satellite are copied into a folder named Ground, while a lower-case
        // ground.dwg is already registered in d1 through ImportDocument before the import runs.
        string site = Path.Combine(root, "Ground");
        Directory.CreateDirectory(site);
        File.Copy(Path.Combine(root, "Drawings", "Ground.dwg"), Path.Combine(site, "Ground.dwg"));
        File.Copy(Path.Combine(root, "Drawings", "Ground_1.grs"), Path.Combine(site, "Ground_1.grs"));
        Directory.CreateDirectory(Path.Combine(root, "dms", "d1"));
        File.WriteAllText(Path.Combine(root, "dms", "d1", "ground.dwg"), "");
        WDManager.Dms.ImportDocument("d1", Path.Combine(root, "dms", "d1", "ground.dwg"), true, true, true);
        var local = Sample.Local(root);
        // Ground is pointed at the copy in the Ground folder, so that copy is the file that gets
        // imported.
        local.Shortcut("Ground").Filename = Path.Combine(site, "Ground.dwg");
        Assert.NotNull(Sample.Imported(root, local));
        Assert.True(File.Exists(Path.Combine(root, "dms", "d1", "ground_1.grs")));
    }

    [Fact]
    public void ExportsADmsProjectToALocalFolder()
    {
        string root = Sample.Prepare();
        var imported = Sample.Imported(root);
        var project = DataShortcutProject.OpenByDMSPRJ(WDManager.Dms.GetFilePathByOdmaid(imported.ODMAID));
        string target = Path.Combine(root, "out");
        Directory.CreateDirectory(target);

        // The drawings go to DataShortcuts_ followed by the project name, here DataShortcuts_Road,
        // and relative paths become ../DataShortcuts_Road/...; the satellite is copied, and
        // UseToMatch keeps its value.
        var exported = project.ExportProject(new WorkingDirectory(target));

        string folder = Path.Combine(target, "DataShortcuts_Road");
        var existing = exported.Shortcut("Existing");
        Assert.Equal(Path.Combine(folder, "Road.dwg"), existing.Filename);
        Assert.Equal("../DataShortcuts_Road/Road.dwg", existing.DWGRelPath);
        Assert.Equal(existing.Filename, existing.ParentAlignmentPath);
        Assert.Equal("../DataShortcuts_Road/Road.dwg", exported.Shortcut("Centerline").DWGRelPath);
        Assert.True(File.Exists(Path.Combine(folder, "Ground_1.grs")));
        Assert.Equal(UseToMatch.NameOnly, existing.UseToMatch);
    }

    [Fact]
    public void RepathsShortcutsToTheDmsCurrentDocuments()
    {
        string root = Sample.Prepare();
        var imported = Sample.Imported(root);
        var project = DataShortcutProject.OpenByDMSPRJ(WDManager.Dms.GetFilePathByOdmaid(imported.ODMAID));
        // UpdatePackage saves the path into d7/Old.dwg, and Ground's drawing in d1 is deleted,
        // before DoRepath runs.
        project.Shortcut("Centerline").Filename = Path.Combine(root, "dms", "d7", "Old.dwg");
        project.UpdatePackage();
        File.Delete(Path.Combine(root, "dms", "d1", "Ground.dwg"));

        Assert.True(project.DoRepath());

        // DoRepath puts Centerline back on d1/Road.dwg and marks Ground deleted by putting
        // Deleted_Prefix before its file name, giving ../d1/<prefix>Ground.dwg. On a local sample
        // UpdateAllDataShortcutDWGs returns false.
        Assert.Equal(Path.Combine(root, "dms", "d1", "Road.dwg"), project.Shortcut("Centerline").Filename);
        var ground = project.Shortcut("Ground");
        Assert.True(ground.IsDeleted);
        Assert.Equal("../d1/" + DataShortcutProject.Deleted_Prefix + "Ground.dwg", ground.DWGRelPath);
        Assert.False(Sample.Local(root).UpdateAllDataShortcutDWGs());
    }

    [Fact]
    public void RegistersTheReferencesOfLiveDocuments()
    {
        string root = Sample.Prepare();
        var project = Sample.Imported(root);
        var ground = project.Shortcut("Ground");
        // A file name carrying Deleted_Prefix marks Ground as deleted, so only the two live
        // shortcuts are registered, and reference id 2 (Ground's ModelId) resolves to an empty
        // string.
        ground.Filename = DataShortcutProject.GeneratePrefixedName(ground.Filename, DataShortcutProject.Deleted_Prefix);

        project.UpdateShortcutsRegistration();

        Assert.Equal(2, project.GetReferenceInformation().Count);
        Assert.Equal("", WDManager.Dms.GetOdmaidByReferenceId(project.ODMAID, 2));
        var centerline = project.Shortcut("Centerline");
        string odmaid = centerline.ReferenceODMAID;
        // Assigning null leaves the earlier ReferenceODMAID in place.
        centerline.ReferenceODMAID = null;
        Assert.Equal(odmaid, centerline.ReferenceODMAID);
    }

    [Fact]
    public void LocatesAMissingDrawing()
    {
        string root = Sample.Prepare();
        var project = Sample.Local(root);
        var searchPaths = new List<string> { Path.Combine(root, "Road"), Path.Combine(root, "Drawings") };
        // The Gone folder does not exist, yet Road.dwg is found in Drawings, one of the search
        // paths.
        Assert.Equal(Path.Combine(root, "Drawings", "Road.dwg"), project.GetDSLocalFileName(Path.Combine(root, "Gone", "Road.dwg"), searchPaths));

        string elsewhere = Path.Combine(root, "elsewhere");
        Directory.CreateDirectory(elsewhere);
        File.WriteAllText(Path.Combine(elsewhere, "Lost.dwg"), "");
        searchPaths.Clear();
        // No search path holds Lost.dwg, so the user is asked. Answered with its path and Yes, the
        // call returns that file and adds its folder to searchPaths; Cancel gives an empty string.
        Dialogs.Answer(Path.Combine(elsewhere, "Lost.dwg"), "Yes");
        Assert.Equal(Path.Combine(elsewhere, "Lost.dwg"), project.GetDSLocalFileName("Lost.dwg", searchPaths));
        Assert.Equal(new[] { elsewhere }, searchPaths);

        Dialogs.Answer("Cancel");
        Assert.Equal("", project.GetDSLocalFileName("Lost.dwg", new List<string>()));
    }

    [Fact]
    public void ExportsAShortcutsDrawingOutOfTheDms()
    {
        string root = Sample.Prepare();
        var ground = Sample.Imported(root).Shortcut("Ground");
        string target = Path.Combine(root, "Ground copy.dwg");

        // Answered with a path, ExportRelatedDocument copies the drawing there, points Filename at
        // the copy and returns true; Cancel returns false.
        Dialogs.Answer(target);
        Assert.True(ground.ExportRelatedDocument());
        Assert.Equal(target, ground.Filename);
        Assert.True(File.Exists(target));

        Dialogs.Answer("Cancel");
        Assert.False(ground.ExportRelatedDocument());
    }

    [Fact]
    public void LoadsTheProjectsOfAWorkingDirectory()
    {
        string root = Sample.Prepare();
        var local = new WorkingDirectory(root);
        // Projects is keyed by project ID. In the plain sample the single project is local, while
        // a WorkingDirectory with DmsFolder d9 sees the imported project and the Street copy as
        // DMS projects, and the copy has an ODMAID and a package file.
        local.LoadProjects();
        Assert.True(local.Projects.Single().Value.IsLocal);

        var imported = Sample.Imported(root);
        var street = imported.SaveAs(Path.Combine(root, "dms", "d9"), "Street", Guid.NewGuid());
        var dms = new WorkingDirectory(Path.Combine(root, "dms", "d9")) { DmsFolder = "d9" };
        dms.LoadProjects();

        Assert.Equal(2, dms.Projects.Count);
        Assert.False(dms.Projects[imported.ID].IsLocal);
        Assert.NotEqual("", dms.Projects[street.ID].ODMAID);
        Assert.True(File.Exists(street.PackageFileName));
    }
}
