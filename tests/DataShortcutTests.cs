/*
 * Tests DataShortcut on its own: one shortcut XML file is loaded, edited, saved and then loaded
 * into a new instance to check the fields round-trip. Other tests read the match flag and
 * alignment type from the sample project, and RefInfo from an imported one.
 */
using System.IO;
using System.Linq;
using CivilDataShortcut;
using Xunit;

public class DataShortcutTests
{
    [Fact]
    public void LoadsAndSavesOneShortcutFile()
    {
        string root = Sample.Prepare();
        string file = Directory.GetFiles(Path.Combine(root, "Road", "_Shortcuts", "Profiles")).Single();
        // The shortcut is loaded with null as its second argument; the sample profile has no
        // ModelId, so it reads as 0, and its parent path stays relative as stored.
        var ds = new DataShortcut(DataShortcutType.Profiles, null);
        ds.Load(file);

        Assert.Equal("1b2c3d4e5f60718293a4b5c6d7e8f90a", ds.Guid.ToString("N"));
        Assert.Equal(UseToMatch.NameOnly, ds.UseToMatch);
        Assert.Equal(0, ds.ModelId);
        Assert.Equal("Drawings/Road.dwg", ds.ParentAlignmentPath);
        Assert.Equal("Centerline", ds.ParentAlignmentName);
        Assert.Equal(AlignmentType.Undefined, ds.AlignmentType);

        ds.ParentAlignmentName = "Main";
        ds.ParentAlignmentPath = "Drawings/Street.dwg";
        ds.ModelId = 7;
        ds.UseToMatch = UseToMatch.HandleOrName;
        // A file name carrying Deleted_Prefix is what IsDeleted reports after the reload.
        ds.Filename = "Drawings/" + DataShortcutProject.Deleted_Prefix + "Road.dwg";
        ds.Save();

        var loaded = new DataShortcut(DataShortcutType.Profiles, null);
        loaded.Load(file);
        // ParentAlignmentShortcutName joins the path and the name with a colon:
        // Drawings/Street.dwg and Main give Drawings/Street.dwg:Main.
        Assert.Equal("Drawings/Street.dwg:Main", loaded.ParentAlignmentShortcutName);
        Assert.Equal(7, loaded.ModelId);
        Assert.Equal(UseToMatch.HandleOrName, loaded.UseToMatch);
        Assert.True(loaded.IsDeleted);
    }

    [Fact]
    public void MatchFlagsAndAlignmentTypesFollowTheAttributes()
    {
        string root = Sample.Prepare();
        var project = Sample.Local(root);
        Assert.Equal(UseToMatch.HandleOnly, project.Shortcut("Ground").UseToMatch);
        Assert.Equal(AlignmentType.Centerline, project.Shortcut("Centerline").AlignmentType);

        var ground = project.Shortcut("Ground");
        ground.UseToMatch = UseToMatch.NameOnly;
        ground.Save();
        var reloaded = new DataShortcut(DataShortcutType.Surfaces, null);
        reloaded.Load(ground.XmlFilename);
        Assert.Equal(UseToMatch.NameOnly, reloaded.UseToMatch);
    }

    [Fact]
    public void RefInfoCarriesTheModelIdAndTheDocument()
    {
        string root = Sample.Prepare();
        var project = Sample.Imported(root);
        var info = project.Shortcut("Ground").RefInfo;
        // For an imported shortcut, RefInfo carries the ModelId as both MasterModelID 2 and
        // RefElmID 2UL, together with the ODMAID of its drawing in d1.
        Assert.Equal(2, info.MasterModelID);
        Assert.Equal(2UL, info.RefElmID);
        Assert.Equal(WDManager.Dms.GetOdmaidByFilename(Path.Combine(root, "dms", "d1", "Ground.dwg")), info.ReferenceODMAID);
    }
}
