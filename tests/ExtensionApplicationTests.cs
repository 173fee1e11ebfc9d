/*
 * Initialize is expected to replace a null WDManager.Dms with one rooted at root/dms, create the
 * SheetSetMgr and UnderlayFormProcessor instances and show the PWRibbonControl tab; Terminate
 * removes that tab.
 */
using System.IO;
using Acad;
using CivilDataShortcut;
using ODMAManagedArx;
using Xunit;

public class ExtensionApplicationTests
{
    [Fact]
    public void InitializeStartsThePlugInAndTerminateTakesTheTabDown()
    {
        string root = Sample.Prepare();
        WDManager.Dms = null;
        var application = new ExtensionApplication();

        application.Initialize();

        Assert.Equal(Path.Combine(root, "dms"), WDManager.Dms.Root);
        Assert.NotNull(SheetSetMgr.Instance);
        Assert.NotNull(UnderlayFormProcessor.Instance);
        Assert.Contains(Ribbon.Tabs, t => t.Id == PWRibbonControl.TabId && t.IsVisible);
        application.Terminate();
        Assert.DoesNotContain(Ribbon.Tabs, t => t.Id == PWRibbonControl.TabId);
        SheetSetMgr.Instance = null;
    }
}
